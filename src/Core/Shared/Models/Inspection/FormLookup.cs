/*
 * Closes BaseFormLookup over the base entity classes as a sealed, concrete type.
 */
namespace Lightning.MAUI.Core.Shared.Models.Inspection;

public sealed class FormLookup : BaseFormLookup<
    Form,
    FormInput,
    FormInputType,
    FormLineOfBusiness,
    FormOption,
    FormOptionType,
    FormRule,
    FormText,
    LineOfBusiness>
{
}
