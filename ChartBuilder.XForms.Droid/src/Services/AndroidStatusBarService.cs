/*
 * Draws a custom status bar by inflating a layout and adding it on top of the current activity's
 * decor view, then keeps its clock, battery, Wi-Fi, cellular and playback-sync indicator current.
 * Create builds the view tree and caches the child views. The other update methods run on the main
 * thread and only change those cached views, so Create must have succeeded first. UpdateTheme
 * stores its colors in fields that later battery, charging and sync updates reuse, and a theme
 * change repaints every part at once. Window insets set the bar's height and its side padding
 * around camera cutouts, and a nested callback keeps the sync icon spinning until a stop is
 * requested.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Net.Wifi;
using Android.OS;
using Android.Text.Format;
using Android.Views;
using Android.Widget;
using AndroidX.Core.Graphics;
using AndroidX.Core.View;
using ChartBuilder.Core;
using ChartBuilder.Core.Enum;
using ChartBuilder.Core.Interfaces;
using ChartBuilder.Core.Services;
using ChartBuilder.XForms.Extensions;
using ChartBuilder.XForms.Resources;
using Java.Text;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Application = Android.App.Application;
using Class = Java.Lang.Class;
using Color = Android.Graphics.Color;
using DateFormat = Android.Text.Format.DateFormat;
using Math = System.Math;
using Object = Java.Lang.Object;
using Platform = Xamarin.Essentials.Platform;
using Rect = Android.Graphics.Rect;
using View = Android.Views.View;
using Window = Android.Widget.FrameLayout;

namespace ChartBuilder.XForms.Droid.Services
{
    /// <summary>
    /// Holds one status bar view per instance. Destroy detaches it and a later Create can rebuild
    /// it.
    /// </summary>
    public class AndroidStatusBarService : StatusBarService, IAndroidStatusBarService
    {
        private View _statusBar { get; set; }
        private View _container { get; set; }
        private TextView _dateTime { get; set; }
        private ImageView _playbackSyncIcon { get; set; }
        private AnimatedVectorDrawable _playbackSync { get; set; }
        private ImageView _wifi { get; set; }
        private ImageView _cellular { get; set; }
        private ImageView _batteryOutline { get; set; }
        private View _batteryFill { get; set; }
        private ImageView _chargingInner { get; set; }
        private ImageView _chargingOuter { get; set; }
        /// <summary>
        /// Fill color used when not charging and below 15 percent. It stays until the next battery
        /// update clears the flag.
        /// </summary>
        private Color _lowBatteryColor { get; } = new(255, 112, 67);
        /// <summary>
        /// In-sync tint for the dark theme. The light theme uses the next field.
        /// </summary>
        private Color _darkThemeGreen { get; } = new(48, 209, 88);
        private Color _lightThemeGreen { get; } = new(52, 199, 89);
        private WifiManager _wifiManager { get; set; }
        private SimpleDateFormat _timeFormatter { get; set; }
        private RotateAnimationManager _animationManager { get; set; }
        /// <summary>
        /// Last reported battery level as a fraction from 0 to 1. It starts at 0.5 so
        /// UpdateChargingColors has a value before the first battery update.
        /// </summary>
        private float _batteryPercentage { get; set; } = 0.5f;
        private Color _backgroundColor { get; set; }
        private Color _iconColor { get; set; }
        private Color _playbackSyncColor { get; set; }
        private Color _inSyncColor { get; set; }
        /// <summary>
        /// Lets UpdateTheme pick the sync tint again for a new theme. Only ShowPlaybackSyncInSync
        /// sets it true.
        /// </summary>
        private bool _playbackSyncIsInSync { get; set; } = false;
        /// <summary>
        /// Pixel height of a completely full battery fill, computed in Create from the display
        /// density.
        /// </summary>
        private float _batteryFillMaxHeightPixels { get; set; }
        /// <summary>
        /// Lets UpdateTheme keep the low-battery color when it repaints the fill.
        /// </summary>
        private bool _showLowBattery { get; set; }
        /// <summary>
        /// Device models for which OnWindowInsetsChanged applies only the height and skips the
        /// cutout padding.
        /// </summary>
        private IEnumerable<string> _modelsWithCenteredCutout { get; } = new string[] { "SM-S908U" };
        /// <summary>
        /// Wi-Fi images indexed by signal level 0 to 4. The five entries match the 0 to 4 range
        /// from AdjustLevel and the five-level legacy calculation.
        /// </summary>
        private int[] _wifiImages { get; } = { Resource.Drawable.ic_wifi_lvl_0, Resource.Drawable.ic_wifi_lvl_1, Resource.Drawable.ic_wifi_lvl_2, Resource.Drawable.ic_wifi_lvl_3, Resource.Drawable.ic_wifi_lvl_4 };
        /// <summary>
        /// Cellular images for levels 0 to 4. Index 0 is never shown because UpdateCellular hides
        /// the icon for levels of 0 or below.
        /// </summary>
        private int[] _cellularImages { get; } = { Resource.Drawable.ic_cellular_lvl_0, Resource.Drawable.ic_cellular_lvl_1, Resource.Drawable.ic_cellular_lvl_2, Resource.Drawable.ic_cellular_lvl_3, Resource.Drawable.ic_cellular_lvl_4 };

        /// <summary>
        /// Extra top padding, in density-independent units, for shared layouts. SetStatusBarHeight
        /// sets it to 0 when insets already report a top inset, otherwise to the system status bar
        /// height in dp or to the fallback of 25.
        /// </summary>
        public override float StatusBarPadding { get; protected set; }

        public AndroidStatusBarService(IPlaybackSyncService playbackSyncService)
            : base(playbackSyncService)
        {
            // Building the view here means Platform.CurrentActivity must already exist when the
            // service is constructed.
            Create();
        }

        public void Create()
        {
            // Prevents a second bar being added to the decor view. Destroy clears this field so a
            // later Create can rebuild.
            if (_statusBar != null)
            {
                return;
            }

            var layoutInflater = (LayoutInflater)Platform.CurrentActivity.GetSystemService(Class.FromType(typeof(LayoutInflater)));
            // Inflated without a parent; SetStatusBarHeight assigns its layout params later.
            _statusBar = layoutInflater.Inflate(Resource.Layout.status_bar, null, false);

            try
            {
                _wifiManager = (WifiManager)Platform.CurrentActivity.GetSystemService(Class.FromType(typeof(WifiManager)));

                // Chosen once at creation. For example, 14:05 formats as "14:05" with HH:mm and
                // "2:05" with h:mm, which has no AM/PM marker.
                if (DateFormat.Is24HourFormat(Platform.CurrentActivity))
                {
                    _timeFormatter = new SimpleDateFormat("HH:mm");
                }
                else
                {
                    _timeFormatter = new SimpleDateFormat("h:mm");
                }

                // Insets arrive through OnWindowInsetsChanged, which sets the height and cutout
                // padding after the view is attached.
                ViewCompat.SetOnApplyWindowInsetsListener(_statusBar, new WindowInsetsListener(OnWindowInsetsChanged));

                _container = _statusBar.FindViewById(Resource.Id.container);
                _dateTime = (TextView)_statusBar.FindViewById(Resource.Id.date_time);

                _playbackSyncIcon = (ImageView)_statusBar.FindViewById(Resource.Id.playback_sync_icon);
                // The same drawable instance is tinted by this class and animated by
                // RotateAnimationManager.
                _playbackSync = _playbackSyncIcon.Drawable as AnimatedVectorDrawable;

                _wifi = (ImageView)_statusBar.FindViewById(Resource.Id.wifi);
                _cellular = (ImageView)_statusBar.FindViewById(Resource.Id.cellular);
                _batteryOutline = (ImageView)_statusBar.FindViewById(Resource.Id.battery);
                _batteryFill = _statusBar.FindViewById(Resource.Id.battery_fill);
                _chargingInner = _statusBar.FindViewById<ImageView>(Resource.Id.charging_inner);
                _chargingOuter = _statusBar.FindViewById<ImageView>(Resource.Id.charging_outer);

                // Both signal icons start hidden and appear only once UpdateWifi or UpdateCellular
                // reports a usable level.
                _cellular.Visibility = ViewStates.Gone;
                _wifi.Visibility = ViewStates.Gone;

                // Default battery.height is 11: @integer/flipper_battery_height.
                _batteryFillMaxHeightPixels = 11 * (float)DeviceDisplay.MainDisplayInfo.Density;

                // Rotation starts at once, but the icon is hidden below, so it runs unseen until a
                // sync state shows the icon.
                _animationManager = new RotateAnimationManager(_playbackSyncIcon);
                _animationManager.Start();

                // The decor view is treated as a FrameLayout, so the bar becomes a child drawn
                // over the activity content at the top.
                var decorView = (Window)Platform.CurrentActivity.Window.DecorView;
                decorView.AddView(_statusBar);

                // These steps need the views cached and attached first, because the theme colors
                // them and the height sets their layout params.
                UpdatePlaybackSyncVisibility(isHidden: true);
                UpdateTheme();
                SetStatusBarHeight();
            }
            catch (Exception e)
            {
                // Any setup failure hides the whole bar rather than leaving it partly built;
                // fields after the failing step stay null.
                App.Logger().Error(e, $"Failed to initialize {nameof(AndroidStatusBarService)}. Hiding status bar!");
                _statusBar.Visibility = ViewStates.Gone;
            }
        }

        /// <summary>
        /// Hides Wi-Fi until the next UpdateWifi call and refreshes the clock, which changes only
        /// when UpdateTime is called.
        /// </summary>
        public void Resume()
        {
            _wifi.Visibility = ViewStates.Gone;
            UpdateTime();
        }

        /// <summary>
        /// Detaches the bar and clears the field so Create will rebuild it. Until then the cached
        /// child views still point at the removed tree.
        /// </summary>
        public void Destroy()
        {
            var decorView = (Window)Platform.CurrentActivity.Window.DecorView;
            decorView.RemoveView(_statusBar);
            _statusBar = null;
        }

        /// <summary>
        /// Hides only the inner container, so the bar's background and height stay in place.
        /// </summary>
        public override void HideStatusBar()
        {
            _container.Visibility = ViewStates.Gone;
        }

        public override void ShowStatusBar()
        {
            _container.Visibility = ViewStates.Visible;
        }

        /// <summary>
        /// Auto follows the system theme through AppInfo.RequestedTheme; Light and Dark force one.
        /// </summary>
        public override void UpdateTheme(ApplicationTheme theme = ApplicationTheme.Auto)
        {
            try
            {
                // Every switch branch calls one of the local functions below, so this is assigned
                // before the background lookup reads it.
                ResourceDictionary themeDictionary;

                void SetDarkTheme()
                {
                    _iconColor = Color.White;
                    _inSyncColor = _darkThemeGreen;
                    themeDictionary = new DarkTheme();
                }

                void SetLightTheme()
                {
                    _iconColor = new Color(102, 102, 102);
                    _inSyncColor = _lightThemeGreen;
                    themeDictionary = new LightTheme();
                }

                switch (theme)
                {
                    case ApplicationTheme.Light:
                        SetLightTheme();
                        break;
                    case ApplicationTheme.Dark:
                        SetDarkTheme();
                        break;
                    default:
                        if (AppInfo.RequestedTheme == AppTheme.Dark)
                        {
                            SetDarkTheme();
                        }
                        else
                        {
                            SetLightTheme();
                        }
                        break;
                }

                // Keeps the in-sync tint if the last sync state was in sync; otherwise the new
                // icon color is used.
                _playbackSyncColor = _playbackSyncIsInSync ? _inSyncColor : _iconColor;

                // The background comes from the Xamarin.Forms theme dictionary, so
                // "BackgroundColor" must be a ColorReference in both DarkTheme and LightTheme.
                _backgroundColor = ((ColorReference)themeDictionary["BackgroundColor"]).Color.ToAndroid();
                _statusBar.SetBackgroundColor(_backgroundColor);
                _dateTime.SetTextColor(_iconColor);
                _playbackSync.SetTint((int)_playbackSyncColor);
                _wifi.SetColorFilter(_iconColor);
                _cellular.SetColorFilter(_iconColor);
                _batteryOutline.SetColorFilter(_iconColor);
                // Keeps the low-battery color across theme changes.
                _batteryFill.SetBackgroundColor(_showLowBattery ? _lowBatteryColor : _iconColor);
                // Recomputed because both charging layers use the theme's icon and background
                // colors.
                UpdateChargingColors();
            }
            catch (NullReferenceException e)
            {
                // Only null references are caught, for example when Create failed before caching a
                // view. Other exceptions reach the caller.
                App.Logger().Error(e, "Error updating status bar theme");
            }
        }

        public void UpdateTime()
        {
            // Posted to the main thread because it changes a view's text.
            Device.BeginInvokeOnMainThread(() =>
            {
                var dateTimeStr = _timeFormatter.Format(Java.Util.Calendar.Instance.Time);
                _dateTime.Text = dateTimeStr;
            });
        }

        /// <summary>
        /// percentage is a fraction from 0 to 1, as the height scaling and the 0.15 and 0.5
        /// thresholds show.
        /// </summary>
        public void UpdateBattery(float percentage, bool charging)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                _batteryPercentage = percentage;
                // Adding 0.5 before truncation rounds to the nearest pixel. At density 2.75 the
                // maximum is 30.25 px, so 0.4 gives 12.1 + 0.5 = 12.6, which truncates to 12.
                var fillHeightPixels = _batteryFillMaxHeightPixels * percentage + 0.5f;
                var oldLp = (FrameLayout.LayoutParams)_batteryFill.LayoutParameters;
                // Width, gravity and margins are copied from the old params so only the height
                // changes. Assigning new params makes the view lay out again.
                var newLp = new FrameLayout.LayoutParams(oldLp.Width, (int)fillHeightPixels, oldLp.Gravity);
                newLp.SetMargins(oldLp.LeftMargin, oldLp.TopMargin, oldLp.RightMargin, oldLp.BottomMargin);
                _batteryFill.LayoutParameters = newLp;

                // While charging, the fill always uses the icon color, even below 15 percent.
                if (charging)
                {
                    // Uses the fraction stored above to pick which charging layer contrasts.
                    UpdateChargingColors();
                    _chargingInner.Visibility = ViewStates.Visible;
                    _chargingOuter.Visibility = ViewStates.Visible;
                    _showLowBattery = false;
                    _batteryFill.SetBackgroundColor(_iconColor);
                }
                else
                {
                    _chargingInner.Visibility = ViewStates.Gone;
                    _chargingOuter.Visibility = ViewStates.Gone;

                    // Below 0.15 the fill takes the warning color. For example, 0.14 warns and
                    // 0.15 does not.
                    if (percentage < 0.15)
                    {
                        _showLowBattery = true;
                        _batteryFill.SetBackgroundColor(_lowBatteryColor);
                    }
                    else
                    {
                        _showLowBattery = false;
                        _batteryFill.SetBackgroundColor(_iconColor);
                    }
                }
            });
        }

        /// <summary>
        /// Swaps the colors of the two charging layers at the half mark. Above 0.5 the inner layer
        /// gets the background color and the outer layer gets the icon color. At 0.5 or below the
        /// two colors swap.
        /// </summary>
        private void UpdateChargingColors()
        {
            if (_batteryPercentage > 0.5)
            {
                _chargingInner.SetColorFilter(_backgroundColor);
                _chargingOuter.SetColorFilter(_iconColor);
            }
            else
            {
                _chargingInner.SetColorFilter(_iconColor);
                _chargingOuter.SetColorFilter(_backgroundColor);
            }
        }

        /// <summary>
        /// Parameterless form. On API level 31 and later it only hides the icon; on earlier levels
        /// it reads the connection from the Wi-Fi manager.
        /// </summary>
        public void UpdateWifi()
        {
            UpdateWifi(null);
        }

        public void UpdateWifi(WifiInfo wifiInfo)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                if (wifiInfo == null)
                {
                    // From API level 31, a missing WifiInfo hides the icon instead of reading
                    // ConnectionInfo.
                    if (Build.VERSION.SdkInt >= BuildVersionCodes.S)
                    {
                        _wifi.Visibility = ViewStates.Gone;
                        return;
                    }

                    wifiInfo = _wifiManager.ConnectionInfo;
                }

                // Readings below -100 dBm hide the icon; exactly -100 still draws a level.
                if (wifiInfo.Rssi < -100)
                {
                    _wifi.Visibility = ViewStates.Gone;
                    return;
                }

                int level;
                // From API level 30 the manager computes a level on its own scale, which
                // AdjustLevel maps onto 0 to 4. Older versions ask directly for five levels, 0 to
                // 4.
                if (Build.VERSION.SdkInt >= BuildVersionCodes.R)
                {
                    level = _wifiManager.CalculateSignalLevel(wifiInfo.Rssi);
                    level = AdjustLevel(level, _wifiManager.MaxSignalLevel);
                }
                else
                {
                    level = WifiManager.CalculateSignalLevel(wifiInfo.Rssi, 5);
                }

                // Clamping keeps the index within the five images, whatever the level calculation
                // returns.
                var index = Math.Clamp(level, 0, _wifiImages.Length - 1);
                _wifi.SetImageResource(_wifiImages[index]);
                _wifi.Visibility = ViewStates.Visible;
            });
        }

        /// <summary>
        /// Zero or negative levels hide the icon, and values above 4 clamp to 4.
        /// </summary>
        public void UpdateCellular(int level)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                if (level <= 0)
                {
                    _cellular.Visibility = ViewStates.Gone;
                    return;
                }

                level = Math.Clamp(level, 0, _cellularImages.Length - 1);
                _cellular.SetImageResource(_cellularImages[level]);
                _cellular.Visibility = ViewStates.Visible;
            });
        }

        /// <summary>
        /// Rescales a level from 0..maximum onto 0..4, rounding halves away from zero. For example,
        /// level 2 of maximum 3 gives 2.67, which becomes 3, and level 1 of maximum 6 gives 0.67,
        /// which becomes 1.
        /// </summary>
        private int AdjustLevel(int level, int maximum)
        {
            if (maximum == 4)
            {
                return level;
            }

            return Math.Clamp((int)MathF.Round(level / (float)maximum * 4, MidpointRounding.AwayFromZero), 0, 4);
        }

        /// <summary>
        /// Hides the icon and clears the in-sync flag; the rotation is neither started nor stopped
        /// here.
        /// </summary>
        public override void ShowPlaybackSyncDisconnected()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                _playbackSyncIsInSync = false;
                UpdatePlaybackSyncVisibility(isHidden: true);
            });
        }

        /// <summary>
        /// Connecting spins the icon in the plain icon color.
        /// </summary>
        public override void ShowPlaybackSyncConnecting()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                _playbackSyncIsInSync = false;
                _animationManager.Start();
                UpdatePlaybackSyncIconColor(_iconColor);
                UpdatePlaybackSyncVisibility(isHidden: false);
            });
        }

        /// <summary>
        /// Connected lets the current rotation cycle finish and then shows a still icon in the icon
        /// color.
        /// </summary>
        public override void ShowPlaybackSyncConnected()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                _playbackSyncIsInSync = false;
                _animationManager.Stop();
                UpdatePlaybackSyncIconColor(_iconColor);
                UpdatePlaybackSyncVisibility(isHidden: false);
            });
        }

        /// <summary>
        /// Only this state sets the flag that makes UpdateTheme keep the in-sync tint.
        /// </summary>
        public override void ShowPlaybackSyncInSync()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                _playbackSyncIsInSync = true;
                _animationManager.Stop();
                UpdatePlaybackSyncIconColor(_inSyncColor);
                UpdatePlaybackSyncVisibility(isHidden: false);
            });
        }

        /// <summary>
        /// Stores the color as well as applying it, so the field always matches the drawable's
        /// current tint.
        /// </summary>
        private void UpdatePlaybackSyncIconColor(Color color)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                _playbackSyncColor = color;
                _playbackSync.SetTint((int)_playbackSyncColor);
            });
        }

        /// <summary>
        /// Runs on the caller's thread; every caller here is either in Create or inside a
        /// main-thread callback.
        /// </summary>
        private void UpdatePlaybackSyncVisibility(bool isHidden)
        {
            _playbackSyncIcon.Visibility = isHidden ? ViewStates.Gone : ViewStates.Visible;
        }

        /// <summary>
        /// Sets the height from the insets first, then pads the bar sideways so its content clears
        /// cutouts in the top corners.
        /// </summary>
        private void OnWindowInsetsChanged(WindowInsetsCompat insets)
        {
            SetStatusBarHeight(insets);

            // Check display cutout positions to verify we are not adding insets inside camera cutouts
            var cutoutRects = insets.DisplayCutout?.BoundingRects;
            // Without cutout data, or on a listed model, only the height is applied.
            if (cutoutRects == null || _modelsWithCenteredCutout.Contains(DeviceInfo.Model))
            {
                return;
            }

            // Screen size in pixels, the same units as the cutout rectangles.
            var screenWidth = DeviceDisplay.MainDisplayInfo.Width;
            var screenHeight = DeviceDisplay.MainDisplayInfo.Height;

            // A cutout counts as on top when it ends above the vertical middle. It counts as right
            // or left only when it lies wholly on that side of the horizontal middle, so a cutout
            // spanning the centre adds no padding.
            bool IsOnTop(Rect cutout)
            {
                return cutout.Bottom < (screenHeight / 2);
            }

            bool IsOnRight(Rect cutout)
            {
                return cutout.Left > (screenWidth / 2);
            }

            bool IsOnLeft(Rect cutout)
            {
                return cutout.Right < (screenWidth / 2);
            }

            foreach (var cutout in insets.DisplayCutout.BoundingRects)
            {
                if (IsOnTop(cutout))
                {
                    if (IsOnRight(cutout))
                    {
                        // Right padding is the distance from the cutout's left edge to the screen
                        // edge. For example, on a 1080 px screen a cutout starting at 950 gives
                        // 130 px.
                        var paddingRight = (int)screenWidth - cutout.Left;
                        _statusBar.SetPadding(
                            _statusBar.PaddingLeft,
                            _statusBar.PaddingTop,
                            paddingRight,
                            _statusBar.PaddingBottom);
                    }
                    else if (IsOnLeft(cutout))
                    {
                        // Left padding equals the cutout's right edge, so content starts past it.
                        // Each case sets only its own side and keeps the other paddings.
                        _statusBar.SetPadding(
                            cutout.Right,
                            _statusBar.PaddingTop,
                            _statusBar.PaddingRight,
                            _statusBar.PaddingBottom);
                    }
                }
            }
        }

        /// <summary>
        /// Picks the bar height in pixels and the StatusBarPadding reported to shared layouts.
        /// Create calls it without insets, and the insets listener calls it again with insets.
        /// </summary>
        private void SetStatusBarHeight(WindowInsetsCompat insets = null)
        {
            // Fallback used when neither insets nor the system dimension is available. In that
            // case it is both the height in pixels and the padding in dp.
            var height = 25; // Default status bar height

            // The top inset covers both the system bars and the display cutout, so a cutout taller
            // than the status bar sets the height.
            var paddingInsets = insets?.GetInsets(WindowInsetsCompat.Type.DisplayCutout() | WindowInsetsCompat.Type.SystemBars());
            var statusBarPadding = paddingInsets?.Top ?? 0;
            // A positive top inset becomes the bar height, and shared layouts get no extra
            // padding.
            if (statusBarPadding > 0)
            {
                height = statusBarPadding;
                StatusBarPadding = 0;
            }
            else
            {
                // get the status bar height for this device
                var internalId = _statusBar.Resources.GetIdentifier("status_bar_height", "dimen", "android");
                if (internalId > 0)
                {
                    height = _statusBar.Resources.GetDimensionPixelSize(internalId);
                    // Dividing pixels by density gives dp. For example, 63 px at density 2.625 is
                    // 24 dp.
                    StatusBarPadding = (int)(height / DeviceDisplay.MainDisplayInfo.Density);
                }
                else
                {
                    StatusBarPadding = height;
                }
            }

            // -1 is MATCH_PARENT, so the bar spans the full width at the chosen height.
            _statusBar.LayoutParameters = new FrameLayout.LayoutParams(-1, height);
        }

        /// <summary>
        /// Keeps the sync drawable looping. Each time it ends, OnAnimationEnd starts it again
        /// unless Stop was called, so a stop takes effect only at the end of the current cycle.
        /// </summary>
        private class RotateAnimationManager : Animatable2AnimationCallback
        {
            private View _view { get; }
            private AnimatedVectorDrawable _animation { get; }
            /// <summary>
            /// True from Start until the cycle that ends after a Stop. It stops Start from queueing
            /// a second start while the drawable is running.
            /// </summary>
            private bool _isAnimating { get; set; } = false;
            private bool _stopRequested { get; set; } = false;

            public RotateAnimationManager(ImageView image)
            {
                _view = image;
                _animation = image.Drawable as AnimatedVectorDrawable;
                // Registering this object makes the drawable call OnAnimationEnd after each cycle.
                _animation.RegisterAnimationCallback(this);
            }

            public override void OnAnimationEnd(Drawable drawable)
            {
                if (_stopRequested)
                {
                    _isAnimating = false;
                    _stopRequested = false;
                    return;
                }

                void StartAnimation()
                {
                    _animation.Start();
                }

                // The restart is posted to the view's message queue rather than called inside the
                // end callback.
                _view.Post(StartAnimation);
            }

            public void Start()
            {
                if (!_isAnimating)
                {
                    _isAnimating = true;
                    _stopRequested = false;

                    void StartAnimation()
                    {
                        _animation.Start();
                    }

                    _view.Post(StartAnimation);
                }
            }

            public void Stop()
            {
                // Only sets the flag. The running cycle finishes, and OnAnimationEnd then clears
                // both flags.
                _stopRequested = true;
            }
        }

        /// <summary>
        /// Adapts a managed delegate to the Java insets listener; deriving from Java.Lang.Object
        /// lets the managed class implement the Java interface.
        /// </summary>
        private class WindowInsetsListener : Object, IOnApplyWindowInsetsListener
        {
            public Action<WindowInsetsCompat> OnChanged { get; }

            public WindowInsetsListener(Action<WindowInsetsCompat> onChanged)
            {
                OnChanged = onChanged;
            }

            public WindowInsetsCompat OnApplyWindowInsets(View v, WindowInsetsCompat insets)
            {
                OnChanged(insets);

                // Returns the insets unchanged, so they are passed on rather than consumed.
                return insets;
            }
        }
    }
}
