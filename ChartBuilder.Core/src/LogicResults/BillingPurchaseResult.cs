/*
 * Result carrying an InAppBillingPurchase plus a VerificationSucceeded flag. The flag starts true
 * and reads as failed only after something sets it false.
 */
using Plugin.InAppBilling;

namespace ChartBuilder.Core.LogicResults
{
    public class BillingPurchaseResult : LogicResult<InAppBillingPurchase>
    {
        public bool VerificationSucceeded { get; set; }

        public BillingPurchaseResult()
        {
            VerificationSucceeded = true; // Nothing to verify to start off
        }
    }
}
