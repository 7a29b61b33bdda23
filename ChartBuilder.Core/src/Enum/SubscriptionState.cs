/*
 * Subscription state of None as the zero default, Active or Expired.
 */
namespace ChartBuilder.Core.Enum
{
    public enum SubscriptionState
    {
        None = 0,
        Active = 1,
        Expired = 2
    }
}
