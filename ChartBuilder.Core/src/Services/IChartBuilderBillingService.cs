/*
 * Subscription billing keyed by ChartBuilderSubscriptionType: purchase, product info lookup,
 * restoring subscription purchases, and notifying the user of a failed verification.
 */
using ChartBuilder.Core.Domain;
using ChartBuilder.Core.LogicResults;
using ChartBuilder.Core.Enum;
using System.Threading.Tasks;

namespace ChartBuilder.Core.Services
{
	public interface IChartBuilderBillingService 
	{
		Task<BillingPurchaseResult> PurchaseChartBuilderSubscriptionAsync(ChartBuilderSubscriptionType subscription);
        Task<ChartBuilderBillingProductInfo> GetProductInfoAsync(ChartBuilderSubscriptionType subscriptionType);
        Task<BillingPurchasesConfirmationResult> RestoreSubscriptionPurchasesAsync();
        Task NotifyUserOfFailedVerificationAsync();
	}
}
