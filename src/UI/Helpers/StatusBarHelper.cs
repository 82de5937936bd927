namespace Lightning.MAUI.UI.Helpers;

/// <summary>
/// Colours of the system status bar while a page is shown. Only Android lets an app colour the bar
/// itself; elsewhere the calls do nothing.
/// </summary>
public static class StatusBarHelper
{
    /// <summary>
    /// Sets the status bar background colour.
    /// </summary>
    public static void SetStatusBarColor(Page page, Color color)
    {
#if ANDROID
        Platform.CurrentActivity?.Window?.SetStatusBarColor(color.ToPlatform());
#endif
    }

    /// <summary>
    /// Sets the status bar icons light (for a dark colour) or dark (for a light colour).
    /// </summary>
    public static void SetStatusBarIconColor(Page page, Color color)
    {
#if ANDROID
        var window = Platform.CurrentActivity?.Window;
        if (window is not null)
            new AndroidX.Core.View.WindowInsetsControllerCompat(window, window.DecorView).AppearanceLightStatusBars = color.GetLuminosity() < 0.5;
#endif
    }
}
