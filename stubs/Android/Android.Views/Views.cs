// Plain stand-in of the Android API (Android.Views, Android.Views.InputMethods) for this build.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Android.Content;
using Android.Content.Res;
using Android.Util;

namespace Android.Views
{
    public class ContextThemeWrapper : ContextWrapper
    {
    }

    public enum ViewStates
    {
        Visible = 0,
        Gone = 8,
    }

    public class View : Java.Lang.Object
    {
        public View(Context context)
        {
            Context = context;
        }

        public Context Context { get; }
        public int Id { get; set; }
        public ViewStates Visibility { get; set; }
        public ViewGroup Parent { get; internal set; }
        public event EventHandler Click;
        public void PerformClick() => Click?.Invoke(this, EventArgs.Empty);

        /// <summary>Stand-in extra: whether a Click handler is attached.</summary>
        public bool IsClickable => Click != null;
        /// <summary>
        /// Does nothing in this stub; the color is not stored or drawn.
        /// </summary>
        public void SetBackgroundColor(Android.Graphics.Color color) { }
        public T FindViewById<T>(int id) where T : View => FindViewTraversal(id) as T;
        internal virtual View FindViewTraversal(int id) => Id == id ? this : null;
        public static View Inflate(Context context, int resource, ViewGroup root) => LayoutInflater.From(context).Inflate(resource, root, root != null);
    }

    public class ViewGroup : View
    {
        readonly List<View> children = new List<View>();
        public ViewGroup(Context context) : base(context) { }
        public int ChildCount => children.Count;
        public View GetChildAt(int index) => children[index];
        public void AddView(View child) => AddView(child, -1);

        public void AddView(View child, int index)
        {
            if (child.Parent != null)
                throw new Java.Lang.IllegalStateException("The specified child already has a parent.");
            children.Insert(index < 0 ? children.Count : index, child);
            child.Parent = this;
        }

        public void RemoveView(View child)
        {
            if (children.Remove(child))
                child.Parent = null;
        }

        public void RemoveAllViews()
        {
            foreach (var child in children.ToArray())
                RemoveView(child);
        }

        internal override View FindViewTraversal(int id)
        {
            return base.FindViewTraversal(id) ?? children.Select(c => c.FindViewTraversal(id)).FirstOrDefault(v => v != null);
        }
    }

    /// <summary>Builds views from Resources/layout/&lt;name&gt;.xml of the output folder.</summary>
    public class LayoutInflater : Java.Lang.Object
    {
        const string AndroidNs = "http://schemas.android.com/apk/res/android";
        static readonly Dictionary<string, Type> viewTypes = new Dictionary<string, Type>();
        readonly Context context;

        LayoutInflater(Context context)
        {
            this.context = context;
        }

        public static LayoutInflater From(Context context) => new LayoutInflater(context);

        public View Inflate(int resource, ViewGroup root, bool attachToRoot)
        {
            string name = ResourceTable.GetName("Layout", resource) ?? throw new ArgumentException("No layout " + resource);
            var doc = XDocument.Load(Path.Combine(AppContext.BaseDirectory, "Resources", "layout", name + ".xml"));
            var view = Create(doc.Root);
            if (attachToRoot)
            {
                root.AddView(view);
                return root;
            }
            return view;
        }

        View Create(XElement element)
        {
            string kind = element.Name.LocalName;
            kind = kind.Substring(kind.LastIndexOf('.') + 1);
            if (kind.EndsWith("RecyclerView"))
                kind = "RecyclerView";
            // A tag with no matching View class becomes a plain ViewGroup or View, unlike Android,
            // which fails the inflation.
            var type = FindViewType(kind) ?? (element.HasElements ? typeof(ViewGroup) : typeof(View));
            var view = (View)Activator.CreateInstance(type, context);
            string id = (string)element.Attribute(XName.Get("id", AndroidNs));
            if (id != null)
                view.Id = ResourceTable.GetValue("Id", id.Substring(id.IndexOf('/') + 1));
            if ((string)element.Attribute(XName.Get("visibility", AndroidNs)) == "gone")
                view.Visibility = ViewStates.Gone;
            // Only id, visibility, text and hint are read from the layout; every other attribute
            // is ignored.
            if (view is Android.Widget.TextView text)
            {
                text.Text = (string)element.Attribute(XName.Get("text", AndroidNs));
                text.Hint = (string)element.Attribute(XName.Get("hint", AndroidNs));
            }
            foreach (var child in element.Elements())
                ((ViewGroup)view).AddView(Create(child));
            return view;
        }

        /// <summary>The View class of this name in the stand-in or the app (e.g. NativeAdView, TextInputLayout), built with its (Context) constructor.</summary>
        static Type FindViewType(string name)
        {
            lock (viewTypes)
            {
                if (viewTypes.Count == 0)
                {
                    foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies().OrderBy(a => a != typeof(View).Assembly).Where(a => a == typeof(View).Assembly || a.GetReferencedAssemblies().Any(r => r.Name == typeof(View).Assembly.GetName().Name)))
                    {
                        foreach (var type in assembly.GetTypes().Where(t => typeof(View).IsAssignableFrom(t) && !t.IsAbstract && t.GetConstructor(new[] { typeof(Context) }) != null))
                            viewTypes.TryAdd(type.Name, type);
                    }
                }
                return viewTypes.TryGetValue(name, out var found) ? found : null;
            }
        }
    }

    public interface IWindowManager : Android.Runtime.IJavaObject
    {
        Display DefaultDisplay { get; }
    }

    internal sealed class WindowManager : Java.Lang.Object, IWindowManager
    {
        public static readonly WindowManager Instance = new WindowManager();
        public Display DefaultDisplay { get; } = new Display();
    }

    /// <summary>A 1080 x 1920 screen at density 3.</summary>
    public class Display : Java.Lang.Object
    {
        public void GetMetrics(DisplayMetrics outMetrics)
        {
            // Fixed values, unlike a real device; only WidthPixels and Density are written, and
            // every other field keeps what it held.
            outMetrics.WidthPixels = 1080;
            outMetrics.Density = 3f;
        }
    }
}

namespace Android.Views.InputMethods
{
    public static class NamespacePlaceholder { }
}
