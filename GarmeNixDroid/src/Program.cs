// The start: does what the Android head's activity does (bring up the platform, create the app, run it), on the
// phone stand-in (PhoneHost) instead of an Android device.
using System;
using PhoneHost;

namespace GarmeNix.Droid
{
    /// <summary>
    /// Starts GarmeNix on the phone stand-in and runs it until it quits or Ctrl+C.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// The broker-list address is the first argument, else the environment variable GARMENIX_SERVERS_URL;
        /// the news feeds are read from the same host under /news, the brokers' logos under /CompaniesLogo. Without either, the addresses stored by an
        /// earlier run stay.
        /// </summary>
        public static int Main(string[] args)
        {
            var serversUrl = args.Length > 0 ? args[0] : Environment.GetEnvironmentVariable("GARMENIX_SERVERS_URL");
            if (!string.IsNullOrEmpty(serversUrl))
            {
                Xamarin.Essentials.Preferences.Set("ServersListUrl", serversUrl);
                Xamarin.Essentials.Preferences.Set("NewsFeedsUrl", new Uri(new Uri(serversUrl), "/news").ToString());
                Xamarin.Essentials.Preferences.Set("CompaniesLogoUrl", new Uri(new Uri(serversUrl), "/CompaniesLogo").ToString());
            }
            Phone.Start();
            HybridWebViewRenderer.Install();
            Phone.LaunchApp(() => new App());
            Phone.RunUntilQuit();
            return 0;
        }
    }
}
