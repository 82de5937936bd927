/*
 * Bit flags for changed claim dates; All is 7, combining the three flags 1, 2 and 4.
 */
using System;

namespace Lightning.MAUI.Core.Enums
{
    [Flags]
    public enum ClaimChangedValues
    {
        None = 0,
        FirstContact = 1,
        InspectionDate = 2,
        FirstReportDate = 4,
        All = 7
    }
}
