/*
 * Backs the theme picker by building one option per ApplicationTheme choice, marking the one that
 * matches the theme manager's stored setting, and keeping those selection flags in step. Choosing
 * through SelectThemeCommand asks the manager to change the theme and then re-flags the options
 * directly. An ApplicationThemeChangedMessage makes it re-read the manager's setting, so theme
 * changes made elsewhere also show in the picker.
 */
using ChartBuilder.Core.Enum;
using ChartBuilder.Core.Messages;
using ChartBuilder.Core.Resources;
using ChartBuilder.XForms.Utility;
using GalaSoft.MvvmLight.Command;
using System.Collections.Generic;
using System.Windows.Input;

namespace ChartBuilder.XForms.ViewModels
{
    public class AppThemeViewModel : FormsViewModel, IAppThemeViewModel
    {
        private readonly IThemeManager _themeManager;      
        private List<AppThemeMenuOption> _themeOptions;

        public AppThemeViewModel(IThemeManager themeManager)
        {
            _themeManager = themeManager;

            // The initial selection is read once here; if UserThemeSetting matched none of Dark,
            // Light or System, no option would start selected.
            ThemeOptions = new List<AppThemeMenuOption>
            {
                new AppThemeMenuOption(ApplicationTheme.Dark, AppResources.DarkText, _themeManager.UserThemeSetting == ApplicationTheme.Dark),
                new AppThemeMenuOption(ApplicationTheme.Light, AppResources.LightText, _themeManager.UserThemeSetting == ApplicationTheme.Light),
                new AppThemeMenuOption(ApplicationTheme.System, AppResources.SystemText, _themeManager.UserThemeSetting == ApplicationTheme.System)
            };

            SelectThemeCommand = new RelayCommand<ApplicationTheme>(SelectTheme);

            MessengerInstance.Register<ApplicationThemeChangedMessage>(this, HandleApplicationThemeChangedMessage);
        }

        public List<AppThemeMenuOption> ThemeOptions
        {
            get => _themeOptions;
            private set => Set(ref _themeOptions, value);
        }

        public ICommand SelectThemeCommand { get; }

        private void HandleApplicationThemeChangedMessage(ApplicationThemeChangedMessage message)
        {
            UpdateSelectedTheme(_themeManager.UserThemeSetting);
        }

        private void SelectTheme(ApplicationTheme theme)
        {            
            _themeManager.ChangeTheme(theme);
            UpdateSelectedTheme(theme);
        }

        private void UpdateSelectedTheme(ApplicationTheme selectedTheme)
        {
            // Sets every flag, not just the new one, so the previous choice is cleared: selecting
            // Light leaves Dark false, Light true and System false.
            foreach (var option in ThemeOptions)
            {
                option.IsSelected = option.Theme == selectedTheme;
            }
        }
    }
}
