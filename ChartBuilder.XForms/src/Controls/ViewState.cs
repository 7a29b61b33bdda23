/*
 * Two view states: Normal and Expanded.
 */
namespace ChartBuilder.XForms.Controls
{
    public enum ViewState
    {
        Normal,
        Expanded
    }
}
