/*
 * Reports the main display width in pixels and in device-independent units, which is the pixel
 * width divided by density, cut to two decimals toward zero.
 */
namespace Lightning.MAUI.Core.Helpers;

public static class DisplayHelper
{
#pragma warning disable CA1416
    public static double DeviceWidth => Microsoft.Maui.Devices.DeviceDisplay.MainDisplayInfo.Width;

    public static double DisplayWidth => Math.Round(DeviceWidth / DeviceDensity, 2, MidpointRounding.ToZero);
#pragma warning restore CA1416

    /// <summary>
    /// The density is read once, when the class initializes, while the width properties are read on
    /// every access.
    /// </summary>
    public static double DeviceDensity = Microsoft.Maui.Devices.DeviceDisplay.MainDisplayInfo.Density;
}
