/*
 * Pairs a store product ID with its subscription type, validation payload and deprecation flag,
 * starting from an InAppBillingProduct that holds only the ID until store details arrive.
 */
using ChartBuilder.Core.Enum;
using Plugin.InAppBilling;
using Validation;

namespace ChartBuilder.Core.Domain
{
    public class ChartBuilderBillingProductInfo
    {
        public ChartBuilderBillingProductInfo(ChartBuilderSubscriptionType subscriptionType,
            string productID,
            string validationPayload,
            bool isDeprecated)
        {
            // Requires.NotNull throws on a null ID or payload, so every instance has both; empty
            // strings still pass.
            Requires.NotNull(productID, nameof(productID));
            Requires.NotNull(validationPayload, nameof(validationPayload));

            Subscription = subscriptionType;
            ValidationPayload = validationPayload;
            IsDeprecated = isDeprecated;
            Info = new InAppBillingProduct { ProductId = productID };
        }

        public ChartBuilderSubscriptionType Subscription { get; private set; }
        public string ValidationPayload { get; private set; }
        public bool IsDeprecated { get; private set; }
        public InAppBillingProduct Info { get; private set; }
        public bool UpdatedFromStore { get; private set; }

        /// <summary>
        /// Replaces Info with the store's object as a whole and sets UpdatedFromStore; nothing here
        /// clears the flag again.
        /// </summary>
        public void UpdateFromStore(InAppBillingProduct storeProduct)
        {
            Info = storeProduct;
            UpdatedFromStore = true;
        }
    }
}
