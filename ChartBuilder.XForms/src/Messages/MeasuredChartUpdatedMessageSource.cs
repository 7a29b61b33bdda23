/*
 * Names the origin of a measured chart update: ChartPreview or Setlist.
 */
namespace ChartBuilder.XForms.Messages
{
    public enum MeasuredChartUpdatedMessageSource
    {
        ChartPreview,
        Setlist
    }
}
