/*
 * Shows a popup whose web view loads a local HTML page chosen by the current language and theme,
 * and lets the page steer the popup through JSON messages. ShowWhatsNewAsync and ShowDemoModeAsync
 * pass a path template to ShowAsync, which builds the page and pushes it. The constructor fills
 * the template and registers OnWebviewActionAsync to handle messages. A message can close the
 * popup through the view model or show or hide the close button.
 */
using ChartBuilder.Core.Interfaces;
using ChartBuilder.Core.Services;
using ChartBuilder.Core.ViewModel;
using ChartBuilder.XForms.ViewModels;
using GalaSoft.MvvmLight.Ioc;
using Newtonsoft.Json;
using ChartBuilder.XForms.Utility;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System;
using System.IO;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ChartBuilder.XForms.Pages
{
    public partial class AdsPage : PopupPage
    {
        public AdsPage(string filePathFormat)
        {
            InitializeComponent();

            // A new view model is resolved for each popup instead of a shared cached one.
            BindingContext = SimpleIoc.Default.GetInstanceWithoutCaching<IAdsViewModel>();
            // This must run after InitializeComponent, because it uses _webView.
            SetupSourceFromPlatformProject(filePathFormat);
        }

        public static Task ShowWhatsNewAsync()
        {
            // With language code "en" and the light theme, this resolves to "Ads/en/light.html".
            var filePathFormat = "Ads/{0}/{1}.html";
            return ShowAsync(filePathFormat);
        }

        public static Task ShowDemoModeAsync()
        {
            var filePathFormat = "Demo/{0}/{1}-demo-mode.html";
            return ShowAsync(filePathFormat);
        }

        private void SetupSourceFromPlatformProject(string filePathFormat)
        {
            var enviServ = SimpleIoc.Default.GetInstance<IEnvironmentService>();
            var folderPath = enviServ.GetResourceFolderPath();
            var filePath = ResolveFilePath(filePathFormat);

            _webView.Source = new UrlWebViewSource
            {
                Url = Path.Combine(folderPath, filePath)
            };

            _webView.RegisterCallbackAction(async data => await OnWebviewActionAsync(data));
        }

        private string ResolveFilePath(string format)
        {
            var langService = SimpleIoc.Default.GetInstance<IReferenceDataService>();
            var themeService = SimpleIoc.Default.GetInstance<IThemeManager>();

            var languageCode = langService.GetCurrentLanguage().Item2;
            // Every theme other than Light maps to "dark".
            var theme = themeService.CurrentTheme == Core.Enum.ApplicationTheme.Light ? "light" : "dark";

            return string.Format(format, languageCode, theme);
        }

        private Task OnWebviewActionAsync(string data)
        {
            var webViewCallback = JsonConvert.DeserializeObject<AdCallbackMessage>(data);
            // A null message skips both branches. Closing works only when the binding context is
            // the concrete AdsViewModel.
            if (webViewCallback?.CloseAd == true && BindingContext is AdsViewModel adsViewModel)
            {
                adsViewModel.Close();
            }

            // If ShowClose is missing from the message, the button's visibility stays as it is.
            if (webViewCallback?.ShowClose is bool showCloseValue)
            {
                // The visibility change is done on the main thread because it updates a view.
                Device.BeginInvokeOnMainThread(() => _closeButton.IsVisible = showCloseValue);
            }

            return Task.CompletedTask;
        }

        private static async Task ShowAsync(string filePathFormat)
        {
            var adsPage = new AdsPage(filePathFormat);
            await PopupNavigation.Instance.PushAsync(adsPage);
        }
    }
}
