/*
 * Message carrying a settable reference to the chart given at construction.
 */
using ChartBuilder.Core.Domain;

namespace ChartBuilder.XForms.Messages
{
    public class CurrentChartChangedMessage
    {
        public Chart Chart { get; set; }

        public CurrentChartChangedMessage(Chart chart)
        {
            Chart = chart;
        }
    }
}
