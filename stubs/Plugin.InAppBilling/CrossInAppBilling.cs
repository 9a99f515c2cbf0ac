// Stand-in for the Plugin.InAppBilling package (the app store's billing service, which is never rebuilt).
// It answers unpaid: no purchases, and a purchase returns null. Only a test's own call to
// RecordPurchase marks a product as bought; no start option, setting or file does.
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

    public class InAppBillingPurchase
    {
        public string ProductId { get; set; }
    }

    public class InAppBillingPurchaseException : Exception
    {
        public InAppBillingPurchaseException(string message) : base(message)
        {
        }
    }

    public class InAppBillingImplementation
    {
        private readonly List<InAppBillingPurchase> purchases = new List<InAppBillingPurchase>();

        public int Connections { get; private set; }

        public Task<bool> ConnectAsync(ItemType itemType)
        {
            Connections++;
            return Task.FromResult(true);
        }

        public Task DisconnectAsync()
        {
            Connections--;
            return Task.CompletedTask;
        }

        public Task<IEnumerable<InAppBillingPurchase>> GetPurchasesAsync(ItemType itemType)
        {
            return Task.FromResult<IEnumerable<InAppBillingPurchase>>(purchases.ToList());
        }

        public Task<InAppBillingPurchase> PurchaseAsync(string productId, ItemType itemType, string payload)
        {
            return Task.FromResult(purchases.FirstOrDefault(p => p.ProductId == productId));
        }

        // Test-only: what the store would report after the person paid for productId.
        public void RecordPurchase(string productId)
        {
            purchases.Add(new InAppBillingPurchase { ProductId = productId });
        }

        public void ClearPurchases()
        {
            purchases.Clear();
        }
    }

    public static class CrossInAppBilling
    {
        public static InAppBillingImplementation Current { get; } = new InAppBillingImplementation();
    }
}
