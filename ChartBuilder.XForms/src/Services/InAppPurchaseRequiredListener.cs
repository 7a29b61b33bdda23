/*
 * Responds to InAppPurchaseRequiredMessage by opening the in-app purchase page, with at most one
 * page open at a time. It first refreshes the account and then asks the account provider which
 * subscriptions to offer. If none remain, nothing is shown. Otherwise it puts the offer list in
 * NavigationContextCache, navigates to the "inAppPurchase" route with the cache ID, and waits for
 * InAppPurchasePageClosedMessage to clear the busy flag and unregister itself.
 */
using ChartBuilder.Core;
using ChartBuilder.Core.Analytics;
using ChartBuilder.Core.Interfaces;
using ChartBuilder.Core.Messages;
using ChartBuilder.Core.Services;
using ChartBuilder.XForms.Navigation;
using ChartBuilder.XForms.Pages;
using GalaSoft.MvvmLight.Ioc;
using Xamarin.Forms;

namespace ChartBuilder.XForms.Services
{
    public class InAppPurchaseRequiredListener
    {
        /// <summary>
        /// True from the moment a request is accepted until the page reports closed or no offer is
        /// needed; requests that arrive in that time are ignored.
        /// </summary>
        bool _isShowing { get; set; } = false;
        
        public InAppPurchaseRequiredListener()
        {
            App.Messenger.Register<InAppPurchaseRequiredMessage>(this, HandleInAppPurchaseRequiredMessage);
        }

        private async void HandleInAppPurchaseRequiredMessage(InAppPurchaseRequiredMessage message)
        {
            if (this._isShowing) return;
            // The flag is set before the account refresh is awaited, so a second request that
            // arrives during the refresh is ignored.
            this._isShowing = true;

            var refreshService = SimpleIoc.Default.GetInstance<IAccountRefreshService>();
            await refreshService.RefreshAsync();
            
            var accountProvider = SimpleIoc.Default.GetInstance<IAccountProvider>();
            var subscriptions = accountProvider.GetSubscriptionsToOffer(message.HideSPB, message.HideRMix);

            // An empty offer list, for example when the refreshed account already holds the
            // subscriptions, clears the flag at once.
            if (subscriptions.Count > 0)
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    // The page gets the subscriptions through this cache ID, not as a navigation
                    // argument.
                    string navContextId = NavigationContextCache.AddItem(subscriptions);
                    var args = new InAppPurchaseNavigationArgs(navContextId, message.ShowSkipForNow);
                    await FormsApp.Navigation.NavigateToAsync("inAppPurchase", args.ToNavigationArgs(), true);
                    // The close handler is registered only after navigation completes.
                    App.Messenger.Register<InAppPurchasePageClosedMessage>(this, HandleInAppPurchasePageClosedMessage);
                });
            }
            else 
            {
                this._isShowing = false;
                App.Logger(nameof(InAppPurchaseRequiredListener), nameof(HandleInAppPurchaseRequiredMessage)).Trace("Not necessary to show IAP page - user subscriptions were updated from api");
            }
        }

        private void HandleInAppPurchasePageClosedMessage(InAppPurchasePageClosedMessage message)
        {
            this._isShowing = false;
            // Unregisters only this handler, so the next purchase request registers a new one.
            App.Messenger.Unregister<InAppPurchasePageClosedMessage>(this, HandleInAppPurchasePageClosedMessage);
        }
    }
}
