/*
 * Kinds of inspection view: selection variants, measurement and text inputs, date and time, and
 * gallery; Undefined is the default.
 */
namespace Lightning.MAUI.Core.Enums
{
    public enum InspectionView
    {
        Undefined,
        SingleSelect,
        MultiSelectAdd,
        MultiSelect,
        Length,
        Text,
        Area,
        DateTime,
        Dimension,
        MandatorySelect,
        MandatorySelectAdd,
        Gallery
    }
}
