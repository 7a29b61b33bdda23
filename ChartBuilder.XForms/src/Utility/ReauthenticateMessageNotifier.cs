/*
 * Reacts to re-authentication messages by logging the user out and navigating to the login route.
 * HandleMessage ignores messages until the app is initialized. It then checks, under a static
 * lock, a flag that CreateTimedLock holds true for 15 seconds, so a burst of messages triggers
 * only one logout. The logout, a one-second pause and the navigation run in order inside one
 * callback queued through the device service for the main thread.
 */
using ChartBuilder.Core;
using ChartBuilder.Core.Messages;
using ChartBuilder.Core.Interfaces;
using ChartBuilder.Core.Services;
using System;
using System.Threading.Tasks;
using ChartBuilder.Core.Utility;

namespace ChartBuilder.XForms.Utility
{
    /// <summary>
    /// This class listens for a request to re-authenticate the user and then
    /// logs the user out of the application.
    /// </summary>
    public class ReauthenticateMessageNotifier : MessageEventUserNotifierBase
    {
        private readonly IAuthenticationService _authService;
        private readonly IDevice _device;

        /// <summary>
        /// Flag that keeps us from handling re-authentication requests
        /// more than necessary.
        /// </summary>
        private bool _isLockedByTimer;

        // the sync lock used to lock the handle message code
        private static object _syncLock = new object();

        public ReauthenticateMessageNotifier(IAuthenticationService authService, IDevice device)
        {
            _authService = authService;
            _device = device;
        }

        // registers for re-authenticate message
        protected override void RegisterForUserNotificationMessage()
        {
            App.Messenger.Register<ReauthenticateMessage>(this, HandleMessage);
        }

        private void HandleMessage(ReauthenticateMessage message)
        {
            if (!FormsApp.IsInitialized)
            {
                App.Logger().Trace("Rejecting reauthentication request - app is not initialized yet ");
                return;
            }

            lock (_syncLock)
            {
                App.Logger().Trace("Reauthentication Message Received");
                if (_isLockedByTimer)
                {
                    App.Logger().Trace("Reject re-authenticate. already under-way");
                    return;
                }

                // The flag is set before the logout is queued. A second message arriving within 15
                // seconds is therefore rejected, even while the first logout is still running.
                CreateTimedLock();

                LogUserOutAndReAuthenticate();
            }
        }

        /// <summary>
        /// Logouts the user and sends them to the Login screen again.
        /// </summary>
        private void LogUserOutAndReAuthenticate()
        {
            App.Logger().Trace("Resetting app for user to log in again");

            // ConfigureAwait(true) keeps each continuation on the captured context, so the pause
            // and the navigation resume where the callback started.
            _device.BeginInvokeOnMainThread(async () =>
            {
                await _authService.LogOutAsync().ConfigureAwait(true);

                // Wait a second before navigating to the login screen
                await Task.Delay(1000).ConfigureAwait(true);

                await FormsApp.Navigation.NavigateToAsync("///login", null, false);
            });
        }

        /// <summary>
        /// Async void, so the caller does not wait: the flag is set synchronously before the first
        /// await and cleared 15 seconds later.
        /// </summary>
        private async void CreateTimedLock()
        {
            _isLockedByTimer = true;
            await Task.Delay(TimeSpan.FromSeconds(15));
            _isLockedByTimer = false;
        }
    }
}
