/*
 * Device record with lower-camel JSON names: a DeviceType platform, a handle and two further
 * handle strings, all settable.
 */
using Lightning.MAUI.Core.Shared.Enums;
using Newtonsoft.Json;

namespace Lightning.MAUI.Core.Shared.Models
{
    public sealed class DeviceInfo
    {
        [JsonProperty("platform")]
        public Lightning.MAUI.Core.Shared.Enums.DeviceType Platform { get; set; }

        [JsonProperty("handle")]
        public string Handle { get; set; }

        [JsonProperty("testHandle1")]
        public string TestHandle1 { get; set; }

        [JsonProperty("testHandle2")]
        public string TestHandle2 { get; set; }
    }
}
