/*
 * Runs work in the background without waiting, and lets at most ten bodies execute at once through
 * one shared semaphore. Each Run call queues a Task.Run wrapper that waits for a slot and checks
 * the token again. It then runs the work, logs the outcome and gives the slot back in finally.
 * Failures never reach the caller; they go only to the optional onError callback.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Lightning.MAUI.Core.Contracts;
using Microsoft.Extensions.Logging;

namespace Lightning.MAUI.Core.Infrastructure;

internal class BackgroundTaskRunner : IBackgroundTaskRunner
{
	private const int MAX_CONCURRENCY = 10;
	/// <summary>
	/// Shared by both Run overloads, so the limit of ten counts delegates and async functions
	/// together.
	/// </summary>
	private readonly SemaphoreSlim _concurrencyLimiter;

	private readonly ILogger<BackgroundTaskRunner> _logger;
	public BackgroundTaskRunner(ILogger<BackgroundTaskRunner> logger)
	{
		_concurrencyLimiter = new SemaphoreSlim(MAX_CONCURRENCY);
		_logger = logger;
	}

	public void Run(Func<CancellationToken, Task> taskFunc, Action<Exception> onError = null, CancellationToken token = default, string taskName = null)
	{
		// Because the token is also passed to Task.Run, a token cancelled before the wrapper
		// starts skips the whole body: nothing is logged and onError is not called.
		_ = Task.Run(async () =>
		{
			_logger.LogInformation($"Run: Starting task '{taskName ?? "Unnamed"}'.");
			// The flag guards the release: if WaitAsync throws on cancellation, no slot was taken,
			// and releasing anyway would raise the count above ten.
			var acquired = false;
			try
			{
				await _concurrencyLimiter.WaitAsync(token);
				acquired = true;
				// The token can be cancelled right after a slot is granted; the early return still
				// passes through finally and frees the slot.
				if (token.IsCancellationRequested)
				{
					_logger.LogWarning($"Run: Task '{taskName ?? "Unnamed"}' is cancelled.");
					return;
				}

				// A cancellation thrown inside taskFunc lands in the catch below, so it is logged
				// as an error and passed to onError like any other failure.
				await taskFunc(token);
				_logger.LogInformation($"Run: Task '{taskName ?? "Unnamed"}' is done.");
			}
			catch (Exception ex)
			{
				_logger.LogError(ex, $"Run: Task '{taskName ?? "Unnamed"}' failed.");

				onError?.Invoke(ex);
			}
			finally
			{
				if (acquired)
					_concurrencyLimiter.Release();
			}
		}, token);
	}

	public void Run(Action action, Action<Exception> onError = null, CancellationToken token = default, string taskName = null)
	{
		_ = Task.Run(async () =>
		{
			_logger.LogInformation($"Run: Starting task '{taskName ?? "Unnamed"}'.");
			var acquired = false;
			try
			{
				await _concurrencyLimiter.WaitAsync(token);
				acquired = true;
				if (token.IsCancellationRequested)
				{
					_logger.LogWarning($"Run: Task '{taskName ?? "Unnamed"}' is cancelled.");
					return;
				}

				action();
				_logger.LogInformation($"Run: Task '{taskName ?? "Unnamed"}' is done.");
			}
			catch (Exception ex)
			{
				// Unlike the async overload, this one does not log the failure; it only hands it
				// to onError.
				onError?.Invoke(ex);
			}
			finally
			{
				if (acquired)
					_concurrencyLimiter.Release();
			}
		}, token);
	}
}
