/*
 * Two button styles. Complete is the zero value and so the default.
 */
namespace Lightning.MAUI.Core.Model;

public enum CompleteButtonStyle
{
    Complete,
    Continue,
}
