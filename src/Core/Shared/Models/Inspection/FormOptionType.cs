/*
 * Groups the FormOptions that carry its Id and gives them a Name and a ReportTitle.
 */
using Newtonsoft.Json;

namespace Lightning.MAUI.Core.Shared.Models.Inspection;

public class FormOptionType
{
    [JsonProperty]
    public virtual Guid? Id { get; set; }

    [JsonProperty]
    public string? Name { get; set; }

    [JsonProperty]
    public string? ReportTitle { get; set; }
}
