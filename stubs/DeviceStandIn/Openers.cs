// Stands in for the other apps the phone hands work to, under MAUI Essentials' Launcher, PhoneDialer,
// Email and Map: nothing opens here; each records what it was asked to open (public lists a test
// can read) and prints it.
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.ApplicationModel.Communication;
using Microsoft.Maui.Devices.Sensors;

namespace DeviceStandIn;

/// <summary>
/// Opens URIs whose scheme an installed app handles (<see cref="Schemes"/>; add e.g. "hover" to
/// install that app) and records them.
/// </summary>
public sealed class LauncherStandIn : ILauncher
{
    /// <summary>URIs and files opened, in order.</summary>
    public static readonly List<string> Opened = new();

    /// <summary>The schemes the phone's installed apps handle.</summary>
    public static readonly HashSet<string> Schemes = new(StringComparer.OrdinalIgnoreCase) { "http", "https", "mailto", "tel", "sms", "geo", "market" };

    public Task<bool> CanOpenAsync(Uri uri)
    {
        ArgumentNullException.ThrowIfNull(uri);
        lock (Schemes) return Task.FromResult(uri.IsAbsoluteUri && Schemes.Contains(uri.Scheme));
    }

    public async Task<bool> OpenAsync(Uri uri)
    {
        if (!await CanOpenAsync(uri)) return false;
        Record("Launcher.OpenAsync", uri.ToString());
        return true;
    }

    public Task<bool> OpenAsync(OpenFileRequest request)
    {
        ArgumentNullException.ThrowIfNull(request?.File);
        Record("Launcher.OpenAsync file", request.File.FullPath);
        return Task.FromResult(true);
    }

    public Task<bool> TryOpenAsync(Uri uri) => OpenAsync(uri);

    static void Record(string what, string target)
    {
        lock (Opened) Opened.Add(target);
        StandIns.Print(what + ": " + target);
    }
}

/// <summary>Records the numbers dialled.</summary>
public sealed class PhoneDialerStandIn : IPhoneDialer
{
    /// <summary>Numbers dialled, in order.</summary>
    public static readonly List<string> Dialed = new();

    public bool IsSupported => true;

    public void Open(string number)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(number);
        lock (Dialed) Dialed.Add(number);
        StandIns.Print("PhoneDialer.Open: " + number);
    }
}

/// <summary>Records the e-mails composed.</summary>
public sealed class EmailStandIn : IEmail
{
    /// <summary>Messages composed, in order.</summary>
    public static readonly List<EmailMessage> Composed = new();

    public bool IsComposeSupported => true;

    public Task ComposeAsync(EmailMessage message)
    {
        message ??= new EmailMessage();
        lock (Composed) Composed.Add(message);
        StandIns.Print($"Email.ComposeAsync: to {string.Join(";", message.To ?? [])} subject \"{message.Subject}\"");
        return Task.CompletedTask;
    }
}

/// <summary>Records the map navigations asked for.</summary>
public sealed class MapStandIn : IMap
{
    /// <summary>One map request: coordinates or a placemark, and the launch options.</summary>
    public sealed record Request(double? Latitude, double? Longitude, Placemark Placemark, MapLaunchOptions Options);

    /// <summary>Maps opened, in order.</summary>
    public static readonly List<Request> Opened = new();

    public Task OpenAsync(double latitude, double longitude, MapLaunchOptions options) =>
        Record(new Request(latitude, longitude, null, options), $"{latitude},{longitude}");

    public Task OpenAsync(Placemark placemark, MapLaunchOptions options)
    {
        ArgumentNullException.ThrowIfNull(placemark);
        return Record(new Request(null, null, placemark, options), placemark.ToString());
    }

    public async Task<bool> TryOpenAsync(double latitude, double longitude, MapLaunchOptions options)
    {
        await OpenAsync(latitude, longitude, options);
        return true;
    }

    public async Task<bool> TryOpenAsync(Placemark placemark, MapLaunchOptions options)
    {
        await OpenAsync(placemark, options);
        return true;
    }

    static Task Record(Request request, string where)
    {
        ArgumentNullException.ThrowIfNull(request.Options);
        lock (Opened) Opened.Add(request);
        StandIns.Print($"Map.OpenAsync: {where} \"{request.Options.Name}\" {request.Options.NavigationMode}");
        return Task.CompletedTask;
    }
}
