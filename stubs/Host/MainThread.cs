// Stands in for the phone's UI thread (Android's main Looper, iOS's main run loop): one dedicated thread that
// runs posted work and timers in time order, with a SynchronizationContext so awaits started on it resume on it.
// Each start of the app is a generation: work and timers left from an earlier one are dropped, as when the
// phone's process ends.
using System.Diagnostics;

namespace MelveLia.Host
{
    internal static class MainThread
    {
        private sealed class Work
        {
            public int Generation;
            public Action Action;
            public Func<bool> Timer;
            public TimeSpan Interval;
            public TimeSpan Due;
        }

        private sealed class Context : SynchronizationContext
        {
            private readonly int generation;

            public Context(int generation)
            {
                this.generation = generation;
            }

            public override SynchronizationContext CreateCopy() => this;

            public override void Post(SendOrPostCallback d, object state) => Enqueue(generation, () => d(state));

            public override void Send(SendOrPostCallback d, object state) => Invoke(() => { d(state); return 0; });
        }

        private static readonly object gate = new object();
        private static readonly Queue<Work> queue = new Queue<Work>();
        private static readonly List<Work> timers = new List<Work>();
        private static readonly Stopwatch clock = Stopwatch.StartNew();
        private static readonly AsyncLocal<int> origin = new AsyncLocal<int>();
        private static Thread thread;
        private static Context context;
        private static volatile int generation;

        public static bool IsCurrent => Thread.CurrentThread == thread;

        // Work started from an earlier generation's code keeps that generation, so it is dropped too.
        private static int CallerGeneration => origin.Value != 0 ? origin.Value : generation;

        public static void NewGeneration()
        {
            lock (gate)
            {
                generation++;
                context = new Context(generation);
                timers.RemoveAll(t => t.Generation != 0);
                if (thread == null)
                {
                    thread = new Thread(Loop) { IsBackground = true, Name = "main" };
                    thread.Start();
                }
                Monitor.PulseAll(gate);
            }
        }

        public static void Post(Action action) => Enqueue(CallerGeneration, action);

        // A callback that returns true runs again after the same interval; exempt timers outlive generations.
        public static void StartTimer(TimeSpan interval, Func<bool> callback, bool exempt = false)
        {
            lock (gate)
            {
                timers.Add(new Work { Generation = exempt ? 0 : CallerGeneration, Timer = callback, Interval = interval, Due = clock.Elapsed + interval });
                Monitor.PulseAll(gate);
            }
        }

        public static T Invoke<T>(Func<T> func)
        {
            if (IsCurrent)
            {
                return func();
            }
            var done = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            Post(() =>
            {
                try
                {
                    done.SetResult(func());
                }
                catch (Exception e)
                {
                    done.SetException(e);
                }
            });
            if (!((IAsyncResult)done.Task).AsyncWaitHandle.WaitOne(TimeSpan.FromSeconds(30)))
            {
                throw new TimeoutException("The main thread did not run the work within 30 s.");
            }
            return done.Task.GetAwaiter().GetResult();
        }

        private static void Enqueue(int generation, Action action)
        {
            lock (gate)
            {
                queue.Enqueue(new Work { Generation = generation, Action = action, Due = clock.Elapsed });
                Monitor.PulseAll(gate);
            }
        }

        private static void Loop()
        {
            while (true)
            {
                var work = Next();
                if (work.Generation != 0 && work.Generation != generation)
                {
                    continue;
                }
                SynchronizationContext.SetSynchronizationContext(context);
                origin.Value = work.Generation == 0 ? generation : work.Generation;
                try
                {
                    if (work.Timer == null)
                    {
                        work.Action();
                    }
                    else if (work.Timer())
                    {
                        lock (gate)
                        {
                            work.Due = clock.Elapsed + work.Interval;
                            timers.Add(work);
                        }
                    }
                }
                catch (Exception e)
                {
                    // On a real phone an unhandled exception on the UI thread ends the app. Here
                    // it is recorded through Phone.Fail and the loop goes on.
                    Phone.Fail(e);
                }
            }
        }

        private static Work Next()
        {
            lock (gate)
            {
                while (true)
                {
                    Work timer = null;
                    foreach (var t in timers)
                    {
                        if (timer == null || t.Due < timer.Due)
                        {
                            timer = t;
                        }
                    }
                    var now = clock.Elapsed;
                    if (timer != null && timer.Due <= now && (queue.Count == 0 || timer.Due <= queue.Peek().Due))
                    {
                        timers.Remove(timer);
                        return timer;
                    }
                    if (queue.Count > 0)
                    {
                        return queue.Dequeue();
                    }
                    Monitor.Wait(gate, timer == null ? Timeout.InfiniteTimeSpan : timer.Due - now);
                }
            }
        }
    }
}
