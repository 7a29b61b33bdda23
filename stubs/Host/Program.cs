// The start of the app on this machine, as ChartBuilder.XForms.Droid's MainActivity does it on Android.
using System;
using System.Threading.Tasks;
using ChartBuilder.Core;
using ChartBuilder.Core.Interfaces;
using ChartBuilder.Core.Logging;
using ChartBuilder.Core.Managers;
using ChartBuilder.Core.Services;
using ChartBuilder.XForms;
using ChartBuilder.XForms.Messages;
using GalaSoft.MvvmLight.Ioc;

namespace ChartBuilder.Host
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            HostPlatform.Init();
            HostPlatform.Loop.Busy = () => HttpMessagePipelineFactory.Pending;
            var app = new FormsApp(new HostInitializer());
            var screen = new TextScreen(app);
            screen.TabReselected += section =>
            {
                if (section.Route == "browse") App.Messenger.Send(new ResetBrowsePageMessage());
            };
            app.SendStart();
            app.SendResume();
            // a chartbuilder:// link the app is opened with, as Forms hands on the data of Android's ACTION_VIEW intent
            if (args.Length > 0)
                app.SendOnAppLinkRequestReceived(new Uri(args[0]));

            SimpleIoc.Default.GetInstance<IAppCenterManager>().Start(AppCenterServiceFlags.Analytics | AppCenterServiceFlags.CrashReporting, "{APP_CENTER_SECRET}");
            AppDomain.CurrentDomain.UnhandledException += (sender, e) => HandleAppCrashException(e.ExceptionObject as Exception);
            TaskScheduler.UnobservedTaskException += (sender, e) => HandleAppCrashException(e.Exception);
            SimpleIoc.Default.GetInstance<INavigationDeviceManager>().ConnectToDefaultDevicesAsync();
            SimpleIoc.Default.GetInstance<IAudioControls>().Reset();

            // The first screen shows once the app's start (OnStart) is through, as the splash screen would.
            HostPlatform.Loop.RunUntil(Task.Run(async () =>
            {
                while (!FormsApp.IsInitialized)
                    await Task.Delay(50);
            }), TimeSpan.FromSeconds(15));
            screen.Run();
        }

        private static void HandleAppCrashException(Exception ex)
        {
            App.Logger().Warn(ex.ToString());
            SimpleIoc.Default.GetInstance<ISessionLog>().PersistSessionLog();
        }
    }
}
