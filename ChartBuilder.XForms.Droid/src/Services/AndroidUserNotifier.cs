/*
 * Shows a themed Android alert that can't be cancelled and returns a task that completes with the
 * caption of the button pressed. A single flag allows only one such dialog to be pending at a
 * time; a second request while one is open completes at once with an empty string. The dialog is
 * built on the main thread through the device service. Every exit path, a button press or a
 * failure to show, goes through the local dismiss helper, which clears the flag and completes the
 * task.
 */
using System;
using System.Linq;
using System.Threading.Tasks;

using Android.App;
using Android.Content;

using ChartBuilder.Core;
using ChartBuilder.Core.Interfaces;
using ChartBuilder.Core.Enum;

using Xamarin.Essentials;
using ChartBuilder.XForms.Services;

namespace ChartBuilder.XForms.Droid.Services 
{
    public class AndroidUserNotifier:FormsUserNotifier
    {
        private readonly IDevice _device;
        private bool _showingOptionsDialog = false;

        public AndroidUserNotifier(IDevice device):base()
        {
            _device = device;
        }

        public override Task<string> ShowOptionsDialogAsync(string message, string title, params (string caption, OptionDialogActionStyle style)[] options)
        {
            // The flag is checked and set on the calling thread, before the main-thread work is
            // queued, so a request right after another is rejected even if the first dialog has
            // not appeared yet.
            if(_showingOptionsDialog)
            {
                App.Logger().Warn($"Rejecting dialog message {message} because dialog is currently open");
                return Task.FromResult(string.Empty);
            }

            var tcs = new TaskCompletionSource<string>();
            _showingOptionsDialog = true;

            App.Logger().Trace($"Showing notification: {message} title:{title} options:{{{string.Join(",",options.Select(o=>$"{o.caption}:{o.style}"))}}}");

            _device.BeginInvokeOnMainThread(() => {
                if (Platform.CurrentActivity == null)
                {
                    App.Logger().Warn("Unable to show dialog - no current activity");
                    dismiss(string.Empty);
                    return;
                }
                var theme = FormsApp.CurrentTheme == ApplicationTheme.Light ? Resource.Style.ClassicAlertDialog_Light : Resource.Style.ClassicAlertDialog;
				var builder = new AlertDialog.Builder(Platform.CurrentActivity, theme)
									  .SetTitle(title)
									  .SetMessage(message);

                foreach(var option in options)
                {
                    // Each style maps to one Android button slot: Default to positive, Cancel to
                    // negative, and any other style to neutral. Two options of the same style
                    // share a slot, so the later one replaces the earlier.
                    switch(option.style)
                    {
                        case OptionDialogActionStyle.Default:
                            builder.SetPositiveButton(option.caption, (sender, args) => {
                                dismiss(option.caption);
                            });
                            break;
                        case OptionDialogActionStyle.Cancel:
                            builder.SetNegativeButton(option.caption, (sender, args) => {
                                dismiss(option.caption);
                            });
                            break;
                        default:
                            builder.SetNeutralButton(option.caption, (sender, args) => {
                                dismiss(option.caption);
                            });
                            break;
                    }
                }

                var alert = builder.Create();
                // With back-press and outside-touch cancelling turned off, the user has to press a
                // button to leave the dialog, and that press is what completes the task.
                alert.SetCancelable(false);
                alert.SetCanceledOnTouchOutside(false);
                try
                {
                    if (!Platform.CurrentActivity.IsFinishing)
                    {
                        alert.Show();
					}
					else
                    {
                        App.Logger().Warn("Unable to show dialog - activity is disposed");
                        dismiss(string.Empty);
                    }
                }
                catch(Exception ex)
                {
                    App.Logger().Error(ex,"Unable to show dialog - activity probably not running");
                    dismiss(string.Empty);
                }
            });

            return tcs.Task;

            void dismiss(string result)
            {
                _showingOptionsDialog = false;

                // TrySetResult returns false when the task is already complete, so a repeat
                // dismissal is only logged.
                if(!tcs.TrySetResult(result))
                {
                    App.Logger().Trace($"Notification dismissed multiple times: {message} title:{title} options:{{{string.Join(",", options.Select(o => $"{o.caption}:{o.style}"))}}}");
                }
            }
        }
    }
}
