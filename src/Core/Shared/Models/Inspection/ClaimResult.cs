/*
 * Ties a claim to one Form with a start date; ClaimFormInput and ClaimInputResult point back to it
 * through ClaimResultId.
 */
using Newtonsoft.Json;

namespace Lightning.MAUI.Core.Shared.Models.Inspection;

public class ClaimResult
{
    [JsonProperty]
    public virtual Guid? Id { get; set; }

    [JsonProperty]
    public Guid ClaimId { get; set; }

    [JsonProperty]
    public DateTime StartDate { get; set; }

    [JsonProperty]
    public Guid FormId { get; set; }
}
