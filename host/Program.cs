// The host's part of starting Lightning.MAUI, as MAUI on Android does it (MainApplication and the
// activity, see HostPlatform): the main-thread dispatcher and the device, MauiProgram.CreateMauiApp(),
// the App's window and its lifecycle, then the main thread kept running, printing each Shell
// navigation until stopped (Ctrl+C / SIGTERM). Pages are never drawn: no platform handlers exist here.
// Usage: Lightning.MAUI.Host [device-folder]   (default: a new temp folder)
using System.Runtime.InteropServices;
using Lightning.MAUI.Host;

var stopped = new TaskCompletionSource();
using var sigint = PosixSignalRegistration.Create(PosixSignal.SIGINT, Stop);
using var sigterm = PosixSignalRegistration.Create(PosixSignal.SIGTERM, Stop);

await HostPlatform.StartAsync(args.Length > 0 ? args[0] : null);

Console.WriteLine("[host] running; Ctrl+C to stop");
await stopped.Task;
Console.WriteLine("[host] stopped");

void Stop(PosixSignalContext context)
{
	context.Cancel = true;
	stopped.TrySetResult();
}
