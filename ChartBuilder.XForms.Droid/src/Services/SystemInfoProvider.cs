/*
 * Reports device, app and storage details as new objects on every property read. Total RAM is the
 * exception: the constructor reads it once from ActivityManager and caches it.
 */
using Android.App;
using ChartBuilder.Core.Domain;
using ChartBuilder.Core.Interfaces;
using ChartBuilder.Core.Utility;

namespace ChartBuilder.XForms.Droid.Services
{
    public class SystemInfoProvider : ISystemInfoProvider
    {
        public SystemInfoProvider()
        {
            var activityManager = Application.Context.GetSystemService(Application.ActivityService) as ActivityManager;
            var memInfo = new ActivityManager.MemoryInfo();
            activityManager.GetMemoryInfo(memInfo);
            // Read once here; every later DeviceInfo read reuses this value.
            _deviceMemory = memInfo.TotalMem;
        }

        private readonly long _deviceMemory;
        public BasicSystemInfo BasicSystemInfo { get => new()
            {
                DeviceName = Xamarin.Essentials.DeviceInfo.Name,
                DeviceModel = Xamarin.Essentials.DeviceInfo.Model,
                Build = Xamarin.Essentials.AppInfo.BuildString,
                Language = Java.Util.Locale.Default.Language,
            };
        }
        public TokenSystemInfo TokenSystemInfo { get => new()
            {
                Build = Xamarin.Essentials.AppInfo.BuildString,
                Language = Java.Util.Locale.Default.Language,
            };
        }
        /// <summary>
        /// Storage figures come from the data directory: total space and the space usable by the
        /// app, each formatted, plus the raw usable byte count.
        /// </summary>
        public SystemInfo DeviceInfo { get => new()
            {
                OSVersion = Xamarin.Essentials.DeviceInfo.VersionString,
                ApplicationVersion = Xamarin.Essentials.AppInfo.VersionString,
                TotalStorage = Android.OS.Environment.DataDirectory.TotalSpace.FormatMemory().ToString(),
                AvailableStorage = Android.OS.Environment.DataDirectory.UsableSpace.FormatMemory().ToString(),
                AvailableStorageValue = Android.OS.Environment.DataDirectory.UsableSpace,
                TotalRam = _deviceMemory.FormatMemory(),
            };
        }
    }
}
