using Plugin.InAppBilling;
using System.Collections.Generic;

namespace ChartBuilder.Core.LogicResults
{
    /// <summary>
    /// Result carrying a list of InAppBillingPurchase plus a VerificationSucceeded flag that starts
    /// true. Payload is not preset, so it starts null.
    /// </summary>
    public class BillingPurchasesConfirmationResult : LogicResult<List<InAppBillingPurchase>>
    {
        public bool VerificationSucceeded { get; set; }

        public BillingPurchasesConfirmationResult()
        {
            VerificationSucceeded = true; // Nothing to verify to start off
        }
    }
}
