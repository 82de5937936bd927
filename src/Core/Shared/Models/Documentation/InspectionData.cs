/*
 * Recursive tree node with name, value and media strings; Contents holds the children and starts
 * empty, so leaves carry an empty list.
 */
using Newtonsoft.Json;

namespace Lightning.MAUI.Core.Shared.Models.Documentation;

public sealed class InspectionData
{
    [JsonProperty]
    public string? Name { get; set; }

    [JsonProperty]
    public string? Value { get; set; }

    [JsonProperty]
    public string? Media { get; set; }

    [JsonProperty]
    public IList<InspectionData> Contents { get; set; } = [];
}
