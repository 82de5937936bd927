/*
 * Attaches a Tag string to a ClaimFormInput, optionally together with one FormOption id, which may
 * be null.
 */
using Newtonsoft.Json;

namespace Lightning.MAUI.Core.Shared.Models.Inspection;

public class FormRule
{
    [JsonProperty]
    public virtual Guid? Id { get; set; }

    [JsonProperty]
    public Guid ClaimFormInputId { get; set; }

    [JsonProperty]
    public Guid? FormOptionId { get; set; }

    [JsonProperty]
    public string? Tag { get; set; }
}
