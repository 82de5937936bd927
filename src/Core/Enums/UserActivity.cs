/*
 * App lifecycle and page visibility events; None is the zero default.
 */
namespace Lightning.MAUI.Core.Enums
{
    public enum UserActivity
    {
        None,
        EnterForeground,
        PageAppeared,
        PageDisappeared,
        EnterBackground
    }
}
