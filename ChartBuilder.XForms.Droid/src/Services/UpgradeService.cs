/*
 * Handles two upgrade tasks: clearing offline data once after the installed version changes, and
 * checking the store listing for a newer version. To detect an upgrade, it compares the version
 * and build from ISystemInfoProvider with a string saved in Preferences and then saves the new
 * string, so only the first check after a change reports it. The store check downloads the public
 * app page, extracts the version from its HTML and, if that version is newer, later shows a dialog
 * whose Update choice opens the store. Errors before the dialog is scheduled are logged, not
 * thrown.
 */
using System;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Net;
using ChartBuilder.Core;
using ChartBuilder.Core.Interfaces;
using ChartBuilder.Core.Resources;
using ChartBuilder.Core.Services;
using Xamarin.Essentials;
using Uri = Android.Net.Uri;

namespace ChartBuilder.XForms.Droid.Services
{
    public class UpgradeService : IUpgradeService
    {
        private readonly ISystemInfoProvider _systemInfoProvider;
        private readonly IRepositoryService _repoService;
        private readonly IUserNotifier _userNotifier;
        private readonly IFactory<HttpClient> _httpClientFactory;
        private readonly IDevice _device;
        private string _packageName => Application.Context.PackageName;
        /// <summary>
        /// Read from the package manager on every access. VersionName must parse as a
        /// System.Version for the comparison below.
        /// </summary>
        private string _currentAppVersion => Application.Context.PackageManager.GetPackageInfo(_packageName, 0).VersionName;

        public UpgradeService(ISystemInfoProvider systemInfoProvider, IRepositoryService repoService, IUserNotifier userNotifier, IFactory<HttpClient> httpClientFactory, IDevice device)
        {
            _systemInfoProvider = systemInfoProvider;
            _repoService = repoService;
            _userNotifier = userNotifier;
            _httpClientFactory = httpClientFactory;
            _device = device;
        }

        /// <summary>
        /// HasAppBeenUpgraded saves the new version before the purge runs. If the purge throws, the
        /// version is already recorded and the next call will not purge again.
        /// </summary>
        public async Task PurgeLocalStorageOnUpgradeAsync()
        {
            try
            {
                if (HasAppBeenUpgraded())
                {
                    await _repoService.PurgeOfflineDataAsync();
                }
            }
            catch (Exception e)
            {
                App.Logger()
                    .Warn($"Exception occurred during Purge Local Storage on App Upgrade. [{e}]");
            }
        }

        public async Task QueryStoreForAppVersionInfoAsync()
        {
            // Skips the network request when offline.
            if (!App.Connectivity.IsConnected)
            {
                App.Logger().Trace("Query for app updates cancelled. No Connectivity");
                return;
            }

            try
            {
                var (version, _) = await GetLatestVersionNumberAsync();
                App.Logger().Trace("Checking App Store update: " + _currentAppVersion + " :: " + version);
                if (string.IsNullOrEmpty(version))
                {
                    App.Logger().Warn("Unable to fetch version info from the app store");
                    return;
                }

                // Version.Parse compares numeric parts, so store 2.10.0 is newer than installed
                // 2.9.3. A value that does not parse throws and is logged below.
                var storeVersion = Version.Parse(version);
                var currentVersion = Version.Parse(_currentAppVersion);
                if (storeVersion.CompareTo(currentVersion) > 0)
                {
                    // The dialog is scheduled on the main thread after a 10 second delay, and this
                    // method returns without waiting for it.
                    _device.BeginInvokeOnMainThread(async () =>
                    {
                        await Task.Delay(10000);

                        var result = await _userNotifier.ShowOptionsDialogAsync(AppResources.UpdateAvailableDescriptionText2, AppResources.UpdateAvailableTitleText, AppResources.UpdateText, AppResources.CancelText);

                        // Compares the returned text with the Update label to tell which option
                        // was chosen.
                        if (result == AppResources.UpdateText)
                        {
                            await OpenAppInStoreAsync();
                        }
                    });
                }
            }
            catch (Exception e)
            {
                App.Logger()
                    .Error(e,"Failed to update app");
            }
        }

