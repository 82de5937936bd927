/*
 * Contract for launching background work, either a token-taking async delegate or a plain action,
 * each with an optional error callback, token and name.
 */
namespace Lightning.MAUI.Core.Contracts
{
    public interface IBackgroundTaskRunner
    {
        void Run(Func<CancellationToken, Task> taskFunc, Action<Exception> onError = null, CancellationToken token = default, string taskName = null);
        void Run(Action action, Action<Exception> onError = null, CancellationToken token = default, string taskName = null);
    }
}
