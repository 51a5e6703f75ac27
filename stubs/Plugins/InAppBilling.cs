// Stand-in for Plugin.InAppBilling (no registry serves it here): the store holds no purchases
// for this user and a purchase does not go through, so the app stays unpaid.
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Plugin.InAppBilling
{
    public enum ItemType { Subscription }

    public enum PurchaseState { Purchased, Canceled, Restored, PaymentPending }

    public class InAppBillingPurchase
    {
        public string ProductId { get; set; }
        public PurchaseState State { get; set; }
    }

    public interface IInAppBilling
    {
        bool InTestingMode { get; set; }
        Task<bool> ConnectAsync(bool enablePendingPurchases);
        Task<IEnumerable<InAppBillingPurchase>> GetPurchasesAsync(ItemType itemType);
        Task<InAppBillingPurchase> PurchaseAsync(string productId, ItemType itemType);
        Task DisconnectAsync();
    }

    public static class CrossInAppBilling
    {
        public static bool IsSupported => true;
        public static IInAppBilling Current { get; set; } = new InAppBillingImplementation();
    }

    class InAppBillingImplementation : IInAppBilling
    {
        public bool InTestingMode { get; set; }

        public Task<bool> ConnectAsync(bool enablePendingPurchases) => Task.FromResult(true);

        public Task<IEnumerable<InAppBillingPurchase>> GetPurchasesAsync(ItemType itemType) =>
            Task.FromResult(Enumerable.Empty<InAppBillingPurchase>());

        /// <summary>
        /// Every purchase comes back Canceled and none is kept, so GetPurchasesAsync stays empty;
        /// the real plugin asks the store and returns what the user did.
        /// </summary>
        public Task<InAppBillingPurchase> PurchaseAsync(string productId, ItemType itemType) =>
            Task.FromResult(new InAppBillingPurchase { ProductId = productId, State = PurchaseState.Canceled });

        public Task DisconnectAsync() => Task.CompletedTask;
    }
}
