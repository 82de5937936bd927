/*
 * Template handler model: optional Id plus handler and description strings, referenced from
 * Template.TemplateHandlerId by Guid.
 */
using System;
using Newtonsoft.Json;

namespace Lightning.MAUI.Core.Shared.Models.Notifications
{
    public class TemplateHandler
    {
        [JsonProperty]
        public virtual Guid? Id { get; set; }
        
        [JsonProperty]
        public string Handler { get; set; }
        
        [JsonProperty]
        public string Description { get; set; }
    }
}
