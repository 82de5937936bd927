/*
 * Two accuracy levels. Course is the zero value and so the default.
 */
namespace Lightning.MAUI.Core.Plugins.Location
{
    public enum LocationAccuracy
    {
        Course,
        Fine
    }
}
