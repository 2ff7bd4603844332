// Plain stand-in of the Android API (Android.Widget, Android.Text) for this build.
using System;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Views;

namespace Android.Widget
{
    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context) : base(context) { }
    }

    public class FrameLayout : ViewGroup
    {
        public FrameLayout(Context context) : base(context) { }
    }

    public class TextView : View
    {
        string text;
        public TextView(Context context) : base(context) { }

        /// <summary>Setting it raises TextChanged, as a TextWatcher sees it.</summary>
        public string Text
        {
            get => text ?? string.Empty;
            set
            {
                text = value;
                TextChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public string Hint { get; set; }
        public event EventHandler TextChanged;
        public event EventHandler EditorAction;
        public void SetTextColor(Color color) { }

        /// <summary>Runs the editor action (e.g. the keyboard's search key) as the keyboard does.</summary>
        public void OnEditorAction() => EditorAction?.Invoke(this, EventArgs.Empty);
    }

    public class EditText : TextView
    {
        public EditText(Context context) : base(context) { }
    }

    public class Button : TextView
    {
        public Button(Context context) : base(context) { }
    }

    public class ImageView : View
    {
        public ImageView(Context context) : base(context) { }
        /// <summary>
        /// These image setters ignore their argument and store nothing, unlike Android, which shows
        /// the image.
        /// </summary>
        public void SetImageResource(int resId) { }
        public void SetImageBitmap(Bitmap bm) { }
        public void SetImageDrawable(Drawable drawable) { }
    }

    public class ImageButton : ImageView
    {
        public ImageButton(Context context) : base(context) { }
    }

    public enum ToastLength
    {
        Short = 0,
        Long = 1,
    }

    /// <summary>A shown toast is listed on the host's screen.</summary>
    public class Toast : Java.Lang.Object
    {
        readonly string text;

        Toast(string text)
        {
            this.text = text;
        }

        /// <summary>
        /// The context and the duration are ignored; Show only records the text, where Android
        /// displays it on screen for that length.
        /// </summary>
        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast(text);
        public void Show()
        {
            lock (HostScreen.Toasts)
                HostScreen.Toasts.Add(text);
        }
    }
}

namespace Android.Text
{
    public static class NamespacePlaceholder { }
}
