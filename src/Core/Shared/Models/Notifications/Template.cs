/*
 * Notification template model: optional Id, the Guid of its TemplateHandler, a notification type
 * string and the template content.
 */
using System;
using Newtonsoft.Json;

namespace Lightning.MAUI.Core.Shared.Models.Notifications
{
    public class Template
    {
        [JsonProperty]
        public virtual Guid? Id { get; set; }
        
        [JsonProperty]
        public Guid TemplateHandlerId { get; set; }
        
        [JsonProperty]
        public string NotificationType { get; set; }
        
        [JsonProperty]
        public string Content { get; set; }
    }
}
