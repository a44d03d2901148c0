// Stands in for Syncfusion.Licensing.SyncfusionLicenseProvider (Syncfusion Essential Studio licensing).
// Keeps the call: stores the key it is given; makes no key and checks nothing.
namespace Syncfusion.Licensing
{
    public static class SyncfusionLicenseProvider
    {
        public static string LicenseKey { get; private set; }

        public static void RegisterLicense(string licenseKey)
        {
            LicenseKey = licenseKey;
        }
    }
}
