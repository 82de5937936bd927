/*
 * Forwards work to the app's UI dispatcher, logging each call with a message and the caller's file
 * and member, which C# fills in at the call site through the caller attributes. The dispatcher is
 * taken from App.LightningApp in the constructor, so that app must exist before an instance is
 * created.
 */
using System.Runtime.CompilerServices;
using Lightning.MAUI.Core.Extensions;
using Microsoft.Extensions.Logging;

namespace Lightning.MAUI.Core.Framework.Threading;

public class MauiThreadDispatcher : IMauiThreadDispatcher
{
    private readonly ILogger _logger;
    private readonly IDispatcher _uiDispatcher;

    public MauiThreadDispatcher(ILogger<MauiThreadDispatcher> logger)
    {
        _logger = logger;
        _uiDispatcher = App.LightningApp.Dispatcher;
    }

    /// <inheritdoc />
    public Task<T> DispatchAsync<T>(Func<T> func,
        string message = "",
        [CallerFilePath] string callingFile = "",
        [CallerMemberName] string callingMethod = "")
    {
        try
        {
            _logger.LogThreadDispatcher(message, callingFile, callingMethod);
            return _uiDispatcher.DispatchAsync(func);
        }
        catch (Exception e)
        {
            _logger.LogException("Task DispatchAsync<T>(Func<T> func ...", e);
        }

        // Reached only when logging or dispatching throws, and callers then get null rather than a
        // task.
        return null;
    }

    /// <inheritdoc />
    public Task DispatchAsync(Action action,
        string message = "",
        [CallerFilePath] string callingFile = "",
        [CallerMemberName] string callingMethod = "")
    {
        try
        {
            _logger.LogThreadDispatcher(message, callingFile, callingMethod);
            return _uiDispatcher.DispatchAsync(action);
        }
        catch (Exception e)
        {
            _logger.LogException("Task DispatchAsync(Action action ...", e);
        }
        // As in the overload above, a failed dispatch is logged and returns null.
        return null;
    }
}
