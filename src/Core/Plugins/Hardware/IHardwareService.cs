/*
 * Device hardware contract covering status bar color and visibility, top notch and safe area
 * queries, and an emulator check.
 */
namespace Lightning.MAUI.Core.Plugins.Hardware;

public interface IHardwareService
{
    void UpdateStatusBarColor(int a, int r, int g, int b);

    void ShowStatusBar(bool hide, bool animated = false);

    bool HasTopNotch();

    float[] GetSafeArea();

    bool IsEmulator();
}
