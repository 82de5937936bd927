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
