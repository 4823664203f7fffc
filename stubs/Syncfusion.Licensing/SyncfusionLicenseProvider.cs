// Stand-in for Syncfusion's SyncfusionLicenseProvider (Syncfusion.Licensing): it can check no
// licence key, so it accepts none and, as the library does in an unlicensed app, says so on the
// phone; the controls go on working.
using PhoneHost;

namespace Syncfusion.Licensing
{
    public static class SyncfusionLicenseProvider
    {
        /// <summary>
        /// Takes the licence key and accepts it not: prints that the key is not valid.
        /// </summary>
        public static void RegisterLicense(string licenseKey)
        {
            Phone.Print("Syncfusion: the licence key is not valid; the controls run unlicensed");
        }
    }
}
