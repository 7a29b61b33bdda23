/*
 * Three choices of which dimension takes priority: None, Width or Height.
 */
namespace ChartBuilder.XForms.Controls
{
    public enum SizePriority
    {
        None,
        Width,
        Height
    }
}
