/*
 * Settable network settings: primary and secondary URLs, register and ping paths, a timeout, and
 * auth and refresh tokens.
 */
namespace Lightning.MAUI.Core.Plugins.Network;

public interface INetworkConfig
{
    string BaseUrl { get; set; }

    string SecondaryUrl { get; set; }

    string RegisterPath { get; set; }

    int Timeout { get; set; }

    string AuthToken { get; set; }

    string RefreshToken { get; set; }

    string PingPath { get; set; }
}
