/*
 * Platform bit flags; All is 3, covering Ios and Droid only, not UWP.
 */
using System;

namespace Lightning.MAUI.Core.Enums
{
    [Flags]
    public enum PlatformCode
    {
        None = 0,
        Ios = 1,
        Droid = 2,
        UWP = 4,
        All = Ios | Droid
    }
}
