/*
 * Records one stored answer: the claim, ClaimResult and ClaimFormInput it belongs to, when it was
 * taken, an optional FormOptionId, the Result string, a Complete flag and a Path.
 */
using Newtonsoft.Json;

namespace Lightning.MAUI.Core.Shared.Models.Inspection;

public class ClaimInputResult
{
    [JsonProperty]
    public virtual Guid? Id { get; set; }

    [JsonProperty]
    public Guid ClaimId { get; set; }

    [JsonProperty]
    public Guid ClaimResultId { get; set; }

    [JsonProperty]
    public Guid ClaimFormInputId { get; set; }

    [JsonProperty]
    public DateTime Timestamp { get; set; }

    [JsonProperty]
    public Guid? FormOptionId { get; set; }

    [JsonProperty]
    public string? Result { get; set; }

    [JsonProperty]
    public bool Complete { get; set; }

    [JsonProperty]
    public string? Path { get; set; }
}
