/*
 * Abstracts user dialogs: option dialogs that return a string, a notification with an optional
 * image shown for 1000 milliseconds by default, opening a URL, and a prompt that returns the
 * user's input as a string.
 */
using ChartBuilder.Core.Enum;
using ChartBuilder.Core.LogicResults;
using System.Threading.Tasks;

namespace ChartBuilder.Core.Interfaces
{
    public interface IUserNotifier
    {
        Task<string> ShowOptionsDialogAsync (string message, string title, string confirmText = "OK", string cancelText = "Cancel", string destructiveText = null);
        /// <summary>
        /// Overload taking any number of value and style pairs instead of fixed confirm, cancel and
        /// destructive texts.
        /// </summary>
        Task<string> ShowOptionsDialogAsync (string message, string title, params (string Value, OptionDialogActionStyle Style)[] options);
        Task ShowNotificationDialogAsync (string message, string imageResource = "", double showForMilliseconds = 1000);
        void OpenUrl (string urlAddress);
        Task<string> GetInputFromUser (string headerText, string initialValue, string validationText, string buttonText);
    }

    /// <summary>
    /// Styles for option dialog actions, given explicit values 0 to 4.
    /// </summary>
    public enum OptionDialogActionStyle
    {
        Positive = 0,
        Neutral = 1,
        Negative = 2,
        Accept = 3,
        Destructive = 4,
    }
}
