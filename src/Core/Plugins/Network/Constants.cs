/*
 * Holds the JSON media type string used as the network content type.
 */
namespace Lightning.MAUI.Core.Plugins.Network;

public static class Constants
{
    public const string CONTENT_TYPE = "application/json";
}
