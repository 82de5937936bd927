// Stands in for the phone's network state under MAUI Essentials' Connectivity (Android's
// ConnectivityManager): tests switch the network by setting NetworkAccess.
using Microsoft.Maui.Networking;

namespace DeviceStandIn;

/// <summary>
/// Network state that tests set. Setting <see cref="NetworkAccess"/> to a new value raises
/// ConnectivityChanged on the setter's thread.
/// </summary>
public sealed class ConnectivityStandIn : IConnectivity
{
    NetworkAccess _networkAccess = NetworkAccess.Internet;

    public NetworkAccess NetworkAccess
    {
        get => _networkAccess;
        set
        {
            if (_networkAccess == value) return;
            _networkAccess = value;
            StandIns.Print("Connectivity: " + value);
            ConnectivityChanged?.Invoke(this, new ConnectivityChangedEventArgs(value, ConnectionProfiles));
        }
    }

    public IEnumerable<ConnectionProfile> ConnectionProfiles =>
        _networkAccess == NetworkAccess.None ? [] : [ConnectionProfile.WiFi];

    public event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged;
}
