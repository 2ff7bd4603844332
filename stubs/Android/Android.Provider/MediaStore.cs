// Plain stand-in of the Android API (Android.Provider.MediaStore: the audio files of the music folder) for this build.
using System;
using System.IO;
using System.Linq;
using Android.Database;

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
