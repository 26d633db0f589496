// Stand-in of Plugin.InAppBilling's CrossInAppBilling: the billing service in use; tests may put their own in its place.
namespace Plugin.InAppBilling
{
    public static class CrossInAppBilling
    {
        public static IInAppBilling Current { get; set; } = new UnpaidInAppBilling();
    }
}
