// Stand-in for Xamarin.Essentials' Connectivity (Xamarin.Essentials): the phone's network state, read from PhoneHost.
using System;
using System.Collections.Generic;
using PhoneHost;

namespace Xamarin.Essentials
{
    /// <summary>
    /// The phone's network: whether it reaches the internet, and over what.
    /// </summary>
    public static class Connectivity
    {
        static event EventHandler<ConnectivityChangedEventArgs> Changed;

        /// <summary>
        /// Internet when the phone is connected, else None.
        /// </summary>
        public static NetworkAccess NetworkAccess => Phone.IsConnected ? NetworkAccess.Internet : NetworkAccess.None;

        /// <summary>
        /// The connections the phone has: its Wi-Fi when connected, else none.
        /// </summary>
        public static IEnumerable<ConnectionProfile> ConnectionProfiles =>
            Phone.IsConnected ? new[] { ConnectionProfile.WiFi } : new ConnectionProfile[0];

        /// <summary>
        /// Raised on the main thread when the network is lost or comes back.
        /// </summary>
        public static event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged
        {
            add
            {
                if (Changed == null)
                {
                    Phone.NetworkChanged += OnNetworkChanged;
                }
                Changed += value;
            }
            remove
            {
                Changed -= value;
                if (Changed == null)
                {
                    Phone.NetworkChanged -= OnNetworkChanged;
                }
            }
        }

        static void OnNetworkChanged()
        {
            Changed?.Invoke(null, new ConnectivityChangedEventArgs(NetworkAccess, ConnectionProfiles));
        }
    }

    /// <summary>
    /// The network state after a change.
    /// </summary>
    public class ConnectivityChangedEventArgs : EventArgs
    {
        public ConnectivityChangedEventArgs(NetworkAccess access, IEnumerable<ConnectionProfile> connectionProfiles)
        {
            NetworkAccess = access;
            ConnectionProfiles = connectionProfiles;
        }

        public NetworkAccess NetworkAccess { get; }

        public IEnumerable<ConnectionProfile> ConnectionProfiles { get; }
    }

    /// <summary>
    /// How far the phone's network reaches.
    /// </summary>
    public enum NetworkAccess
    {
        Unknown = 0,
        None = 1,
        Local = 2,
        ConstrainedInternet = 3,
        Internet = 4
    }

    /// <summary>
    /// A kind of connection.
    /// </summary>
    public enum ConnectionProfile
    {
        Unknown = 0,
        Bluetooth = 1,
        Cellular = 2,
        Ethernet = 3,
        WiFi = 4
    }
}
