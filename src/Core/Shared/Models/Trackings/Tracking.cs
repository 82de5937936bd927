/*
 * Tracking record for one claim and tracking type: active and committed flags, a start time, an
 * optional end time, an optional quantity and an integer tag.
 */
using System;
using Lightning.MAUI.Core.Shared.Serialization;
using Newtonsoft.Json;

namespace Lightning.MAUI.Core.Shared.Models.Trackings
{
    public class Tracking
    {
        [JsonProperty]
        public virtual Guid? Id { get; set; }

        [JsonProperty]
        public Guid TrackingTypeId { get; set; }

        [JsonProperty]
        public Guid ClaimId { get; set; }

        [JsonProperty]
        public bool Active { get; set; }

        [JsonProperty]
        public bool Commited { get; set; }

        [JsonProperty]
        public DateTime Start { get; set; }

        /// <summary>
        /// Nullable, so a record can have a start without an end.
        /// </summary>
        [JsonProperty]
        public DateTime? End { get; set; }

        [JsonProperty]
        public double? Quantity { get; set; }
        
        [JsonProperty]
        public int Tag { get; set; }
    }
}
