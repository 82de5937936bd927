/*
 * Top of a nested routing tree: an app has a selected environment and a list of environments, each
 * of which holds platforms and then versions.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Lightning.MAUI.Core.Shared.Models
{
    public sealed class RouteApp
    {
        [JsonProperty("name")]
        public string Name { get; set; } = null!;

        [JsonProperty("environment")]
        public RouteEnvironment Environment { get; set; } = null!;

        [JsonProperty("environments")]
        public IList<RouteEnvironment> Environments { get; set; } = new List<RouteEnvironment>();
    }
}
