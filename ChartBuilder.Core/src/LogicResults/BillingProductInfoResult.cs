/*
 * Result listing InAppBillingProduct. No collection is preset, so Payload starts null.
 */
using Plugin.InAppBilling;
using System.Collections.Generic;

namespace ChartBuilder.Core.LogicResults
{
    public class BillingProductInfoResult : LogicResult<IEnumerable<InAppBillingProduct>>
    {
    }
}
