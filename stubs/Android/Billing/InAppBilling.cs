// Stands in for the Play Store's in-app billing, shaped like the Plugin.InAppBilling library:
// no purchase ever completes; only a test can record a paid one.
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

    public enum PurchaseState
    {
        Purchased,
        Canceled
    }

    public class InAppBillingPurchase
    {
        public string ProductId { get; set; }
        public PurchaseState State { get; set; }
    }

    public interface IInAppBilling
    {
        Task<bool> ConnectAsync();
        Task<InAppBillingPurchase> PurchaseAsync(string productId, ItemType itemType);
        Task<IEnumerable<InAppBillingPurchase>> GetPurchasesAsync(ItemType itemType);
        Task DisconnectAsync();
    }

    public static class CrossInAppBilling
    {
        public static IInAppBilling Current { get; } = new InAppBillingImplementation();
    }

    public class InAppBillingImplementation : IInAppBilling
    {
        static readonly List<string> purchased = new List<string>();

        public static void RecordPurchaseForTest(string productId)
        {
            purchased.Add(productId);
        }

        public Task<bool> ConnectAsync()
        {
            return Task.FromResult(true);
        }

        // The payment never goes through: no purchase is returned.
        public Task<InAppBillingPurchase> PurchaseAsync(string productId, ItemType itemType)
        {
            return Task.FromResult<InAppBillingPurchase>(null);
        }

        public Task<IEnumerable<InAppBillingPurchase>> GetPurchasesAsync(ItemType itemType)
        {
            // The item type is ignored: every recorded product comes back as purchased, whether
            // in-app items or subscriptions are asked for.
            return Task.FromResult<IEnumerable<InAppBillingPurchase>>(purchased
                .Select(id => new InAppBillingPurchase { ProductId = id, State = PurchaseState.Purchased }).ToList());
        }

        public Task DisconnectAsync()
        {
            return Task.CompletedTask;
        }
    }
}
