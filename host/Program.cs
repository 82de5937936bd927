// The host's part of starting Lightning.MAUI, as MAUI on Android does it (MainApplication and the
// activity): install the main-thread dispatcher and the device, build the app through
// MauiProgram.CreateMauiApp(), create the App's window, raise its lifecycle and keep the main thread
// running, printing each Shell navigation until stopped (Ctrl+C / SIGTERM). Pages are never rendered:
// no platform handlers exist here.
// Usage: Lightning.MAUI.Host [device-folder]   (default: a new temp folder)
using System.Runtime.InteropServices;
using DeviceStandIn;
using Lightning.MAUI;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;

var stopped = new TaskCompletionSource();
using var sigint = PosixSignalRegistration.Create(PosixSignal.SIGINT, Stop);
using var sigterm = PosixSignalRegistration.Create(PosixSignal.SIGTERM, Stop);

var folder = StandIns.Install(args.Length > 0 ? args[0] : null);
Console.WriteLine($"[host] device folder: {folder}");

await MainThread.InvokeOnMainThreadAsync(() =>
{
    // MainApplication.CreateMauiApp()
    var mauiApp = MauiProgram.CreateMauiApp();
    var application = mauiApp.Services.GetRequiredService<IApplication>();

    // The activity: its window, then the window's lifecycle.
    var window = application.CreateWindow(new ActivationState(new MauiContext(mauiApp.Services)));
    if (Shell.Current is { } shell)
    {
        Console.WriteLine($"[host] shell at {shell.CurrentState?.Location}");
        shell.Navigated += (_, e) => Console.WriteLine($"[host] navigated ({e.Source}): {e.Current?.Location}");
    }
    else
        Console.WriteLine($"[host] window page: {(window as Window)?.Page?.GetType().Name ?? "none"} (not a Shell)");
    window.Created();
    window.Activated();
    window.Resumed();
});

Console.WriteLine("[host] running; Ctrl+C to stop");
await stopped.Task;
Console.WriteLine("[host] stopped");

void Stop(PosixSignalContext context)
{
    context.Cancel = true;
    stopped.TrySetResult();
}
