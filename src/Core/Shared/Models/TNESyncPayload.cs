/*
 * Immutable sync result with one success flag, which Newtonsoft sets through the constructor.
 */
using Newtonsoft.Json;

namespace Lightning.MAUI.Core.Shared.Models
{
    public sealed class TneSyncPayload : BasePayload
    {
        [JsonConstructor]
        public TneSyncPayload(bool success)
        {
            Success = success;
        }

        [JsonProperty]
        public bool Success { get; }
    }
}
