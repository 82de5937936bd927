/*
 * Link record that pairs one Topic Guid with one Template Guid and has its own nullable Id.
 */
using System;
using Newtonsoft.Json;

namespace Lightning.MAUI.Core.Shared.Models.Notifications
{
    public class TopicTemplate
    {
        [JsonProperty]
        public virtual Guid? Id { get; set; }
        
        [JsonProperty]
        public Guid TopicId { get; set; }
        
        [JsonProperty]
        public Guid TemplateId { get; set; }
    }
}
