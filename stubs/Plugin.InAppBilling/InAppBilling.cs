// Stand-in for the Plugin.InAppBilling store plug-in: there is no app store here, so it answers unpaid and no purchase succeeds.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Plugin.InAppBilling
{
    public enum ItemType
    {
        InAppPurchase,
        Subscription
    }

    public enum PurchaseError
    {
        UserCancelled,
        AppStoreUnavailable,
        ServiceUnavailable,
        BillingUnavailable,
        PaymentInvalid,
        PaymentNotAllowed,
        GeneralError,
        DeveloperError,
        ItemUnavailable,
        InvalidProduct,
        ProductRequestFailed
    }

    public class InAppBillingProduct
    {
        public string ProductId { get; set; }
        public string LocalizedPrice { get; set; }
    }

    public class InAppBillingPurchase
    {
        public string ProductId { get; set; }
    }

    public class InAppBillingPurchaseException : Exception
    {
        public InAppBillingPurchaseException(PurchaseError error) : base($"In-app billing failed: {error}")
        {
            PurchaseError = error;
        }

        public PurchaseError PurchaseError { get; }
    }

    public interface IInAppBilling
    {
        Task<bool> ConnectAsync(bool enablePendingPurchases);
        Task DisconnectAsync();
        Task<IEnumerable<InAppBillingProduct>> GetProductInfoAsync(ItemType itemType, params string[] productIds);
        Task<IEnumerable<InAppBillingPurchase>> GetPurchasesAsync(ItemType itemType);
        Task<InAppBillingPurchase> PurchaseAsync(string productId, ItemType itemType);
    }

    public static class CrossInAppBilling
    {
        public static bool IsSupported => true;

        public static IInAppBilling Current { get; } = new UnpaidInAppBilling();
    }

    /// <summary>
    /// Knows the products by ID only (no store price), holds no purchases, and refuses every purchase
    /// as billing being unavailable.
    /// </summary>
    class UnpaidInAppBilling : IInAppBilling
    {
        public Task<bool> ConnectAsync(bool enablePendingPurchases) => Task.FromResult(true);

        public Task DisconnectAsync() => Task.CompletedTask;

        public Task<IEnumerable<InAppBillingProduct>> GetProductInfoAsync(ItemType itemType, params string[] productIds)
            => Task.FromResult(productIds.Select(id => new InAppBillingProduct { ProductId = id }).ToList().AsEnumerable());

        public Task<IEnumerable<InAppBillingPurchase>> GetPurchasesAsync(ItemType itemType)
            => Task.FromResult(Enumerable.Empty<InAppBillingPurchase>());

        public Task<InAppBillingPurchase> PurchaseAsync(string productId, ItemType itemType)
        {
            var source = new TaskCompletionSource<InAppBillingPurchase>();
            source.SetException(new InAppBillingPurchaseException(PurchaseError.BillingUnavailable));
            return source.Task;
        }
    }
}
