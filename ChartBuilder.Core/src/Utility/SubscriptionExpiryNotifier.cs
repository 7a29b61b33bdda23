using System;
using static ChartBuilder.Core.Constants;
using ChartBuilder.Core.Domain;
using ChartBuilder.Core.Enum;
using ChartBuilder.Core.Interfaces;
using ChartBuilder.Core.Messages;
using ChartBuilder.Core.Resources;
using ChartBuilder.Core.Services;

namespace ChartBuilder.Core.Utility
{
    /// <summary>
    /// Warns admins that their subscription is about to run out, once the app reports that it has
    /// initialized. The handler first refreshes the account through the refresh service. Then, for
    /// an admin with an active subscription, it works out the days left and checks the notification
    /// flag service, so the dialog is not shown again while a flag is set. Showing the dialog sets
    /// a flag that lasts DAYS_NOTIFICATION_FREQUENCY days, and a later run that finds more than
    /// DAYS_START_SHOWING days left clears it.
    /// </summary>
    public class SubscriptionExpiryNotifier : MessageEventUserNotifierBase
    {
        readonly IAccountProvider _accountProvider;
        readonly IAccountRefreshService _subscriptionRefreshService;
        private readonly IUserNotificationFlagService _userNotificationFlagService;
        /// <summary>
        /// The warning is shown only when three or fewer whole days remain.
        /// </summary>
        const int DAYS_START_SHOWING = 3;
        const int DAYS_NOTIFICATION_FREQUENCY = 2;

        public SubscriptionExpiryNotifier(IAccountProvider accountProvider, IUserNotificationFlagService userNotificationFlagService, IAccountRefreshService subscriptionRefreshService)
        {
            _accountProvider = accountProvider;
            _userNotificationFlagService = userNotificationFlagService;
            _subscriptionRefreshService = subscriptionRefreshService;
        }

        protected override void RegisterForUserNotificationMessage()
        {
            // The expiry check runs each time ApplicationInitializedMessage is sent.
            App.Messenger.Register<ApplicationInitializedMessage>(this, HandleMessage);
        }

        async void HandleMessage(ApplicationInitializedMessage message)
        {
            // The refresh happens before the admin check, so it runs for admins and non-admins
            // alike; its result matters only later, when deciding whether the warning can be
            // trusted.
            var refreshedSubscription = await _subscriptionRefreshService.RefreshAsync();

            if (_accountProvider.CurrentAccount?.IsAdmin == true)
            {
                if (_accountProvider.CurrentAccount == null)
                    return;

                var subscription = _accountProvider.CurrentAccount.SubscriptionState;
                if (subscription.IsActive)
                {
                    App.Logger().Trace("Checking subscription for about to expire notification...");

                    var daysToExpiry = 0;
                    // The double-to-int cast truncates toward zero, so 2.9 days becomes 2 and 0.5
                    // days past expiry becomes 0, which selects the expires-today text below. If
                    // this date is a full day or more in the past, the other inactive date is used
                    // instead.
                    var dayToChartbuilderExpiry = (int)subscription.DralalioDateInactive.Subtract(DateTime.UtcNow).TotalDays;
                    var dayToRehearsalMixExpiry = (int)subscription.ChartBuilderIndividualDateInactive.Subtract(DateTime.UtcNow).TotalDays;
                    if (dayToChartbuilderExpiry >= 0)
                        daysToExpiry = dayToChartbuilderExpiry;
                    else
                        daysToExpiry = dayToRehearsalMixExpiry;

                    try
                    {

                        var hasFlag = await _userNotificationFlagService.HasShownNotificationAsync(UserNotification.SubscriptionExpiry);
                        App.Logger().Trace($"Days to Subscription expiry: {daysToExpiry}");
                        if((daysToExpiry <= DAYS_START_SHOWING && !hasFlag))
                        {
                            // A failed refresh shows an error dialog and returns before the flag
                            // is set, so the warning is tried again on the next initialization
                            // message.
                            if (!refreshedSubscription)
                            {
                                await App.UserNotifier.ShowOptionsDialogAsync(AppResources.ErrorUpdatingSubscriptionText, AppResources.SubscriptionErrorTitleText, AppResources.ContinueText);
                                //since we didn't refresh we don't know if everything is still valid. Continue on to do nothing else since this 
                                //flow was never meant to be hit and just incase there's a bug we don't want users breaking.
                                return;
                            }
                            
                            var messageText = daysToExpiry == 0 ? AppResources.DralalioExpiryTodayWarningText : String.Format(AppResources.DralalioExpiryWarningText, daysToExpiry);
                            // Web subscriptions get extra admin text and Resolve and Cancel
                            // buttons; others get a single OK button with a null cancel label.
                            bool isWebAccount = subscription.DralalioSubscriptionType == SubscriptionSource.Web;
                            if (isWebAccount)
                            {
                                messageText = messageText + Environment.NewLine + AppResources.DralalioExpiryWarningAdminDetailText;
                            }
                            string title = AppResources.DralalioExpiryWarningTitleText;
                            string okText = isWebAccount ? AppResources.ResolveText : AppResources.OKText;
                            string cancelText = isWebAccount ? AppResources.CancelText : null;
                            var dialogResult = await App.UserNotifier.ShowOptionsDialogAsync(messageText, title, okText, cancelText);
                            // The flag is set whichever button was pressed, suppressing the
                            // warning for two days.
                            await _userNotificationFlagService.SetFlagForNotificationAsync(UserNotification.SubscriptionExpiry, true, TimeSpan.FromDays(DAYS_NOTIFICATION_FREQUENCY));
                            // The dialog returns the chosen button text, so comparing it with
                            // ResolveText detects the Resolve button, which is offered only to web
                            // subscriptions.
                            if (dialogResult == AppResources.ResolveText)
                            {

                                var link = WebLinks.ResolveManageSubscriptionsWebLink(_accountProvider.CurrentAccount);
                                App.UserNotifier.OpenUrl(link);
                            }
                        } 
                        else if (daysToExpiry > DAYS_START_SHOWING && hasFlag)
                        {
                            //subscription has been extended. Remove the notification flag
                            await _userNotificationFlagService.SetFlagForNotificationAsync(UserNotification.SubscriptionExpiry, false);
                        }
                    }
                    catch (Exception ex)
                    {
                        // Errors from the flag service or the dialogs are only logged as warnings.
                        App.Logger().Warn($"error: {ex.Message}");
                    }
                }
            }
        }
    }
}
