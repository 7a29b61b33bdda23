/*
 * Asks the user for an app store review after the application reports it has initialized, but only
 * for engaged users. The handler stops at the first unmet condition. It needs a signed-in account,
 * a connection and an active subscription. It also needs more than three setlists in a window from
 * 30 days back to 30 days ahead, and no record that the prompt was shown. After requesting the
 * review, it sets the notification flag with a 60-day span.
 */
using ChartBuilder.Core.Interfaces;
using ChartBuilder.Core.Messages;
using Plugin.StoreReview.Abstractions;
using System;
using Xamarin.Essentials;
using ChartBuilder.Core.Enum;

namespace ChartBuilder.Core.Services
{
    public class AppReviewService
    {
        private readonly IAccountProvider _accountProvider;
        private readonly IUserNotificationFlagService _userNotificationFlagService;
        private readonly IStoreReview _storeReview;
        private readonly ISetlistService _setlistService;
        public const int DAYS_NOTIFICATION_FREQUENCY = 60;
        public const UserNotification NOTIFICATION = UserNotification.AppStoreReview;

        public AppReviewService(IAccountProvider accountProvider,
                                IUserNotificationFlagService userNotificationFlagService,
                                ISetlistService setlistService,
                                IStoreReview storeReview)
        {
            _accountProvider = accountProvider;
            _userNotificationFlagService = userNotificationFlagService;
            _setlistService = setlistService;
            _storeReview = storeReview;

            App.Messenger.Register<ApplicationInitializedMessage>(this, HandleApplicationInitializedMessage);
        }

        private async void HandleApplicationInitializedMessage(ApplicationInitializedMessage message)
        {
            try
            {
                App.Logger().Trace("App Initialized: Checking if needed to request an app store review");

                if (_accountProvider.CurrentAccount == null || !App.Connectivity.IsConnected)
                    return;

                if (!_accountProvider.CurrentAccount.SubscriptionState.IsActive)
                    return;

                var start = DateTime.Now.Subtract(TimeSpan.FromDays(30));
                var end = DateTime.Now.Add(TimeSpan.FromDays(30));
                var setlistResult = await _setlistService.FetchSetlistsAsync(start, end, null, "");

                // With four setlists in the window the check goes on; with exactly three, or a
                // failed fetch, the handler returns.
                if (!setlistResult.IsSuccess || setlistResult.Payload.Count <= 3)
                    return;

                var hasShown = await _userNotificationFlagService.HasShownNotificationAsync(NOTIFICATION, NotificationContext.User);

                if (hasShown)
                    return;

                await _storeReview.RequestReview(false);
                await _userNotificationFlagService.SetFlagForNotificationAsync(NOTIFICATION, true, TimeSpan.FromDays(DAYS_NOTIFICATION_FREQUENCY), NotificationContext.User);
            }
            catch (Exception ex)
            {
                App.Logger().Warn("error: " + ex.Message);
            }
        }
    }
}
