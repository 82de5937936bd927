namespace Lightning.MAUI.Core.Extensions;

public static class SemaphoreSlimExtensions
{
    private static readonly TimeSpan DEFAULT_LOCK_TIMEOUT = TimeSpan.FromMinutes(1);

    /// <summary>
    /// Waits for the semaphore and hands back a scope that releases it. Throws TimeoutException,
    /// naming the lock, when it is not free within a minute.
    /// </summary>
    public static async Task<IDisposable> LockAsyncWithTimeout(this SemaphoreSlim semaphore, string lockName)
    {
        if (!await semaphore.WaitAsync(DEFAULT_LOCK_TIMEOUT).ConfigureAwait(false))
            throw new TimeoutException($"Timed out waiting for lock '{lockName}'.");

        return new Releaser(semaphore);
    }

    private sealed class Releaser(SemaphoreSlim semaphore) : IDisposable
    {
        private SemaphoreSlim _semaphore = semaphore;

        public void Dispose() => Interlocked.Exchange(ref _semaphore, null)?.Release();
    }
}
