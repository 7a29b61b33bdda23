/*
 * Result whose bool Payload starts false until set.
 */
using Plugin.InAppBilling;

namespace ChartBuilder.Core.LogicResults
{
    public class BillingPurchaseCheckResult : LogicResult<bool>
    {
    }
}
