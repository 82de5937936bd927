/*
 * Bridges async code into blocking callers and onto the MAUI main thread. The blocking overloads
 * wait on a ManualResetEventSlim that a continuation sets, so they return whatever the task's
 * outcome is; only the generic one surfaces failures, by rethrowing. The main-thread overloads all
 * funnel into the generic InvokeOnMainThreadAsync, which runs the work inline on the main thread
 * or posts it through MainThread, mirroring the outcome into a TaskCompletionSource.
 */
using Microsoft.Extensions.Logging;

namespace Lightning.MAUI.Core.Framework.Threading;

public sealed class LegacyThreadDispatcher : ILegacyThreadDispatcher
{
    private readonly ILogger _logger;

    /// <summary>
    /// Initializes a new instance of the <see cref="LegacyThreadDispatcher"/> class.
    /// </summary>
    /// <param name="logProvider">The log provider.</param>
    public LegacyThreadDispatcher(
        ILogger<LegacyThreadDispatcher> logProvider)
    {
        _logger = logProvider;
    }

    /// <inheritdoc />
    public void RunTaskSynchronously(Task task)
    {
        if (task == null)
        {
            return;
        }

        // The continuation runs whether the task succeeds, faults or is cancelled, so the wait
        // ends in every outcome and the task's exception is never rethrown here.
        var manEvent = new ManualResetEventSlim();
        try
        {
            _ = Task.Run(() => task.ContinueWith((_) =>
            {
                manEvent.Set();
            }));
            // Blocks the calling thread until the continuation sets the event.
            manEvent.Wait();
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Error running task synchronously");
        }
        finally
        {
            manEvent.Reset();
        }
    }

    /// <inheritdoc />
    public void RunTaskSynchronously(Func<Task> taskResult)
    {
        try
        {
            // A null func gives a null task, which the overload above ignores. An exception thrown
            // while creating the task is logged and swallowed.
            var inputTask = taskResult?.Invoke();
            RunTaskSynchronously(inputTask);
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Error running function task synchronously");
        }
    }

    /// <inheritdoc />
    public T RunTaskSynchronously<T>(Func<Task<T>> taskResult)
    {
        try
        {
            // tcs copies the outcome of resultTask: its original inner exceptions, its
            // cancellation, or its result.
            var tcs = new TaskCompletionSource<T>();
            var resultTask = taskResult.Invoke();
            if (resultTask == null)
            {
                return default;
            }

            var newTask = Task.Run(() => resultTask.ContinueWith(t =>
            {
                if (t.IsFaulted)
                {
                    tcs.SetException(t.Exception.InnerExceptions);
                }
                else if (t.IsCanceled)
                {
                    tcs.SetCanceled();
                }
                else
                {
                    tcs.SetResult(t.Result);
                }
            }));
            // Waiting on newTask ensures the continuation has already completed tcs before Result
            // is read.
            RunTaskSynchronously(newTask);
            // For a faulted or cancelled task, Result throws AggregateException, which is logged
            // below and rethrown to the caller.
            return tcs.Task.Result;
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Error running function task synchronously");
            throw;
        }
    }

    /// <inheritdoc />
    public Task InvokeOnMainThreadAsync(Action action)
    {
        if (action == null)
        {
            return Task.CompletedTask;
        }

        // Exceptions from the action are logged and turned into a false result, so the returned
        // task never faults because of the action itself.
        Func<Task<bool>> task = () =>
        {
            try
            {
                action.Invoke();
                return Task.FromResult(true);
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Error invoking action on main thread");
                return Task.FromResult(false);
            }
        };

        // Resolves to the generic overload, which runs the work inline when already on the main
        // thread.
        return InvokeOnMainThreadAsync(task);
    }

    /// <inheritdoc />
    public Task InvokeOnMainThreadAsync(Func<Task> taskResult)
    {
        try
        {
            var taskCompletionSource = new TaskCompletionSource<bool>();

            // Completes with false only when the task faulted or could not be obtained. A cancelled
            // task is not faulted, so it reports true.
            Func<Task<bool>> task = async () =>
            {
                try
                {
                    await taskResult.Invoke()
                        .ContinueWith(t =>
                        {
                            if (t.IsFaulted)
                            {
                                _logger.LogError(t.Exception, "Task ran on main thread encountered an error");
                                taskCompletionSource.SetResult(false);
                            }
                            else
                            {
                                taskCompletionSource.SetResult(true);
                            }
                        });
                }
                catch (Exception e)
                {
                    _logger.LogError(e, "Task ran on main thread encountered an error");
                    // TrySetResult does not throw if a result was already set.
                    taskCompletionSource.TrySetResult(false);
                }

                var result = await taskCompletionSource.Task;
                return result;
            };
            // The dispatch task is discarded. Callers follow taskCompletionSource, which completes
            // once taskResult's task finishes.
            _ = InvokeOnMainThreadAsync(task);

            return taskCompletionSource.Task;
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Error invoking task function on main thread.");
            throw;
        }
    }

    /// <inheritdoc />
    public Task<T> InvokeOnMainThreadAsync<T>(Func<Task<T>> taskResult)
    {
        T result = default;
        if (taskResult == null)
        {
            // A null func yields a completed task holding the default of T.
            return Task.FromResult(result);
        }

        // On the main thread the task is returned as is. Otherwise the work is posted, and this
        // method returns before the work starts.
        if (!MainThread.IsMainThread)
        {
            var taskCompletionSource = new TaskCompletionSource<T>();
            MainThread.BeginInvokeOnMainThread(async () =>
            {
                var task = taskResult.Invoke();
                await task.ContinueWith(t =>
                {
                    if (t.Exception != null)
                    {
                        _logger.LogError(t.Exception, "Failed to run task on main thread.");
                        // Passing InnerExceptions lets an awaiting caller see the original
                        // exception rather than an AggregateException.
                        taskCompletionSource.SetException(t.Exception.InnerExceptions);
                        return;
                    }

                    if (t.IsCanceled)
                    {
                        taskCompletionSource.SetCanceled();
                        return;
                    }

                    taskCompletionSource.SetResult(t.Result);
                });
            });

            return taskCompletionSource.Task;
        }

        return taskResult.Invoke();
    }
}
