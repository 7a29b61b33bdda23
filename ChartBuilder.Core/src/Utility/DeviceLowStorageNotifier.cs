/*
 * After ApplicationInitializedMessage, reads the device state once and shows a warning alert when
 * available storage is under 50 MB. The handler is async void, so every failure, including a
 * failed fetch, is caught here and logged as a warning.
 */
using System;
using ChartBuilder.Core.Interfaces;
using ChartBuilder.Core.Messages;
using ChartBuilder.Core.Resources;
using Environment = System.Environment;

namespace ChartBuilder.Core.Utility
{
    public class DeviceLowStorageNotifier : MessageEventUserNotifierBase
    {
        private readonly IApplicationStateProvider _stateProvider;

        public DeviceLowStorageNotifier(IApplicationStateProvider stateProvider)
        {
            _stateProvider = stateProvider;
        }

        protected override void RegisterForUserNotificationMessage()
        {
            ChartBuilder.Core.App.Messenger.Register<ApplicationInitializedMessage>(this, HandleMessage);
        }

        private async void HandleMessage(ApplicationInitializedMessage message)
        {
            try
            {
                var state = await _stateProvider.FetchAsync();

                // The value is divided by 1024 twice and cast to int. For example, 52,428,800
                // gives exactly 50, which does not warn, while 41,943,040 gives 40, which does.
                var availableSpaceMB = (int) (state.DeviceInfo.AvailableStorageValue / 1024 / 1024);
                var minimumAvailableSpaceMB = 50;

                if (availableSpaceMB < minimumAvailableSpaceMB)
                {
                    await ShowOptionsDialogAsync(AppResources.LowStorageMessageText + Environment.NewLine, AppResources.WarningMessageTitleText, AppResources.OKText);
                }
            }
            catch (Exception ex)
            {
                ChartBuilder.Core.App.Logger().Warn("error: " + ex.Message);
            }
        }
    }
}
