/*
 * Bridges async code into synchronous callers by running tasks synchronously, and marshals actions
 * or async delegates onto the main thread, returning a task that completes with them.
 */
using System;
using System.Threading.Tasks;

namespace Lightning.MAUI.Core.Framework.Threading
{
    public interface ILegacyThreadDispatcher
    {
        void RunTaskSynchronously(Task task);
        void RunTaskSynchronously(Func<Task> taskResult);
        T RunTaskSynchronously<T>(Func<Task<T>> taskResult);
        Task InvokeOnMainThreadAsync(Action action);
        Task InvokeOnMainThreadAsync(Func<Task> taskResult);
        Task<T> InvokeOnMainThreadAsync<T>(Func<Task<T>> taskResult);
    }
}
