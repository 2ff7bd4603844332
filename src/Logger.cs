/*
 * All logging goes through Write to the Android log with a level and a tag. Debug lines use the
 * caller's source as the tag, exceptions go under Exception, and events go under Event. Event
 * properties are added to the message as name=value pairs.
 */
using Android.Util;

namespace Music
{
    /// <summary>
    /// Writes the app's lines to the Android log.
    /// </summary>
    public static class Logger
    {
        static void Write(LogPriority level, string tag, string message)
        {
            Log.WriteLine(level, tag, message);
        }

        static string Format(string name, (string, string)[] props)
        {
            // For example, Play with (id, 7) and (src, q) gives Play id=7, src=q. With no
            // properties the name is returned alone.
            return props.Length == 0 ? name : name + " " + string.Join(", ", props.Select(k => k.Item1 + "=" + k.Item2));
        }

        public static void LogDebug(string source, string message) => Write(LogPriority.Debug, source, message);

        /// <summary>
        /// Logged at Error level with an Unexpected: prefix, despite the Debug in the name.
        /// </summary>
        public static void LogDebugUnexpectedError(string source, string message) => Write(LogPriority.Error, source, "Unexpected: " + message);

        public static void LogException(Exception e) => Write(LogPriority.Error, "Exception", e?.ToString());

        public static void LogException_Event(Exception e, params (string, string)[] props) => Write(LogPriority.Error, "Exception", Format(e?.ToString(), props));

        public static void LogEvent(string name, params (string, string)[] props) => Write(LogPriority.Info, "Event", Format(name, props));

        /// <summary>
        /// Logs exactly as LogEvent does.
        /// </summary>
        public static void LogEvent_Message(string name, params (string, string)[] props) => Write(LogPriority.Info, "Event", Format(name, props));

        /// <summary>
        /// Logged at Verbose, the lowest level, unlike the other events.
        /// </summary>
        public static void LogEvent_Silence(string name, params (string, string)[] props) => Write(LogPriority.Verbose, "Event", Format(name, props));

        /// <summary>
        /// No dialog is shown; the text becomes a short toast instead.
        /// </summary>
        public static void ShowDebugMessageBox(string text) => ShowDebugToast(text);

        /// <summary>
        /// Logs the text and shows it as a toast.
        /// </summary>
        public static void ShowDebugToast(string text, bool longDuration = false)
        {
            Write(LogPriority.Debug, "Toast", text);
            // The flag picks a long or a short toast.
            UIManager.ShowToast(text, longDuration ? Android.Widget.ToastLength.Long : Android.Widget.ToastLength.Short);
        }
    }
}
