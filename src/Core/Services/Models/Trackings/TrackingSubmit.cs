/*
 * Submission model that adds a TrackingCode enum kept out of JSON.
 */
using Lightning.MAUI.Core.Shared.Enums;
using Newtonsoft.Json;

namespace Lightning.MAUI.Core.Services.Models.Trackings;

public class TrackingSubmit : Lightning.MAUI.Core.Shared.Models.Trackings.TrackingSubmit
{
    [JsonIgnore]
    public TrackingCode Code { get; set; }
}
