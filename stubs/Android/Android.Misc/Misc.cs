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
        public string Scheme => value.Contains(':') ? value.Substring(0, value.IndexOf(':')) : null;
        public override string ToString() => value;
    }
}

namespace Android.Database
{
    public interface ICursor : Android.Runtime.IJavaObject
    {
        int Count { get; }
        bool MoveToFirst();
        bool MoveToNext();
        int GetColumnIndex(string columnName);
        string GetString(int columnIndex);
        long GetLong(int columnIndex);
        int GetInt(int columnIndex);
        void Close();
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
        public int Count => rows.Count;
        public bool MoveToFirst() => (position = 0) < rows.Count;
        public bool MoveToNext() => ++position < rows.Count;
        public int GetColumnIndex(string columnName) => Array.IndexOf(columns, columnName);
        public string GetString(int columnIndex) => rows[position][columnIndex]?.ToString();
        public long GetLong(int columnIndex) => Convert.ToInt64(rows[position][columnIndex] ?? 0L);
        public int GetInt(int columnIndex) => Convert.ToInt32(rows[position][columnIndex] ?? 0);
        public void Close() { }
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
                    var cursor = new MatrixCursor(new[] { "_id", "_data", "title", "artist", "album", "duration", "date_added", "size", "_display_name", "is_music" });
                    string folder = Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryMusic).AbsolutePath;
                    var files = Directory.EnumerateFiles(folder, "*", SearchOption.AllDirectories)
                        .Where(f => extensions.Contains(Path.GetExtension(f).ToLowerInvariant()))
                        .OrderBy(f => f, StringComparer.Ordinal).ToArray();
                    for (int i = 0; i < files.Length; i++)
                    {
                        var info = new FileInfo(files[i]);
                        cursor.AddRow(new object[]
                        {
                            (long)(i + 1), info.FullName, Path.GetFileNameWithoutExtension(info.Name), null, null, WavDurationMs(info.FullName),
                            new DateTimeOffset(info.LastWriteTimeUtc).ToUnixTimeSeconds(), info.Length, info.Name, 1,
                        });
                    }
                    return cursor;
                }

                /// <summary>Duration from a WAV header (data size / byte rate); 0 when it is not a readable WAV.</summary>
                internal static long WavDurationMs(string path)
                {
                    try
                    {
                        using var reader = new BinaryReader(File.OpenRead(path));
                        if (new string(reader.ReadChars(4)) != "RIFF" || reader.ReadInt32() < 0 || new string(reader.ReadChars(4)) != "WAVE")
                            return 0;
                        int byteRate = 0;
                        while (reader.BaseStream.Position + 8 <= reader.BaseStream.Length)
                        {
                            string chunk = new string(reader.ReadChars(4));
                            int size = reader.ReadInt32();
                            if (chunk == "fmt ")
                            {
                                reader.ReadBytes(8);
                                byteRate = reader.ReadInt32();
                                reader.ReadBytes(size - 12);
                            }
                            else if (chunk == "data")
                                return byteRate > 0 ? (long)size * 1000 / byteRate : 0;
                            else
                                reader.BaseStream.Seek(size + (size & 1), SeekOrigin.Current);
                        }
                    }
                    catch (Exception)
                    {
                    }
                    return 0;
                }
            }
        }
    }
}

namespace Android.Graphics
{
    public struct Color
    {
        readonly int argb;

        public Color(int argb)
        {
            this.argb = argb;
        }

        public int ToArgb() => argb;
    }

    /// <summary>Holds the encoded bytes and the size read from a PNG or JPEG header.</summary>
    public sealed class Bitmap : Java.Lang.Object
    {
        internal Bitmap(int width, int height, byte[] data)
        {
            Width = width;
            Height = height;
            Data = data;
        }

        public int Width { get; }
        public int Height { get; }

        /// <summary>Stand-in extra: the encoded image it was decoded from (null for a scaled copy).</summary>
        public byte[] Data { get; }
        public bool IsRecycled { get; private set; }
        public void Recycle() => IsRecycled = true;
        public static Bitmap CreateScaledBitmap(Bitmap src, int dstWidth, int dstHeight, bool filter) => new Bitmap(dstWidth, dstHeight, null);
    }

    public static class BitmapFactory
    {
        /// <summary>Null when the bytes are no PNG or JPEG image.</summary>
        public static Bitmap DecodeByteArray(byte[] data, int offset, int length)
        {
            var b = new ReadOnlySpan<byte>(data, offset, length);
            if (b.Length >= 24 && b[0] == 0x89 && b[1] == 'P' && b[2] == 'N' && b[3] == 'G')
                return new Bitmap(Big(b, 16, 4), Big(b, 20, 4), b.ToArray());
            for (int i = 2; b.Length > 3 && b[0] == 0xFF && b[1] == 0xD8 && i + 9 < b.Length && b[i] == 0xFF; i += 2 + Big(b, i + 2, 2))
            {
                if (b[i + 1] >= 0xC0 && b[i + 1] <= 0xC3)
                    return new Bitmap(Big(b, i + 7, 2), Big(b, i + 5, 2), b.ToArray());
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
        public int HeightPixels { get; set; }
        public float Density { get; set; }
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
