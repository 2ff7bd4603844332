using System.Globalization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Music
{
    public static class CommonUtilities
    {
        /// <summary>
        /// Null when the text is not JSON of that shape.
        /// </summary>
        public static T ReadToObject<T>(string json)
        {
            try
            {
                return JsonConvert.DeserializeObject<T>(json);
            }
            catch (JsonException e)
            {
                Logger.LogException(e);
                return default;
            }
        }

        /// <summary>
        /// Null when the text is not a JSON array.
        /// </summary>
        public static JArray DeserializeJsonArray(string json)
        {
            try
            {
                return JArray.Parse(json);
            }
            catch (JsonException e)
            {
                Logger.LogException(e);
                return null;
            }
        }

        /// <summary>
        /// Runs the task without awaiting it; a failure is only logged.
        /// </summary>
        public static async void FireAndForget(Task task)
        {
            try
            {
                await task;
            }
            catch (Exception e)
            {
                Logger.LogException(e);
            }
        }

        /// <summary>
        /// Completes with the task or at the timeout; the task keeps running.
        /// </summary>
        public static async Task RunWithTimeout(Task task, int timeoutMs)
        {
            if (await Task.WhenAny(task, Task.Delay(timeoutMs)) == task)
            {
                await task;
            }
        }

        /// <summary>
        /// A message holding the marker becomes the marker.
        /// </summary>
        public static bool TrySimplifyExceptionMessage(string message, string marker, out string simplerMessage)
        {
            bool found = message?.Contains(marker, StringComparison.Ordinal) == true;
            simplerMessage = found ? marker : message;
            return found;
        }

        /// <summary>
        /// "0", then doubling ranges: with 10, "1-10", "11-20", "21-40".
        /// </summary>
        public static string GetNumberBucket(double value, int firstBucketMax)
        {
            if (value <= 0) return "0";
            long low = 1, high = firstBucketMax;
            while (value > high)
            {
                low = high + 1;
                high *= 2;
            }

            return string.Format(CultureInfo.InvariantCulture, "{0}-{1}", low, high);
        }

        public static bool TimePassThan(long utcTicks, TimeSpan span)
        {
            return DateTimeOffset.UtcNow.UtcTicks - utcTicks > span.Ticks;
        }

        public static string StripNewLines(string text)
        {
            return text?.Replace("\r\n", " ").Replace('\n', ' ').Replace('\r', ' ');
        }
    }

    public static class StringExtensions
    {
        public static bool EqualsIgnoreCase(this string value, string other)
        {
            return string.Equals(value, other, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Negative milliseconds become zero; the rest is cut to whole seconds.
        /// </summary>
        public static TimeSpan FromMilliseconds_NormalizedToNonNegativeSeconds(this long ms)
        {
            return TimeSpan.FromSeconds(Math.Max(0, ms / 1000));
        }
    }
}

namespace AppSettingsData
{
    public static class AppSettingsDataExtensions
    {
        /// <summary>
        /// True when one of the semicolon-separated entries equals value, ignoring case.
        /// </summary>
        public static bool ContainsIgnoreCase(this string list, string value)
        {
            return (list ?? "").Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).Any(k => k.Equals(value, StringComparison.OrdinalIgnoreCase));
        }
    }
}
