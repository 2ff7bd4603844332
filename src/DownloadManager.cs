/*
 * Keeps songs as local files in the app's files folder and reports their download state. A file is
 * named with the hex SHA-1 of the song's UniqueId plus the source's extension, so a song's file
 * can be found by name without an index. User downloads and preloads use separate folders, and
 * lookups try the user folder first. The downloading and not-found states live only in memory,
 * keyed by UniqueId without regard to case. Each change to them raises DownloadStateChanged.
 * Reconcile deletes preloaded files whose song has left the queue.
 */
using Music.D;
using System.Net;
using System.Security.Cryptography;
using System.Text;

namespace Music
{
    public enum ReconcileDownloadOptions
    {
        /// <summary>
        /// Deletes the preloaded copies of songs that are no longer in the play queue.
        /// </summary>
        DeletePreloadedSongs_NowPlaying,
    }

    /// <summary>
    /// A user's download goes to "Offline"; a preload to "Preloaded", reconciled with the queue.
    /// </summary>
    public class DownloadManager
    {
        public enum DownloadState
        {
            NotDownloaded,
            Downloading,
            Downloaded,
            NotFound,
        }

        public static readonly DownloadManager Instance = new DownloadManager();

        /// <summary>
        /// These sets are in memory only, so both are empty after a restart.
        /// </summary>
        private readonly OrdinalIgnoreCaseStringSet downloading = new OrdinalIgnoreCaseStringSet();
        private readonly OrdinalIgnoreCaseStringSet notFound = new OrdinalIgnoreCaseStringSet();

        /// <summary>
        /// Raised with the song's UniqueId when its download state changes.
        /// </summary>
        public event EventHandler<string> DownloadStateChanged;

        /// <summary>
        /// fromUser true gives the Offline folder and false gives Preloaded.
        /// </summary>
        private static string Folder(bool fromUser) =>
            Path.Combine(App.Instance.AppContext.FilesDir.AbsolutePath, fromUser ? "Offline" : "Preloaded");

        /// <summary>
        /// SHA-1 gives 20 bytes, which become 40 uppercase hex characters. A null UniqueId hashes
        /// as the empty string.
        /// </summary>
        private static string FileStem(SongItem song) =>
            Convert.ToHexString(SHA1.HashData(Encoding.UTF8.GetBytes(song.UniqueId ?? string.Empty)));

        public string GetDownloadedPath(SongItem song)
        {
            string stem = FileStem(song);
            // The Offline folder is checked before Preloaded, and a folder that doesn't exist is
            // skipped. The first file named stem plus any extension wins, for example stem.mp3.
            return new[] { true, false }.Select(Folder).Where(Directory.Exists)
                .SelectMany(k => Directory.EnumerateFiles(k, stem + ".*")).FirstOrDefault();
        }

        public DownloadState GetDownloadState(SongItem song)
        {
            // Checks run in order. An active download wins over an existing file, and an existing
            // file wins over a not-found mark.
            if (downloading.Contains(song.UniqueId)) return DownloadState.Downloading;
            if (GetDownloadedPath(song) != null) return DownloadState.Downloaded;
            return notFound.Contains(song.UniqueId) ? DownloadState.NotFound : DownloadState.NotDownloaded;
        }

        /// <summary>
        /// Downloads the song's source (a file or a URL) unless it is downloaded or downloading.
        /// </summary>
        public async Task Enqueue(SongItem song, bool fromUser)
        {
            var state = GetDownloadState(song);
            // A file in either folder counts as downloaded. A preloaded song is therefore not
            // downloaded again into Offline.
            if (state == DownloadState.Downloading || state == DownloadState.Downloaded) return;

            // The song is marked before the first await. A second Enqueue during the download then
            // stops at the state check above.
            SetDownloading(song.UniqueId, true);
            try
            {
                var uriResult = await NowPlayingSongItem.GetSourceUri(song, fromUser, true);
                if (uriResult.Code != ResultCode.Success)
                {
                    Logger.LogDebug(nameof(DownloadManager), $"{song.UniqueId}: {uriResult.Code}");
                    // This leaves without a file. The finally block still clears the downloading
                    // mark.
                    return;
                }

                string source = uriResult.Result;
                string folder = Directory.CreateDirectory(Folder(fromUser)).FullName;
                string path = Path.Combine(folder, FileStem(song) + Path.GetExtension(source.Split('?')[0]));
                // Written aside first, so the folder only ever holds whole files.
                string temporaryPath = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
                if (File.Exists(source))
                {
                    File.Copy(source, temporaryPath, true);
                }
                else
                {
                    using (var response = await WebRequest.Create(source).GetResponseAsync())
                    using (var stream = response.GetResponseStream())
                    using (var file = File.Create(temporaryPath))
                    {
                        await stream.CopyToAsync(file);
                    }
                }

                // Overwrites any earlier file with the same name.
                File.Move(temporaryPath, path, true);
            }
            catch (Exception ex)
            {
                // Failures are only logged. The caller's task still completes without an
                // exception.
                Logger.LogException(ex);
            }
            finally
            {
                // Clearing the mark raises DownloadStateChanged even when the download failed.
                SetDownloading(song.UniqueId, false);
            }
        }

        public Task RegisterNotFound_Notify(string uniqueId, bool isNotFound)
        {
            // The event is raised only when Add or Remove returns true, so repeating the same mark
            // stays silent.
            if (isNotFound ? notFound.Add(uniqueId) : notFound.Remove(uniqueId))
            {
                DownloadStateChanged?.Invoke(this, uniqueId);
            }

            return Task.CompletedTask;
        }

        public Task Reconcile(ReconcileDownloadOptions options)
        {
            // Only the Preloaded folder is reconciled. User downloads in Offline are never deleted
            // here.
            string folder = Folder(false);
            if (Directory.Exists(folder))
            {
                // Queued songs are hashed the same way as file names. The set ignores case, so
                // they can be compared with each file's name without its extension. Every queue
                // entry must be a SongItem.
                var queued = new OrdinalIgnoreCaseStringSet(NowPlayingData.Store.Instance.PlayQueue.Cast<SongItem>().Select(FileStem));
                foreach (var file in Directory.GetFiles(folder).Where(k => !queued.Contains(Path.GetFileNameWithoutExtension(k))))
                {
                    File.Delete(file);
                }
            }

            return Task.CompletedTask;
        }

        private void SetDownloading(string uniqueId, bool isDownloading)
        {
            if (isDownloading) downloading.Add(uniqueId); else downloading.Remove(uniqueId);
            // Raised on every call, even if the set did not change.
            DownloadStateChanged?.Invoke(this, uniqueId);
        }
    }
}
