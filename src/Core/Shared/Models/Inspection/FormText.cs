/*
 * Holds the Text and Hint strings that inputs reference through FormTextId.
 */
using Newtonsoft.Json;

namespace Lightning.MAUI.Core.Shared.Models.Inspection;

public class FormText
{
    [JsonProperty]
    public virtual Guid? Id { get; set; }

    [JsonProperty]
    public string? Text { get; set; }


    [JsonProperty]
    public string? Hint { get; set; }
}
