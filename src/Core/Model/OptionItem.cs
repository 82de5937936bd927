/*
 * Plain mutable model for a selectable option. Kind records where it came from, such as FormInput
 * or FormOption, and each converter fills only the fields that source has.
 */
using System;
using Lightning.MAUI.Core.Services.Models.Inspection;

namespace Lightning.MAUI.Core.Model;

public class OptionItem
{
	public string Status { get; set; }
	public string Value { get; set; }
	public bool IsCustom { get; set; }

	public OptionItemKind Kind { get; set; }
	public Guid Id { get; set; }
	public string OptionText { get; set; }

	public Guid? AssetCategoryId { get; set; }
	public string IconUrl { get; set; }
	public bool GalleryLink { get; set; }
	public int Order { get; set; }
}
