/*
 * Buys or restores the app's one in-app product through the store. A purchase the store reports is
 * recorded in Preferences under the product id, which Constants.InAppPurchased reads.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Plugin.InAppBilling;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace elvotor.Helpers
{
    public static class PurchaseInApp
    {
        /// <summary>
        /// Connects, asks the store to buy Constants.InAppProductId, and gives true only when the
        /// store hands back a purchase; only then is the flag written to Preferences. The finally
        /// block disconnects on every path, including the early returns, so each call opens and
        /// closes its own store connection.
        /// </summary>
        public static async Task<bool> InAppPurchase()
        {
            var billing = CrossInAppBilling.Current;
            try
            {
                if (!await billing.ConnectAsync())
                {
                    await Alert("Store unavailable", "Could not connect to the store. Please try again later.");
                    return false;
                }

                var purchase = await billing.PurchaseAsync(Constants.InAppProductId, ItemType.InAppPurchase);
                // A null purchase gives false with no alert and leaves Preferences as it was.
                if (purchase == null)
                {
                    return false;
                }

                Preferences.Set(Constants.InAppProductId, true);
                return true;
            }
            catch (InAppBillingPurchaseException e)
            {
                // Only InAppBillingPurchaseException is caught and shown to the user; any other
                // exception reaches the caller, after finally has disconnected.
                await Alert("Purchase failed", e.Message);
                return false;
            }
            finally
            {
                await billing.DisconnectAsync();
            }
        }

        /// <summary>
        /// Unlike InAppPurchase, this also alerts on success and on finding nothing, so the caller
        /// needs no message of its own.
        /// </summary>
        public static async Task<bool> RestorePurchase()
        {
            var billing = CrossInAppBilling.Current;
            try
            {
                if (!await billing.ConnectAsync())
                {
                    await Alert("Store unavailable", "Could not connect to the store. Please try again later.");
                    return false;
                }

                var purchases = await billing.GetPurchasesAsync(ItemType.InAppPurchase);
                // A null list counts as nothing to restore. The flag is only ever set to true
                // here; finding no purchase does not clear an earlier true.
                if (purchases != null && purchases.Any(x => x.ProductId == Constants.InAppProductId))
                {
                    Preferences.Set(Constants.InAppProductId, true);
                    await Alert("Restored", "Your purchase has been restored.");
                    return true;
                }

                await Alert("Nothing to restore", "No earlier purchase was found.");
                return false;
            }
            catch (InAppBillingPurchaseException e)
            {
                await Alert("Restore failed", e.Message);
                return false;
            }
            finally
            {
                await billing.DisconnectAsync();
            }
        }

        /// <summary>
        /// Needs Application.Current.MainPage to be set. The returned task completes when the user
        /// closes the alert, so the callers above wait for it before returning.
        /// </summary>
        static Task Alert(string title, string message)
        {
            return Application.Current.MainPage.DisplayAlert(title, message, "Ok");
        }
    }
}
