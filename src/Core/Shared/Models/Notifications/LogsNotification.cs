/*
 * Notification model with recipients and adjuster as plain strings, plus attached media files.
 */
using System.Collections.Generic;
using Lightning.MAUI.Core.Shared.Models.Media;
using Newtonsoft.Json;

namespace Lightning.MAUI.Core.Shared.Models.Notifications
{
    public sealed class LogsNotification
    {
        [JsonProperty]
        public string Recipients { get; set; }

        [JsonProperty]
        public string Adjuster { get; set; }

        /// <summary>
        /// Starts as an empty list, so Files is non-null unless it is set to null.
        /// </summary>
        [JsonProperty]
        public IList<MediaAsset> Files { get; set; } = new List<MediaAsset>();
    }
}
