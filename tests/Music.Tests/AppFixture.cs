using System.Diagnostics;
using Xunit;

namespace Music.Tests
{
    /// <summary>
    /// Starts the app once per test process with fresh files and music folders under the temp folder.
    /// </summary>
    public static class AppFixture
    {
        static readonly object gate = new object();
        public static string FilesDir { get; private set; }
        public static string MusicDir { get; private set; }

        public static void Start()
        {
            lock (gate)
            {
                if (FilesDir == null)
                {
                    string root = Path.Combine(Path.GetTempPath(), "music-tests-" + Guid.NewGuid().ToString("N"));
                    FilesDir = Directory.CreateDirectory(Path.Combine(root, "files")).FullName;
                    MusicDir = Directory.CreateDirectory(Path.Combine(root, "Music")).FullName;
                    Environment.SetEnvironmentVariable("ANDROID_FILES_DIR", FilesDir);
                    Environment.SetEnvironmentVariable("ANDROID_MUSIC_DIR", MusicDir);
                }
            }

            AndroidHost.Host.Start();
        }

        /// <summary>
        /// Waits up to 10 s for the condition, which runs on the app's main thread.
        /// </summary>
        public static void Until(Func<bool> condition)
        {
            var watch = Stopwatch.StartNew();
            while (!Android.OS.Looper.MainLooper.Invoke(condition))
            {
                Assert.True(watch.ElapsedMilliseconds < 10000, "timed out");
                Thread.Sleep(20);
            }
        }

        /// <summary>
        /// A device song; seconds 0 leaves no file, -1 writes one that is no WAV.
        /// </summary>
        public static SongItem Song(string name, int seconds = 45, bool podcast = false)
        {
            string path = Path.Combine(MusicDir, name + Guid.NewGuid().ToString("N")[..6] + ".wav");
            if (seconds != 0) File.WriteAllBytes(path, seconds > 0 ? Play.Wav(seconds * 1000) : new byte[100]);
            return new SongItem { UniqueId = path, Name = name, Artist = "By " + name, UriRetrieverKey = path, StorageProviderName = nameof(DeviceStorageProvider), IsAvailableOffline = true, IsPodcast = podcast };
        }
    }
}
