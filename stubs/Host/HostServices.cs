// Stand-ins for the Android head's device services (ChartBuilder.XForms.Droid): this machine as a phone, with its data folder and culture, and no app store, pedals or MIDI ports.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading.Tasks;
using ChartBuilder.Core;
using ChartBuilder.Core.Domain;
using ChartBuilder.Core.Enum;
using ChartBuilder.Core.Interfaces;
using ChartBuilder.Core.LogicResults;
using ChartBuilder.Core.Managers;
using ChartBuilder.Core.Services;
using ChartBuilder.Core.Utility;
using GalaSoft.MvvmLight.Ioc;
using Xamarin.Essentials;
using DeviceIdiom = ChartBuilder.Core.Enum.DeviceIdiom;

namespace ChartBuilder.Host
{
    public class PlatformHelper : IPlatform
    {
        public ChartBuilder.Core.Enum.Platform DevicePlatform => ChartBuilder.Core.Enum.Platform.Android;

        public void DoEvents(float durationInSeconds = 0.001F) => throw new InvalidOperationException("not to be called from android");

        public void RunTask(Action action) => Task.Run(action);
    }

    public class EnvironmentService : IEnvironmentService
    {
        private const string DeviceIDKey = "HostDeviceID";

        // Kept in the data folder, so it outlives a run as the device's ID does.
        public string GetDeviceID()
        {
            var id = Preferences.Get(DeviceIDKey, string.Empty);
            if (string.IsNullOrEmpty(id))
                Preferences.Set(DeviceIDKey, id = Guid.NewGuid().ToString("N"));
            return id;
        }

        public string GetLocalFolderPath() => FileSystem.AppDataDirectory;

        public ApplicationTheme GetOperatingSystemTheme() => ApplicationTheme.Light;

        // The Android head's assets (ChartBuilder.XForms.Droid/Assets, file:///android_asset/ there), copied beside the program.
        public string GetResourceFolderPath() => new Uri(Path.Combine(AppContext.BaseDirectory, "Assets") + Path.DirectorySeparatorChar).AbsoluteUri;
    }

    public class FriendlyDeviceModelNameService : IFriendlyDeviceModelNameService
    {
        public string ToFriendlyName(string modelName) => modelName;
    }

    public class HostDevice : IDevice
    {
        public DeviceIdiom Idiom => Xamarin.Forms.Device.Idiom == Xamarin.Forms.TargetIdiom.Tablet ? DeviceIdiom.Tablet : DeviceIdiom.Phone;

        public Size ScreenDimensions => new Size((float)DeviceDisplay.MainDisplayInfo.Width, (float)DeviceDisplay.MainDisplayInfo.Height);

        public IClipboard Clipboard => SimpleIoc.Default.GetInstance<IClipboard>();

        public DeviceOrientation Orientation => DeviceOrientation.Portrait;

        public bool SupportsBlurEffects => true;

        // Not installed from a store.
        public bool IsRunningInProduction => false;

        public bool IsiOS => false;

        public bool IsAndroid => true;

        public void BeginInvokeOnMainThread(Action action) => Xamarin.Forms.Device.BeginInvokeOnMainThread(action);
    }

    public class SystemInfoProvider : ISystemInfoProvider
    {
        public BasicSystemInfo BasicSystemInfo => new BasicSystemInfo
        {
            DeviceName = Xamarin.Essentials.DeviceInfo.Name,
            DeviceModel = Xamarin.Essentials.DeviceInfo.Model,
            Build = AppInfo.BuildString,
            Language = LocaleUtility.Culture.TwoLetterISOLanguageName,
        };

        public TokenSystemInfo TokenSystemInfo => new TokenSystemInfo
        {
            Build = AppInfo.BuildString,
            Language = LocaleUtility.Culture.TwoLetterISOLanguageName,
        };

        public SystemInfo DeviceInfo
        {
            get
            {
                var drive = new DriveInfo(Path.GetPathRoot(FileSystem.AppDataDirectory));
                return new SystemInfo
                {
                    OSVersion = Xamarin.Essentials.DeviceInfo.VersionString,
                    ApplicationVersion = AppInfo.VersionString,
                    TotalStorage = drive.TotalSize.FormatMemory(),
                    AvailableStorage = drive.AvailableFreeSpace.FormatMemory(),
                    AvailableStorageValue = drive.AvailableFreeSpace,
                    TotalRam = GC.GetGCMemoryInfo().TotalAvailableMemoryBytes.FormatMemory(),
                };
            }
        }
    }

    public class UpgradeService : IUpgradeService
    {
        private readonly ISystemInfoProvider _systemInfoProvider;
        private readonly IRepositoryService _repoService;

