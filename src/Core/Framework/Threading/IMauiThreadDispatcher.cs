/*
 * Dispatches an action or function and awaits its result; the CallerFilePath and CallerMemberName
 * parameters are filled in automatically at each call site, alongside an optional message.
 */
using System.Runtime.CompilerServices;

namespace Lightning.MAUI.Core.Framework.Threading
{
    public interface IMauiThreadDispatcher
    {
        Task<T> DispatchAsync<T>(Func<T> func, string message = "", [CallerFilePath] string callingFile = "", [CallerMemberName] string callingMethod = "");
        Task DispatchAsync(Action action, string message = "", [CallerFilePath] string callingFile = "", [CallerMemberName] string callingMethod = "");
    }
}
