/*
 * Copies a FormInput's structure onto one claim: the same form, text, type, option, parent and
 * sub-form ids, sort order and flags, plus ClaimId, ClaimResultId, ClaimAssetCategoryId and a
 * Name.
 */
using Newtonsoft.Json;

namespace Lightning.MAUI.Core.Shared.Models.Inspection;

public class ClaimFormInput
{
    [JsonProperty]
    public virtual Guid? Id { get; set; }

    /// <summary>
    /// The non-nullable Guid ids here default to Guid.Empty when the JSON omits them; only the
    /// option, option-type, parent and sub-form ids can be null.
    /// </summary>
    [JsonProperty]
    public Guid ClaimId { get; set; }

    [JsonProperty]
    public Guid ClaimResultId { get; set; }

    [JsonProperty]
    public Guid FormId { get; set; }

    [JsonProperty]
    public Guid FormTextId { get; set; }

    [JsonProperty]
    public Guid? FormOptionId { get; set; }

    [JsonProperty]
    public int SortOrder { get; set; }

    [JsonProperty]
    public bool IsOptional { get; set; }

    [JsonProperty]
    public Guid? FormOptionTypeId { get; set; }

    [JsonProperty]
    public Guid FormInputTypeId { get; set; }

    [JsonProperty]
    public Guid? ParentFormInputId { get; set; }

    [JsonProperty]
    public Guid? ParentFormOptionId { get; set; }

    [JsonProperty]
    public string? Name { get; set; }

    [JsonProperty]
    public string? NodeTitle { get; set; }

    [JsonProperty]
    public Guid? SubFormId { get; set; }

    [JsonProperty]
    public Guid ClaimAssetCategoryId { get; set; }

    [JsonProperty]
    public bool Placeholder { get; set; }

    [JsonProperty]
    public bool IsReportVisible { get; set; }
}
