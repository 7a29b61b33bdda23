/*
 * Ways a chart can be laid out, with Scrolling as the default.
 */
namespace ChartBuilder.Core.Enum
{
    public enum ChartLayout
    {
        Scrolling,
        Paging,
        Horizontal,
        Chord,
        Local,
        Portrait
    }
}
