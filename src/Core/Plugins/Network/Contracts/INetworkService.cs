/*
 * Connectivity contract: Init, a current connection flag and a connectivity change event.
 */
using System;

namespace Lightning.MAUI.Core.Plugins.Network.Contracts;

public interface INetworkService
{
    event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged;

    bool ConnectionState { get; }

    void Init();
}
