namespace Music
{
    /// <summary>
    /// The host has no Android log: lines go to standard error.
    /// </summary>
    public static class Logger
    {
        static void Write(string level, string tag, string message)
        {
            Console.Error.WriteLine($"{DateTime.Now:HH:mm:ss.fff} {level}/{tag}: {message}");
        }

        static string Format(string name, (string, string)[] props)
        {
            return props.Length == 0 ? name : name + " " + string.Join(", ", props.Select(k => k.Item1 + "=" + k.Item2));
        }

        public static void LogDebug(string source, string message) => Write("D", source, message);

        public static void LogDebugUnexpectedError(string source, string message) => Write("E", source, "Unexpected: " + message);

        public static void LogException(Exception e) => Write("E", "Exception", e?.ToString());

        public static void LogException_Event(Exception e, params (string, string)[] props) => Write("E", "Exception", Format(e?.ToString(), props));

        public static void LogEvent(string name, params (string, string)[] props) => Write("I", "Event", Format(name, props));

        public static void LogEvent_Message(string name, params (string, string)[] props) => Write("I", "Event", Format(name, props));

        public static void LogEvent_Silence(string name, params (string, string)[] props) => Write("V", "Event", Format(name, props));

        public static void ShowDebugMessageBox(string text) => ShowDebugToast(text);

        /// <summary>
        /// Logs the text and shows it as a toast.
        /// </summary>
        public static void ShowDebugToast(string text, bool longDuration = false)
        {
            Write("D", "Toast", text);
            UIManager.ShowToast(text, longDuration ? Android.Widget.ToastLength.Long : Android.Widget.ToastLength.Short);
        }
    }
}
