/*
 * Platform level of the routing tree: a name, a store URI, a selected version and the list of
 * versions.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Lightning.MAUI.Core.Shared.Models
{
    public sealed class RoutePlatform
    {
        [JsonProperty("name")]
        public string Name { get; set; } = null!;

        [JsonProperty("storeUri")]
        public string StoreUri { get; set; } = null!;

        [JsonProperty("version")]
        public RouteVersion Version { get; set; } = null!;

        /// <summary>
        /// Starts empty, so a missing versions property still yields a list.
        /// </summary>
        [JsonProperty("versions")]
        public IList<RouteVersion> Versions { get; set; } = new List<RouteVersion>();
    }
}
