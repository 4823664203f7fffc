// Stand-in for the Firebase push-notification plugin (Plugin.FirebasePushNotification): this phone
// is not registered with Firebase, so it gets no token and no push arrives; the notification tray
// is empty.
namespace Plugin.FirebasePushNotification
{
    public static class CrossFirebasePushNotification
    {
        public static IFirebasePushNotification Current { get; } = new NoPushNotification();
    }

    /// <summary>
    /// The phone's push messaging.
    /// </summary>
    public interface IFirebasePushNotification
    {
        /// <summary>
        /// Raised when the phone gets a new push token.
        /// </summary>
        event FirebasePushNotificationTokenEventHandler OnTokenRefresh;

        /// <summary>
        /// Raised when a push arrives.
        /// </summary>
        event FirebasePushNotificationDataEventHandler OnNotificationReceived;

        /// <summary>
        /// Clears the phone's notification tray.
        /// </summary>
        void ClearAllNotifications();
    }

    public delegate void FirebasePushNotificationTokenEventHandler(object source, FirebasePushNotificationTokenEventArgs e);

    public delegate void FirebasePushNotificationDataEventHandler(object source, FirebasePushNotificationDataEventArgs e);

    public class FirebasePushNotificationTokenEventArgs : System.EventArgs
    {
        public FirebasePushNotificationTokenEventArgs(string token)
        {
            Token = token;
        }

        public string Token { get; }
    }

    public class FirebasePushNotificationDataEventArgs : System.EventArgs
    {
    }

    /// <summary>
    /// A phone with no push messaging: no token is given and no push arrives.
    /// </summary>
    class NoPushNotification : IFirebasePushNotification
    {
        public event FirebasePushNotificationTokenEventHandler OnTokenRefresh
        {
            add { }
            remove { }
        }

        public event FirebasePushNotificationDataEventHandler OnNotificationReceived
        {
            add { }
            remove { }
        }

        public void ClearAllNotifications()
        {
        }
    }
}
