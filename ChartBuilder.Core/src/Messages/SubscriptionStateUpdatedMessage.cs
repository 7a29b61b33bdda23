/*
 * Carries no data; receivers act on its arrival alone.
 */
namespace ChartBuilder.Core.Messages
{
    public class SubscriptionStateUpdatedMessage
    {
        public SubscriptionStateUpdatedMessage()
        {
        }
    }
}
