// Plain stand-in of the Material API (Google.Android.Material.Snackbar.Snackbar, with BaseTransientBottomBar folded in) for this build.
using System;
using System.Collections.Generic;
using global::Android.App;
using global::Android.OS;
using global::Android.Widget;

namespace Google.Android.Material.Snackbar
{
    /// <summary>A shown snackbar is an overlay (text, action button) until its duration (ms) ends, a newer one shows, or its button; callbacks learn why.</summary>
    public class Snackbar : Java.Lang.Object
    {
        /// <summary>
        /// Keeps one shown snackbar in the static field. Show dismisses the older one as
        /// consecutive. A timeout, the action button or that replacement dismisses a snackbar once,
        /// which removes its overlay and calls its callbacks newest first.
        /// </summary>
        static Snackbar shown;

        readonly List<Callback> callbacks = new List<Callback>();
        readonly LinearLayout view;
        readonly int duration;
        bool isShown;

        Snackbar(global::Android.Views.View parent, string text, int duration)
        {
            this.duration = duration;
            var textView = ServiceOverlays.Text(text);
            textView.Id = global::_Microsoft.Android.Resource.Designer.ResourceConstant.Id.snackbar_text;
            view = ServiceOverlays.Panel(textView);
        }

        public global::Android.Views.View View => view;

        public static Snackbar Make(global::Android.Views.View view, string text, int duration) => new Snackbar(view, text, duration);

        public Snackbar SetAction(string text, Action<global::Android.Views.View> clickHandler)
        {
            Button button = null;
            button = ServiceOverlays.Button(text, () =>
            {
                clickHandler(button);
                DispatchDismiss(Callback.DismissEventAction);
            });
            view.AddView(button);
            return this;
        }

        public void AddCallback(Callback callback) => callbacks.Add(callback);

        public void Show() => ServiceOverlays.OnMain(() =>
        {
            if (isShown)
                return;
            shown?.DispatchDismiss(Callback.DismissEventConsecutive);
            shown = this;
            isShown = true;
            HostScreen.AddOverlay(view);
            Looper.MainLooper.PostDelayed(() => DispatchDismiss(Callback.DismissEventTimeout), duration);
        });

        /// <summary>Stand-in extra for tests: the shown snackbar times out now.</summary>
        public static void TestTimeOutShown() => ServiceOverlays.OnMain(() => shown?.DispatchDismiss(Callback.DismissEventTimeout));

        void DispatchDismiss(int evt)
        {
            if (!isShown)
                return;
            isShown = false;
            if (shown == this)
                shown = null;
            HostScreen.RemoveOverlay(view);
            for (int i = callbacks.Count - 1; i >= 0; i--)
                callbacks[i].OnDismissed(this, evt);
        }

        public class Callback : Java.Lang.Object
        {
            public const int DismissEventAction = 1;
            public const int DismissEventTimeout = 2;
            public const int DismissEventConsecutive = 4;

            /// <summary>
            /// Only OnDismissed exists here, while Material's callback also has OnShown.
            /// </summary>
            public virtual void OnDismissed(Snackbar transientBottomBar, int e) { }
        }
    }
}
