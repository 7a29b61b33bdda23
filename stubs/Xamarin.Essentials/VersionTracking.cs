// Stand-in for Xamarin.Essentials' AppInfo and VersionTracking: a fixed version, build and light theme, with the builds run so far kept in Preferences.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Xamarin.Essentials
{
    public enum AppTheme
    {
        Unspecified,
        Light,
        Dark
    }

    public static class AppInfo
    {
        public static AppTheme RequestedTheme => AppTheme.Light;

        public static string VersionString => "1.0";

        public static string BuildString => "1";
    }

    public static class VersionTracking
    {
        const string BuildsKey = "VersionTracking.Builds";
        static readonly object Lock = new object();
        static List<string> _builds;
        static bool _isFirstLaunchForCurrentBuild;

        /// <summary>
        /// Reads the build history once per run and adds the current build to it when it is new;
        /// every member calls it, so the history is right whichever is read first.
        /// </summary>
        public static void Track()
        {
            lock (Lock)
            {
                if (_builds != null)
                    return;

                _builds = Preferences.Get(BuildsKey, string.Empty).Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries).ToList();
                _isFirstLaunchForCurrentBuild = !_builds.Contains(CurrentBuild);

                if (_isFirstLaunchForCurrentBuild)
                {
                    _builds.Add(CurrentBuild);
                    Preferences.Set(BuildsKey, string.Join("|", _builds));
                }
            }
        }

        public static string CurrentBuild => AppInfo.BuildString;

        public static string FirstInstalledBuild
        {
            get
            {
                Track();
                return _builds[0];
            }
        }

        public static string PreviousBuild
        {
            get
            {
                Track();
                var index = _builds.IndexOf(CurrentBuild);
                return index > 0 ? _builds[index - 1] : null;
            }
        }

        public static bool IsFirstLaunchForCurrentBuild
        {
            get
            {
                Track();
                return _isFirstLaunchForCurrentBuild;
            }
        }
    }
}
