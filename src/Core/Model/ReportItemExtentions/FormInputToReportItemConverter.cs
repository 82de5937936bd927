/*
 * Turns a ClaimFormInput into an OptionItem of kind FormInput, copying only Id and Name; input.Id
 * must hold a value.
 */
using Lightning.MAUI.Core.Services.Models.Inspection;

namespace Lightning.MAUI.Core.Model.ReportItemExtentions;

public static class FormInputToReportItemConverter
{
	public static OptionItem ToReportItem(this ClaimFormInput input, bool isCustom = false)
	{
		return new OptionItem
		{
			Kind = OptionItemKind.FormInput,
			Id = input.Id.Value,
			OptionText = input.Name,
			IsCustom = isCustom,
		};
	}
}
