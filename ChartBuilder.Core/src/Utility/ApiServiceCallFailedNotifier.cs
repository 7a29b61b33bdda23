/*
 * Turns failed API calls, broadcast as ApiServiceCallFailedMessage, into dialogs or account
 * actions. Each message is first filtered: NotAuthenticated from any endpoint other than
 * Authenticate, and validation errors from AppleReceipt, are only logged. The rest are routed by
 * result type to a dialog built from the server's own text, a generic failure or offline dialog,
 * or a subscription recheck that can send ReauthenticateMessage. Both dialog paths return without
 * showing anything when App.NotifyUserOnApiFailure is false.
 */
using System;
using System.Threading.Tasks;
using ChartBuilder.Core.API;
using ChartBuilder.Core.API.DTO;
using ChartBuilder.Core.Enum;
using ChartBuilder.Core.Interfaces;
using ChartBuilder.Core.Managers;
using ChartBuilder.Core.Messages;
using ChartBuilder.Core.Resources;
using ChartBuilder.Core.Services;
using ChartBuilder.Core.ViewModel;

namespace ChartBuilder.Core.Utility
{
    /// <summary>
    /// See Messages.ApiServiceCallFailedMessage for more details
    /// </summary>
    public class ApiServiceCallFailedNotifier : MessageEventUserNotifierBase
    {
        private readonly IAccountProvider _accountProvider;
        /// <summary>
        /// Used to refresh account info so the subscription state can be rechecked after a
        /// missing-subscription result.
        /// </summary>
        private readonly IDralalioService _dralalioService;
        
        public ApiServiceCallFailedNotifier(IAccountProvider accountProvider, IDralalioService dralalioService)
        {
            _accountProvider = accountProvider;
            _dralalioService = dralalioService;
        }

        protected override void RegisterForUserNotificationMessage()
        {
            // Registers this instance as recipient, so every ApiServiceCallFailedMessage sent
            // through App.Messenger is awaited through the handler below.
            App.Messenger.Register<ApiServiceCallFailedMessage>(this, async m =>
            {
                await HandleApiServiceCalledFailedAsync(m);
            });
        }

        /// <summary>
        /// Shows the server's message and title with an OK button plus the server-named option, if
        /// any. Only choosing that option leads further: the result's Url is resolved against
        /// App.ResolveMTBaseAddress, so a relative path is joined to the base and an absolute URL
        /// is used as given, then opened through App.UserNotifier.
        /// </summary>
        public async Task ShowServerApiErrorMessageDialogAsync(ApiResultDTO apiResult)
        {
            if (!App.NotifyUserOnApiFailure)
                return;

            var okText = AppResources.OKText;
            var message = apiResult.Message;
            var option = apiResult.Button;
            var title = apiResult.MessageTitle;

            if (apiResult.ErrorCode == ApiErrorCode.SetlistNotFound)
            {
                // extra handling for this type is done in the view model itself
                return;
            }

            var response = await ShowOptionsDialogAsync(message, title, okText, option);

            // Choosing OK, or having no option at all, ends here; an option that has no Url is
            // only logged as an error.
            if (!string.IsNullOrEmpty(option) && response == option)
            {
                if (string.IsNullOrEmpty(apiResult.Url))
                {
                    var strMessage = String.Format("Dialog option {0} for message[{1}] does not have an associated URL action", option, apiResult.Type) +
                                     ":message [" + message + "] ";

                    App.Logger().Error(strMessage, message);
                    return;
                }

                // The base is parsed outside the try, so only a UriFormatException from combining
                // it with apiResult.Url is caught and logged.
                var baseAddress = new Uri(App.ResolveMTBaseAddress());
                try
                {
                    var fullUri = new Uri(baseAddress, apiResult.Url);
                    var strUri = fullUri.AbsoluteUri;
                    App.Logger().Info("Opening Url[" + strUri + "] from api result[" + message + "]");
                    App.UserNotifier.OpenUrl(strUri);
                }
                catch (UriFormatException uri)
                {
                    App.Logger().Error(uri, "Invalid uri from server " + apiResult.Url);
                }
                
            }
        }

