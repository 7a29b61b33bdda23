/*
 * Shows a single OK alert whenever a ContentExpiredMessage arrives on the app messenger.
 * Registration runs from the base constructor, and the base's dialog guard drops messages that
 * arrive while an alert is already open.
 */
using System;
using System.Threading.Tasks;
using ChartBuilder.Core.Messages;
using ChartBuilder.Core.Resources;
using ChartBuilder.Core.Utility;

namespace ChartBuilder.Core.Utility
{
    public class ContentExpiredNotifier : MessageEventUserNotifierBase
    {
        protected override void RegisterForUserNotificationMessage()
        {
            ChartBuilder.Core.App.Messenger.Register<ContentExpiredMessage>(this,
                async (m) => { await HandleContentExpiredMessageAsync(); });
        }

        private async Task HandleContentExpiredMessageAsync()
        {
            await ShowOptionsDialogAsync(AppResources.ContentExpiredMessage, AppResources.ContentExpiredMessageTitle,  AppResources.OKText);
        }
    }
}