        private bool HasAppBeenUpgraded()
        {
            // Combines version and build, for example "3.2.1 450", so a new build with the same
            // version still counts as an upgrade.
            var appVer = $"{_systemInfoProvider.DeviceInfo.ApplicationVersion} {_systemInfoProvider.BasicSystemInfo.Build}";
            var prevVer = Preferences.Get("previousVersion", string.Empty);
            var upgraded = false;
            // An empty saved value also counts as an upgrade, so the first launch after a fresh
            // install purges offline data as well.
            if (string.IsNullOrWhiteSpace(prevVer) || prevVer != appVer)
            {
                App.Logger().Trace($"!!! App upgraded from {prevVer} to {appVer} !!!");
                Preferences.Set("previousVersion", appVer);
                upgraded = true;
            }
            return upgraded;
        }

        private async Task<(string Version, string FileSize)> GetLatestVersionNumberAsync()
        {
            var appName = _packageName;

            if (string.IsNullOrWhiteSpace(appName))
            {
                throw new ArgumentNullException(nameof(appName));
            }

            var version = string.Empty;
            var fileSize = string.Empty;
            // hl=en asks for the English page, so the "Current Version" and "Size" labels in the
            // patterns below can match.
            var url = $"https://play.google.com/store/apps/details?id={appName}&hl=en";

            using (var request = new HttpRequestMessage(HttpMethod.Get, url))
            {
                using (var responseMsg = await _httpClientFactory.Create().SendAsync(request, HttpCompletionOption.ResponseContentRead))
                {
                    // A failed status is only logged; the body is still parsed, and missing text
                    // leaves the values empty.
                    if (!responseMsg.IsSuccessStatusCode)
                    {
                        App.Logger().Warn("Unable to get latest version of app from store link " + url);
                    }

                    try
                    {
                        var ci = responseMsg.Content == null ? null : await responseMsg.Content.ReadAsStringAsync();

                        // Captures the text inside the span nested after a div labelled Current
                        // Version, up to the next tag. With no match the version stays empty, and
                        // the caller logs that as unavailable.
                        var versionSearch = Regex.Match(ci, "<div[^>]*>Current Version</div><span[^>]*><div[^>]*><span[^>]*>(.*?)<");

                        var versionSearchGroup = versionSearch.Groups[1];

                        if (versionSearchGroup.Success)
                        {
                            version = versionSearchGroup.Value.Trim();
                        }

                        // Same pattern for the Size label; with no match the size stays empty.
                        var fileSizeSearch = Regex.Match(ci, "<div[^>]*>Size</div><span[^>]*><div[^>]*><span[^>]*>(.*?)<");

                        var sizeSearchGrop = fileSizeSearch.Groups[1];

                        if (sizeSearchGrop.Success)
                        {
                            fileSize = sizeSearchGrop.Value.Trim();
                        }
                    }
                    catch (Exception e)
                    {
                        App.Logger().Error(e, "Error parsing content from the Play Store. " + url);
                    }
                }
            }

            return (Version: version, FileSize: fileSize);
        }

        /// <summary>
        /// All the work is synchronous, so it returns an already completed task.
        /// </summary>
        private Task OpenAppInStoreAsync()
        {
            var appName = _packageName;

            if (string.IsNullOrWhiteSpace(appName))
            {
                throw new ArgumentNullException(nameof(appName));
            }

            var appInStore = $"market://details?id={appName}";

            try
            {
                var notificationIntent = new Intent(Intent.ActionView, Uri.Parse(appInStore));
                // Restricts the intent to the com.android.vending package; if no activity can
                // handle it, the catch opens the web listing in any app that can.
                notificationIntent.SetPackage("com.android.vending");
                // NewTask is needed because the application context, not an activity, starts the
                // intent.
                notificationIntent.SetFlags(ActivityFlags.NewTask);
                Application.Context.StartActivity(notificationIntent);
            }
            catch (ActivityNotFoundException)
            {
                appInStore = $"https://play.google.com/store/apps/details?id={appName}&hl=en";
                var notificationIntent = new Intent(Intent.ActionView, Uri.Parse(appInStore));
                notificationIntent.SetFlags(ActivityFlags.NewTask);
                Application.Context.StartActivity(notificationIntent);
            }

            return Task.FromResult(true);
        }
    }
}
