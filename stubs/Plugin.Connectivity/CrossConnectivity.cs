// Stand-in for the Connectivity plugin (Plugin.Connectivity, Plugin.Connectivity.Abstractions):
// the phone's network state and its changes, read through Xamarin.Essentials' Connectivity.
using System.Collections.Generic;
using System.Linq;
using Plugin.Connectivity.Abstractions;

namespace Plugin.Connectivity
{
    public static class CrossConnectivity
    {
        public static IConnectivity Current { get; } = new EssentialsConnectivity();
    }

    /// <summary>
    /// The network state as Xamarin.Essentials reports it.
    /// </summary>
    class EssentialsConnectivity : IConnectivity
    {
        readonly object gate = new object();
        ConnectivityChangedEventHandler changed;

        /// <summary>
        /// The plugin's IConnectivity also offers IsConnected, IsReachable, Bandwidths and
        /// ConnectivityTypeChanged, which this stub's interface leaves out.
        /// </summary>
        public IEnumerable<ConnectionType> ConnectionTypes =>
            Xamarin.Essentials.Connectivity.ConnectionProfiles.Select(ToConnectionType).ToList();

        public event ConnectivityChangedEventHandler ConnectivityChanged
        {
            add
            {
                lock (gate)
                {
                    if (changed == null)
                    {
                        Xamarin.Essentials.Connectivity.ConnectivityChanged += OnEssentialsChanged;
                    }
                    changed += value;
                }
            }
            remove
            {
                lock (gate)
                {
                    changed -= value;
                    if (changed == null)
                    {
                        Xamarin.Essentials.Connectivity.ConnectivityChanged -= OnEssentialsChanged;
                    }
                }
            }
        }

        void OnEssentialsChanged(object sender, Xamarin.Essentials.ConnectivityChangedEventArgs e)
        {
            changed?.Invoke(this, new ConnectivityChangedEventArgs
            {
                IsConnected = e.NetworkAccess == Xamarin.Essentials.NetworkAccess.Internet
            });
        }

        static ConnectionType ToConnectionType(Xamarin.Essentials.ConnectionProfile profile)
        {
            switch (profile)
            {
                case Xamarin.Essentials.ConnectionProfile.WiFi:
                    return ConnectionType.WiFi;
                case Xamarin.Essentials.ConnectionProfile.Cellular:
                    return ConnectionType.Cellular;
                case Xamarin.Essentials.ConnectionProfile.Ethernet:
                    return ConnectionType.Desktop;
                case Xamarin.Essentials.ConnectionProfile.Bluetooth:
                    return ConnectionType.Bluetooth;
                default:
                    return ConnectionType.Other;
            }
        }
    }
}

namespace Plugin.Connectivity.Abstractions
{
    /// <summary>
    /// The phone's network.
    /// </summary>
    public interface IConnectivity
    {
        /// <summary>
        /// The kinds of connection the phone has now.
        /// </summary>
        IEnumerable<ConnectionType> ConnectionTypes { get; }

        /// <summary>
        /// Raised when the phone loses or regains its connection.
        /// </summary>
        event ConnectivityChangedEventHandler ConnectivityChanged;
    }

    public delegate void ConnectivityChangedEventHandler(object sender, ConnectivityChangedEventArgs e);

    public class ConnectivityChangedEventArgs : System.EventArgs
    {
        /// <summary>
        /// Whether the phone reaches the internet now.
        /// </summary>
        public bool IsConnected { get; set; }
    }

    /// <summary>
    /// This stub has no Wimax member, which the plugin's ConnectionType has, and its members come
    /// in another order, so their numeric values differ.
    /// </summary>
    public enum ConnectionType
    {
        Cellular,
        WiFi,
        Desktop,
        Bluetooth,
        Other
    }
}
