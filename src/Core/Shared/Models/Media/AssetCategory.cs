/*
 * JSON model of an asset category: Guid identifier, display name, icon name, icon URL and an
 * integer sort order.
 */
using System;
using Newtonsoft.Json;

namespace Lightning.MAUI.Core.Shared.Models.Media
{
    public class AssetCategory
    {
        /// <summary>
        /// Id is virtual, so a derived class can override it.
        /// </summary>
        [JsonProperty]
        public virtual Guid Id { get; set; }

        [JsonProperty]
        public string Name { get; set; }

        [JsonProperty]
        public string IconName { get; set; }

        [JsonProperty]
        public string IconUrl { get; set; }
        
        [JsonProperty]
        public int Order { get; set; }
    }
}
