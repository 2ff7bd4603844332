/*
 * Picks random numbers from the shared generator, including one id drawn from a
 * semicolon-separated list.
 */
namespace Plugin.MediaManager.Abstractions
{
    public static class RandomHelper
    {
        /// <summary>
        /// min inclusive, max exclusive.
        /// </summary>
        public static int GetNext(int min, int max)
        {
            return Random.Shared.Next(min, max);
        }

        public static string GetRandomIdFromSemicolonSeparated(string ids)
        {
            // Entries are trimmed and blank ones dropped, so " a; ;b " gives a or b; with no ids
            // the result is an empty string.
            var items = ids.Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
            return items.Length == 0 ? string.Empty : items[GetNext(0, items.Length)];
        }
    }
}
