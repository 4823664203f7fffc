// Stand-in for Xamarin.Essentials' AppInfo and VersionTracking (Xamarin.Essentials): the app's theme as the phone
// asks for it, and its version as the head's manifest gives it (PhoneHost), with the versions seen kept.
using PhoneHost;
using Xamarin.Forms;

namespace Xamarin.Essentials
{
    /// <summary>
    /// What the phone tells of the app.
    /// </summary>
    public static class AppInfo
    {
        /// <summary>
        /// The theme the phone's system asks for.
        /// </summary>
        public static AppTheme RequestedTheme
        {
            get
            {
                switch (Phone.Theme)
                {
                    case OSAppTheme.Light:
                        return AppTheme.Light;
                    case OSAppTheme.Dark:
                        return AppTheme.Dark;
                    default:
                        return AppTheme.Unspecified;
                }
            }
        }
    }

    /// <summary>
    /// A theme of the phone's system.
    /// </summary>
    public enum AppTheme
    {
        Unspecified = 0,
        Light = 1,
        Dark = 2
    }

    /// <summary>
    /// The app's versions: the current one and those it ran with before.
    /// </summary>
    public static class VersionTracking
    {
        static readonly PreferenceFile File = new PreferenceFile("versiontracking.json");

        /// <summary>
        /// The version name of the app now running.
        /// </summary>
        public static string CurrentVersion => Phone.AppVersion;

        /// <summary>
        /// The build number of the app now running.
        /// </summary>
        public static string CurrentBuild => Phone.AppBuild;

        /// <summary>
        /// Records the running version and build among those seen.
        /// </summary>
        public static void Track()
        {
            Add("VersionTracking.Versions", CurrentVersion);
            Add("VersionTracking.Builds", CurrentBuild);
        }

        static void Add(string key, string value)
        {
            var seen = File.Get(key);
            if (seen == null)
            {
                File.Set(key, value);
            }
            else if (System.Array.IndexOf(seen.Split('|'), value) < 0)
            {
                File.Set(key, seen + "|" + value);
            }
        }
    }
}
