/*
 * Two read-only floats: the height of each menu item and the menu's top padding.
 */
namespace ChartBuilder.Core.Interfaces
{
    public interface ISetlistEditMenuSettings
    {
        float MenuItemHeight { get; }
        float MenuTopPadding { get; }
    }
}
