namespace Lightning.MAUI.Core.Plugins.Network.Models;

/// <summary>
/// Wifi signal strength
/// </summary>
public sealed class NetworkSignal
{
    /// <summary>
    /// Gets or sets the mac address.
    /// </summary>
    public string? MacAddress { get; set; }

    /// <summary>
    /// Gets or sets the SSID.
    /// </summary>
    public string? Ssid { get; set; }

    /// <summary>
    /// Gets or sets the level.
    /// </summary>
    public double Level { get; set; }
}
