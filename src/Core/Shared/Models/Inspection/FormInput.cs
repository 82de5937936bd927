/*
 * Defines one input of a Form as a node that references by Guid its text, its input type, an
 * optional option type, a parent input or option and a sub-form, with SortOrder and flags
 * alongside.
 */
using Newtonsoft.Json;

namespace Lightning.MAUI.Core.Shared.Models.Inspection;

public class FormInput
{
    [JsonProperty]
    public virtual Guid? Id { get; set; }

    [JsonProperty]
    public Guid FormId { get; set; }

    [JsonProperty]
    public Guid FormTextId { get; set; }

    [JsonProperty]
    public int SortOrder { get; set; }

    [JsonProperty]
    public bool IsOptional { get; set; }

    /// <summary>
    /// Points at a FormOptionType; the FormOption rows that share this id supply the choices.
    /// </summary>
    [JsonProperty]
    public Guid? FormOptionTypeId { get; set; }

    [JsonProperty]
    public string? NodeTitle { get; set; }

    [JsonProperty]
    public Guid FormInputTypeId { get; set; }

    [JsonProperty]
    public Guid? ParentFormOptionId { get; set; }

    [JsonProperty]
    public Guid? ParentFormInputId { get; set; }

    [JsonProperty]
    public Guid? SubFormId { get; set; }

    [JsonProperty]
    public bool Placeholder { get; set; }

    [JsonProperty]
    public bool IsReportVisible { get; set; }
}
