// Stands in for the phone itself under MAUI Essentials: DeviceInfo (an Android phone), AppInfo (the
// installed app and its settings screen) and DeviceDisplay (the phone's screen).
using System.Reflection;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Devices;

namespace DeviceStandIn;

/// <summary>An Android phone. The name comes from env LIGHTNING_DEVICE_NAME when set.</summary>
public sealed class DeviceInfoStandIn : IDeviceInfo
{
    public string Model => "Pixel 7";

    public string Manufacturer => "Google";

    public string Name { get; } = Environment.GetEnvironmentVariable("LIGHTNING_DEVICE_NAME") ?? "Pixel 7";

    public string VersionString => "14";

    public Version Version => new(14, 0);

    public DevicePlatform Platform => DevicePlatform.Android;

    public DeviceIdiom Idiom => DeviceIdiom.Phone;

    public DeviceType DeviceType => DeviceType.Virtual;
}

/// <summary>The installed app, named after the loaded Lightning.MAUI assembly.</summary>
public sealed class AppInfoStandIn : IAppInfo
{
    /// <summary>How many times the app's settings screen was opened.</summary>
    public static int SettingsShown;

    static AssemblyName App => (AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == "Lightning.MAUI")
        ?? Assembly.GetEntryAssembly() ?? typeof(AppInfoStandIn).Assembly).GetName();

    public string PackageName => App.Name.ToLowerInvariant();

    public string Name => App.Name;

    public string VersionString => Version.ToString(3);

    public Version Version => App.Version ?? new Version(1, 0, 0);

    public string BuildString => Version.Revision < 0 ? "0" : Version.Revision.ToString();

    public void ShowSettingsUI()
    {
        Interlocked.Increment(ref SettingsShown);
        StandIns.Print("AppInfo.ShowSettingsUI: app settings opened");
    }

    public AppTheme RequestedTheme => AppTheme.Light;

    public AppPackagingModel PackagingModel => AppPackagingModel.Packaged;

    public LayoutDirection RequestedLayoutDirection => LayoutDirection.LeftToRight;
}

/// <summary>A 1080x2400 portrait phone screen.</summary>
public sealed class DeviceDisplayStandIn : IDeviceDisplay
{
    public bool KeepScreenOn { get; set; }

    public DisplayInfo MainDisplayInfo => new(1080, 2400, 2.625, DisplayOrientation.Portrait, DisplayRotation.Rotation0, 60);

    public event EventHandler<DisplayInfoChangedEventArgs> MainDisplayInfoChanged { add { } remove { } }
}

/// <summary>
/// The named font sizes (Device.GetNamedSize) that MAUI's Android platform registers as a dependency
/// service, in Android's scaled points.
/// </summary>
#pragma warning disable CS0618
public sealed class FontNamedSizeStandIn : Microsoft.Maui.Controls.Internals.IFontNamedSizeService
{
    public double GetNamedSize(Microsoft.Maui.Controls.NamedSize size, Type targetElementType, bool useOldSizes) => size switch
    {
        Microsoft.Maui.Controls.NamedSize.Micro => useOldSizes ? 9 : 10,
        Microsoft.Maui.Controls.NamedSize.Small => useOldSizes ? 12 : 14,
        Microsoft.Maui.Controls.NamedSize.Medium => useOldSizes ? 14 : 17,
        Microsoft.Maui.Controls.NamedSize.Large => useOldSizes ? 18 : 22,
        Microsoft.Maui.Controls.NamedSize.Body => 16,
        Microsoft.Maui.Controls.NamedSize.Caption => 12,
        Microsoft.Maui.Controls.NamedSize.Header => 96,
        Microsoft.Maui.Controls.NamedSize.Title => 24,
        Microsoft.Maui.Controls.NamedSize.Subtitle => 16,
        _ => 14
    };
}
#pragma warning restore CS0618
