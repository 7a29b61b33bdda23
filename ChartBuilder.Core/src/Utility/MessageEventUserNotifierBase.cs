/*
 * Serves as the base for notifiers that listen for a messenger message and show one alert at a
 * time. The constructor calls the abstract registration, so it runs before any derived constructor
 * body. ShowOptionsDialogAsync refuses a request with null while another alert from the same
 * instance is open.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace ChartBuilder.Core.Utility
{
    public abstract class MessageEventUserNotifierBase
    {
        /// <summary>
        /// Holds 1 while a dialog is open and 0 otherwise; the Interlocked calls read and change it
        /// atomically.
        /// </summary>
        private int _isShowingUserMessageLock;
        protected abstract void RegisterForUserNotificationMessage();
        
        protected MessageEventUserNotifierBase()
        {
            RegisterForUserNotificationMessage();
        }

        private bool IsShowingUserMessage
        {
            // CompareExchange with 1 and 1 never changes the field and returns its current value,
            // so this is an atomic read.
            get => Interlocked.CompareExchange(ref _isShowingUserMessageLock, 1, 1) == 1;
            set
            {
                if (value)
                    Interlocked.CompareExchange(ref _isShowingUserMessageLock, 1, 0);
                else
                    Interlocked.CompareExchange(ref _isShowingUserMessageLock, 0, 1);
            }
        }

        protected async Task<string> ShowOptionsDialogAsync(string message, string title, string okOption, string destructiveOption = null)
        {
            if (Interlocked.CompareExchange(ref _isShowingUserMessageLock, 1, 0) != 0)
            {
                ChartBuilder.Core.App.Logger().Warn("Rejecting request to show message " + message + " because the dialog is already showing");
                return null;
            }
            
            IsShowingUserMessage = true;
            try
            {
                var result = await ChartBuilder.Core.App.UserNotifier.ShowOptionsDialogAsync(message, title, okOption, null, destructiveOption);
                return result;
            }
            finally
            {
                IsShowingUserMessage = false;
            }
        }
    }
}
