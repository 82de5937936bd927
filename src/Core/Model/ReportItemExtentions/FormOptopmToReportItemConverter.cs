/*
 * Turns a FormOption into an OptionItem of kind FormOption, copying Id, icon URL, order, gallery
 * link flag and text; option.Id must hold a value.
 */
using Lightning.MAUI.Core.Services.Models.Inspection;

namespace Lightning.MAUI.Core.Model.ReportItemExtentions;

public static class FormOptopmToReportItemConverter
{
	public static OptionItem ToReportItem(this FormOption option, bool isCustom = false)
	{
		return new OptionItem
		{
			Kind = OptionItemKind.FormOption,
			Id = option.Id.Value,
			IconUrl = option.IconUrl,
			Order = option.Order,
			GalleryLink = option.GalleryLink,
			OptionText = option.OptionText,
			IsCustom = isCustom
		};
	}
}
