/*
 * Runs the playback sync screen, taking an uncached view model from the IoC container and building
 * its layout on construction. While the page is visible it handles the view model's
 * OpenWelcomeRequested event by pushing a welcome popup bound to the same context. Tapping the IP
 * address opens a manual-connect popup, or an offline dialog when there is no network.
 */
using static ChartBuilder.Core.App;
using ChartBuilder.Core.Resources;
using ChartBuilder.XForms.ViewModels;
using ChartBuilder.XForms.Views;
using GalaSoft.MvvmLight.Ioc;
using Rg.Plugins.Popup.Services;
using System;
using Xamarin.Forms;
using Xamarin.Essentials;

namespace ChartBuilder.XForms.Pages
{
    public partial class PlaybackSyncPage : MvvmContentPage
    {
        public PlaybackSyncPage()
        {
            this.ViewModel = SimpleIoc.Default.GetInstanceWithoutCaching<IPlaybackSyncViewModel>();
            BuildLayout();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            (this.ViewModel as PlaybackSyncViewModel).OpenWelcomeRequested += this.OpenWelcome;
        }

        protected override void OnDisappearing()
        {
            (this.ViewModel as PlaybackSyncViewModel).OpenWelcomeRequested -= this.OpenWelcome;

            base.OnDisappearing();
        }

        private async void OpenWelcome()
        {
            // Sharing BindingContext lets the popup bind to this page's view model.
            var welcomePage = new PlaybackSyncWelcomePage
            {
                BindingContext = this.BindingContext,
            };

            // push the view to the navigation stack
            await PopupNavigation.Instance.PushAsync(welcomePage);
        }

        private async void IpAddress_Tapped(object sender, EventArgs e)
        {
            // With no network access, the handler shows the dialog and returns, so the
            // manual-connect popup is not pushed.
            if (ChartBuilder.Core.App.Connectivity.NetworkAccess == NetworkAccess.None)
            {
                await UserNotifier.ShowOptionsDialogAsync(AppResources.OfflineMessageGenericActionText, AppResources.OfflineChartBuilderMessageText);
                return;
            }

            var manualConnectPage = new PlaybackSyncManualConnectPage();

            await PopupNavigation.Instance.PushAsync(manualConnectPage);
        }
    }
}
