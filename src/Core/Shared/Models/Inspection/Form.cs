/*
 * Describes one form with a name, description, completion status text and icon URL; StartDate and
 * EndDate are non-nullable, so absent values become DateTime.MinValue.
 */
using Newtonsoft.Json;

namespace Lightning.MAUI.Core.Shared.Models.Inspection;

public class Form
{
    [JsonProperty]
    public virtual Guid? Id { get; set; }

    [JsonProperty]
    public virtual string? Name { get; set; }

    [JsonProperty]
    public string? Description { get; set; }

    [JsonProperty]
    public DateTime StartDate { get; set; }

    [JsonProperty]
    public DateTime EndDate { get; set; }

    [JsonProperty]
    public string? CompleteStatus { get; set; }

    [JsonProperty]
    public string? IconUrl { get; set; }
}
