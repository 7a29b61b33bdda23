/*
 * Shows a localized HTML "what's new" page inside a popup and lets that page close the popup. Show
 * builds an SfPopupLayout on the main thread, binds its IsOpen to a WhatsNewViewModel and uses a
 * template that creates this view. Each view points its web view at a language- and theme-specific
 * file under the platform's resource folder. It also registers a callback that reads JSON messages
 * from the page, and a CloseAd of true clears the view model's IsOpen.
 */
using System;
using System.Threading.Tasks;
using ChartBuilder.XForms.ViewModels;
using GalaSoft.MvvmLight.Ioc;
using Newtonsoft.Json;
using Syncfusion.XForms.PopupLayout;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ChartBuilder.Core.Enum;
using ChartBuilder.Core.Interfaces;
using ChartBuilder.Core.Services;
using ChartBuilder.Core.ViewModel;
using ChartBuilder.XForms.Controls;
using ChartBuilder.XForms.Utility;

namespace ChartBuilder.XForms.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WhatsNewView : ContentView
    {
        public WhatsNewView()
        {
            InitializeComponent();

            // Runs after InitializeComponent because _webView only exists once the XAML has
            // loaded.
            SetupSourceFromPlatformProject();
        }

        void SetupSourceFromPlatformProject()
        {
            var environmentService = SimpleIoc.Default.GetInstance<IEnvironmentService>();

            var folder = environmentService.GetResourceFolderPath();

            var filePath = ResolveFilePath();

            // For example, a language value of en under the Light theme yields
            // Ads/en/index.html?theme=light, joined onto the resource folder path.
            _webView.Source =
                new UrlWebViewSource {Url = System.IO.Path.Combine(folder, filePath)};
            
            _webView.RegisterCallbackAction(async data => await OnWebviewActionAsync(data));
        }

        string ResolveFilePath()
        {
            var language =
                SimpleIoc.Default.GetInstance<IReferenceDataService>()
                    .GetCurrentLanguage()
                    .Item2;

            var filePath = $"Ads/{language}/index.html";
            
            var theme = SimpleIoc.Default.GetInstance<IThemeManager>().CurrentTheme;

            // Only the Light theme adds a query, so every other theme loads the page without one.
            if (theme == ApplicationTheme.Light)
            {
                filePath += "?theme=light";
            }
            
            return filePath;
        }


        Task OnWebviewActionAsync(string data)
        {
            var message = JsonConvert.DeserializeObject<AdCallbackMessage>(data);
            
            // A missing or false CloseAd does nothing, and the popup stays open.
            if (message.CloseAd.HasValue)
            {
                if (message.CloseAd.Value)
                {
                    // When this view's context is the popup's view model, clearing IsOpen closes
                    // the popup through the binding made in Show.
                    if (BindingContext is WhatsNewViewModel vm)
                    {
                        vm.IsOpen = false;
                    }
                }
            }

            return Task.CompletedTask;
        }
        
        public static void Show()
        {
            // Creates the popup on the main thread, so callers may invoke Show from any thread.
            Device.BeginInvokeOnMainThread(() =>
            {
                var vm = new WhatsNewViewModel();

                var popupLayout = new SfPopupLayout {BindingContext = vm};
                popupLayout.SetBinding(SfPopupLayout.IsOpenProperty, nameof(vm.IsOpen));

                var dataTemplate = new DataTemplate(() =>
                {
                    var view = new WhatsNewView();
                    return view;
                });

                // Phones get a 327 by 615 popup, and other idioms get 600 by 600.
                var height = Device.Idiom == TargetIdiom.Phone ? 615 : 600;
                var width = Device.Idiom == TargetIdiom.Phone ? 327 : 600;

                popupLayout.PopupView.HeightRequest = height;
                popupLayout.PopupView.WidthRequest = width;
                popupLayout.PopupView.PopupStyle.BorderThickness = 0;
                popupLayout.PopupView.PopupStyle.CornerRadius = 16;
                popupLayout.PopupView.PopupStyle.BlurRadius = 5;

                popupLayout.PopupView.AnimationMode = AnimationMode.Zoom;


                popupLayout.PopupView.ContentTemplate = dataTemplate;

                popupLayout.PopupView.ShowFooter = false;
                popupLayout.PopupView.ShowHeader = false;

                popupLayout.StaysOpen = true;

                popupLayout.PopupView.ShowCloseButton = true;
                // Opening comes last, once size, style and content are all set.
                popupLayout.IsOpen = true;
            });
        }
    }
}
