/*
 * Carries no data; its type alone is the signal to receivers.
 */
namespace ChartBuilder.XForms.Messages
{
    public class CheckForChartUpdatesMessage
    {
        public CheckForChartUpdatesMessage() { }
    }
}
