/*
 * Hides the status bar while the page is showing, and gives the page a view model taken from the
 * default IoC container. It also exposes background sizes worked out from the main page's size,
 * and tells bindings about new values after each layout.
 */
using ChartBuilder.XForms.Extensions;
using ChartBuilder.XForms.ViewModels;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Ioc;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ChartBuilder.XForms.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FirstLaunchPage : MvvmContentPage
    {
        public FirstLaunchPage()
        {
            ViewModel = SimpleIoc.Default.GetInstance<IFirstLaunchViewModel>();

            InitializeComponent();
        }

        #region Bindable Properties

        /// <summary>
        /// Five eighths of the main page height: a height of 800 gives 500.
        /// </summary>
        public double BackgroundHeight => (Application.Current.MainPage.Height * .625);

        public double BackgroundWidth => Application.Current.MainPage.Width;

        #endregion

        #region Event Handlers

        protected override void OnAppearing() => StatusBarService.HideStatusBar();

        protected override void OnDisappearing() => StatusBarService.ShowStatusBar();

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            // These computed properties have no setters, so bindings only see new values through
            // these notifications.
            this.OnPropertyChanged(nameof(BackgroundHeight));
            this.OnPropertyChanged(nameof(BackgroundWidth));
        }

        #endregion
    }
}
