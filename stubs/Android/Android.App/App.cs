// Plain stand-in of the Android API (Android.App: application, activities, services, dialogs, host screen) for this build.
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
        /// <summary>0 none, 2 created, 3 started, 4 resumed (the fragment levels).</summary>
        internal int State;
        public Intent Intent { get; set; }

        /// <summary>Stand-in extra: the view set by SetContentView.</summary>
        public View ContentView { get; private set; }
        public bool IsFinishing { get; internal set; }
        public bool IsDestroyed { get; private set; }
        public Application Application => Application.Context as Application;
        public IWindowManager WindowManager => Android.Views.WindowManager.Instance;
        public LayoutInflater LayoutInflater => LayoutInflater.From(this);
        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnStart() { }
        protected virtual void OnRestart() { }
        protected virtual void OnResume() { }
        protected virtual void OnPause() { }
        protected virtual void OnStop() { }
        protected virtual void OnDestroy() { }
        protected virtual void OnNewIntent(Intent intent) { }
        public virtual void OnBackPressed() => Finish();
        public void SetContentView(int layoutResID) => SetContentView(LayoutInflater.Inflate(layoutResID, null, false));
        public virtual void SetContentView(View view) => ContentView = view;
        public T FindViewById<T>(int id) where T : View => ContentView?.FindViewById<T>(id);
        public View FindViewById(int id) => FindViewById<View>(id);

        public void Finish()
        {
            if (!IsFinishing)
            {
                IsFinishing = true;
                Looper.MainLooper.Post(() => ActivityStack.Remove(this));
            }
        }

        public void RunOnUiThread(Action action) => Looper.MainLooper.Post(action);

        /// <summary>Lets the fragment manager of a FragmentActivity follow the activity's state.</summary>
        internal virtual void OnStateChanged() { }

        void Move(int state, Action call)
        {
            call();
            State = state;
            OnStateChanged();
        }

        internal void PerformCreate() => Move(2, () => OnCreate(null));
        internal void PerformStart(bool restart) => Move(3, () => { if (restart) OnRestart(); OnStart(); });
        internal void PerformResume() => Move(4, OnResume);
        internal void PerformPause() => Move(3, OnPause);
        internal void PerformStop() => Move(2, OnStop);
        internal void PerformDestroy() => Move(0, () => { OnDestroy(); IsDestroyed = true; });
        internal void PerformNewIntent(Intent intent) => OnNewIntent(intent);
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
                    existing.PerformNewIntent(intent);
                    return;
                }
                var previous = Top;
                if (previous?.State == 4)
                    previous.PerformPause();
                var activity = (Activity)Activator.CreateInstance(intent.ComponentType);
                activity.Intent = intent;
                stack.Add(activity);
                activity.PerformCreate();
                activity.PerformStart(false);
                activity.PerformResume();
                if (previous?.State == 3)
                    previous.PerformStop();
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
            {
                if (next.State == 2)
                    next.PerformStart(true);
                next.PerformResume();
            }
            if (activity.State == 3)
                activity.PerformStop();
            activity.PerformDestroy();
        }
    }

    /// <summary>Stand-in extra: what the host shows above the activity (dialogs, snackbars, the notification, full-screen ads) and the toasts.</summary>
    public static class HostScreen
    {
        public static List<View> Overlays { get; } = new List<View>();
        public static List<string> Toasts { get; } = new List<string>();
        static readonly Dictionary<View, Action> backActions = new Dictionary<View, Action>();

        /// <summary>Adds a view tree on top; onBack (e.g. cancelling a dialog) runs when the host's back reaches it.</summary>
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

        public static void AddToast(string text)
        {
            lock (Toasts)
            {
                Toasts.Add(text);
            }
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
        public virtual void OnCreate() { }
        public virtual IBinder OnBind(Intent intent) => null;
        public virtual bool OnUnbind(Intent intent) => false;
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

        public void StopSelf() => ServiceRegistry.Stop(GetType());
    }

    /// <summary>The running services: one instance per class, created on the first start or bind; calls run on the main thread.</summary>
    public static class ServiceRegistry
    {
        sealed class Record
        {
            public Service Service;
            public bool Started;
            public IBinder Binder;
            public int StartId;
            public readonly List<IServiceConnection> Connections = new List<IServiceConnection>();
        }

        static readonly Dictionary<Type, Record> records = new Dictionary<Type, Record>();

        static Record Get(Type type)
        {
            if (!records.TryGetValue(type, out var record))
            {
                record = records[type] = new Record { Service = (Service)Activator.CreateInstance(type) };
                record.Service.OnCreate();
            }
            return record;
        }

        static ComponentName Name(Type type) => new ComponentName(Application.Context.PackageName, type.FullName);

        internal static ComponentName Start(Intent intent)
        {
            var type = intent.ComponentType;
            Looper.MainLooper.Post(() =>
            {
                var record = Get(type);
                record.Started = true;
                record.Service.OnStartCommand(intent, 0, ++record.StartId);
            });
            return Name(type);
        }

        internal static bool Bind(Intent intent, IServiceConnection connection)
        {
            var type = intent.ComponentType;
            Looper.MainLooper.Post(() =>
            {
                var record = Get(type);
                record.Binder ??= record.Service.OnBind(intent);
                record.Connections.Add(connection);
                connection.OnServiceConnected(Name(type), record.Binder);
            });
            return true;
        }

        internal static bool Stop(Type type)
        {
            Looper.MainLooper.Post(() =>
            {
                if (records.TryGetValue(type, out var record))
                {
                    record.Started = false;
                    StopIfUnused(type, record);
                }
            });
            return true;
        }

        static void StopIfUnused(Type type, Record record)
        {
            if (record.Started || record.Connections.Count > 0)
                return;
            records.Remove(type);
            if (record.Binder != null)
                record.Service.OnUnbind(null);
            record.Service.OnDestroy();
        }

        /// <summary>Stand-in extra for the host and tests: the running instance of a service class, or null.</summary>
        public static Service Find(Type type) => records.TryGetValue(type, out var r) ? r.Service : null;
    }

    [Flags]
    public enum StartCommandFlags
    {
        Redelivery = 1,
        Retry = 2,
    }

    public enum StartCommandResult
    {
        StickyCompatibility = 0,
        Sticky = 1,
        NotSticky = 2,
        RedeliverIntent = 3,
    }

    public class Dialog : Java.Lang.Object, IDialogInterface
    {
        readonly Action cancel;
        readonly Action dismiss;
        public Dialog(Context context) : this(context, null, null) { }

        internal Dialog(Context context, Action cancel, Action dismiss)
        {
            Context = context;
            this.cancel = cancel;
            this.dismiss = dismiss;
        }

        public Context Context { get; }
        public bool IsShowing { get; internal set; }
        public void Cancel() => cancel?.Invoke();
        public void Dismiss() => dismiss?.Invoke();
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
            Actions = actions;
        }

        public string[] Actions { get; }
        public string[] Categories { get; set; }
    }
}
