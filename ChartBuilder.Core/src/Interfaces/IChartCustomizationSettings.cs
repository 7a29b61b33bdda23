/*
 * Read-only layout metrics for the chart customization panel: overall height and margins, a
 * dropdown block with label, size, paddings, image and caret, toggle sizing, divider placement,
 * checkmark padding and report-issue spacing.
 */
namespace ChartBuilder.Core.Interfaces
{
    public interface IChartCustomizationSettings
    {
        float Height { get; }
        Thickness Margins { get; }
        /// <summary>
        /// The Dropdown-prefixed members parallel IDropdownSettings' members, adding
        /// DropdownImageSize, while the vertical divider paddings here carry no prefix.
        /// </summary>
        float DropdownLabelFontSize { get; }
        Size DropdownSize { get; }
        float DropdownTopPadding { get; }
        Thickness DropdownMargins { get; }
        float DropdownImageSize { get; }
        float DropdownTextFontSize { get; }
        float DropdownTextLeadingPadding { get; }
        float DropdownLeadingPadding { get; }
        float DropdownBottomPadding { get; }
        Size DropdownCaretSize { get; }
        float ToggleLabelFontSize { get; }
        float ToggleLeadingPadding { get; }
        Size ToggleSize { get; }
        float ToggleBottomPadding { get; }
        float ToggleTopPadding { get; }
        float DividerWidth { get; }
        float HorizontalDividerLeadingPadding { get; }
        float CheckmarkRightPadding { get; }
        float VerticalDividerLeftPadding { get; }
        float VerticalDividerRightPadding { get; }
        float ReportIssueTouchPadding { get; }
        float ReportIssueFontSize { get; }
    }
}
