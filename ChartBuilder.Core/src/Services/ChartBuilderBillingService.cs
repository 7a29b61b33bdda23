/*
 * Sells and restores the app's subscriptions on top of the generic billing service. The product
 * list comes from the product info provider when the service is built. Store details are filled
 * into those entries the first time a product's info is requested. A successful purchase is
 * tracked in analytics and triggers a subscription state update; restores forward to the billing
 * service with the subscription item type.
 */
using System.Linq;
using System.Threading.Tasks;
using ChartBuilder.Core.Domain;
using ChartBuilder.Core.Enum;
using ChartBuilder.Core.LogicResults;
using Plugin.InAppBilling;

namespace ChartBuilder.Core.Services
{
    public class ChartBuilderBillingService : IChartBuilderBillingService
    {
        readonly IBillingService _billingService;
        readonly IChartBuilderBillingProductInfoProvider _productInfoProvider;
        readonly ISubscriptionStateUpdateService _subscriptionStateUpdateService;
        readonly IHelpService _helpService;
        
        public ChartBuilderBillingService(IBillingService billingService,
                                          IChartBuilderBillingProductInfoProvider productInfoProvider,
                                          ISubscriptionStateUpdateService subscriptionStateUpdateService,
                                          IHelpService helpService)
        {
            _billingService = billingService;
            _productInfoProvider = productInfoProvider;
            _subscriptionStateUpdateService = subscriptionStateUpdateService;
            _helpService = helpService;
            AddBillingProducts();
        }

        /// <summary>
        /// Filled once by the constructor; store lookups update these entries in place rather than
        /// replacing the list.
        /// </summary>
        System.Collections.Generic.List<ChartBuilderBillingProductInfo> Products { get; set; }

        public async Task<BillingPurchaseResult> PurchaseChartBuilderSubscriptionAsync(ChartBuilderSubscriptionType subscription)
        {
            App.Logger().Info($"Attempt purchase of subscription[{subscription}]");

            // RehearsalMix is rejected before any store call and returned as a failed result, so
            // it never reaches the lookup below.
            if (subscription == ChartBuilderSubscriptionType.RehearsalMix)
            {
                var errorText = "Attempted to purchase RehearsalMix subscription as in app purchase";
                
                App.Logger().Error(errorText);

                var failedResult = new BillingPurchaseResult();
                failedResult.Fail(errorText);

                return failedResult;
            }
            
            // Single throws unless exactly one configured product has this subscription type, so
            // every purchasable type needs exactly one entry.
            var purchaseProductInfo = Products.Single(x => x.Subscription == subscription);
            
            var result = await MakeChartBuilderSubscriptionPurchaseAsync(purchaseProductInfo.Info.ProductId);

            if (result.IsSuccess)
            {
                // The user id is null when no account is signed in; it is used only for the
                // analytics event.
                var currentUserId = GalaSoft.MvvmLight.Ioc.SimpleIoc.Default.GetInstance<Interfaces.IAccountProvider>().CurrentAccount?.UserID.ToString();

                Analytics.ChartBuilderEvents.TrackSubscriptionPurchase(subscription, currentUserId, false);
                
                // Runs only after a successful purchase that also passed receipt verification,
                // since BillingService fails the result when verification fails.
                await _subscriptionStateUpdateService.ProcessSubscriptionStateChangedAsync(true);
            }

            return result;
        }

        /// <summary>
        /// Returns the configured product and refreshes store details for all products on first
        /// use; returns null when no product has the type. If the refresh cannot run, for example
        /// when offline, the product comes back without store details and the next call tries
        /// again.
        /// </summary>
        public async Task<ChartBuilderBillingProductInfo> GetProductInfoAsync(ChartBuilderSubscriptionType subscriptionType)
        {
            var product = Products.FirstOrDefault(x => x.Subscription == subscriptionType);
            
            if (product != null && !product.UpdatedFromStore)
            {
                //We have a basic product set, but we haven't fetch any store info
                
                await UpdateProductsStoreInfoAsync();

                var updatedStoreProduct = Products.SingleOrDefault(x => x.Subscription == subscriptionType);

                if (updatedStoreProduct != null)
                {
                    product = updatedStoreProduct;
                }
                else
                {
                    App.Logger().Warn($"Could not find store info for {subscriptionType}");
                }
            }

            return product;
        }

        Task<BillingPurchaseResult> MakeChartBuilderSubscriptionPurchaseAsync(string productID)
        {
            return _billingService.PurchaseAsync(productID, ItemType.Subscription);
        }

        void AddBillingProducts()
        {
            Products = _productInfoProvider.GetAppStoreBillingProducts();
        }

        async Task UpdateProductsStoreInfoAsync()
        {
            App.Logger().Info("Fetching billing information from the store...");
            
            if (!App.Connectivity.IsConnected)
            {
                App.Logger().Info("Can't fetch store billing info, because there is no connectivity");

                return;
            }

            // All configured ids go in one request. Each returned store product is matched back by
            // id, and a store product with no match is only logged.
            var productIds = Products.Select(x => x.Info.ProductId).ToArray();
            var productInfoResult = await _billingService.GetProductInfoAsync(ItemType.Subscription, productIds);

            if (productInfoResult.IsSuccess)
            {
                foreach (var storeProduct in productInfoResult.Payload)
                {
                    var matchingProduct = Products.SingleOrDefault(x => x.Info.ProductId == storeProduct.ProductId);
                    if (matchingProduct != null)
                    {
                        matchingProduct.UpdateFromStore(storeProduct);
                    }
                    else
                    {
                        App.Logger().Error($"billing product match failed for product[{storeProduct.ProductId}]");
                    }
                }
            }
            else
            {
                App.Logger().Warn($"Unable to get product info from billing service [{productInfoResult.Message}]");
            }
        }

        public Task<BillingPurchasesConfirmationResult> RestoreSubscriptionPurchasesAsync()
        {
            return _billingService.RestoreInAppPurchasesAsync(ItemType.Subscription);
        }

        /// <summary>
        /// Offers contact support or dismiss. Choosing contact support sends a help request
        /// described by the verification failure title, then confirms it with a second dialog.
        /// </summary>
        public async Task NotifyUserOfFailedVerificationAsync()
        {
            var title = Resources.AppResources.BillingVerificationFailureTitleText;
            var message = Resources.AppResources.BillingVerificationFailureText;
            var contactSiteOption = Resources.AppResources.ContactSupportText;
            var dismiss = Resources.AppResources.DismissText;

            var userChoice = await App.UserNotifier.ShowOptionsDialogAsync(message, title, contactSiteOption, dismiss);

            if (userChoice == contactSiteOption)
            {
                var helpRequest = new HelpRequest
                {
                    DescriptionText = (Resources.AppResources.BillingVerificationFailureTitleText ?? "")
                };

                await _helpService.SendRequestAsync(helpRequest);

                var confirmation = Resources.AppResources.HelpRequestConfirmationMessage;
                var confirmationTitle = Resources.AppResources.HelpRequestConfirmationTitle;
                var okText = "OK";

                await App.UserNotifier.ShowOptionsDialogAsync(confirmation, confirmationTitle, okText);
            }
        }
    }
}
