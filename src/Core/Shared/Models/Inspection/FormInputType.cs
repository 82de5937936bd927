/*
 * Names an input kind with a ShowComplete flag; inputs reference it through FormInputTypeId.
 */
using Newtonsoft.Json;

namespace Lightning.MAUI.Core.Shared.Models.Inspection;

public class FormInputType
{
    [JsonProperty]
    public virtual Guid? Id { get; set; }

    [JsonProperty]
    public string? InputType { get; set; }

    [JsonProperty]
    public bool ShowComplete { get; set; }
}
