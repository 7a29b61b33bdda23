/*
 * Two size choices, Small and Large, for a control setting.
 */
namespace ChartBuilder.XForms.Controls
{
    public enum ButtonSize
    {
        Small,
        Large
    }
}
