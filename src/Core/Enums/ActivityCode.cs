/*
 * Activity codes with explicit numeric values; Unset is zero, the default value.
 */
namespace Lightning.MAUI.Core.Enums
{
    public enum ActivityCode
    {
        Unset = 0,
        FirstContact = 703,
        ActualInspectionDate = 704,
        GrossInitialEstimate = 705
    }
}
