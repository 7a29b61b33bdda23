/*
 * Where a chart sits in a setlist: first, between others, or last.
 */
namespace ChartBuilder.XForms.Utility
{
    public enum SetlistPosition
    {
        FirstChart,
        SandwichedChart,
        LastChart,
    }
}
