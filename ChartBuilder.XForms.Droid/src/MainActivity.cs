/*
 * Hosts the whole Forms app in a single-instance launcher activity that also opens chartbuilder
 * scheme links. OnCreate initializes libraries and loads FormsApp with the Android registrations.
 * It then resolves those services, hooks crash logging, and applies portrait lock, screenshot
 * blocking and the media notification channel. The status bar service is created once, resumed on
 * every OnResume and destroyed in OnDestroy. Its time, battery, phone and Wi-Fi listeners are
 * registered on resume and released on pause, so they run only while the activity is in front.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using AndroidX.Core.App;
using ChartBuilder.Core;
using ChartBuilder.Core.Logging;
using ChartBuilder.Core.Managers;
using ChartBuilder.Core.Messages;
using ChartBuilder.Core.Services;
using ChartBuilder.XForms.Droid.BroadcastReceivers;
using ChartBuilder.XForms.Droid.Managers;
using ChartBuilder.XForms.Droid.Services;
using GalaSoft.MvvmLight.Ioc;
using Rg.Plugins.Popup;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace ChartBuilder.XForms.Droid
{
    /// <summary>
    /// The listed configuration changes are handled by the running activity instead of recreating
    /// it. SingleInstance routes link intents to the existing instance.
    /// </summary>
    [Activity(Label = "ChartBuilder", Icon = "@mipmap/ic_launcher", RoundIcon = "@mipmap/ic_launcher", 
        Theme = "@style/MainTheme.Splash", MainLauncher = true, 
        LaunchMode = LaunchMode.SingleInstance, ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.UiMode | ConfigChanges.ScreenSize)]
    [IntentFilter(new[] { Intent.ActionView }, DataScheme = "chartbuilder",
        Categories = new[] { Intent.CategoryBrowsable, Intent.CategoryDefault })]
    public class MainActivity : FormsAppCompatActivity
    {
        // Resolved in OnCreate and used later by OnResume and OnDestroy.
        private IAndroidStatusBarService _statusBarService { get; set; }
        // Keyed by intent action. The receivers are built once and reused across resume and pause
        // cycles.
        private Dictionary<string, BroadcastReceiver> _statusBarReceivers { get; } = new Dictionary<string, BroadcastReceiver>();
        private BroadcastReceiver _localeReceiver;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            // These layouts are set before base.OnCreate so the Forms activity uses them.
            TabLayoutResource = Resource.Layout.Tabbar;
            ToolbarResource = Resource.Layout.Toolbar;

            base.OnCreate(null); //null resolves white screen launch

            Popup.Init(this);

            // Forms flags must be set before Forms.Init, which enables these experimental views.
            Forms.SetFlags("CarouselView_Experimental");
            Forms.SetFlags("IndicatorView_Experimental");
            Forms.Init(this, savedInstanceState);

            InitializeNugets(savedInstanceState);
            LoadApplication(new FormsApp(new AndroidInitializer()));


            // Resolved only after LoadApplication, once FormsApp has received the initializer that
            // registers this service.
            _statusBarService = SimpleIoc.Default.GetInstance<IAndroidStatusBarService>();
            _statusBarService.Create();

            SimpleIoc.Default.GetInstance<IAppCenterManager>().Start(AppCenterServiceFlags.Analytics | AppCenterServiceFlags.Crashes, "{APP_CENTER_SECRET}");

            // These three hooks cover managed domain exceptions, unobserved task exceptions and
            // Java-side exceptions. All of them route to HandleAppCrashException.
            AppDomain.CurrentDomain.UnhandledException += CurrentDomainOnUnhandledException;
            System.Threading.Tasks.TaskScheduler.UnobservedTaskException += TaskSchedulerOnUnobservedTaskException;
            AndroidEnvironment.UnhandledExceptionRaiser += AndroidEnvironmentUnhandledExceptionRaiser;

            // The locale receiver stays registered for the activity's lifetime and is not tied to
            // pause and resume.
            _localeReceiver = new LocaleBroadcastReceiver();
            RegisterReceiver(_localeReceiver, new IntentFilter(Intent.ActionLocaleChanged));

            SimpleIoc.Default.GetInstance<INavigationDeviceManager>().ConnectToDefaultDevicesAsync();

            // Only phones are locked to portrait; other idioms keep free rotation.
            if (Device.Idiom == TargetIdiom.Phone)
            {
                RequestedOrientation = ScreenOrientation.Portrait;
            }

            // Screenshot blocking is first evaluated here and is evaluated again on every
            // AuthenticationChangedMessage.
            SetSecureFlag();

            App.Messenger.Register<AuthenticationChangedMessage>(this, HandleAuthenticationChangedMessage);

            SetupNotification();
        }

        private void SetupNotification()
        {
            // The channel ID is checked first, so the Media Controls channel is created only when
            // it does not exist yet.
            var notificationManager = NotificationManagerCompat.From(ApplicationContext);

            var channel = notificationManager.GetNotificationChannel("MediaControls");
            if (channel == null)
            {
                var notificationChannel = new NotificationChannelCompat.Builder("MediaControls", NotificationManagerCompat.ImportanceLow)
                    .SetName("Media Controls")
                    .Build();
                notificationManager.CreateNotificationChannel(notificationChannel);
            }

            // The audio controls are reset after the channel is ensured.
            SimpleIoc.Default.GetInstance<IAudioControls>().Reset();
        }

        protected override void OnResume()
        {
            base.OnResume();

            // The status bar service resumes before its receivers start delivering time and
            // battery updates.
            _statusBarService.Resume();

            RegisterStatusBarReceivers();
        }

        protected override void OnPause()
        {
            base.OnPause();

            UnregisterStatusBarReceivers();
        }

        protected override void OnDestroy()
        {
            _statusBarService.Destroy();

            AppDomain.CurrentDomain.UnhandledException -= CurrentDomainOnUnhandledException;
            System.Threading.Tasks.TaskScheduler.UnobservedTaskException -= TaskSchedulerOnUnobservedTaskException;
            AndroidEnvironment.UnhandledExceptionRaiser -= AndroidEnvironmentUnhandledExceptionRaiser;

            if (_localeReceiver != null)
            {
                UnregisterReceiver(_localeReceiver);
                _localeReceiver = null;
            }

            base.OnDestroy();
        }

        private void HandleAuthenticationChangedMessage(AuthenticationChangedMessage message)
        {
            SetSecureFlag();
        }

        private void SetSecureFlag()
        {
            // The work is marshalled to the main thread because window flags must change on the UI
            // thread, while the authentication message may arrive from elsewhere.
            Device.BeginInvokeOnMainThread(() =>
            {
                // The comparison with false means a null account clears the flag. For example,
                // with CurrentAccount null the expression is null == false, which is false, so
                // ClearFlags runs. Only a known non-internal account blocks screenshots.
                if (SimpleIoc.Default.GetInstance<ChartBuilder.Core.Interfaces.IAccountProvider>().CurrentAccount?.IsInternalUser == false)
                {
                    Window.SetFlags(WindowManagerFlags.Secure, WindowManagerFlags.Secure);
                }
                else
                {
                    Window.ClearFlags(WindowManagerFlags.Secure);
                }
            });
        }

        void RegisterStatusBarReceivers()
        {
            // The receivers are created only on the first resume. Later resumes re-register the
            // same instances that OnPause unregistered.
            if (_statusBarReceivers.Count == 0)
            {
                _statusBarReceivers.Add(Android.Content.Intent.ActionTimeTick, new TimeBroadcastReceiver());
                _statusBarReceivers.Add(Android.Content.Intent.ActionBatteryChanged, new BatteryBroadcastReceiver());
            }

            // Each receiver is registered with a filter for its own action key.
            foreach (var receiver in _statusBarReceivers)
                RegisterReceiver(receiver.Value, new IntentFilter(receiver.Key));

            Managers.PhoneStateManager.Register();
            WifiStateManager.Register();
        }

        void UnregisterStatusBarReceivers()
        {
            // This mirrors RegisterStatusBarReceivers, releasing every receiver and state manager
            // that OnResume registered.
            foreach (var receiver in _statusBarReceivers)
                UnregisterReceiver(receiver.Value);

            PhoneStateManager.Unregister();
            WifiStateManager.Unregister();
        }

        void AndroidEnvironmentUnhandledExceptionRaiser(object sender, RaiseThrowableEventArgs e)
        {
            var exception = e.Exception;

            HandleAppCrashException(exception, "Android Environment Unhandled Exception! [" + exception.Message + "]");
        }

        void CurrentDomainOnUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            var exception = e.ExceptionObject as Exception;

            HandleAppCrashException(exception, $"Current Domain Unhandled Exception! [Terminating: {e.IsTerminating}] [{exception.Message}]");
        }

        // The full exception text is logged at warning level, and the session log is then
        // persisted so the record survives the crash.
        void HandleAppCrashException(Exception ex, string message)
        {
            App.Logger().Warn(ex.ToString());
            PersistSessionLog();
        }

        void PersistSessionLog()
        {
            var sessionLog = SimpleIoc.Default.GetInstance<ChartBuilder.Core.Interfaces.ISessionLog>();
            sessionLog.PersistSessionLog();
        }

        void TaskSchedulerOnUnobservedTaskException(object sender, System.Threading.Tasks.UnobservedTaskExceptionEventArgs e)
        {
            HandleAppCrashException(e.Exception, $"Task Scheduler Unhandled Exception! [Observed: {e.Observed}]");
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Android.Content.PM.Permission[] grantResults)
        {
            // Xamarin.Essentials gets the result first, so its pending permission requests
            // complete.
            Xamarin.Essentials.Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);

            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }

        public override void OnBackPressed()
        {
            // Open popups get the back press first, and base.OnBackPressed is passed as the
            // handler for when none takes it.
            Popup.SendBackPressed(base.OnBackPressed);
        }

        void InitializeNugets(Bundle savedInstanceState)
        {
            // FFImageLoading's cached image renderer is initialized with fast renderers enabled.
            FFImageLoading.Forms.Platform.CachedImageRenderer.Init(true);
            PanCardView.Droid.CardsViewRenderer.Preserve();

            Android.Glide.Forms.Init(this, null, false);
            Xamarin.Forms.Svg.Droid.SvgImage.Init(this);
            // Xamarin.Essentials needs the activity and bundle before any permission request or
            // platform call.
            Xamarin.Essentials.Platform.Init(this, savedInstanceState);
        }

        // Returning true from OnDown keeps the detector tracking the gesture so OnDoubleTap can
        // fire, and returning true there consumes the double tap.
        private class GestureListener : GestureDetector.SimpleOnGestureListener
        {
            public override bool OnDown(MotionEvent e)
            {
                return true;
            }

            public override bool OnDoubleTap(MotionEvent e)
            {
                return true;
            }
        }
    }
}
