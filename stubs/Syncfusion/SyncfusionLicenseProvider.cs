// Stands in for Syncfusion.Licensing.SyncfusionLicenseProvider (Syncfusion Essential Studio licensing).
// Keeps the call; makes no key and checks nothing.
namespace Syncfusion.Licensing
{
    public static class SyncfusionLicenseProvider
    {
        public static void RegisterLicense(string licenseKey)
        {
        }
    }
}
