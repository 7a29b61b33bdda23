/*
 * Read-only dropdown metrics: label and text font sizes, size, paddings, margins, caret size and
 * the gaps either side of the vertical divider.
 */
namespace ChartBuilder.Core.Interfaces
{
    public interface IDropdownSettings
    {
        float LabelFontSize { get; }
        Size Size { get; }
        float TopPadding { get; }
        Thickness Margins { get; }
        float TextFontSize { get; }
        float TextLeadingPadding { get; }
        float LeadingPadding { get; }
        float BottomPadding { get; }
        Size CaretSize { get; }
        float VerticalDividerLeftPadding { get; }
        float VerticalDividerRightPadding { get; }
    }
}
