/*
 * Immutable payload holding one success flag, which is set only through the constructor.
 */
using Newtonsoft.Json;

namespace Lightning.MAUI.Core.Shared.Models
{
    public sealed class ContentInventorySheetSyncPayload : BasePayload
    {
        /// <summary>
        /// Newtonsoft fills the get-only Success property through this constructor's success
        /// argument.
        /// </summary>
        [JsonConstructor]
        public ContentInventorySheetSyncPayload(bool success)
        {
            Success = success;
        }

        [JsonProperty]
        public bool Success { get; }
    }
}
