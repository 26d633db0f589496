// Stand-in of Plugin.InAppBilling's purchase record, item types and purchase error.
using System;

namespace Plugin.InAppBilling
{
    public class InAppBillingPurchase
    {
        public string ProductId { get; set; }
    }

    public enum ItemType
    {
        InAppPurchase,
        Subscription
    }

    public class InAppBillingPurchaseException : Exception
    {
        public InAppBillingPurchaseException(string message) : base(message)
        {
        }
    }
}
