namespace Lightning.MAUI.UI.Helpers;

/// <summary>
/// Resource keys of texts that code localizes by key.
/// </summary>
public static class LocalizationConstants
{
    public const string StandardMapType = "StandardMapType";
    public const string SatelliteMapType = "SatelliteMapType";
}
