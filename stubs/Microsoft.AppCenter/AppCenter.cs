// Stand-in for Microsoft App Center (Microsoft.AppCenter, Microsoft.AppCenter.Analytics,
// Microsoft.AppCenter.Crashes): the services start, and nothing is sent anywhere.
using System;
using System.Collections.Generic;

namespace Microsoft.AppCenter
{
    public static class AppCenter
    {
        /// <summary>
        /// Starts the given services with the app's secret; this phone sends nothing to App Center.
        /// </summary>
        public static void Start(string appSecret, params Type[] services)
        {
        }
    }
}

namespace Microsoft.AppCenter.Analytics
{
    /// <summary>
    /// The analytics service.
    /// </summary>
    public class Analytics
    {
        /// <summary>
        /// Records an event; nothing is sent.
        /// </summary>
        public static void TrackEvent(string name, IDictionary<string, string> properties = null)
        {
        }
    }
}

namespace Microsoft.AppCenter.Crashes
{
    /// <summary>
    /// The crash-report service.
    /// </summary>
    public class Crashes
    {
    }
}
