/*
 * Payload-free message; only its arrival is meaningful.
 */
namespace ChartBuilder.Core.Messages
{
    public class InAppPurchasePageClosedMessage
    {
        public InAppPurchasePageClosedMessage()
        {
        }
    }
}
