// Plain stand-in of the Android API (Android.OS) for this build.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;

namespace Android.OS
{
    /// <summary>The app's main thread: a queue of (due time, action) run by one thread with its own SynchronizationContext.</summary>
    public sealed class Looper : Java.Lang.Object
    {
        public static Looper MainLooper { get; } = new Looper();
        readonly object gate = new object();
        readonly List<(long Due, long Seq, Action Action)> queue = new List<(long, long, Action)>();
        readonly Stopwatch clock = Stopwatch.StartNew();
        readonly Thread thread;
        long seq;
        bool busy;
        int asyncVoidRunning;

        Looper()
        {
            // Unlike Android, where the main looper runs on the process's own main thread, this
            // stub starts a separate background thread and names it "main".
            thread = new Thread(Loop) { IsBackground = true, Name = "main" };
            thread.Start();
        }

        public bool IsCurrentThread => Thread.CurrentThread == thread;
        public void Post(Action action) => PostDelayed(action, 0);

        public void PostDelayed(Action action, long delayMillis)
        {
            lock (gate)
            {
                var item = (clock.ElapsedMilliseconds + Math.Max(0, delayMillis), seq++, action);
                int i = queue.FindIndex(q => q.Due > item.Item1);
                queue.Insert(i < 0 ? queue.Count : i, item);
                Monitor.PulseAll(gate);
            }
        }

        public void Invoke(Action action) => Invoke<object>(() => { action(); return null; });

        public T Invoke<T>(Func<T> func)
        {
            if (IsCurrentThread)
                return func();
            T result = default;
            ExceptionDispatchInfo error = null;
            using (var done = new ManualResetEventSlim())
            {
                Post(() =>
                {
                    try { result = func(); }
                    catch (Exception ex) { error = ExceptionDispatchInfo.Capture(ex); }
                    finally { done.Set(); }
                });
                done.Wait();
            }
            error?.Throw();
            return result;
        }

        public T Run<T>(Func<Task<T>> func)
        {
            if (IsCurrentThread)
                throw new InvalidOperationException("Run would block the main thread.");
            return Invoke(func).GetAwaiter().GetResult();
        }

        public void Run(Func<Task> func) => Run<object>(async () => { await func(); return null; });

        /// <summary>Blocks until nothing runs or is due within 50 ms and no async void method started here runs (at most 10 s for those, and not while a window waits for the user).</summary>
        public void WaitIdle()
        {
            if (IsCurrentThread)
                return;
            long asyncDeadline = clock.ElapsedMilliseconds + 10000;
            for (int settled = 0; settled < 2;)
            {
                lock (gate)
                {
                    while (busy || (queue.Count > 0 && queue[0].Due <= clock.ElapsedMilliseconds + 50)
                        || (asyncVoidRunning > 0 && clock.ElapsedMilliseconds < asyncDeadline && !Android.App.HostScreen.WaitsForUser))
                    {
                        Monitor.Wait(gate, 20);
                    }
                }
                settled++;
                Thread.Sleep(15);
            }
        }

        void Loop()
        {
            SynchronizationContext.SetSynchronizationContext(new LooperSynchronizationContext(this));
            while (true)
            {
                Action action;
                lock (gate)
                {
                    busy = false;
                    Monitor.PulseAll(gate);
                    while (queue.Count == 0 || queue[0].Due > clock.ElapsedMilliseconds)
                        Monitor.Wait(gate, queue.Count == 0 ? Timeout.Infinite : (int)Math.Max(1, queue[0].Due - clock.ElapsedMilliseconds));
                    action = queue[0].Action;
                    queue.RemoveAt(0);
                    busy = true;
                }
                try
                {
                    action();
                }
                catch (Exception ex)
                {
                    // A real app would crash here; the stand-in reports it and keeps the thread alive.
                    Console.Error.WriteLine("Unhandled exception on the main thread: " + ex);
                }
            }
        }

        sealed class LooperSynchronizationContext : SynchronizationContext
        {
            readonly Looper looper;

            public LooperSynchronizationContext(Looper looper)
            {
                this.looper = looper;
            }

            public override void Post(SendOrPostCallback d, object state) => looper.Post(() => d(state));
            public override void Send(SendOrPostCallback d, object state) => looper.Invoke(() => d(state));
            public override SynchronizationContext CreateCopy() => this;
            public override void OperationStarted() => Interlocked.Increment(ref looper.asyncVoidRunning);

            public override void OperationCompleted()
            {
                Interlocked.Decrement(ref looper.asyncVoidRunning);
                lock (looper.gate)
                {
                    Monitor.PulseAll(looper.gate);
                }
            }
        }
    }

    public sealed class Bundle : Java.Lang.Object
    {
        /// <summary>
        /// Holds only strings, unlike Android's Bundle, which stores many value types.
        /// </summary>
        readonly Dictionary<string, string> values = new Dictionary<string, string>();
        public bool ContainsKey(string key) => values.ContainsKey(key);
        public string GetString(string key) => values.TryGetValue(key, out var v) ? v : null;
        public void PutString(string key, string value) => values[key] = value;
    }

    public enum BuildVersionCodes
    {
        O = 26,
        Tiramisu = 33,
    }

    public class Build : Java.Lang.Object
    {
        public class VERSION
        {
            /// <summary>
            /// Always reports Tiramisu, unlike Android, where it gives the version of the device
            /// the app runs on.
            /// </summary>
            public static BuildVersionCodes SdkInt => BuildVersionCodes.Tiramisu;
        }
    }

    public interface IBinder : Android.Runtime.IJavaObject
    {
    }

    public class Binder : Java.Lang.Object, IBinder
    {
    }

    public class Environment : Java.Lang.Object
    {
        public static string DirectoryMusic => "Music";

        /// <summary>The device music folder: env ANDROID_MUSIC_DIR, default &lt;temp&gt;/music-app/Music.</summary>
        public static Java.IO.File GetExternalStoragePublicDirectory(string type) => Folder("ANDROID_MUSIC_DIR", type);

        /// <summary>Stand-in helper: the folder the environment variable names, default &lt;temp&gt;/music-app/NAME; created if missing.</summary>
        internal static Java.IO.File Folder(string variable, string name)
        {
            string dir = System.Environment.GetEnvironmentVariable(variable);
            if (string.IsNullOrEmpty(dir))
                dir = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "music-app", name);
            // Creates the folder if it is missing, unlike Android, which returns the path without
            // making sure the directory exists.
            System.IO.Directory.CreateDirectory(dir);
            return new Java.IO.File(dir);
        }
    }
}
