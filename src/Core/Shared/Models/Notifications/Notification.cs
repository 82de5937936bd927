/*
 * Notification record linking a template Guid and a claim Guid to content, an email and a
 * cellphone recipient, a timestamp, a success flag and response text.
 */
using System;
using Newtonsoft.Json;

namespace Lightning.MAUI.Core.Shared.Models.Notifications
{
    public class Notification
    {
        /// <summary>
        /// Nullable, so a notification can exist before it has an identifier.
        /// </summary>
        [JsonProperty]
        public virtual Guid? Id { get; set; }
        
        [JsonProperty]
        public Guid TemplateId { get; set; }
        
        [JsonProperty]
        public string Content { get; set; }
        
        [JsonProperty]
        public Guid ClaimId { get; set; }
        
        [JsonProperty]
        public string RecipientEmail { get; set; }
        
        [JsonProperty]
        public string RecipientCellphone { get; set; }

        [JsonProperty]
        public DateTime Timestamp { get; set; }
        
        [JsonProperty]
        public bool Success { get; set; }

        [JsonProperty]
        public string Response { get; set; }
    }
}
