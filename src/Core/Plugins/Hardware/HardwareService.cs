namespace Lightning.MAUI.Core.Plugins.Hardware;

/// <summary>
/// Status bar and screen facts. The status bar exists only on the phone (ANDROID); elsewhere there
/// is none to colour or hide and the safe area has no insets.
/// </summary>
public class HardwareService : IHardwareService
{
    /// <summary>
    /// A status bar taller than the standard 24dp means a cut-out (notch).
    /// </summary>
    private const float STANDARD_STATUS_BAR_HEIGHT = 24f;

    public void UpdateStatusBarColor(int a, int r, int g, int b)
    {
#if ANDROID
        Platform.CurrentActivity?.Window?.SetStatusBarColor(Android.Graphics.Color.Argb(a, r, g, b));
#endif
    }

    public void ShowStatusBar(bool hide, bool animated = false)
    {
#if ANDROID
        var window = Platform.CurrentActivity?.Window;
        if (hide)
            window?.AddFlags(Android.Views.WindowManagerFlags.Fullscreen);
        else
            window?.ClearFlags(Android.Views.WindowManagerFlags.Fullscreen);
#endif
    }

    public bool HasTopNotch() => GetSafeArea()[1] > STANDARD_STATUS_BAR_HEIGHT;

    /// <summary>
    /// Left, top, right and bottom insets in device-independent units.
    /// </summary>
    public float[] GetSafeArea()
    {
#if ANDROID
        var insets = Platform.CurrentActivity?.Window?.DecorView.RootWindowInsets;
        var density = (float)DeviceDisplay.Current.MainDisplayInfo.Density;
        if (insets != null && density > 0)
            return [insets.SystemWindowInsetLeft / density, insets.SystemWindowInsetTop / density,
                insets.SystemWindowInsetRight / density, insets.SystemWindowInsetBottom / density];
#endif
        return [0f, 0f, 0f, 0f];
    }

    public bool IsEmulator() => DeviceInfo.Current.DeviceType == DeviceType.Virtual;
}
