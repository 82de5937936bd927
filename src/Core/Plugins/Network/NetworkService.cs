/*
 * Tracks whether the device has internet access and raises ConnectivityChanged only when that
 * boolean flips. Init subscribes to MAUI's static Connectivity.ConnectivityChanged event and sets
 * the starting state from the current NetworkAccess. Later platform events pass through the
 * handler into the private ConnectionState setter, which drops repeats. Dispose or the finalizer
 * unsubscribes from the static event.
 */
#region

using System;
using Lightning.MAUI.Core.Plugins.Network.Contracts;
using Microsoft.Maui.Networking;

#endregion

namespace Lightning.MAUI.Core.Plugins.Network;

/// <inheritdoc />
public sealed class ConnectivityChangedEventArgs : EventArgs
{
    public ConnectivityChangedEventArgs(bool connected)
    {
        Connected = connected;
    }

    public bool Connected { get; }

    public override string ToString()
    {
        return $"{nameof(Connected)}: {Connected}";
    }
}

/// <inheritdoc />
public sealed class NetworkService : INetworkService, IDisposable
{
    private bool _connectionState;

    ~NetworkService()
    {
        Connectivity.ConnectivityChanged -= Connectivity_OnConnectivityChanged;
    }

    public void Dispose()
    {
        Connectivity.ConnectivityChanged -= Connectivity_OnConnectivityChanged;
        GC.SuppressFinalize(this);
    }

    public bool ConnectionState
    {
        get => _connectionState;
        private set
        {
            // An unchanged value returns early, so repeated platform events with the same internet
            // status raise no event.
            if (_connectionState == value)
            {
                return;
            }

            _connectionState = value;
            OnConnectivityChanged(value);
        }
    }

    public event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged;

    public void Init()
    {
        Connectivity.ConnectivityChanged += Connectivity_OnConnectivityChanged;
        // The field starts false, so a device that is already online at Init raises
        // ConnectivityChanged with true right away.
        SetConnectionState();
    }

    private void SetConnectionState()
    {
        SetConnectionState(Connectivity.NetworkAccess);
    }

    private void SetConnectionState(NetworkAccess networkAccess)
    {
        ConnectionState = networkAccess.HasFlag(NetworkAccess.Internet);
    }

    private void Connectivity_OnConnectivityChanged(object sender, Microsoft.Maui.Networking.ConnectivityChangedEventArgs e)
    {
        SetConnectionState(e.NetworkAccess);
    }

    private void OnConnectivityChanged(bool connected)
    {
        ConnectivityChanged?.Invoke(this, new ConnectivityChangedEventArgs(connected));
    }
}
