/*
 * Lists every audio item in external MediaStore storage and maps each row to a library song that
 * is available offline. The query runs on the calling thread, and its result comes back as an
 * already completed task.
 */
using Android.Provider;

namespace Music.D
{
    /// <summary>
    /// The device's music as the MediaStore lists it; a song's key and UniqueId are its file path.
    /// </summary>
    public sealed class AndroidDeviceStorageProvider : DeviceStorageProvider
    {
        /// <summary>
        /// The host grants storage access up front.
        /// </summary>
        public override bool ReadPermissionGranted => true;

        public override Task<bool> RequestWritePermission(string uriRetriverKey, bool fromUser)
        {
            // Write access is always reported as granted, without asking.
            return Task.FromResult(true);
        }

        protected override Task<ICollection<SongItem>> QueryDeviceSongs()
        {
            var songs = new List<SongItem>();
            // No projection, selection or sort order: every column of every audio row, in the
            // provider's default order.
            using (var cursor = Android.App.Application.Context.ContentResolver.Query(MediaStore.Audio.Media.ExternalContentUri, null, null, null, null))
            {
                while (cursor.MoveToNext())
                {
                    var path = cursor.GetString(cursor.GetColumnIndex("_data"));
                    // StorageProviderName is the name ContentRefresher uses to collect this
                    // provider's stored ids; the MediaStore duration column is in milliseconds.
                    songs.Add(new CollectionSongItem
                    {
                        UniqueId = GetSongUniqueId(path),
                        UriRetrieverKey = path,
                        StorageProviderName = nameof(DeviceStorageProvider),
                        Name = cursor.GetString(cursor.GetColumnIndex("title")),
                        Artist = cursor.GetString(cursor.GetColumnIndex("artist")),
                        Album = cursor.GetString(cursor.GetColumnIndex("album")),
                        DurationMs = cursor.GetLong(cursor.GetColumnIndex("duration")),
                        IsAvailableOffline = true,
                    });
                }
            }

            return Task.FromResult<ICollection<SongItem>>(songs);
        }
    }
}
