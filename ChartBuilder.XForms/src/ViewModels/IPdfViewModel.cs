/*
 * Standalone contract, not derived from the shared view model, that exposes an image path, a
 * dark-mode flag and a theme setter.
 */
namespace ChartBuilder.XForms.ViewModels
{
    public interface IPdfViewModel
    {
        string ImagePath { get; }

        bool IsDarkMode { get; }

        void SetTheme();
    }
}
