/*
 * Topic model with a nullable Id, a topic name and a description; TopicTemplate links topics to
 * templates.
 */
using System;
using Newtonsoft.Json;

namespace Lightning.MAUI.Core.Shared.Models.Notifications
{
    public class Topic
    {
        [JsonProperty]
        public virtual Guid? Id { get; set; }
        
        [JsonProperty]
        public string TopicName { get; set; }
        
        [JsonProperty]
        public string Description { get; set; }
    }
}
