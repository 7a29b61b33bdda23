/*
 * Shows a dismissable warning dialog when a screenshot or screen recording of a chart is detected,
 * choosing the screenshot text for screenshots and the screen-capture text for any other capture
 * type.
 */
using ChartBuilder.Core.Interfaces;
using System;
using System.Threading.Tasks;
using ChartBuilder.Core.Domain;
using ChartBuilder.Core.Enum;
using ChartBuilder.Core.Resources;
using ChartBuilder.Core.Messages;

namespace ChartBuilder.Core.Services
{
    public class UserScreenCaptureNotifier : IUserScreenCaptureNotifier
    {
        private readonly IAccountProvider _accountProvider;

        public UserScreenCaptureNotifier(IAccountProvider accountProvider)
        {
            _accountProvider = accountProvider;
        }

        public async Task NotifyUserOfScreenCaptureAsync(Chart chart, ScreenCaptureType screenCaptureType)
        {
            // Only non-placeholder charts of this content type trigger the dialog; null charts and
            // other types do nothing.
            if (chart != null && chart.ChartType == ChartContentType.DralalioChart && !chart.IsPlaceholder)
            {
                // With no current account the null-conditional yields null and ?? true still shows
                // the dialog; only internal users are skipped.
                if (!_accountProvider.CurrentAccount?.IsInternalUser ?? true)
                {
                    if (screenCaptureType == ScreenCaptureType.Screenshot)
                    {
                        await App.UserNotifier.ShowOptionsDialogAsync(AppResources.ScreenshotDetectedDetailText, AppResources.ScreenshotDetectedText, AppResources.DismissText);
                    }
                    else
                    {
                        await App.UserNotifier.ShowOptionsDialogAsync(AppResources.ScreenCaptureDetectedDetailText, AppResources.ScreenCaptureDetectedText, AppResources.DismissText);
                    }
                }
            }
        }
    }
}