        public UpgradeService(ISystemInfoProvider systemInfoProvider, IRepositoryService repoService)
        {
            _systemInfoProvider = systemInfoProvider;
            _repoService = repoService;
        }

        // Offline data is purged once after the version or build changes, and on the first run.
        public async Task PurgeLocalStorageOnUpgradeAsync()
        {
            try
            {
                var appVer = $"{_systemInfoProvider.DeviceInfo.ApplicationVersion} {_systemInfoProvider.BasicSystemInfo.Build}";
                var prevVer = Preferences.Get("previousVersion", string.Empty);
                if (prevVer != appVer)
                {
                    App.Logger().Trace($"App upgraded from {prevVer} to {appVer}");
                    Preferences.Set("previousVersion", appVer);
                    await _repoService.PurgeOfflineDataAsync();
                }
            }
            catch (Exception e)
            {
                App.Logger().Warn($"Exception occurred during Purge Local Storage on App Upgrade. [{e}]");
            }
        }

        // No app store on this machine: there is never a newer version to offer.
        public Task QueryStoreForAppVersionInfoAsync()
        {
            App.Logger().Trace("Query for app updates skipped: no app store here");
            return Task.CompletedTask;
        }
    }

    public class LocaleUtility : ILocale
    {
        // The process culture; a device always has a language, so an invariant culture counts as en-US.
        public static CultureInfo Culture => CultureInfo.CurrentUICulture.Name.Length == 0 ? new CultureInfo("en-US") : CultureInfo.CurrentUICulture;

        public CultureInfo GetCurrentCultureInfo() => Culture;

        public void Set(CultureInfo ci)
        {
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.DefaultThreadCurrentUICulture = ci;
            CultureInfo.CurrentCulture = CultureInfo.CurrentUICulture = ci;
        }

        public string GetCurrentRegionInfo()
        {
            try
            {
                return new RegionInfo(Culture.Name).TwoLetterISORegionName;
            }
            catch (ArgumentException)
            {
                return string.Empty;
            }
        }
    }

    // No Bluetooth pedals on this machine: the list stays empty.
    public class AirTurnDeviceManager : IAirTurnDeviceManager
    {
        public List<NavigationDevice> Devices { get; } = new List<NavigationDevice>();

        public void ConnectToDevice(NavigationDevice device) => App.Logger().Trace("No Bluetooth devices here");

        public void DisconnectDevice(NavigationDevice device) => App.Logger().Trace("No Bluetooth devices here");

        public void ShowSettings() => App.Logger().Trace("No Bluetooth devices here");
    }

    // The external MIDI entry is listed as on the phone; no MIDI port is ever opened here.
    public class MidiDeviceManager : BaseMidiDeviceManager
    {
        public MidiDeviceManager()
        {
            Devices = new List<NavigationDevice>();
            AddMidiDevices();
        }

        public override void ConnectToDevices() => App.Logger().Trace("No MIDI devices here");

        public override void DisconnectDevices()
        {
        }
    }

    // No store to verify receipts with: verification always fails, so nothing counts as bought.
    public class BillingReceiptVerificationService : IBillingReceiptVerificationService
    {
        public Task<LogicResultBase> VerifyPurchasesAsync()
        {
            var result = new LogicResultBase();
            result.Fail("No app store to verify purchases with");
            return Task.FromResult(result);
        }
    }

    public class ChartBuilderBillingProductInfoProvider : ChartBuilderBillingProductInfoProviderBase
    {
        public ChartBuilderBillingProductInfoProvider(IAccountProvider accountProvider) : base(accountProvider)
        {
        }

        public override List<ChartBuilderBillingProductInfo> GetAppStoreBillingProducts() => new List<ChartBuilderBillingProductInfo>();
    }

    public class AppSettings : AppSettingsBase
    {
        public override string SystemFontName => "sans-serif";
        public override string BoldSystemFontName => "sans-serif-bold";
        public override string MediumSystemFontName => "sans-serif-medium";
        public override string LightFontName => "sans-serif-light";
        public override string LightMediumFontName => "sans-serif-light";
        public override string MediumFontName => "sans-serif-medium";
        public override string BoldFontName => "sans-serif-bold";
        public override string ItalicFontName => "sans-serif-italic";
        public override string ChartBuilderFontName => "chartbuilder";
        public override string SemiBoldFontName => "sans-serif-medium";
    }

    public class NetworkAccessPermissionsService : INetworkAccessPermissionsService
    {
        public Task<bool> CheckAsync() => Task.FromResult(true);
    }

    // No on-screen keyboard: its height never changes.
    public class KeyboardService : IKeyboardService
    {
        public event EventHandler<double> KeyboardHeightChanged;
    }
}
