// Stand-in of the platform's billing service: the store answers, but no purchase is ever made and none is found.
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Plugin.InAppBilling
{
    class UnpaidInAppBilling : IInAppBilling
    {
        public Task<bool> ConnectAsync(bool enablePendingPurchases = true) => Task.FromResult(true);

        public Task<InAppBillingPurchase> PurchaseAsync(string productId, ItemType itemType, string obfuscatedAccountId = null, string obfuscatedProfileId = null) => Task.FromResult<InAppBillingPurchase>(null);

        public Task<IEnumerable<InAppBillingPurchase>> GetPurchasesAsync(ItemType itemType) =>
            Task.FromResult<IEnumerable<InAppBillingPurchase>>(new InAppBillingPurchase[0]);

        public Task DisconnectAsync() => Task.CompletedTask;
    }
}
