// Plain stand-in of the Android API (Android.Util: display metrics and the device log) for this build.
namespace Android.Util
{
    public class DisplayMetrics : Java.Lang.Object
    {
        public int WidthPixels { get; set; }
        public float Density { get; set; }
    }

    public enum LogPriority
    {
        Verbose = 2,
        Debug = 3,
        Info = 4,
        Error = 6,
    }

    /// <summary>The device log: the host prints its lines to standard error.</summary>
    public static class Log
    {
        public static int WriteLine(LogPriority priority, string tag, string msg)
        {
            System.Console.Error.WriteLine($"{System.DateTime.Now:HH:mm:ss.fff} {priority.ToString()[0]}/{tag}: {msg}");
            return 0;
        }
    }
}
