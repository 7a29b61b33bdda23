/*
 * A theme contract that exposes CurrentTheme and UserThemeSetting as separate read-only values, so
 * the two can differ. ChangeTheme switches the theme, and InitializeAsync is async.
 */
using ChartBuilder.Core.Enum;
using ChartBuilder.XForms.ViewModels;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace ChartBuilder.XForms.Utility
{
    /// <summary>
    /// Interface defining the actions the ThemeManager can perform.
    /// </summary>
    public interface IThemeManager
    {
        ApplicationTheme CurrentTheme { get; }
        ApplicationTheme UserThemeSetting { get; }
        void ChangeTheme(ApplicationTheme theme);
        Task InitializeAsync();
    }
}
