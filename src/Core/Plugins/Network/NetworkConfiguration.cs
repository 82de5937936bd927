/*
 * Holds the server URLs, paths, timeout and auth and refresh tokens as plain settable properties
 * for INetworkConfig, with no defaults.
 */
namespace Lightning.MAUI.Core.Plugins.Network;

public class NetworkConfiguration : INetworkConfig
{
    public string BaseUrl { get; set; }

    public string SecondaryUrl { get; set; }

    public string RegisterPath { get; set; }

    public int Timeout { get; set; }

    public string AuthToken { get; set; }

    public string RefreshToken { get; set; }

    public string PingPath { get; set; }
}
