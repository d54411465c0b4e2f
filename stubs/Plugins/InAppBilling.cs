// Stand-in for the Plugin.InAppBilling store (not served here; there is no app store on this
// machine). It lists its own prices, and a purchase answers unpaid (payment not allowed) unless a
// test's own call sets WillSell on the implementation.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Plugin.InAppBilling
{
    public enum ItemType { InAppPurchase, Subscription }

    public enum PurchaseState { Unknown, Purchased, Canceled, Pending }

    public enum PurchaseError { AppStoreUnavailable, BillingUnavailable, PaymentInvalid, PaymentNotAllowed }

    public class InAppBillingPurchaseException : Exception
    {
        public InAppBillingPurchaseException(PurchaseError error) : base(error.ToString()) => PurchaseError = error;
        public PurchaseError PurchaseError { get; }
    }

    public class InAppBillingProduct
    {
        public string ProductId { get; set; }
        public string LocalizedPrice { get; set; }
        public string CurrencyCode { get; set; }
    }

    public class InAppBillingPurchase
    {
        public string Id { get; set; }
        public string TransactionIdentifier { get; set; }
        public string ProductId { get; set; }
        public string PurchaseToken { get; set; }
        public PurchaseState State { get; set; }
    }

    public interface IInAppBilling
    {
        Task<bool> ConnectAsync(bool enablePendingPurchases = true);
        Task DisconnectAsync();
        Task<IEnumerable<InAppBillingProduct>> GetProductInfoAsync(ItemType itemType, params string[] productIds);
        Task<InAppBillingPurchase> PurchaseAsync(string productId, ItemType itemType);
        Task<bool> FinalizePurchaseAsync(params string[] transactionIdentifier);
        Task<bool> ConsumePurchaseAsync(string productId, string purchaseToken);
    }

    public class InAppBillingImplementation : IInAppBilling
    {
        /// <summary>Set only by a test's own call: the next purchases are sold instead of answered unpaid.</summary>
        public bool WillSell { get; set; }

        /// <summary>
        /// Always true at once. No store is contacted, and enablePendingPurchases is ignored.
        /// </summary>
        public Task<bool> ConnectAsync(bool enablePendingPurchases = true) => Task.FromResult(true);

        public Task DisconnectAsync() => Task.CompletedTask;

        /// <summary>
        /// Every requested id gets a product, even one no store knows: priced $19.99 when the id
        /// contains "any" and $9.99 otherwise, in USD. The item type is ignored. The real store
        /// returns only products configured for the app.
        /// </summary>
        public Task<IEnumerable<InAppBillingProduct>> GetProductInfoAsync(ItemType itemType, params string[] productIds) =>
            Task.FromResult(productIds.Select(id => new InAppBillingProduct
            {
                ProductId = id,
                LocalizedPrice = id.Contains("any") ? "$19.99" : "$9.99",
                CurrencyCode = "USD",
            }));

        public Task<InAppBillingPurchase> PurchaseAsync(string productId, ItemType itemType)
        {
            Console.WriteLine($"[store] purchase {productId}: {(WillSell ? "sold" : "unpaid")}");
            if (!WillSell)
                throw new InAppBillingPurchaseException(PurchaseError.PaymentNotAllowed);
            var id = Guid.NewGuid().ToString("N");
            return Task.FromResult(new InAppBillingPurchase
            {
                Id = id,
                TransactionIdentifier = id,
                ProductId = productId,
                PurchaseToken = Guid.NewGuid().ToString("N"),
                State = PurchaseState.Purchased,
            });
        }

        /// <summary>
        /// Always true, and nothing is acknowledged or consumed anywhere. The same holds for
        /// ConsumePurchaseAsync below.
        /// </summary>
        public Task<bool> FinalizePurchaseAsync(params string[] transactionIdentifier) => Task.FromResult(true);

        public Task<bool> ConsumePurchaseAsync(string productId, string purchaseToken) => Task.FromResult(true);
    }

    public static class CrossInAppBilling
    {
        /// <summary>
        /// Always true here. The real plugin reports whether the platform supports billing.
        /// </summary>
        public static bool IsSupported => true;
        public static IInAppBilling Current { get; } = new InAppBillingImplementation();
    }
}
