// The start program: does Android's part (creates the App, runs MainActivity, the main thread, the screen and the user's input).
using System.Text;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.OS;
using Android.Support.V4.Media.Session;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;

namespace AndroidHost
{
    /// <summary>Commands: tap ID | tap ID ROW (from 0) | tap TEXT | type ID TEXT | enter ID | move ID FROM TO | broadcast ACTION | media play|pause|next|previous|stop | back | screen | quit.</summary>
    public static class Host
    {
        /// <summary>
        /// Drives the app as a text console. Start creates the App and launches MainActivity once
        /// on the main looper. Input runs one command there, waits for the looper to go idle and
        /// returns the rendered screen. Commands find views by their id name, searching the visible
        /// views from the newest overlay down to the activity's content, and a tap climbs to the
        /// nearest clickable parent. Screen prints only named, texted, clickable, list or edit
        /// views, indents children, and lists each RecyclerView row under its index.
        /// </summary>
        static readonly object gate = new object();
        static bool started;
        static Looper MainThread => Looper.MainLooper;

        /// <summary>Creates the App, runs its OnCreate and starts MainActivity through its lifecycle (once).</summary>
        public static void Start()
        {
            lock (gate)
            {
                if (started)
                    return;
                started = true;
            }
            MainThread.Invoke(() =>
            {
                var app = new Music.D.App();
                app.OnCreate();
                var intent = new Intent(app, typeof(Music.D.MainActivity)) { Action = Intent.ActionMain };
                app.StartActivity(intent);
            });
            MainThread.WaitIdle();
        }

        /// <summary>The shown activity's visible views, then the overlays, then the last toasts.</summary>
        public static string Screen() => MainThread.Invoke(() =>
        {
            var sb = new StringBuilder();
            var activity = ActivityStack.Top;
            sb.AppendLine("== " + (activity?.GetType().Name ?? "(no activity)") + " ==");
            if (activity?.ContentView != null)
                Print(sb, activity.ContentView, 0);
            foreach (var overlay in Overlays())
            {
                sb.AppendLine("-- overlay --");
                Print(sb, overlay, 0);
            }
            lock (HostScreen.Toasts)
            {
                foreach (var toast in HostScreen.Toasts.Skip(Math.Max(0, HostScreen.Toasts.Count - 3)))
                    sb.AppendLine("toast: " + toast);
            }
            return sb.ToString();
        });

        /// <summary>Runs one command on the main thread, waits for idle and returns the new screen (after an "error: " line when it fails).</summary>
        public static string Input(string command)
        {
            string error = null;
            try
            {
                error = MainThread.Invoke(() => Run(command.Trim()));
            }
            catch (Exception ex)
            {
                error = ex.GetType().Name + ": " + ex.Message;
            }
            MainThread.WaitIdle();
            return (error == null ? "" : "error: " + error + "\n") + Screen();
        }

        public static void Main(string[] args)
        {
            Start();
            Console.Write(Screen());
            string line;
            while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
            {
                if (line.Trim().Length > 0)
                    Console.Write(Input(line));
            }
        }

        static string Run(string command)
        {
            var parts = command.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            string verb = parts.Length > 0 ? parts[0] : "";
            string rest = command.Length > verb.Length ? command.Substring(verb.Length).Trim() : "";
            switch (verb)
            {
                case "screen":
                case "quit":
                    return null;
                case "back":
                    var back = HostScreen.TopBackAction();
                    if (back != null)
                        back();
                    else
                        ActivityStack.Top?.OnBackPressed();
                    return null;
                case "tap":
                    return Tap(parts, rest);
                case "type":
                case "enter":
                    if (parts.Length < 2 || Find(parts[1]) is not View target)
                        return "no view " + (parts.Length > 1 ? parts[1] : "");
                    var edit = target as TextView ?? Descendants(target).OfType<EditText>().FirstOrDefault();
                    if (verb == "type")
                        edit.Text = rest.Substring(parts[1].Length).Trim();
                    else
                        edit.OnEditorAction();
                    return null;
                case "move":
                    if (parts.Length < 4 || FindList(parts[1]) is not RecyclerView list || list.GetAdapter() is not RecyclerView.IDragDropAdapter dragDrop)
                        return "no list with drag and drop " + (parts.Length > 1 ? parts[1] : "");
                    dragDrop.OnItemMove(int.Parse(parts[2]), int.Parse(parts[3]));
                    return null;
                case "broadcast":
                    // A device event, e.g. headphones unplugged: android.media.AUDIO_BECOMING_NOISY.
                    Application.Context.SendBroadcast(new Intent { Action = rest });
                    return null;
                case "media":
                    // A headset or Bluetooth button: the active media session's callback gets it.
                    if (MediaSessionCompat.MediaButtonCallback is not MediaSessionCompat.Callback callback)
                        return "no active media session";
                    Action button = rest switch { "play" => callback.OnPlay, "pause" => callback.OnPause, "next" => callback.OnSkipToNext, "previous" => callback.OnSkipToPrevious, "stop" => callback.OnStop, _ => null };
                    if (button == null)
                        return "unknown media button " + rest;
                    button();
                    return null;
                default:
                    return "unknown command " + verb;
            }
        }

