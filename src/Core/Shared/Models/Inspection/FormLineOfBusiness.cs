/*
 * Join row that links one Form to one LineOfBusiness by id, so several rows let one form span
 * several lines.
 */
using Newtonsoft.Json;

namespace Lightning.MAUI.Core.Shared.Models.Inspection;

public class FormLineOfBusiness
{
	[JsonProperty]
    public virtual Guid? Id { get; set; }

    [JsonProperty]
    public Guid LineOfBusinessId { get; set; }

    [JsonProperty]
    public Guid FormId { get; set; }
}
