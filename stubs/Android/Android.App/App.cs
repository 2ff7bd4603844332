// Plain stand-in of the Android API (Android.App: application, activities, services, host screen) for this build.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;

namespace Android.App
{
    public class Application : ContextWrapper
    {
        static Application current;

        public Application()
        {
            current = this;
        }

        /// <summary>The application context (a plain Application until the app's own is created).</summary>
        public static Context Context => current ??= new Application();
        public virtual void OnCreate() { }
    }

    public class Activity : ContextThemeWrapper
    {
        /// <summary>0 none, 2 created, 3 paused, 4 resumed (the fragment levels).</summary>
        internal int State;
        public Intent Intent { get; set; }

        /// <summary>Stand-in extra: the view set by SetContentView.</summary>
        public View ContentView { get; private set; }
        public bool IsFinishing { get; internal set; }
        public bool IsDestroyed { get; private set; }
        public IWindowManager WindowManager => Android.Views.WindowManager.Instance;
        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnResume() { }
        protected virtual void OnPause() { }
        protected virtual void OnDestroy() { }
        protected internal virtual void OnNewIntent(Intent intent) { }
        public void OnBackPressed() => Finish();
        public void SetContentView(int layoutResID) => ContentView = LayoutInflater.From(this).Inflate(layoutResID, null, false);
        public T FindViewById<T>(int id) where T : View => ContentView?.FindViewById<T>(id);

        public void Finish()
        {
            if (!IsFinishing)
            {
                IsFinishing = true;
                Looper.MainLooper.Post(() => ActivityStack.Remove(this));
            }
        }

        /// <summary>Lets the fragment manager of a FragmentActivity follow the activity's state.</summary>
        internal virtual void OnStateChanged() { }

        void Move(int state, Action call)
        {
            call();
            State = state;
            OnStateChanged();
        }

        internal void PerformCreate() => Move(2, () => OnCreate(null));
        internal void PerformResume() => Move(4, OnResume);
        internal void PerformPause() => Move(3, OnPause);
        internal void PerformDestroy() => Move(0, () => { OnDestroy(); IsDestroyed = true; });
    }

    /// <summary>Stand-in extra: the activities, bottom to top. Start and finish run on the main thread.</summary>
    public static class ActivityStack
    {
        static readonly List<Activity> stack = new List<Activity>();
        public static Activity Top => stack.LastOrDefault();

        /// <summary>The last intent no activity class of the app handles (e.g. a web page to view).</summary>
        public static Intent LastExternalIntent { get; private set; }

        internal static void Start(Intent intent)
        {
            if (intent.ComponentType == null || !typeof(Activity).IsAssignableFrom(intent.ComponentType))
            {
                LastExternalIntent = intent;
                return;
            }
            Looper.MainLooper.Post(() =>
            {
                // SingleTop on the top one or ClearTop: the existing activity gets the intent.
                var existing = stack.LastOrDefault(a => a.GetType() == intent.ComponentType && !a.IsFinishing);
                if (existing != null && (existing == Top && intent.Flags.HasFlag(ActivityFlags.SingleTop) || intent.Flags.HasFlag(ActivityFlags.ClearTop)))
                {
                    foreach (var above in stack.Skip(stack.IndexOf(existing) + 1).Reverse().ToArray())
                    {
                        above.IsFinishing = true;
                        Remove(above);
                    }
                    existing.OnNewIntent(intent);
                    return;
                }
                var previous = Top;
                if (previous?.State == 4)
                    previous.PerformPause();
                var activity = (Activity)Activator.CreateInstance(intent.ComponentType);
                activity.Intent = intent;
                stack.Add(activity);
                activity.PerformCreate();
                activity.PerformResume();
            });
        }

        internal static void Remove(Activity activity)
        {
            if (!stack.Contains(activity))
                return;
            bool wasTop = activity == Top;
            if (activity.State == 4)
                activity.PerformPause();
            stack.Remove(activity);
            var next = Top;
            if (wasTop && next != null)
                next.PerformResume();
            activity.PerformDestroy();
        }
    }

    /// <summary>Stand-in extra: what the host shows above the activity (dialogs, snackbars, the notification, full-screen ads) and the toasts.</summary>
    public static class HostScreen
    {
        public static List<View> Overlays { get; } = new List<View>();
        public static List<string> Toasts { get; } = new List<string>();
        static readonly Dictionary<View, Action> backActions = new Dictionary<View, Action>();

        /// <summary>Adds a view tree on top; onBack (e.g. dismissing a dialog) runs when the host's back reaches it.</summary>
        public static void AddOverlay(View view, Action onBack = null)
        {
            lock (Overlays)
            {
                Overlays.Remove(view);
                Overlays.Add(view);
                if (onBack != null)
                    backActions[view] = onBack;
            }
        }

        public static void RemoveOverlay(View view)
        {
            lock (Overlays)
            {
                Overlays.Remove(view);
                backActions.Remove(view);
            }
        }

        /// <summary>True while a window that waits for the user (one with a back action: a dialog, an ad) is shown.</summary>
        public static bool WaitsForUser
        {
            get { lock (Overlays) return backActions.Count > 0; }
        }

        /// <summary>The back action of the top-most overlay that has one.</summary>
        public static Action TopBackAction()
        {
            lock (Overlays)
            {
                return Overlays.AsEnumerable().Reverse().Select(v => backActions.TryGetValue(v, out var a) ? a : null).FirstOrDefault(a => a != null);
            }
        }
    }

    public class Service : ContextWrapper
    {
        public virtual IBinder OnBind(Intent intent) => null;
        public virtual StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId) => StartCommandResult.Sticky;
        public virtual void OnDestroy() { }

        /// <summary>Stand-in extra: true between StartForeground and StopForeground.</summary>
        public bool IsForeground { get; private set; }
        int foregroundId;

        public void StartForeground(int id, Notification notification)
        {
            IsForeground = true;
            foregroundId = id;
            ((NotificationManager)GetSystemService(NotificationService)).Notify(id, notification);
        }

        public void StopForeground(bool removeNotification)
        {
            IsForeground = false;
            if (removeNotification)
                ((NotificationManager)GetSystemService(NotificationService)).Cancel(foregroundId);
        }
    }

    /// <summary>The running services: one instance per class, created on the first start or bind; calls run on the main thread.</summary>
    public static class ServiceRegistry
    {
        sealed class Record
        {
            public Service Service;
            public IBinder Binder;
            public int StartId;
        }

        static readonly Dictionary<Type, Record> records = new Dictionary<Type, Record>();

        static Record Get(Type type)
        {
            if (!records.TryGetValue(type, out var record))
                record = records[type] = new Record { Service = (Service)Activator.CreateInstance(type) };
            return record;
        }

        internal static void Start(Intent intent)
        {
            var type = intent.ComponentType;
            Looper.MainLooper.Post(() =>
            {
                var record = Get(type);
                record.Service.OnStartCommand(intent, 0, ++record.StartId);
            });
        }

        internal static void Bind(Intent intent, IServiceConnection connection)
        {
            var type = intent.ComponentType;
            Looper.MainLooper.Post(() =>
            {
                var record = Get(type);
                record.Binder ??= record.Service.OnBind(intent);
                connection.OnServiceConnected(null, record.Binder);
            });
        }
    }

    public enum StartCommandFlags
    {
    }

    public enum StartCommandResult
    {
        Sticky = 1,
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute
    {
        public bool Exported { get; set; }
        public ForegroundService ForegroundServiceType { get; set; }
        public string Name { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions)
        {
        }
    }
}
