/*
 * Maps the Android implementations of shared service interfaces into the MVVM Light default
 * container, then adds the shared core registrations. MainActivity passes an instance to FormsApp.
 * It then resolves IAndroidStatusBarService, IAudioControls and other services from the same
 * container, so these registrations must exist before those lookups. Because SimpleIoc builds each
 * type when it is first requested, registration order here does not decide construction order.
 */
using ChartBuilder.Core;
using ChartBuilder.Core.API;
using ChartBuilder.Core.Interfaces;
using ChartBuilder.Core.Managers;
using ChartBuilder.Core.Services;
using ChartBuilder.XForms.Droid.API;
using ChartBuilder.XForms.Droid.Audio;
using ChartBuilder.XForms.Droid.Managers;
using ChartBuilder.XForms.Droid.Services;
using ChartBuilder.XForms.Droid.Utility;
using ChartBuilder.XForms.Services;
using GalaSoft.MvvmLight.Ioc;

namespace ChartBuilder.XForms.Droid
{
    public class AndroidInitializer : IPlatformInitializer
    {
        #region IPlatformInitializer implementation

        /// <summary>
        /// Each Register call maps an interface to a concrete class. SimpleIoc creates that class
        /// on the first GetInstance and returns the same cached instance afterwards.
        /// </summary>
        public void Init()
        {
            // Register platform services 
            SimpleIoc.Default.Register<IPlatform, PlatformHelper>();
            SimpleIoc.Default.Register<IEnvironmentService, EnvironmentService>();
            SimpleIoc.Default.Register<IFriendlyDeviceModelNameService, FriendlyDeviceModelNameService>();
            SimpleIoc.Default.Register<IDevice, Device>();
            SimpleIoc.Default.Register<IAccountStorageService, SecureAccountStorageService>();
            SimpleIoc.Default.Register<ISystemInfoProvider, SystemInfoProvider>();
            SimpleIoc.Default.Register<IUpgradeService, UpgradeService>();
            SimpleIoc.Default.Register<ILocale, LocaleUtility>();

            // The AirTurn and MIDI device managers are registered here alongside the other
            // services, so they can be resolved like any of them.
            SimpleIoc.Default.Register<IAirTurnDeviceManager, AirTurnDeviceManager>();
            SimpleIoc.Default.Register<IMidiDeviceManager, MidiDeviceManager>();

            SimpleIoc.Default.Register<IFileManager, FileManager>();
            SimpleIoc.Default.Register<IBillingReceiptVerificationService, GoogleBillingReceiptVerificationService>();
            SimpleIoc.Default.Register<IChartBuilderBillingProductInfoProvider, ChartBuilderBillingProductInfoProvider>();
            SimpleIoc.Default.Register<IAppSettings, AppSettings>();
            SimpleIoc.Default.Register<IAndroidResourceProvider, AndroidResourceProvider>();
            SimpleIoc.Default.Register<IUserNotifier, AndroidUserNotifier>();
            SimpleIoc.Default.Register<ISkiaFontHelperService, SkiaFontHelperService>();
            SimpleIoc.Default.Register<INetworkAccessPermissionsService, NetworkAccessPermissionsService>();
            SimpleIoc.Default.Register<IHttpMessagePipelineFactory, HttpMessagePipelineFactory>();
            SimpleIoc.Default.Register<IKeyboardService, KeyboardService>();
            SimpleIoc.Default.Register<IAudioPlayer, AudioPlayer>();
            SimpleIoc.Default.Register<IAudioControls, AudioControls>();
            SimpleIoc.Default.Register<IRehearsalMixFileService, RehearsalMixFileService>();
            SimpleIoc.Default.Register<IAutofillManager, AndroidAutofillManager>();
            SimpleIoc.Default.Register<IPdfProcessorService, PdfProcessorService>();

            // The guard skips the factory registrations below if this class is already registered,
            // so a repeated Init does not register them twice.
            if (!SimpleIoc.Default.IsRegistered<AndroidStatusBarService>())
            {
                SimpleIoc.Default.Register<AndroidStatusBarService>();
                // Both interfaces resolve through factories to the one cached
                // AndroidStatusBarService, so state set through either interface is shared.
                SimpleIoc.Default.Register<IStatusBarService>(() => SimpleIoc.Default.GetInstance<AndroidStatusBarService>());
                SimpleIoc.Default.Register<IAndroidStatusBarService>(() => SimpleIoc.Default.GetInstance<AndroidStatusBarService>());
            }

            // The core registrations run after every platform mapping above is in place.
            CoreServicesLocator.RegisterServices();
        }

        #endregion
    }
}
