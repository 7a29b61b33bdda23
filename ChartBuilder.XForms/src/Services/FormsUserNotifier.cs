/*
 * Base class for user-facing dialogs and popups in Xamarin.Forms. Derived classes provide the core
 * options dialog, which takes a list of button labels with styles. The shorter
 * ShowOptionsDialogAsync overload builds that list from confirm, cancel and destructive labels and
 * calls it. The other members open URLs in the system browser, push a timed notification popup,
 * and forward text-input prompts to UserInputPopupPage.
 */
using ChartBuilder.Core.Enum;
using ChartBuilder.Core.Interfaces;
using ChartBuilder.Core.Resources;
using ChartBuilder.XForms.Pages;
using Rg.Plugins.Popup.Services;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace ChartBuilder.XForms.Services
{
    public abstract class FormsUserNotifier : IUserNotifier
    {
        private const string OK_OPTION = "OK";
        private const string CANCEL_OPTION = "Cancel";

        /// <summary>
        /// Derived classes show the buttons in the order given and return a string result.
        /// </summary>
        public abstract Task<string> ShowOptionsDialogAsync(string message, string title, params (string Value, OptionDialogActionStyle Style)[] options);

        public void OpenUrl(string urlAddress)
        {
            // Work is queued on the main thread, and OpenUrl returns before the browser opens.
            Device.BeginInvokeOnMainThread(async () =>
            {
                // Navigation is suspended while the browser is open and resumed once
                // Browser.OpenAsync returns.
                FormsApp.Navigation.Suspend();

                await Browser.OpenAsync(urlAddress, BrowserLaunchMode.SystemPreferred);

                FormsApp.Navigation.Resume();
            });
        }

        public async Task ShowNotificationDialogAsync(string message, string imageResource = "", double showForMilliseconds = 1000)
        {
            NotificationPage popupPage = new NotificationPage(message, imageResource, showForMilliseconds);
            // Awaiting only covers the animated push; the display time is handed to
            // NotificationPage.
            await PopupNavigation.Instance.PushAsync(popupPage, true);
        }

        public Task<string> GetInputFromUser(string headerText, string initialValue, string validationText, string buttonText)
        {
            return UserInputPopupPage.GetInputFromUser(headerText, initialValue, validationText, buttonText);
        }

        public Task<string> ShowOptionsDialogAsync(string message, string title, string confirmText = OK_OPTION, string cancelText = CANCEL_OPTION, string destructiveText = null)
        {
            // The "OK" and "Cancel" defaults act as markers: they, or a caller's own literal "OK"
            // or "Cancel", are replaced by the localized texts, while any other label is used as
            // given.
            confirmText = confirmText == OK_OPTION ? AppResources.OKText : confirmText;
            cancelText = cancelText == CANCEL_OPTION ? AppResources.CancelText : cancelText;
            List<(string action, OptionDialogActionStyle style)> options = new List<(string action, OptionDialogActionStyle style)>();
            // Null, empty or whitespace labels get no button; a null cancelText is left as null by
            // the replacement above and is skipped here, so (msg, title, "OK", null, null) shows a
            // single localized OK button.
            if (!string.IsNullOrWhiteSpace(confirmText))
            {
                options.Add((confirmText, OptionDialogActionStyle.Positive));
            }

            if (!string.IsNullOrWhiteSpace(cancelText))
            {
                options.Add((cancelText, OptionDialogActionStyle.Negative));
            }

            if (!string.IsNullOrWhiteSpace(destructiveText))
            {
                options.Add((destructiveText, OptionDialogActionStyle.Destructive));
            }

            // Buttons are always in the order positive, negative, destructive.
            return ShowOptionsDialogAsync(message, title, options.ToArray());
        }
    }
}
