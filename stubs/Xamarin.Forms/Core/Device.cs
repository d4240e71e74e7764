// Stand-in for the Xamarin.Forms package (not served by the package feeds here).
// Device: reports Android; BeginInvokeOnMainThread and StartTimer go onto ONE main-thread queue that the
// host and tests run (RunPending / RunUntil), timers fire when due by Device.Clock; OpenUri is recorded.
// DependencyService: what the host registers is what Get returns.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;

namespace Xamarin.Forms
{
    public static class Device
    {
        public const string iOS = "iOS";
        public const string Android = "Android";
        public const string UWP = "UWP";
        public const string WPF = "WPF";

        sealed class Timer
        {
            public DateTime Due;
            public TimeSpan Interval;
            public Func<bool> Callback;
        }

        sealed class MainThreadContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state)
            {
                BeginInvokeOnMainThread(() => d(state));
            }

            public override void Send(SendOrPostCallback d, object state)
            {
                if (Thread.CurrentThread.ManagedThreadId == pumpThreadId)
                {
                    d(state);
                    return;
                }
                using (var done = new ManualResetEventSlim())
                {
                    BeginInvokeOnMainThread(() =>
                    {
                        try { d(state); }
                        finally { done.Set(); }
                    });
                    done.Wait();
                }
            }

            public override SynchronizationContext CreateCopy()
            {
                return this;
            }
        }

        static readonly object gate = new object();
        static readonly Queue<Action> queue = new Queue<Action>();
        static readonly List<Timer> timers = new List<Timer>();
        static readonly AutoResetEvent signal = new AutoResetEvent(false);
        static readonly MainThreadContext context = new MainThreadContext();
        static readonly List<Uri> openedUris = new List<Uri>();
        static volatile int pumpThreadId = -1;

        public static string RuntimePlatform
        {
            get { return Android; }
        }

        [Obsolete("Use RuntimePlatform instead.")]
        public static TargetPlatform OS
        {
            get { return TargetPlatform.Android; }
        }

        public static TargetIdiom Idiom { get; set; } = TargetIdiom.Phone;

        /// <summary>The clock the timers are due by; a test may replace it.</summary>
        public static Func<DateTime> Clock { get; set; } = () => DateTime.UtcNow;

        /// <summary>Called for each OpenUri after it is recorded (the host may show or follow the address).</summary>
        public static Action<Uri> OpenUriHandler { get; set; }

        /// <summary>Every address passed to OpenUri, oldest first.</summary>
        public static IReadOnlyList<Uri> OpenedUris
        {
            get { lock (gate) return openedUris.ToList(); }
        }

        public static void BeginInvokeOnMainThread(Action action)
        {
            if (action == null)
                throw new ArgumentNullException(nameof(action));
            lock (gate)
                queue.Enqueue(action);
            signal.Set();
        }

        public static void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            if (callback == null)
                throw new ArgumentNullException(nameof(callback));
            lock (gate)
                timers.Add(new Timer { Due = Clock() + interval, Interval = interval, Callback = callback });
            signal.Set();
        }

        public static void OpenUri(Uri uri)
        {
            lock (gate)
                openedUris.Add(uri);
            OpenUriHandler?.Invoke(uri);
        }

        /// <summary>
        /// The app starts anew (a new process on a phone): what the last run left queued or timed is dropped.
        /// </summary>
        public static void Reset()
        {
            lock (gate)
            {
                queue.Clear();
                timers.Clear();
            }
        }

        /// <summary>
        /// Runs, on the calling thread (the main thread), the actions queued so far and the timers due now;
        /// awaits inside them come back to this queue. Returns how many ran. An exception from an action
        /// leaves the rest queued.
        /// </summary>
        public static int RunPending()
        {
            var previous = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(context);
            pumpThreadId = Thread.CurrentThread.ManagedThreadId;
            int ran = 0;
            try
            {
                int count;
                lock (gate)
                    count = queue.Count;
                for (int i = 0; i < count; i++)
                {
                    Action action;
                    lock (gate)
                    {
                        if (queue.Count == 0)
                            break;
                        action = queue.Dequeue();
                    }
                    ran++;
                    action();
                }

                List<Timer> due;
                lock (gate)
                {
                    var now = Clock();
                    due = timers.Where(t => t.Due <= now).OrderBy(t => t.Due).ToList();
                    foreach (var t in due)
                        timers.Remove(t);
                }
                foreach (var t in due)
                {
                    ran++;
                    bool again = t.Callback();
                    if (again)
                    {
                        t.Due = Clock() + t.Interval;
                        lock (gate)
                            timers.Add(t);
                    }
                }
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(previous);
            }
            return ran;
        }

        /// <summary>
        /// Runs the main-thread queue until the condition holds (checked after each round) or the timeout
        /// (real time; Timeout.InfiniteTimeSpan for none) passes. Returns whether the condition held.
        /// </summary>
        public static bool RunUntil(Func<bool> condition, TimeSpan timeout)
        {
            var watch = Stopwatch.StartNew();
            while (true)
            {
                int ran = RunPending();
                if (condition())
                    return true;
                if (timeout != Timeout.InfiniteTimeSpan && watch.Elapsed >= timeout)
                    return false;
                if (ran > 0)
                    continue;
                TimeSpan wait = TimeSpan.FromMilliseconds(50);
                lock (gate)
                {
                    if (timers.Count > 0)
                    {
                        var untilTimer = timers.Min(t => t.Due) - Clock();
                        if (untilTimer < wait)
                            wait = untilTimer < TimeSpan.Zero ? TimeSpan.Zero : untilTimer;
                    }
                }
                signal.WaitOne(wait);
            }
        }
    }

    public static class DependencyService
    {
        static readonly object gate = new object();
        static readonly Dictionary<Type, Type> types = new Dictionary<Type, Type>();
        static readonly Dictionary<Type, object> instances = new Dictionary<Type, object>();

        /// <summary>The registered instance (one per type, created on first use), or null when none is registered.</summary>
        public static T Get<T>() where T : class
        {
            lock (gate)
            {
                object instance;
                if (instances.TryGetValue(typeof(T), out instance))
                    return (T)instance;
                Type impl;
                if (!types.TryGetValue(typeof(T), out impl))
                    return null;
                instance = Activator.CreateInstance(impl);
                instances[typeof(T)] = instance;
                return (T)instance;
            }
        }

        /// <summary>Registers T for itself and for each interface it implements.</summary>
        public static void Register<T>() where T : class
        {
            lock (gate)
            {
                types[typeof(T)] = typeof(T);
                instances.Remove(typeof(T));
                foreach (var i in typeof(T).GetInterfaces())
                {
                    types[i] = typeof(T);
                    instances.Remove(i);
                }
            }
        }

        public static void Register<TInterface, TImplementation>() where TInterface : class where TImplementation : class, TInterface
        {
            lock (gate)
            {
                types[typeof(TInterface)] = typeof(TImplementation);
                instances.Remove(typeof(TInterface));
            }
        }

        public static void RegisterSingleton<T>(T instance) where T : class
        {
            lock (gate)
                instances[typeof(T)] = instance;
        }
    }
}
