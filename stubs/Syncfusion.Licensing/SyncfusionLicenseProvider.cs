// Stand-in for Syncfusion's SyncfusionLicenseProvider (Syncfusion.Licensing): registering a
// licence key checks nothing.
namespace Syncfusion.Licensing
{
    public static class SyncfusionLicenseProvider
    {
        /// <summary>
        /// Takes the licence key; the stand-in controls need none, so it is not checked.
        /// </summary>
        public static void RegisterLicense(string licenseKey)
        {
        }
    }
}
