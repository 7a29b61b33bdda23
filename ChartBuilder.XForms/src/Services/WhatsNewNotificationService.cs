/*
 * Shows the what's new page once, checking after app start and again after each sign-in. The
 * constructor subscribes to both messages, and both handlers run the same check. The user must be
 * signed in, iOS below major version 10 is skipped, and the page opens only if the stored flag
 * says it has not been shown. The flag is then set so later checks skip it.
 */
using System.Threading.Tasks;
using static ChartBuilder.Core.App;
using ChartBuilder.Core.Enum;
using ChartBuilder.Core.Interfaces;
using ChartBuilder.Core.Messages;
using ChartBuilder.Core.Utility;
using ChartBuilder.XForms.Pages;
using Xamarin.Essentials;

namespace ChartBuilder.XForms.Services
{
    public class WhatsNewNotificationService
    {
        private readonly IAccountProvider _accountProvider;
        private readonly IUserNotificationFlagService _userNotificationFlagService;

        public WhatsNewNotificationService(
            IAccountProvider accountProvider,
            IUserNotificationFlagService userNotificationFlagService)
        {
            _accountProvider = accountProvider;
            _userNotificationFlagService = userNotificationFlagService;

            Messenger.Register<ApplicationInitializedMessage>(this, HandleApplicationInitializedMessage, false);
            Messenger.Register<LoggedInMessage>(this, HandleLoggedInMessage, false);
        }

        /// <summary>
        /// Being async void, this handler returns to the messenger at its first await, so the
        /// sender does not wait for the page.
        /// </summary>
        private async void HandleApplicationInitializedMessage(ApplicationInitializedMessage obj)
        {
            await ShowWhatsNewAsync();
        }

        private async void HandleLoggedInMessage(LoggedInMessage message)
        {
            await ShowWhatsNewAsync();
        }

        private async Task ShowWhatsNewAsync()
        {
            if (_accountProvider.IsAuthenticated)
            {
                if (DeviceInfo.Platform == DevicePlatform.iOS && DeviceInfo.Version.Major < 10)
                {
                    return;
                }

                var hasShown = await _userNotificationFlagService.HasShownNotificationAsync(UserNotification.WhatsNew, NotificationContext.Application);
                if (!hasShown)
                {
                    await AdsPage.ShowWhatsNewAsync();
                    // The flag is written only after the page's task completes, so if showing it
                    // throws, the page is offered again on the next check.
                    await _userNotificationFlagService.SetFlagForNotificationAsync(UserNotification.WhatsNew, true, null, NotificationContext.Application);
                }
            }
        }
    }
}
