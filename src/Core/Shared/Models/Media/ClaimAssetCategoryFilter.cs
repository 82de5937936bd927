/*
 * Filter model with one optional, virtual claim Guid.
 */
using System;
using Newtonsoft.Json;

namespace Lightning.MAUI.Core.Shared.Models.Media
{
    public class ClaimAssetCategoryFilter
    {
        [JsonProperty]
        public virtual Guid? ClaimId { get; set; }
    }
}
