/*
 * One environment of a RouteApp: its name, base URL and auth URL, a selected platform and the list
 * of platforms.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Lightning.MAUI.Core.Shared.Models
{
    public sealed class RouteEnvironment
    {
        /// <summary>
        /// The null! initializers only silence nullable warnings; these strings stay null until
        /// JSON or a caller sets them.
        /// </summary>
        [JsonProperty("name")]
        public string Name { get; set; } = null!;

        [JsonProperty("baseUrl")]
        public string BaseUrl { get; set; } = null!;

        [JsonProperty("authUrl")]
        public string AuthUrl { get; set; } = null!;

        [JsonProperty("platform")]
        public RoutePlatform Platform { get; set; } = null!;

        [JsonProperty("platforms")]
        public IList<RoutePlatform> Platforms { get; set; } = new List<RoutePlatform>();
    }
}
