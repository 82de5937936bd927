// Stands in for the device under MAUI Essentials: on plain net10.0 every Essentials API throws
// NotImplementedInReferenceAssemblyException. Install puts the stand-ins of this project in place
// through MAUI's own internal SetDefault/SetCurrent hooks, and the main-thread dispatcher through
// DispatcherProvider.SetCurrent and MainThread's own hook, as the Android platform code does on a phone.
using System.Reflection;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.ApplicationModel.Communication;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Devices.Sensors;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Media;
using Microsoft.Maui.Networking;
using Microsoft.Maui.Storage;

namespace DeviceStandIn;

/// <summary>
/// Installs the device stand-ins and the main-thread dispatcher.
/// </summary>
public static class StandIns
{
    static readonly object _lock = new();

    /// <summary>The folder that holds preferences, secure storage, app data and cache.</summary>
    public static string Folder { get; private set; }

    /// <summary>The dispatcher of the "main thread" (one per process).</summary>
    public static MainThreadDispatcher Dispatcher { get; private set; }

    /// <summary>The connectivity stand-in; set <see cref="ConnectivityStandIn.NetworkAccess"/> to change it.</summary>
    public static ConnectivityStandIn Connectivity { get; private set; }

    /// <summary>The location stand-in; set <see cref="GeolocationStandIn.Location"/> to move the device.</summary>
    public static GeolocationStandIn Geolocation { get; private set; }

    /// <summary>
    /// Installs every stand-in. Storage lives in <paramref name="folder"/> (default: a new temp folder).
    /// The dispatcher is started once per process; a later call only moves storage to the new folder.
    /// </summary>
    public static string Install(string folder = null)
    {
        lock (_lock)
        {
            folder ??= Path.Combine(Path.GetTempPath(), "lightning-device-" + Guid.NewGuid().ToString("N")[..8]);
            Directory.CreateDirectory(folder);
            Folder = Path.GetFullPath(folder);

            if (Dispatcher == null)
            {
                Dispatcher = new MainThreadDispatcher();
                DispatcherProvider.SetCurrent(Dispatcher);
                // MainThread does not go through the dispatcher provider; it has its own hook.
                typeof(MainThread).GetMethod("SetCustomImplementation", BindingFlags.Static | BindingFlags.NonPublic)!
                    .Invoke(null, [new Func<bool>(() => !Dispatcher.IsDispatchRequired), new Action<Action>(a => Dispatcher.Dispatch(a))]);
                Connectivity = new ConnectivityStandIn();
                Geolocation = new GeolocationStandIn();
                Hook(typeof(DeviceInfo), "SetCurrent", new DeviceInfoStandIn());
                Hook(typeof(AppInfo), "SetCurrent", new AppInfoStandIn());
                Hook(typeof(DeviceDisplay), "SetCurrent", new DeviceDisplayStandIn());
                Hook(typeof(Microsoft.Maui.Networking.Connectivity), "SetCurrent", Connectivity);
                Hook(typeof(Microsoft.Maui.Devices.Sensors.Geolocation), "SetDefault", Geolocation);
                Hook(typeof(Launcher), "SetDefault", new LauncherStandIn());
                Hook(typeof(PhoneDialer), "SetDefault", new PhoneDialerStandIn());
                Hook(typeof(Email), "SetDefault", new EmailStandIn());
                Hook(typeof(Map), "SetDefault", new MapStandIn());
                Hook(typeof(MediaPicker), "SetDefault", new MediaPickerStandIn());
                PermissionsStandIn.Install();
#pragma warning disable CS0618
                Microsoft.Maui.Controls.DependencyService.RegisterSingleton<Microsoft.Maui.Controls.Internals.IFontNamedSizeService>(new FontNamedSizeStandIn());
#pragma warning restore CS0618
            }

            Hook(typeof(Preferences), "SetDefault", new PreferencesStandIn(Path.Combine(Folder, "preferences.json")));
            Hook(typeof(SecureStorage), "SetDefault", new SecureStorageStandIn(Path.Combine(Folder, "securestorage.json")));
            Hook(typeof(FileSystem), "SetCurrent", new FileSystemStandIn(Folder));
            return Folder;
        }
    }

    /// <summary>Writes what the device was asked to do, as a phone would show it.</summary>
    internal static void Print(string text) => Console.WriteLine("[device] " + text);

    static void Hook(Type api, string setter, object implementation) =>
        api.GetMethod(setter, BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public)!
            .Invoke(null, [implementation]);
}
