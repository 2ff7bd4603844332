// Plain stand-in of the Android API (Android.Net.Uri, Android.Database, Android.Provider, Android.Graphics, Android.Util, using-only namespaces) for this build.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.Database;

namespace Android.Net
{
    public class Uri : Java.Lang.Object
    {
        readonly string value;

        Uri(string value)
        {
            this.value = value;
        }

        public static Uri Parse(string uriString) => new Uri(uriString);
        public override string ToString() => value;
    }
}

namespace Android.Database
{
    public interface ICursor : Android.Runtime.IJavaObject
    {
        bool MoveToNext();
        int GetColumnIndex(string columnName);
        string GetString(int columnIndex);
        long GetLong(int columnIndex);
    }

    public class MatrixCursor : Java.Lang.Object, ICursor
    {
        readonly string[] columns;
        readonly List<object[]> rows = new List<object[]>();

        public MatrixCursor(string[] columnNames)
        {
            columns = columnNames;
        }

        public void AddRow(object[] columnValues) => rows.Add(columnValues);
        int position = -1;
        public bool MoveToNext() => ++position < rows.Count;
        public int GetColumnIndex(string columnName) => Array.IndexOf(columns, columnName);
        public string GetString(int columnIndex) => rows[position][columnIndex]?.ToString();
        public long GetLong(int columnIndex) => Convert.ToInt64(rows[position][columnIndex] ?? 0L);
    }
}

namespace Android.Provider
{
    public static class MediaStore
    {
        public static class Audio
        {
            public static class Media
            {
                public static Android.Net.Uri ExternalContentUri { get; } = Android.Net.Uri.Parse("content://media/external/audio/media");
                static readonly string[] extensions = { ".wav", ".mp3", ".m4a", ".ogg", ".flac" };

                /// <summary>The audio files of the device music folder (and below), sorted by path; no tags are read, so artist and album are null.</summary>
                internal static ICursor QueryMusicFolder()
                {
                    var cursor = new MatrixCursor(new[] { "_data", "title", "artist", "album", "duration" });
                    string folder = Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryMusic).AbsolutePath;
                    var files = Directory.EnumerateFiles(folder, "*", SearchOption.AllDirectories)
                        .Where(f => extensions.Contains(Path.GetExtension(f).ToLowerInvariant()))
                        .OrderBy(f => f, StringComparer.Ordinal).ToArray();
                    foreach (var file in files)
                        cursor.AddRow(new object[] { Path.GetFullPath(file), Path.GetFileNameWithoutExtension(file), null, null, WavDurationMs(file) });
                    return cursor;
                }

                /// <summary>Duration from a WAV header; 0 when it is not a readable WAV.</summary>
                static long WavDurationMs(string path)
                {
                    try
                    {
                        using var file = File.OpenRead(path);
                        return Android.Media.MediaPlayer.WavDuration(file, file.Length);
                    }
                    catch (Exception)
                    {
                        return 0;
                    }
                }
            }
        }
    }
}

namespace Android.Graphics
{
    public struct Color
    {
        public Color(int argb) { }
    }

    /// <summary>Stands for a decoded PNG or JPEG image.</summary>
    public sealed class Bitmap : Java.Lang.Object
    {
        internal Bitmap() { }
        public static Bitmap CreateScaledBitmap(Bitmap src, int dstWidth, int dstHeight, bool filter) => new Bitmap();
    }

    public static class BitmapFactory
    {
        /// <summary>Null when the bytes are no PNG or JPEG image.</summary>
        public static Bitmap DecodeByteArray(byte[] data, int offset, int length)
        {
            var b = new ReadOnlySpan<byte>(data, offset, length);
            if (b.Length >= 24 && b[0] == 0x89 && b[1] == 'P' && b[2] == 'N' && b[3] == 'G')
                return new Bitmap();
            for (int i = 2; b.Length > 3 && b[0] == 0xFF && b[1] == 0xD8 && i + 9 < b.Length && b[i] == 0xFF; i += 2 + Big(b, i + 2, 2))
            {
                if (b[i + 1] >= 0xC0 && b[i + 1] <= 0xC3)
                    return new Bitmap();
            }
            return null;
        }

        static int Big(ReadOnlySpan<byte> b, int at, int count)
        {
            int value = 0;
            for (int i = 0; i < count; i++)
                value = value << 8 | b[at + i];
            return value;
        }
    }
}

namespace Android.Graphics.Drawables
{
    public abstract class Drawable : Java.Lang.Object { }
}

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

namespace Android.Systems
{
    public static class NamespacePlaceholder { }
}

namespace Android.Preferences
{
    public static class NamespacePlaceholder { }
}

namespace Android.Support.V4.View
{
    public static class NamespacePlaceholder { }
}
