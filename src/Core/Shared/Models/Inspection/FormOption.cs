/*
 * Defines one choice in the FormOptionType named by FormOptionTypeId, with its text, an optional
 * asset category, an optional date range, an icon, a GalleryLink flag and an integer Order.
 */
using Newtonsoft.Json;

namespace Lightning.MAUI.Core.Shared.Models.Inspection;

public class FormOption
{
    [JsonProperty]
    public virtual Guid? Id { get; set; }

    [JsonProperty]
    public Guid FormOptionTypeId { get; set; }

    [JsonProperty]
    public string? OptionText { get; set; }

    [JsonProperty]
    public Guid? AssetCategoryId { get; set; }

    [JsonProperty]
    public DateTime? StartDate { get; set; }

    [JsonProperty]
    public DateTime? EndDate { get; set; }

    [JsonProperty]
    public string? IconUrl { get; set; }

    [JsonProperty]
    public bool GalleryLink { get; set; }

    [JsonProperty]
    public int Order { get; set; }

}
