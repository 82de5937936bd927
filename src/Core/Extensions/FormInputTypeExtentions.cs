/*
 * Reads a form input's InputType text as an InspectionView, giving Undefined for a null input or
 * unparsable text.
 */
using Lightning.MAUI.Core.Enums;
using Lightning.MAUI.Core.Services.Models.Inspection;

namespace Lightning.MAUI.Core.Extensions;

public static class FormInputTypeExtentions
{
    public static InspectionView ToInspectionView(this FormInputType input)
    {
        return Enum.TryParse(input?.InputType, out InspectionView result) ? result : InspectionView.Undefined;
    }
}