        /// <summary>
        /// Handling this message is the place to show global errors or alerts that are handled in platforms
        /// All messages sent with this need to be handled since we are not expecting an API exception type
        /// if the result is null then we can't rely on the platforms doing what is necessary in the calling view election
        /// </summary>
        private async Task HandleApiServiceCalledFailedAsync(ApiServiceCallFailedMessage message)
        {
            // Because of this return, the NotAuthenticated case in the switch below is reached
            // only for the Authenticate endpoint itself; from anywhere else the result is just
            // logged as a warning.
            if (message.Result.Type == ApiResultType.NotAuthenticated && message.ApiEndpoint != ApiResourceString.Authenticate)
            {
                App.Logger().Warn("Attempted api call with invalid hash to [" + message.ApiEndpoint + "] - user will re-direct to login");
                return;
            }

            // ValidationError from any other endpoint still falls through to the server message
            // dialog.
            if (message.Result.Type == ApiResultType.ValidationError && message.ApiEndpoint == ApiResourceString.AppleReceipt)
            {
                App.Logger().Warn("Validation of apple receipt failed - don't show user message");
                return;
            }

            var result = message.Result;

            switch (result.Type)
            {
                case ApiResultType.NotAuthenticated:
                case ApiResultType.ValidationError:
                case ApiResultType.Unauthorized:
                case ApiResultType.DeviceLimitError:
                {
                    await ShowServerApiErrorMessageDialogAsync(result);

                    break;
                }

                // These show generic resource text rather than result.Message; the server message
                // goes only to the log, and only when the device is connected.
                case ApiResultType.RequestLimitExceeded:
                case ApiResultType.FailedToExecuteRequest:
                    await ShowFatalApiErrorMessageDialogAsync(result.Message, message.ApiEndpoint);

                    break;

                // Both missing-subscription types share one path that shows no dialog and only
                // rechecks the account.
                case ApiResultType.NoDralalioOrChartPro:
                case ApiResultType.NoChartBuilder:
                    await HandleServiceReturnedNoSubscriptionAsync();

                    break;
                default:
                    break;

            }
        }

        /// <summary>
        /// Does nothing when there is no account or its cached subscription is already inactive.
        /// When it is active, account info is refreshed and the state is re-read through the
        /// provider rather than the earlier subState local, so a subscription that now reports
        /// inactive sends ReauthenticateMessage.
        /// </summary>
        private async Task HandleServiceReturnedNoSubscriptionAsync()
        {
            if (_accountProvider.CurrentAccount == null)
                return;

            var subState = _accountProvider.CurrentAccount.SubscriptionState;

            // If we send 403 subscription error and account has active subscription,
            // then cached information is stale and use should be logged out
            if (subState.IsActive)
            {
                await _dralalioService.RefreshAccountInfoAsync();

                // Check for subscription state again
                if (!_accountProvider.CurrentAccount.SubscriptionState.IsActive)
                {
                    App.Messenger.Send(new ReauthenticateMessage());
                }
            }
        }

        /// <summary>
        /// Connected: logs the endpoint and message and shows the generic client-failure dialog.
        /// Offline: shows the offline and internet-required texts without logging.
        /// </summary>
        private async Task ShowFatalApiErrorMessageDialogAsync(string apiMessage, string apiSource)
        {
            if (!App.NotifyUserOnApiFailure)
                return;

            if (App.Connectivity.IsConnected)
            {
                App.Logger().Error(String.Format("{0} failed with {1}", apiSource, apiMessage));

                var okOption = AppResources.OKText;
                var message = AppResources.ApiCallClientFailMessageText;
                var title = AppResources.ApiCallClientFailTitleText;

                await ShowOptionsDialogAsync(message, title, okOption);
            }
            else
            {
                var title = AppResources.OfflineChartBuilderMessageText;
                var message = AppResources.InternetRequiredMessageText;
                await ShowOptionsDialogAsync(message, title, AppResources.OKText);
            }
        }
    }
}
