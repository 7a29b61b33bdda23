/*
 * Data-free message; receivers act only on its arrival.
 */
namespace ChartBuilder.Core.Messages
{
    public class CancelChartPreviewMessage
    {
        public CancelChartPreviewMessage()
        {
        }
    }
}
