/*
 * Uses ItemType from Plugin.InAppBilling for product info on one or more product IDs, purchase, an
 * ownership check and restore, each returning its own result type.
 */
using ChartBuilder.Core.LogicResults;

using Plugin.InAppBilling;

using System.Threading.Tasks;

namespace ChartBuilder.Core.Services
{
	public interface IBillingService
	{
		Task<BillingProductInfoResult> GetProductInfoAsync (ItemType itemType, params string[] productIds);
		Task<BillingPurchaseResult> PurchaseAsync (string productID, ItemType itemType);
		Task<BillingPurchaseCheckResult> HasPurchasedItemAsync (string productID, ItemType itemType);
		Task<BillingPurchasesConfirmationResult> RestoreInAppPurchasesAsync (ItemType itemType);
	}
}
