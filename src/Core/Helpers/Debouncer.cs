namespace Lightning.MAUI.Core.Helpers;

/// <summary>
/// Runs an action once calls have paused for the given time; each new call restarts the wait and
/// drops the action before it.
/// </summary>
public sealed class Debouncer
{
    private CancellationTokenSource _cancellation;

    public void Debounce(int milliseconds, Action action)
    {
        var cancellation = new CancellationTokenSource();
        Interlocked.Exchange(ref _cancellation, cancellation)?.Cancel();

        Task.Delay(milliseconds, cancellation.Token).ContinueWith(task =>
        {
            if (!task.IsCanceled)
                action();
        }, TaskScheduler.Default);
    }
}
