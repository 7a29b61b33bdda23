/*
 * Holds the theme-or-genre mode used to open the tile browse page, fixed once at construction.
 */
namespace ChartBuilder.XForms.ViewModels
{
    public class ThemeGenrePageNavigationArgs
    {
        public ThemeGenrePageNavigationArgs(ThemeGenreBrowseViewModel.TileBrowseSubcategoryMode mode)
        {
            Mode = mode;
        }

        public ThemeGenreBrowseViewModel.TileBrowseSubcategoryMode Mode { get; }
    }
}
