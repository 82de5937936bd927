/*
 * Submission model for a tracking: the last tracking's Guid, the tracking type by Guid and by
 * code, the claim by Guid, unique id and number, the adjuster id, a note and the transaction date.
 */
using System;
using Lightning.MAUI.Core.Shared.Serialization;
using Newtonsoft.Json;

namespace Lightning.MAUI.Core.Shared.Models.Trackings
{
    public class TrackingSubmit
    {
        [JsonProperty]
        public Guid LastTrackingId { get; set; }

        [JsonProperty]
        public Guid TrackingTypeId { get; set; }

        [JsonProperty]
        public string TrackingCode { get; set; }

        [JsonProperty]
        public Guid ClaimId { get; set; }

        [JsonProperty]
        public string ClaimUniqueId { get; set; }

        [JsonProperty]
        public string ClaimNo { get; set; }

        [JsonProperty]
        public string AdjusterId { get; set; }

        [JsonProperty]
        public string Note { get; set; }

        [JsonProperty]
        public DateTime TransactionDate { get; set; }
    }
}
