/*
 * Two browsing layouts a view can switch between: List and Tiles.
 */
namespace ChartBuilder.XForms.ViewModels
{
    public enum BrowseMode
    {
        List,
        Tiles
    }
}
