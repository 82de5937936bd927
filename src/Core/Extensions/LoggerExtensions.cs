using System.Runtime.CompilerServices;
using Lightning.MAUI.Core.Enums;
using Lightning.MAUI.Core.Helpers;

namespace Lightning.MAUI.Core.Extensions;

/// <summary>
/// The app's logging shapes over ILogger: entry/exit scopes, tagged exceptions and level-gated debug lines.
/// </summary>
public static class LoggerExtensions
{
    /// <summary>
    /// Logs entry now and exit when the returned scope is disposed. With logOnExit the message is
    /// evaluated again on exit, so a state that changed inside the scope shows in the exit line.
    /// </summary>
    public static IDisposable LogInOut(this ILogger logger, Func<string>? message = null, bool? logOnExit = null,
        [CallerMemberName] string memberName = "")
    {
        logger?.LogDebug("--> {Member} {Message}", memberName, message?.Invoke());
        return new LogScope(() => logger?.LogDebug("<-- {Member} {Message}", memberName,
            logOnExit == true ? message?.Invoke() : null));
    }

    public static void LogException(this ILogger logger, string tag, string message, Exception exception,
        string? member = null)
        => logger?.LogError(exception, "{Tag}.{Member}: {Message}", tag, member, message);

    public static void LogException(this ILogger logger, string message, Exception exception)
        => logger?.LogError(exception, "{Message}", message);

    public static void LogDebugException(this ILogger logger, string tag, string message, Exception exception,
        string? member = null)
        => logger?.LogDebug(exception, "{Tag}.{Member}: {Message}", tag, member, message);

    public static void LogInfo(this ILogger logger, string tag, string message, string? member = null)
        => logger?.LogInformation("{Tag}.{Member}: {Message}", tag, member, message);

    /// <summary>
    /// Writes a debug line only when the app's log level (Detailed = Verbose) admits debug output.
    /// </summary>
    public static void LogDebug(this ILogger logger, string source, string message, LogEventLevel level,
        [CallerMemberName] string method = "")
    {
        if (level is LogEventLevel.Verbose or LogEventLevel.Debug)
            logger?.LogDebug("{Source}.{Method}: {Message}", source, method, message);
    }

    public static void LogThreadDispatcher(this ILogger logger, string message, string callingFile, string callingMethod)
        => logger?.LogTrace("{Message}", message.AddCallerDetailsToMessage(callingFile, callingMethod));

    private sealed class LogScope(Action onDispose) : IDisposable
    {
        private Action? _onDispose = onDispose;

        public void Dispose()
        {
            _onDispose?.Invoke();
            _onDispose = null;
        }
    }
}
