using System;

namespace Lightning.MAUI.Core.Enums
{
    [Flags]
    public enum PlatformCode
    {
        None = 0,
        Ios = 1,
        Droid = 2,
        UWP = 3,
        /// <summary>
        /// All is Ios | Droid, which is numerically 3.
        /// </summary>
        All = Ios | Droid
    }
}
