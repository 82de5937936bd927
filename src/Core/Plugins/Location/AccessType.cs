/*
 * Location access levels. None is the zero value and the default.
 */
namespace Lightning.MAUI.Core.Plugins.Location;

public enum AccessType
{
    None,
    Partial,
    Full
}
