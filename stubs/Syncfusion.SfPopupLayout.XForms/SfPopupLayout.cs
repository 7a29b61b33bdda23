// Stand-in for Syncfusion's SfPopupLayout: while IsOpen, the PopupView (its content made from ContentTemplate) is shown on a page pushed modally on the app's main page.
using System.Linq;
using Xamarin.Forms;

namespace Syncfusion.XForms.PopupLayout
{
    public class SfPopupLayout : ContentView
    {
        public static readonly BindableProperty IsOpenProperty =
            BindableProperty.Create(nameof(IsOpen), typeof(bool), typeof(SfPopupLayout), false, BindingMode.TwoWay,
                propertyChanged: (b, o, n) => ((SfPopupLayout)b).OnIsOpenChanged((bool)n));

        ContentPage _page;

        public SfPopupLayout()
        {
            PopupView = new PopupView { Layout = this };
        }

        public bool IsOpen
        {
            get => (bool)GetValue(IsOpenProperty);
            set => SetValue(IsOpenProperty, value);
        }

        /// <summary>
        /// Whether a tap outside the popup leaves it open.
        /// </summary>
        public bool StaysOpen { get; set; }

        public PopupView PopupView { get; }

        void OnIsOpenChanged(bool isOpen)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                var navigation = Application.Current.MainPage.Navigation;
                if (isOpen && _page == null)
                {
                    PopupView.Content = PopupView.ContentTemplate?.CreateContent() as View;
                    _page = new ContentPage { BindingContext = BindingContext, Content = PopupView };
                    await navigation.PushModalAsync(_page);
                }
                else if (!isOpen && _page != null)
                {
                    var page = _page;
                    _page = null;
                    if (navigation.ModalStack.LastOrDefault() == page)
                        await navigation.PopModalAsync();
                    page.Content = null;
                }
            });
        }
    }

    public class PopupView : ContentView
    {
        // Keeps the layout, which nothing else may hold, alive while its page is shown.
        internal SfPopupLayout Layout;

        public DataTemplate ContentTemplate { get; set; }
        public bool ShowHeader { get; set; } = true;
        public bool ShowFooter { get; set; } = true;
        public bool ShowCloseButton { get; set; }
        public AnimationMode AnimationMode { get; set; }
        public PopupStyle PopupStyle { get; } = new PopupStyle();
    }

    public class PopupStyle
    {
        public double BorderThickness { get; set; }
        public double CornerRadius { get; set; }
        public double BlurRadius { get; set; }
    }

    public enum AnimationMode
    {
        Zoom
    }
}
