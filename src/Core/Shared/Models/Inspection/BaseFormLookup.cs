/*
 * Bundles the nine collections of form metadata into one JSON-mapped object and leaves every
 * element type generic. Each collection is a nullable IEnumerable, so an array missing from the
 * JSON stays null and readers must check for null before enumerating.
 */
using Newtonsoft.Json;

namespace Lightning.MAUI.Core.Shared.Models.Inspection;

/// <summary>
/// Each constraint lets a subclass swap in a type derived from the matching entity class while the
/// property names stay the same; FormLookup closes this class over the base classes.
/// </summary>
public abstract class BaseFormLookup<
    TForm,
    TFormInput,
    TFormInputType,
    TFormLineOfBusiness,
    TFormOption,
    TFormOptionType,
    TFormRule,
    TFormText,
    TLineOfBusiness>
    where TForm : Form
    where TFormInput : FormInput

    where TFormInputType : FormInputType

    where TFormLineOfBusiness : FormLineOfBusiness

    where TFormOption : FormOption

    where TFormOptionType : FormOptionType

    where TFormRule : FormRule

    where TFormText : FormText

    where TLineOfBusiness : LineOfBusiness
{
    [JsonProperty]
    public IEnumerable<TForm>? Forms { get; set; }

    [JsonProperty]
    public IEnumerable<TFormInput>? FormInputs { get; set; }

    [JsonProperty]
    public IEnumerable<TFormInputType>? FormInputTypes { get; set; }

    [JsonProperty]
    public IEnumerable<TFormLineOfBusiness>? FormLineOfBusinesses { get; set; }

    [JsonProperty]
    public IEnumerable<TFormOption>? FormOptions { get; set; }

    [JsonProperty]
    public IEnumerable<TFormOptionType>? FormOptionTypes { get; set; }

    [JsonProperty]
    public IEnumerable<TFormRule>? FormRules { get; set; }

    [JsonProperty]
    public IEnumerable<TFormText>? FormTexts { get; set; }

    [JsonProperty]
    public IEnumerable<TLineOfBusiness>? LineOfBusinesses { get; set; }
}
