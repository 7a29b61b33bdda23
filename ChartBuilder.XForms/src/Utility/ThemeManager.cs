/*
 * Switches the app between dark and light resource dictionaries and tracks both the user's chosen
 * setting and the theme actually shown. ChangeTheme resolves System to the operating-system theme
 * and swaps the merged dictionary. It always saves the setting and updates CurrentTheme; only when a
 * swap happened does it notify the status bar and broadcast a theme-changed message. InitializeAsync loads
 * the saved setting and applies it. A system theme change reapplies System when that is the user's
 * setting.
 */
using ChartBuilder.Core;
using ChartBuilder.Core.Enum;
using ChartBuilder.Core.Interfaces;
using ChartBuilder.Core.Messages;
using ChartBuilder.Core.Services;
using System.Threading.Tasks;
using Xamarin.Forms;
using ChartBuilder.XForms.Resources;
using System;

namespace ChartBuilder.XForms.Utility
{
    public class ThemeManager : IThemeManager
    {
        private readonly IStatusBarService _statusBarService;
        private readonly IAccountSettingsService _accountSettingsService;
        private readonly IEnvironmentService _environmentService;
        /// <summary>
        /// The theme in effect, never System, because UpdateThemeAsync resolves System to the
        /// operating-system theme before storing it.
        /// </summary>
        public ApplicationTheme CurrentTheme { get; private set; }

        /// <summary>
        /// The setting last chosen, which may be System.
        /// </summary>
        public ApplicationTheme UserThemeSetting { get; private set; }

        public ThemeManager(IAccountSettingsService accountSettingsService,
            IStatusBarService statusBarService,
            IEnvironmentService environmentService)
		{
            _accountSettingsService = accountSettingsService;
            _statusBarService = statusBarService;
            _environmentService = environmentService;

            // Requires Application.Current to exist when the manager is constructed.
            Xamarin.Forms.Application.Current.RequestedThemeChanged += System_ThemeChanged;
		}

        /// <summary>
        /// Method to change the theme and save it to the app settings
        /// </summary>
        /// <param name="theme">The theme to apply</param>
        public void ChangeTheme(ApplicationTheme theme)
        {
            //if the Operating System is selected then we need to
            //check if it's dark or light
            bool themeApplied = false;
            // An explicit Dark or Light swap happens at once on the calling thread. System is
            // resolved inside the main-thread callback below, where the operating-system theme is
            // read.
            if(theme != ApplicationTheme.System)
            {
                themeApplied = TryApplyThemeDictionary(theme);
            }


            Device.BeginInvokeOnMainThread(async () =>
            {
                if (theme == ApplicationTheme.System)
                {
                    ApplicationTheme themeToApply = _environmentService.GetOperatingSystemTheme();
                    themeApplied = TryApplyThemeDictionary(themeToApply);
                }

                // No swap means the requested dictionary was already merged or no theme dictionary
                // was found. In that case the setting is still saved and recorded, but nothing is
                // broadcast or sent to the status bar.
                if (themeApplied)
                {
                    await UpdateThemeAsync(theme);
                    _statusBarService.UpdateTheme(theme);
                }
                else
                {
                    await _accountSettingsService.SaveApplicationThemeAsync(theme);
                    UserThemeSetting = theme;
                    CurrentTheme = theme == ApplicationTheme.System
                        ? _environmentService.GetOperatingSystemTheme()
                        : theme;
                }
            });
        }

        /// <summary>
        /// Method to initialize the theme manager.
        /// </summary>
        /// <returns>Nothing</returns>
        public async Task InitializeAsync()
        {
            var theme = await _accountSettingsService.GetApplicationThemeAsync();
            ChangeTheme(theme);
        }

        private void System_ThemeChanged(object sender, AppThemeChangedEventArgs e)
        {
            // Reapplies only when the user chose System; an explicit Dark or Light setting ignores
            // operating-system changes.
            if(UserThemeSetting == ApplicationTheme.System)
			{
                ChangeTheme(UserThemeSetting);
			}
        }

        /// <summary>
        /// Method to apply the theme dictionary for the given theme
        /// </summary>
        /// <param name="theme">The theme to apply</param>
        /// <returns>If the theme is applied.</returns>
        private bool TryApplyThemeDictionary(ApplicationTheme theme)
        {
            bool themeApplied = false;
            var resourceList = Xamarin.Forms.Application.Current.Resources.MergedDictionaries;
            if (resourceList != null)
            {
                ResourceDictionary themeTypeToRemove = null;
                // Stops at the first Dark or Light dictionary and marks it for removal only if it
                // differs from the request. Example: with DarkTheme merged and Light requested,
                // DarkTheme is removed, a new LightTheme is added and true is returned. If Dark is
                // requested instead, the method returns false and nothing changes.
                foreach (var dictionary in resourceList)
                {
                    if (dictionary is DarkTheme)
                    {
                        if(theme != ApplicationTheme.Dark)
                        {
                            themeTypeToRemove = dictionary;
                        }

                        break;
                    }

                    if (dictionary is LightTheme)
                    {
                        if(theme != ApplicationTheme.Light)
                        {
                            themeTypeToRemove = dictionary;
                        }

                        break;
                    }
                }

                if (themeTypeToRemove != null)
                {
                    themeApplied = true;
                    resourceList.Remove(themeTypeToRemove);

                    switch (theme)
                    {
                        case ApplicationTheme.Dark:
                            resourceList.Add(new DarkTheme());
                            break;
                        case ApplicationTheme.Light:
                        // Any value other than Dark, including System, adds the light dictionary.
                        default:
                            resourceList.Add(new LightTheme());
                            break;
                    }
                }
            }

            return themeApplied;
        }

        private async Task UpdateThemeAsync(ApplicationTheme theme)
        {
            await _accountSettingsService.SaveApplicationThemeAsync(theme);
            UserThemeSetting = theme;

            if (theme == ApplicationTheme.System)
			{
                theme = _environmentService.GetOperatingSystemTheme();
			}

            CurrentTheme = theme;
            // CurrentTheme is set before the message is sent, so handlers that read it get the new
            // value.
            App.Messenger.Send(new ApplicationThemeChangedMessage());
        }
    }
}
