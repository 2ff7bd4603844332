// Plain stand-in of the Android API (Android.Support.V4.App fragments, Android.Support.V7.App, Android.Support.Design.Widget) for this build.
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;

namespace Android.Support.V4.App
{
    using View = Android.Views.View;

    /// <summary>States: 0 none, 1 created, 2 view and activity created, 3 started, 4 resumed.</summary>
    public class Fragment : Java.Lang.Object
    {
        internal int State;
        internal bool Hidden;
        internal int ContainerId;
        internal FragmentManager Manager;

        public Bundle Arguments { get; set; }
        public View View { get; internal set; }
        public FragmentActivity Activity => Manager?.Activity;
        public Context Context => Activity;
        public bool IsAdded => Manager != null;
        public virtual void OnCreate(Bundle savedInstanceState) { }
        public virtual View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) => null;
        public virtual void OnActivityCreated(Bundle savedInstanceState) { }
        public virtual void OnResume() { }
        public virtual void OnPause() { }
        internal virtual void AfterViewCreated() { }
        internal virtual void BeforeViewDestroyed() { }
    }

    public class FragmentActivity : Android.App.Activity
    {
        FragmentManager manager;

        public FragmentManager SupportFragmentManager => manager ??= new FragmentManager(this);
        internal override void OnStateChanged() => manager?.DispatchState();
    }

    public class FragmentManager : Java.Lang.Object
    {
        internal enum Cmd { Add, Remove, Show, Hide }
        internal sealed record Op(Cmd Cmd, Fragment Fragment, int ContainerId);
        readonly List<Fragment> added = new List<Fragment>();
        readonly Queue<FragmentTransaction> pending = new Queue<FragmentTransaction>();
        bool executing;

        internal FragmentManager(FragmentActivity activity)
        {
            Activity = activity;
        }

        internal FragmentActivity Activity { get; }
        int HostState => Activity.IsDestroyed ? 0 : Activity.State;
        public FragmentTransaction BeginTransaction() => new FragmentTransaction(this);

        void ExecutePendingTransactions()
        {
            if (executing)
                return;
            executing = true;
            try
            {
                while (pending.Count > 0)
                {
                    foreach (var op in pending.Dequeue().Ops)
                        Apply(op);
                }
            }
            finally
            {
                executing = false;
            }
        }

        internal void Enqueue(FragmentTransaction transaction)
        {
            pending.Enqueue(transaction);
            if (Looper.MainLooper.IsCurrentThread && !executing)
                ExecutePendingTransactions();
            else
                Looper.MainLooper.Post(ExecutePendingTransactions);
        }

        void Apply(Op op)
        {
            var f = op.Fragment;
            switch (op.Cmd)
            {
                case Cmd.Add:
                    f.Manager = this;
                    f.ContainerId = op.ContainerId;
                    added.Add(f);
                    break;
                case Cmd.Remove:
                    if (!added.Remove(f))
                        return;
                    MoveTo(f, 0);
                    f.Manager = null;
                    break;
                case Cmd.Show:
                case Cmd.Hide:
                    f.Hidden = op.Cmd == Cmd.Hide;
                    if (f.View != null)
                        f.View.Visibility = f.Hidden ? ViewStates.Gone : ViewStates.Visible;
                    break;
            }
            if (f.Manager == this)
                MoveTo(f, Target(f));
        }

        int Target(Fragment f) => Math.Min(HostState, f.Hidden ? 3 : 4);

        internal void DispatchState()
        {
            foreach (var f in added.ToArray())
                MoveTo(f, Target(f));
        }

        ViewGroup FindContainer(int id)
        {
            return Activity.ContentView?.FindViewById<ViewGroup>(id) ?? throw new Java.Lang.IllegalArgumentException("No view found for id 0x" + id.ToString("x") + " for fragment");
        }

        void MoveTo(Fragment f, int target)
        {
            while (f.State < target)
            {
                switch (f.State)
                {
                    case 0:
                        f.OnCreate(null);
                        break;
                    case 1:
                        var container = f.ContainerId != 0 ? FindContainer(f.ContainerId) : null;
                        f.View = f.OnCreateView(LayoutInflater.From(Activity), container, null);
                        if (f.View != null)
                        {
                            container?.AddView(f.View);
                            if (f.Hidden)
                                f.View.Visibility = ViewStates.Gone;
                        }
                        f.OnActivityCreated(null);
                        f.AfterViewCreated();
                        break;
                    case 3:
                        f.OnResume();
                        break;
                }
                f.State++;
            }
            while (f.State > target)
            {
                f.State--;
                switch (f.State)
                {
                    case 3:
                        f.OnPause();
                        break;
                    case 1:
                        f.BeforeViewDestroyed();
                        f.View?.Parent?.RemoveView(f.View);
                        f.View = null;
                        break;
                }
            }
        }
    }

    public class FragmentTransaction : Java.Lang.Object
    {
        readonly FragmentManager manager;
        internal readonly List<FragmentManager.Op> Ops = new List<FragmentManager.Op>();

        internal FragmentTransaction(FragmentManager manager)
        {
            this.manager = manager;
        }

        FragmentTransaction With(FragmentManager.Cmd cmd, Fragment fragment, int containerId = 0)
        {
            Ops.Add(new FragmentManager.Op(cmd, fragment, containerId));
            return this;
        }

        /// <summary>
        /// The tag is dropped, so fragments cannot be found by tag later, unlike Android, which
        /// records it on the fragment.
        /// </summary>
        public FragmentTransaction Add(int containerViewId, Fragment fragment, string tag) => With(FragmentManager.Cmd.Add, fragment, containerViewId);
        public FragmentTransaction Remove(Fragment fragment) => With(FragmentManager.Cmd.Remove, fragment);
        public FragmentTransaction Show(Fragment fragment) => With(FragmentManager.Cmd.Show, fragment);
        public FragmentTransaction Hide(Fragment fragment) => With(FragmentManager.Cmd.Hide, fragment);

        /// <summary>Runs at once on the main thread (posted from other threads or while the manager is busy).</summary>
        public void Commit() => manager.Enqueue(this);
    }

    /// <summary>Its view is shown as an overlay of the host's screen; the host's back dismisses it.</summary>
    public class DialogFragment : Fragment
    {
        bool dismissed = true;

        public void Show(FragmentManager manager, string tag)
        {
            dismissed = false;
            manager.BeginTransaction().Add(0, this, tag).Commit();
        }

        public void Dismiss()
        {
            if (dismissed)
                return;
            dismissed = true;
            CloseDialog();
            // Passes null, where Android passes the fragment's dialog.
            OnDismiss(null);
            Manager?.BeginTransaction().Remove(this).Commit();
        }

        public virtual void OnDismiss(IDialogInterface dialog) { }

        void CloseDialog()
        {
            if (View != null)
                HostScreen.RemoveOverlay(View);
        }

        internal override void AfterViewCreated()
        {
            if (View != null)
                HostScreen.AddOverlay(View, Dismiss);
        }

        internal override void BeforeViewDestroyed()
        {
            CloseDialog();
            if (!dismissed)
            {
                dismissed = true;
                OnDismiss(null);
            }
        }
    }
}

namespace Android.Support.V7.App
{
    public class AppCompatActivity : Android.Support.V4.App.FragmentActivity
    {
    }

    public class AppCompatDialogFragment : Android.Support.V4.App.DialogFragment
    {
    }
}

namespace Android.Support.Design.Widget
{
    public class TextInputLayout : LinearLayout
    {
        public TextInputLayout(Context context) : base(context) { }
        public EditText EditText => FindEditText(this);

        /// <summary>Shown as the hint of its EditText.</summary>
        public string Hint
        {
            set => EditText?.Hint = value;
        }

        static EditText FindEditText(ViewGroup group)
        {
            for (int i = 0; i < group.ChildCount; i++)
            {
                var found = group.GetChildAt(i) as EditText ?? (group.GetChildAt(i) is ViewGroup g ? FindEditText(g) : null);
                if (found != null)
                    return found;
            }
            return null;
        }
    }
}
