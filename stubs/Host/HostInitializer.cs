// Stand-in for the Android head's AndroidInitializer (ChartBuilder.XForms.Droid): registers this machine's platform services, then the core ones.
using System.Linq;
using ChartBuilder.Core;
using ChartBuilder.Core.API;
using ChartBuilder.Core.Interfaces;
using ChartBuilder.Core.Managers;
using ChartBuilder.Core.Services;
using ChartBuilder.XForms;
using ChartBuilder.XForms.Services;
using GalaSoft.MvvmLight.Ioc;

namespace ChartBuilder.Host
{
    public class HostInitializer : IPlatformInitializer
    {
        public void Init()
        {
            SimpleIoc.Default.Register<IPlatform, PlatformHelper>();
            SimpleIoc.Default.Register<IEnvironmentService, EnvironmentService>();
            SimpleIoc.Default.Register<IFriendlyDeviceModelNameService, FriendlyDeviceModelNameService>();
            SimpleIoc.Default.Register<IDevice, HostDevice>();
            SimpleIoc.Default.Register<IAccountStorageService, SecureAccountStorageService>();
            SimpleIoc.Default.Register<ISystemInfoProvider, SystemInfoProvider>();
            SimpleIoc.Default.Register<IUpgradeService, UpgradeService>();
            SimpleIoc.Default.Register<ILocale, LocaleUtility>();
            SimpleIoc.Default.Register<IAirTurnDeviceManager, AirTurnDeviceManager>();
            SimpleIoc.Default.Register<IMidiDeviceManager, MidiDeviceManager>();
            SimpleIoc.Default.Register<IFileManager, FileManager>();
            SimpleIoc.Default.Register<IBillingReceiptVerificationService, BillingReceiptVerificationService>();
            SimpleIoc.Default.Register<IChartBuilderBillingProductInfoProvider, ChartBuilderBillingProductInfoProvider>();
            SimpleIoc.Default.Register<IAppSettings, AppSettings>();
            SimpleIoc.Default.Register<IUserNotifier, UserNotifier>();
            SimpleIoc.Default.Register<ISkiaFontHelperService, SkiaFontHelperService>();
            SimpleIoc.Default.Register<INetworkAccessPermissionsService, NetworkAccessPermissionsService>();
            SimpleIoc.Default.Register<IHttpMessagePipelineFactory, HttpMessagePipelineFactory>();
            SimpleIoc.Default.Register<IKeyboardService, KeyboardService>();
            SimpleIoc.Default.Register<IAudioPlayer, AudioPlayer>();
            SimpleIoc.Default.Register<IAudioControls, AudioControls>();
            SimpleIoc.Default.Register<IRehearsalMixFileService, RehearsalMixFileService>();
            SimpleIoc.Default.Register<IAutofillManager, AutofillManager>();
            SimpleIoc.Default.Register<IPdfProcessorService, PdfProcessorService>();
            SimpleIoc.Default.Register<IStatusBarService, HostStatusBarService>();

            CoreServicesLocator.RegisterServices();

            // The device log (logcat on the phone) is standard error here: standard output is the screen.
            SimpleIoc.Default.GetInstance<ILogManager>();
            foreach (var console in NLog.LogManager.Configuration.AllTargets.OfType<NLog.Targets.ConsoleTarget>())
                console.Error = true;
            NLog.LogManager.ReconfigExistingLoggers();
        }
    }
}
