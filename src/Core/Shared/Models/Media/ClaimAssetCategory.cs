/*
 * Plain data record pairing a claim with an asset category by their Guids plus a name, serialized
 * by Newtonsoft.Json.
 */
using Newtonsoft.Json;
using System;

namespace Lightning.MAUI.Core.Shared.Models.Media
{
    public class ClaimAssetCategory
    {
        /// <summary>
        /// A new instance gets a fresh random Guid, which a JSON value replaces on deserialization.
        /// </summary>
        [JsonProperty]
        public virtual Guid Id { get; set; } = Guid.NewGuid();

        [JsonProperty]
        public Guid ClaimId{ get; set; }

        [JsonProperty]
        public Guid AssetCategoryId { get; set; }

        [JsonProperty]
        public string Name { get; set; }
    }

}
