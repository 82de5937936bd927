/*
 * Leaf of the routing tree: a version string and whether that version is active.
 */
using Newtonsoft.Json;

namespace Lightning.MAUI.Core.Shared.Models
{
    public sealed class RouteVersion
    {
        [JsonProperty("version")]
        public string Version { get; set; } = null!;

        [JsonProperty("active")]
        public bool Active { get; set; }
    }
}
