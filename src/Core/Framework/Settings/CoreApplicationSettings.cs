/*
 * Application settings read from JSON with Newtonsoft: build version limits, download and store
 * links, feature switches and a verbose-log reset interval.
 */
using Newtonsoft.Json;

namespace Lightning.MAUI.Core.Framework.Settings;

public sealed class CoreApplicationSettings
{
    [JsonProperty]
    public long MinimumBuildVersion { get; set; }

    [JsonProperty]
    public long LatestBuildVersion { get; set; }

    /// <summary>
    /// Keeps 10080 when the JSON omits this key.
    /// </summary>
    [JsonProperty] public int VerboseLogResetTime { get; set; } = 10080;

    [JsonProperty]
    public string ApplicationDownloadUrl { get; set; }

    [JsonProperty]
    public string HoverStoreUrl { get; set; }

    [JsonProperty]
    public bool IsHoverEnabled { get; set; }

    [JsonProperty]
    public bool IsToolBoxEnabled { get; set; }
}
