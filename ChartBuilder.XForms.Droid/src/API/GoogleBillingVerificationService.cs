/*
 * Implements the in-app billing plugin's purchase-verification hook for Android. The constructor
 * keeps the account provider and API processor it is given, and VerifyPurchase writes an info log
 * entry through App.Logger when it is called.
 */
using System;
using System.Threading.Tasks;
using ChartBuilder.Core;
using ChartBuilder.Core.API;
using ChartBuilder.Core.Interfaces;
using Plugin.InAppBilling;

namespace ChartBuilder.XForms.Droid.API
{
    public class GoogleBillingVerificationService : IInAppBillingVerifyPurchase
    {
        readonly IApiProcessor _apiProcessor;
        readonly IAccountProvider _accountProvider;

        public GoogleBillingVerificationService(IAccountProvider accountProvider, IApiProcessor apiProcessor)
        {
            _apiProcessor = apiProcessor;
            _accountProvider = accountProvider;
        }
        /// <summary>
        /// The signature follows the plugin interface: productId and transactionId default to null,
        /// so callers may pass only the signed data and its signature.
        /// </summary>
        public Task<bool> VerifyPurchase(string signedData, string signature, string productId = null, string transactionId = null)
        {
            var logger = App.Logger();
            logger.Info("Confirming Billing Receipt with Server Subscription API");

            throw new NotImplementedException();
        }
    }
}
