/*
 * Holds an update source fixed at construction and a settable ShowProgress flag that defaults to
 * false.
 */
namespace ChartBuilder.XForms.Messages
{
    public class MeasuredChartsUpdatedMessage
    {
        public MeasuredChartsUpdatedMessage(MeasuredChartUpdatedMessageSource source)
        {
            Source = source;
        }

        public MeasuredChartUpdatedMessageSource Source { get; }

        public bool ShowProgress { get; set; }
    }
}
