/*
 * Static Android helpers, notably one that runs an action and swallows any exception it throws.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Microsoft.Maui.ApplicationModel;

namespace Lightning.MAUI.Platforms.Android.Framework;

public static class Utilities
{
    public static Context GetActivityContext()
    {
        return null;
    }

    /// <summary>
    /// Every exception type is caught and discarded, so callers get no sign of failure.
    /// </summary>
    public static void MaskException( Action action )
    {
        try
        {
            action();
        }
        catch { }
    }

    public static void Dispatch( Action action )
    {
    }
}
