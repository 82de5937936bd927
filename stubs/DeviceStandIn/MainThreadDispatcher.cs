// Stands in for the Android main (UI) thread's Looper behind MAUI's IDispatcherProvider/IDispatcher:
// queued work runs in order on one dedicated thread, which also carries a SynchronizationContext so
// that awaits made there come back to it, as on the phone.
using System.Collections.Concurrent;
using Microsoft.Maui.Dispatching;

namespace DeviceStandIn;

/// <summary>
/// The dispatcher of the one "main thread". Every thread gets this dispatcher, so work dispatched
/// from anywhere runs on the main thread.
/// </summary>
public sealed class MainThreadDispatcher : IDispatcher, IDispatcherProvider
{
    readonly BlockingCollection<Action> _queue = new();
    readonly Thread _thread;

    /// <summary>Exceptions thrown by work on the main thread (printed, then kept here).</summary>
    public static readonly List<Exception> Errors = new();

    public MainThreadDispatcher()
    {
        _thread = new Thread(Run) { IsBackground = true, Name = "main" };
        _thread.Start();
    }

    /// <summary>The main thread.</summary>
    public Thread Thread => _thread;

    public bool IsDispatchRequired => Thread.CurrentThread != _thread;

    public IDispatcher GetForCurrentThread() => this;

    public bool Dispatch(Action action)
    {
        ArgumentNullException.ThrowIfNull(action);
        return _queue.TryAdd(action);
    }

    public bool DispatchDelayed(TimeSpan delay, Action action)
    {
        ArgumentNullException.ThrowIfNull(action);
        Task.Delay(delay).ContinueWith(_ => Dispatch(action));
        return true;
    }

    public IDispatcherTimer CreateTimer() => new MainThreadTimer(this);

    void Run()
    {
        SynchronizationContext.SetSynchronizationContext(new MainThreadContext(this));
        foreach (var action in _queue.GetConsumingEnumerable())
        {
            try
            {
                action();
            }
            catch (Exception ex)
            {
                lock (Errors) Errors.Add(ex);
                Console.Error.WriteLine("[main thread] unhandled: " + ex);
            }
        }
    }

    /// <summary>Posts awaits' continuations back to the main thread.</summary>
    sealed class MainThreadContext(MainThreadDispatcher dispatcher) : SynchronizationContext
    {
        public override void Post(SendOrPostCallback d, object state) => dispatcher.Dispatch(() => d(state));

        public override void Send(SendOrPostCallback d, object state)
        {
            if (!dispatcher.IsDispatchRequired) { d(state); return; }
            using var done = new ManualResetEventSlim();
            Exception error = null;
            dispatcher.Dispatch(() => { try { d(state); } catch (Exception ex) { error = ex; } finally { done.Set(); } });
            done.Wait();
            if (error != null) throw error;
        }

        public override SynchronizationContext CreateCopy() => this;
    }

    /// <summary>A timer whose Tick runs on the main thread.</summary>
    sealed class MainThreadTimer(MainThreadDispatcher dispatcher) : IDispatcherTimer
    {
        Timer _timer;
        int _generation;

        public TimeSpan Interval { get; set; }

        public bool IsRepeating { get; set; } = true;

        public bool IsRunning { get; private set; }

        public event EventHandler Tick;

        public void Start()
        {
            Stop();
            IsRunning = true;
            var generation = ++_generation;
            _timer = new Timer(_ => dispatcher.Dispatch(() => OnTick(generation)), null, Interval, IsRepeating ? Interval : Timeout.InfiniteTimeSpan);
        }

        public void Stop()
        {
            IsRunning = false;
            _generation++;
            _timer?.Dispose();
            _timer = null;
        }

        void OnTick(int generation)
        {
            if (!IsRunning || generation != _generation) return;
            if (!IsRepeating) Stop();
            Tick?.Invoke(this, EventArgs.Empty);
        }
    }
}
