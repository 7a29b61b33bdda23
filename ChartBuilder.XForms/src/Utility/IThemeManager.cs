using ChartBuilder.Core.Enum;
using System.Threading.Tasks;

namespace ChartBuilder.XForms.Utility
{
    /// <summary>
    /// Simple Manager class to assist with the management of dark mode and light mode themes
    /// </summary>
    public interface IThemeManager
    {
        /// <summary>
        /// The current app theme
        /// </summary>
        ApplicationTheme CurrentTheme { get; }

        /// <summary>
        /// The set theme for the application
        /// </summary>
        ApplicationTheme UserThemeSetting { get; }

        /// <summary>
        /// Method to change the app theme to the given theme
        /// </summary>
        /// <param name="theme">The theme to set. Can be dark, light or system</param>
        void ChangeTheme(ApplicationTheme theme);

        /// <summary>
        /// Method to initialize the theme manager.
        /// </summary>
        /// <returns>Nothing</returns>
        Task InitializeAsync();
    }
}
