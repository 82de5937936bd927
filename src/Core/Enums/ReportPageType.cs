/*
 * Report page kinds; Undefined is zero, the default for an unset value.
 */
namespace Lightning.MAUI.Core.Enums
{
    public enum ReportPageType
    {
        Undefined,
        Scope,
        ScopeInside,
        Property,
        Liability,
        ODA
    }
}
