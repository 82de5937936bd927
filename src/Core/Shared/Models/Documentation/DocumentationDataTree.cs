/*
 * Roots a documentation tree with a claim number, a claim date and top-level InspectionData nodes;
 * the node list starts out empty.
 */
using Newtonsoft.Json;

namespace Lightning.MAUI.Core.Shared.Models.Documentation;

public sealed class DocumentationDataTree
{
    [JsonProperty]
    public string? ClaimNo { get; set; }

    [JsonProperty]
    public DateTime ClaimDate { get; set; }

    [JsonProperty]
    public IList<InspectionData> InspectionData { get; set; } = [];
}
