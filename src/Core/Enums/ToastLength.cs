/*
 * Toast display duration choice: short or long; Short is the default.
 */
namespace Lightning.MAUI.Core.Enums
{
    public enum ToastLength
    {
        Short, Long
    }
}
