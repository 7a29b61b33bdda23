// Stand-ins for the Android head's UI services (ChartBuilder.XForms.Droid): dialogs on the text screen, the status bar as a line of text, fonts from this machine.
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using ChartBuilder.Core;
using ChartBuilder.Core.Enum;
using ChartBuilder.Core.Interfaces;
using ChartBuilder.Core.Services;
using ChartBuilder.XForms.Services;
using SkiaSharp;

namespace ChartBuilder.Host
{
    // One dialog at a time, as on the phone: a second request while one is open gets an empty answer at once.
    public class UserNotifier : FormsUserNotifier
    {
        private bool _showingOptionsDialog;

        public override async Task<string> ShowOptionsDialogAsync(string message, string title, params (string Value, OptionDialogActionStyle Style)[] options)
        {
            if (_showingOptionsDialog)
            {
                App.Logger().Warn($"Rejecting dialog message {message} because dialog is currently open");
                return string.Empty;
            }
            _showingOptionsDialog = true;
            try
            {
                return await Dialogs.ShowAsync(title, message, options.Select(o => o.Value).ToArray());
            }
            finally
            {
                _showingOptionsDialog = false;
            }
        }
    }

    // The status bar is a line above the page on the text screen.
    public class HostStatusBarService : StatusBarService
    {
        public HostStatusBarService(IPlaybackSyncService playbackSyncService) : base(playbackSyncService)
        {
        }

        public override float StatusBarPadding { get; protected set; }

        public override void HideStatusBar() => TextScreen.StatusBarVisible = false;

        public override void ShowStatusBar() => TextScreen.StatusBarVisible = true;

        public override void UpdateTheme(ApplicationTheme theme = ApplicationTheme.System)
        {
        }

        public override void ShowPlaybackSyncDisconnected() => TextScreen.StatusBar = "";

        public override void ShowPlaybackSyncConnecting() => TextScreen.StatusBar = "playback sync: connecting";

        public override void ShowPlaybackSyncConnected() => TextScreen.StatusBar = "playback sync: connected";

        public override void ShowPlaybackSyncInSync() => TextScreen.StatusBar = "playback sync: in sync";
    }

    // The phone's app assets hold the fonts; here they are looked up among this machine's fonts, else the default typeface.
    public class SkiaFontHelperService : ISkiaFontHelperService
    {
        public SKTypeface GetSkiaTypefaceFromAssetFont(string font)
        {
            var file = Directory.Exists("/usr/share/fonts") ? Directory.EnumerateFiles("/usr/share/fonts", font, SearchOption.AllDirectories).FirstOrDefault() : null;
            return (file != null ? SKTypeface.FromFile(file) : null) ?? SKTypeface.Default;
        }
    }

    // No password manager to tell.
    public class AutofillManager : IAutofillManager
    {
        public void Commit()
        {
        }
    }
}
