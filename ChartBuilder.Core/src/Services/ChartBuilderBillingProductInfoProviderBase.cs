/*
 * Builds display-ready subscription products for billing screens by combining optional store
 * billing data with localized names, descriptions, images and terms chosen by subscription type.
 * Derived classes supply the store product list through the abstract method. The shared
 * GetSubscriptionProduct fills one product per call and uses the injected account provider to
 * resolve its pricing web link. Callers pass null billing info for subscriptions not backed by a
 * store product, which marks the product's source as Web.
 */
using System;
using System.Collections.Generic;
using ChartBuilder.Core;
using ChartBuilder.Core.Domain;
using ChartBuilder.Core.API;
using ChartBuilder.Core.Enum;
using ChartBuilder.Core.Interfaces;
using ChartBuilder.Core.Resources;

namespace ChartBuilder.Core.Services
{
    public abstract class ChartBuilderBillingProductInfoProviderBase : IChartBuilderBillingProductInfoProvider
    {
        /// <summary>
        /// Read on every GetSubscriptionProduct call, so the pricing link reflects whichever
        /// account is current at that moment.
        /// </summary>
        private readonly IAccountProvider _accountProvider;

        // Store products used for all platforms
        public abstract List<ChartBuilderBillingProductInfo> GetAppStoreBillingProducts();

        protected ChartBuilderBillingProductInfoProviderBase(IAccountProvider accountProvider)
        {
            _accountProvider = accountProvider;
        }

        /// <summary>
        /// Returns a new product object each call; the switch only adds type-specific text and
        /// images on top of the shared fields set first.
        /// </summary>
        public ChartbuilderSubscriptionProduct GetSubscriptionProduct(ChartBuilderSubscriptionType subscription, ChartBuilderBillingProductInfo billingInfo, Boolean isPrimarySubscription = false)
        {
            // The default image is set here so that the RehearsalMix and ChurchStreamingLicense
            // cases can overwrite it later; the other cases keep it.
            var subscriptionProduct = new ChartbuilderSubscriptionProduct(billingInfo)
            {
                IsPrimarySubscription = isPrimarySubscription,
                ImageName = "res:chartbuilder.svg",
                SubscriptionType = subscription
            };

            // A null billingInfo means no store product, so the source falls back to Web; for
            // example, passing null with ChartPro yields a Web-sourced ChartPro product.
            subscriptionProduct.SubscriptionSource = billingInfo != null ? SubscriptionSource.AppStore : SubscriptionSource.Web;
            subscriptionProduct.PricingWebLink = Constants.WebLinks.ResolveUserSubscriptionWebLink(_accountProvider.CurrentAccount, subscription);

            // Set product info

            switch (subscription)
            {
                // Individual keeps the default main image and adds a second image, rather than
                // replacing the first.
                case ChartBuilderSubscriptionType.Individual:
                    subscriptionProduct.Name = AppResources.BillingIndividualProductName;
                    subscriptionProduct.SubscriptionName = AppResources.BillingIndividualSubscriptionName;
                    subscriptionProduct.Description = AppResources.BillingIndividualSubscriptionDescription;
                    subscriptionProduct.Image2Name = "res:rehearsalMix.svg";
                    break;
                // This product is flagged deprecated and shares the same terms text as ChartPro.
                case ChartBuilderSubscriptionType.DralalioContent:
                    subscriptionProduct.Name = AppResources.BillingDralalioProductName;
                    subscriptionProduct.SubscriptionName = AppResources.BillingDralalioSubscriptionName;
                    subscriptionProduct.Description = AppResources.BillingDralalioSubscriptionDescription;
                    subscriptionProduct.Terms = AppResources.BillingRehearsalMixConditionText;
                    subscriptionProduct.IsDeprecated = true;
                    break;
                case ChartBuilderSubscriptionType.ChartPro:
                    subscriptionProduct.Name = AppResources.BillingChartProProductName;
                    subscriptionProduct.SubscriptionName = AppResources.BillingChartProSubscriptionName;
                    subscriptionProduct.Description = AppResources.BillingChartProSubscriptionDescription;
                    subscriptionProduct.Terms = AppResources.BillingRehearsalMixConditionText;
                    break;
                case ChartBuilderSubscriptionType.ChartBuilderApp:
                    subscriptionProduct.Name = AppResources.BillingChartbuilderProductName;
                    subscriptionProduct.SubscriptionName = AppResources.BillingChartbuilderSubscriptionName;
                    subscriptionProduct.Description = AppResources.BillingChartbuilderSubscriptionDescription;
                    break;
                // Unlike Individual, this case replaces the main image instead of setting
                // Image2Name.
                case ChartBuilderSubscriptionType.RehearsalMix:
                    subscriptionProduct.Name = AppResources.BillingRehearsalMixProductName;
                    subscriptionProduct.ImageName = "res:rehearsalMix.svg";
                    subscriptionProduct.SubscriptionName = AppResources.BillingRehearsalMixSubscriptionName;
                    subscriptionProduct.Description = AppResources.BillingRehearsalMixSubscriptionDescription;
                    break;
                case ChartBuilderSubscriptionType.ChurchStreamingLicense:
                    subscriptionProduct.Name = AppResources.BillingChurchStreamingLicenseProductName;
                    subscriptionProduct.ImageName = "res:csl.svg";
                    subscriptionProduct.SubscriptionName = AppResources.BillingChurchStreamingLicenseSubscriptionName;
                    subscriptionProduct.Description = AppResources.BillingChurchStreamLicenseSubscriptionDescription;
                    break;


            }

            // A subscription type with no matching case leaves the switch untouched and returns
            // with only the shared fields set, so Name, SubscriptionName and Description are not
            // assigned here.
            return subscriptionProduct;
        }
    }
}
