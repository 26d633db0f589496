// Stand-in of Syncfusion's licence registration: it checks nothing, keeps nothing and makes no key.
namespace Syncfusion.Licensing
{
    public static class SyncfusionLicenseProvider
    {
        public static void RegisterLicense(string licenseKey)
        {
        }
    }
}
