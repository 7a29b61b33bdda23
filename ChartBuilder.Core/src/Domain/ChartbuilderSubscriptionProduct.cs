/*
 * Wraps a billing product as a subscription offer for display, keeping editable offer text and
 * flags beside the store product it was built from. The price and renewal strings are rebuilt on
 * every read from the product's localized price and the resource format strings, so they follow
 * the current language.
 */
using ChartBuilder.Core.Enum;
using ChartBuilder.Core.Resources;
using PropertyChanged;

namespace ChartBuilder.Core.Domain
{
    [AddINotifyPropertyChangedInterface]
    public class ChartbuilderSubscriptionProduct
    {
        public ChartbuilderSubscriptionProduct(ChartBuilderBillingProductInfo billingProduct)
        {
            BillingProduct = billingProduct;
        }
        public ChartBuilderBillingProductInfo BillingProduct { get; private set; }
        public ChartBuilderSubscriptionType SubscriptionType { get; set; }
        public SubscriptionSource SubscriptionSource { get; set; }
        public string Title { get; set; }
        public string SubTitle { get; set; }
        public string ImageName { get; set; }
        public string Image2Name { get; set; }
        public string Name { get; set; }
        public string SubscriptionName { get; set; }
        public string Description { get; set; }
        public string Terms { get; set; }
        public string PricingWebLink { get; set; }
        public bool IsPrimarySubscription { get; set; }
        /// <summary>
        /// With no billing product the format still runs with a null argument, so the result is the
        /// per-month text with an empty price.
        /// </summary>
        public string Price => string.Format(AppResources.PerMonthShortText, BillingProduct?.Info.LocalizedPrice);
        public string RenewalText => (BillingProduct != null) ? string.Format(AppResources.BillingTerm5Text, Price) : null;
        public bool IsActive { get; set; }
        public bool IsDeprecated { get; set; }
    }
}