        static string Tap(string[] parts, string rest)
        {
            View target = null;
            if (parts.Length == 3 && int.TryParse(parts[2], out int row))
            {
                if (FindList(parts[1]) is RecyclerView list)
                    target = row >= 0 && row < list.Rows.Count ? list.Rows[row].ItemView : null;
                else
                {
                    target = Roots().SelectMany(Visible).OfType<RecyclerView>()
                        .Select(l => row >= 0 && row < l.Rows.Count ? Visible(l.Rows[row].ItemView).FirstOrDefault(v => NameOf(v) == parts[1]) : null)
                        .FirstOrDefault(v => v != null);
                }
            }
            target ??= Find(rest) ?? Roots().SelectMany(Visible).FirstOrDefault(v => v is TextView t && string.Equals(t.Text, rest, StringComparison.OrdinalIgnoreCase));
            if (target == null)
                return "no view " + rest;
            // A touch that the view does not handle goes to the nearest clickable parent.
            var clicked = target;
            while (clicked != null && !clicked.IsClickable)
                clicked = clicked.Parent;
            if (clicked == null)
                return "nothing handles a tap on " + rest;
            clicked.PerformClick();
            return null;
        }

        static List<View> Overlays()
        {
            lock (HostScreen.Overlays)
            {
                return HostScreen.Overlays.ToList();
            }
        }

        /// <summary>Top-most first: the overlays from the last added, then the activity.</summary>
        static IEnumerable<View> Roots()
        {
            var roots = Overlays();
            roots.Reverse();
            if (ActivityStack.Top?.ContentView is View content)
                roots.Add(content);
            return roots;
        }

        static View Find(string idName) => Roots().SelectMany(Visible).FirstOrDefault(v => NameOf(v) == idName);
        static RecyclerView FindList(string idName) => Roots().SelectMany(Visible).OfType<RecyclerView>().FirstOrDefault(v => NameOf(v) == idName);
        static string NameOf(View view) => view.Id == 0 ? null : ResourceTable.GetName("Id", view.Id);

        static IEnumerable<View> Visible(View view)
        {
            if (view.Visibility != ViewStates.Visible)
                yield break;
            yield return view;
            foreach (var child in Children(view).SelectMany(Visible))
                yield return child;
        }

        static IEnumerable<View> Descendants(View view) => Children(view).SelectMany(c => Descendants(c).Prepend(c));

        static IEnumerable<View> Children(View view)
        {
            var group = view as ViewGroup;
            for (int i = 0; group != null && i < group.ChildCount; i++)
                yield return group.GetChildAt(i);
        }

        static void Print(StringBuilder sb, View view, int depth)
        {
            if (view.Visibility != ViewStates.Visible)
                return;
            string name = NameOf(view);
            var text = view as TextView;
            if (name != null || !string.IsNullOrEmpty(text?.Text) || view.IsClickable || view is RecyclerView || view is EditText)
            {
                sb.Append(' ', depth * 2).Append(name ?? "-").Append(' ').Append(view.GetType().Name);
                if (!string.IsNullOrEmpty(text?.Text))
                    sb.Append(" \"").Append(text.Text.Replace("\n", "\\n")).Append('"');
                else if (!string.IsNullOrEmpty(text?.Hint))
                    sb.Append(" (hint: ").Append(text.Hint).Append(')');
                sb.AppendLine();
                depth++;
            }
            if (view is RecyclerView list)
            {
                for (int i = 0; i < list.Rows.Count; i++)
                {
                    sb.Append(' ', depth * 2).AppendLine("[row " + i + "]");
                    Print(sb, list.Rows[i].ItemView, depth + 1);
                }
                return;
            }
            foreach (var child in Children(view))
                Print(sb, child, depth);
        }
    }
}
