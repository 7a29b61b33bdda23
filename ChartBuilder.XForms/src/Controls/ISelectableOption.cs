/*
 * An option contract with a title, an image resource and three settable flags. The generic form
 * adds a typed, read-only Value.
 */
namespace ChartBuilder.XForms.Controls
{
    public interface ISelectableOption
    {
        string Title { get; }
        string ImageResource { get; }
        bool IsSelected { get; set; }
        bool IsEnabled { get; set; }
        bool IsSelectable { get; set; }
    }

    public interface ISelectableOption<T> : ISelectableOption
    {
        T Value { get; }
    }
}
