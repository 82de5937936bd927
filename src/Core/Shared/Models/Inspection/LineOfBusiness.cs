/*
 * Line-of-business entry with an overridable Id and LobCode, a description and an integer Order;
 * FormLineOfBusiness joins it to forms.
 */
using Newtonsoft.Json;

namespace Lightning.MAUI.Core.Shared.Models.Inspection;

public class LineOfBusiness
{
    [JsonProperty]
    public virtual Guid? Id { get; set; }

    [JsonProperty]
    public virtual string? LobCode { get; set; }

    [JsonProperty]
    public string? Description { get; set; }

    [JsonProperty]
    public int Order { get; set; }
}
