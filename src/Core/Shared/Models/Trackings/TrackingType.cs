/*
 * Tracking type definition with a Guid id, tracking code, description and active flag; Id and
 * TrackingCode are virtual.
 */
using System;
using Newtonsoft.Json;

namespace Lightning.MAUI.Core.Shared.Models.Trackings
{
    public class TrackingType
    {
        [JsonProperty]
        public virtual Guid Id { get; set; }

        [JsonProperty]
        public virtual string TrackingCode { get; set; }

        [JsonProperty]
        public string Description { get; set; } = null!;

        [JsonProperty]
        public bool Active { get; set; }
    }
}
