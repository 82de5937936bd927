/*
 * Assignable kinds; All is zero, so it is the default value.
 */
namespace Lightning.MAUI.Core.Enums
{
    public enum AssignableType
    {
        All = 0,
        Creatable,
        Defined
    }
}
