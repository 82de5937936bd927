// Stands in for the Lightning.MAUI app's backend: starts the stand-in server on 127.0.0.1 (port from the first argument, default 5080).
var port = args.Length > 0 && int.TryParse(args[0], out var given) ? given : 5080;
var app = LightningServer.LightningServerApp.Build(port, args.Length > 1 ? args[1] : null);
app.Lifetime.ApplicationStarted.Register(() => Console.WriteLine($"LightningServer listening on {string.Join(", ", app.Urls)}"));
app.Run();
