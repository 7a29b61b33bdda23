/*
 * Empty message whose arrival alone is the signal.
 */
namespace ChartBuilder.Core.Messages
{
    public class CurrentSetlistChangedMessage
    {
        public CurrentSetlistChangedMessage()
        {
        }
    }
}
