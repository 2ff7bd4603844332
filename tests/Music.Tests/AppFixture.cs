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
    }
}
