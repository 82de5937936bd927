/*
 * Free-text note attached to one claim under one tracking type, with a nullable Id and an integer
 * tag.
 */
using System;
using Newtonsoft.Json;

namespace Lightning.MAUI.Core.Shared.Models.Trackings
{
    public class TrackingNote
    {
        [JsonProperty]
        public virtual Guid? Id { get; set; }

        [JsonProperty]
        public Guid TrackingTypeId { get; set; }

        [JsonProperty]
        public Guid ClaimId { get; set; }

        [JsonProperty]
        public string Note { get; set; }

        [JsonProperty]
        public int Tag { get; set; }
    }
}
