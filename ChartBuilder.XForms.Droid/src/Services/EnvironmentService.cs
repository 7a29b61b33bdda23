/*
 * Answers Android environment queries: a device identifier from the secure settings, the documents
 * folder path, the current light or dark theme, and the asset folder URL.
 */
using System;
using ChartBuilder.Core.Enum;
using ChartBuilder.Core.Interfaces;
using Android.Content.Res;
using Xamarin.Essentials;
using Android.Content;
using ChartBuilder.Core;
using Android.Provider;

namespace ChartBuilder.XForms.Droid.Services
{
    public class EnvironmentService : IEnvironmentService
    {
        /// <summary>
        /// Gets the device ID. This ID will persist on the device even after reinstallation of the app.
        /// 
        /// See https://developer.android.com/training/articles/user-data-ids
        /// </summary>
        /// <returns>The device ID.</returns>
        public string GetDeviceID() {
            // A random fallback, used only if reading the Android ID throws; it differs on each
            // call, so in that case the ID does not persist.
            string id = Guid.NewGuid().ToString();
            try {
                id = Settings.Secure.GetString(Android.App.Application.Context.ContentResolver,Settings.Secure.AndroidId);
            } catch (Exception exc) {
                App.Logger().Error(exc, "Error getting unique device ID for Android");
            }
            return id;
        }

        public string GetLocalFolderPath()
        {
            return Environment.GetFolderPath (Environment.SpecialFolder.MyDocuments);

        }

        public ApplicationTheme GetOperatingSystemTheme()
        {
            // Masks the UI mode so only the night bits decide; any value other than night-yes,
            // including undefined, gives Light.
            var darkTheme = (global::Xamarin.Essentials.Platform.CurrentActivity.ApplicationContext.Resources.Configuration.UiMode & UiMode.NightMask) == UiMode.NightYes;
            if (darkTheme)
                return ApplicationTheme.Dark;
            return ApplicationTheme.Light;
        }

        public string GetResourceFolderPath()
        {
            // Base URL for files packaged in the app's assets folder.
            return "file:///android_asset/";
        }
    }
}
