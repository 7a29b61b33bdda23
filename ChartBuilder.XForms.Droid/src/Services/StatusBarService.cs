/*
 * Hides and shows the current activity's status bar by toggling the Fullscreen window flag, and
 * colours the status bar from the app theme. HideStatusBar saves the window flags and
 * ShowStatusBar writes them back, so Show should follow Hide. UpdateToTheme queues its work on the
 * main thread, and on its first call it also forces non-fullscreen mode. Every window lookup goes
 * through GetCurrentActivityWindow, which also adjusts the flags the status bar colour depends on.
 */
using Android.Views;
using Android.OS;
using Android.Content;
using Android.Graphics;
using Xamarin.Forms;
using Application = Android.App.Application;
using Activity = Android.App.Activity;
using Context = Android.Content.Context;
using App = ChartBuilder.Core.App;
using Plugin.CurrentActivity;
using ChartBuilder.Core.Services;
using ChartBuilder.Core.Themes;
using Color = ChartBuilder.Core.Color;

namespace ChartBuilder.XForms.Droid.Services
{
    public class StatusBarService : IStatusBarService
    {
        /// <summary>
        /// These are the flags captured at the last HideStatusBar. ShowStatusBar replaces the whole
        /// set with them, so flag changes made between the two calls are lost.
        /// </summary>
        WindowManagerFlags _originalFlags;

        public void HideStatusBar()
        {
            var window = GetCurrentActivityWindow();
            WindowManagerLayoutParams attrs = window.Attributes;
            _originalFlags = attrs.Flags;
            attrs.Flags |= WindowManagerFlags.Fullscreen;
            window.Attributes = attrs;
        }
        public void ShowStatusBar()
        {
            var window = GetCurrentActivityWindow();
            WindowManagerLayoutParams attrs = window.Attributes;
            attrs.Flags = _originalFlags;
            window.Attributes = attrs;
        }

        /// <summary>
        /// This is static, so the one-time fullscreen reset runs once per process, across all
        /// instances.
        /// </summary>
        static bool _initialized;
        public void UpdateToTheme()
        {
            Device.BeginInvokeOnMainThread(() =>
            {            
                UpdateToAppTheme();

                if (_initialized == false)
                {
                    _initialized = true;
                    var activity = CrossCurrentActivity.Current.Activity;
                    activity.Window.AddFlags(WindowManagerFlags.ForceNotFullscreen);
                    activity.Window.ClearFlags(WindowManagerFlags.Fullscreen);
                }
            });
        }
        
        void UpdateToAppTheme()
        {
            // Colour and icon handling run only on API 23 and above. Older devices keep their
            // status bar unchanged.
            if ((int) Build.VERSION.SdkInt >= 23)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    var window = GetCurrentActivityWindow();
                    var color = App.CurrentTheme.BackgroundColor;
                    // Only R, G and B are passed, so the Android colour is fully opaque.
                    var droidColor = new Android.Graphics.Color((int)color.R, (int)color.G, (int)color.B);
                    window.SetStatusBarColor(droidColor);

                    if ((int) Build.VERSION.SdkInt >= 10000)
                    {
                        window.SetDecorFitsSystemWindows(false);
                        if (window.InsetsController != null)
                        {
                            // A dark theme passes 0, which clears the light-status-bar bit and
                            // gives light icons. Other themes set it and get dark icons. The mask
                            // argument limits the change to that one bit.
                            var mode = App.CurrentTheme is DarkTheme ? 0 : WindowInsetsController.AppearanceLightStatusBars;
                            window.InsetsController.Show(WindowInsets.Type.SystemBars());
                            window.InsetsController.SetSystemBarsAppearance((int)mode, (int)WindowInsetsController.AppearanceLightStatusBars);
                        }
                    }
                    else
                    {
                        // This makes the same choice through the older visibility flags. The cast
                        // is needed because the property is typed as StatusBarVisibility.
                        var mode = App.CurrentTheme is DarkTheme ? StatusBarVisibility.Visible : (StatusBarVisibility)SystemUiFlags.LightStatusBar;
                        window.DecorView.SystemUiVisibility = mode;
                    }
                });
            }
        }

        Window GetCurrentActivityWindow()
        {
            var window = CrossCurrentActivity.Current.Activity.Window;
            // The status bar colour set later shows only when TranslucentStatus is cleared and
            // DrawsSystemBarBackgrounds is set.
            window.ClearFlags(WindowManagerFlags.TranslucentStatus);
            window.AddFlags(WindowManagerFlags.DrawsSystemBarBackgrounds);
            return window;
        }
    }
}
