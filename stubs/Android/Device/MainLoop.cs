// Stands in for the Android main (UI) thread and its Looper: one thread that runs posted work and due
// timers in order, and is the SynchronizationContext of the code it runs, so awaits come back to it.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace AndroidDevice
{
    public sealed class MainLoop : SynchronizationContext
    {
        readonly object _gate = new object();
        readonly Queue<Action> _queue = new Queue<Action>();
        readonly List<(TimeSpan Due, TimeSpan Interval, Func<bool> Callback)> _timers = new List<(TimeSpan, TimeSpan, Func<bool>)>();
        readonly Stopwatch _clock = Stopwatch.StartNew();
        readonly Thread _thread;
        bool _running;

        public MainLoop()
        {
            _thread = new Thread(Run) { IsBackground = true, Name = "main" };
            _thread.Start();
        }

        /// <summary>Raised on the main thread each time the queue runs empty after work.</summary>
        public event Action Drained;

        public bool IsMainThread => Thread.CurrentThread == _thread;

        /// <summary>No work queued or running and no timer due.</summary>
        public bool Idle
        {
            get
            {
                lock (_gate)
                    return !_running && _queue.Count == 0 && !_timers.Any(t => t.Due <= _clock.Elapsed);
            }
        }

        public override SynchronizationContext CreateCopy() => this;

        public override void Post(SendOrPostCallback d, object state) => Post(() => d(state));

        public override void Send(SendOrPostCallback d, object state) => Invoke(() =>
        {
            d(state);
            return true;
        });

        public void Post(Action action)
        {
            lock (_gate)
            {
                _queue.Enqueue(action);
                Monitor.PulseAll(_gate);
            }
        }

        /// <summary>Runs the function on the main thread and waits for its result.</summary>
        public T Invoke<T>(Func<T> function)
        {
            if (IsMainThread)
                return function();
            var result = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            Post(() =>
            {
                try
                {
                    result.SetResult(function());
                }
                catch (Exception e)
                {
                    result.SetException(e);
                }
            });
            return result.Task.GetAwaiter().GetResult();
        }

        /// <summary>Calls back on the main thread every interval while the callback answers true.</summary>
        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            lock (_gate)
            {
                _timers.Add((_clock.Elapsed + interval, interval, callback));
                Monitor.PulseAll(_gate);
            }
        }

        void Run()
        {
            SetSynchronizationContext(this);
            while (true)
            {
                Action next;
                lock (_gate)
                {
                    while (true)
                    {
                        if (_queue.Count > 0)
                        {
                            next = _queue.Dequeue();
                            break;
                        }
                        var now = _clock.Elapsed;
                        var due = _timers.OrderBy(t => t.Due).FirstOrDefault();
                        if (due.Callback != null && due.Due <= now)
                        {
                            _timers.Remove(due);
                            next = () =>
                            {
                                if (due.Callback())
                                    StartTimer(due.Interval, due.Callback);
                            };
                            break;
                        }
                        Monitor.Wait(_gate, due.Callback == null ? Timeout.Infinite : (int)Math.Max(1, (due.Due - now).TotalMilliseconds));
                    }
                    _running = true;
                }
                Execute(next);
                bool drained;
                lock (_gate)
                    drained = _queue.Count == 0;
                if (drained)
                    Execute(() => Drained?.Invoke());
                lock (_gate)
                    _running = false;
            }
        }

        /// <summary>An exception the app leaves unhandled on the main thread goes to the device log.</summary>
        static void Execute(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                Phone.Log("AndroidRuntime", "FATAL EXCEPTION: main\n" + e);
            }
        }
    }
}
