using Plugin.MediaManager.Abstractions;
using System.Xml.Serialization;

namespace Music
{
    /// <summary>
    /// Where a playback request comes from; every value but NonUI is a user request.
    /// </summary>
    public enum RequestFrom
    {
        NonUI,
        FromUser_MainUI,
        FromUser_Notification,
    }

    /// <summary>
    /// A queue entry: a copy of the song with its own id.
    /// </summary>
    public class NowPlayingSongItem : SongItem, IMediaFile, IOrderingAware<IMediaFile>
    {
        /// <summary>
        /// Rising keys, so appended items sort last.
        /// </summary>
        private static long lastOrderingKey = DateTime.UtcNow.Ticks;
        private SongItem songItemImpl;

        public string NowPlayingId { get; set; } = Guid.NewGuid().ToString("N");

        public long OrderingKey { get; set; }

        /// <summary>
        /// The class name of the song it was made from.
        /// </summary>
        public string CreatedBy { get; set; }

        [XmlIgnore]
        public string Url { get; set; }

        /// <summary>
        /// The song it was made from; after a restore, the item itself.
        /// </summary>
        [XmlIgnore]
        public SongItem SongItemImpl => songItemImpl ?? this;

        /// <summary>
        /// A YouTube song is never played from an offline copy.
        /// </summary>
        [XmlIgnore]
        public bool AllowOfflineCachePlaying => !IsYouTube;

        public static NowPlayingSongItem Create(SongItem song)
        {
            return song.CopyTo(new NowPlayingSongItem { songItemImpl = song, CreatedBy = song.GetType().Name, OrderingKey = Interlocked.Increment(ref lastOrderingKey) });
        }

        /// <summary>
        /// The downloaded copy if there is one, else the song's source uri.
        /// </summary>
        public Task<OperationResult<string>> GetUri(bool fromUserMainUI)
        {
            string downloaded = DownloadManager.Instance.GetDownloadedPath(this);
            return downloaded != null
                ? Task.FromResult(new OperationResult<string>(ResultCode.Success, downloaded))
                : GetSourceUri(this, fromUserMainUI, false);
        }

        /// <summary>
        /// From the song's provider, else the key as a URL or existing file.
        /// </summary>
        public static Task<OperationResult<string>> GetSourceUri(SongItem song, bool fromUser, bool download)
        {
            IPlayableProvider provider = (IPlayableProvider)StorageProvider.Get(song.StorageProviderName) ??
                OnlineMusicSearchProvider.AllProviders.FirstOrDefault(k => k.GetType().Name == song.StorageProviderName);
            if (provider != null)
                return provider.GetPlayUri(song.UriRetrieverKey, fromUser, download);

            string key = song.UriRetrieverKey;
            bool playable = Uri.TryCreate(key, UriKind.Absolute, out var uri) && !uri.IsFile || File.Exists(key);
            return Task.FromResult(new OperationResult<string>(playable ? ResultCode.Success : ResultCode.DeviceStorageFileNotFound, key));
        }

        public string DownloadStateString() => DownloadManager.Instance.GetDownloadState(this).ToString();

        public void OnItemMoved(int newPosition, IList<IMediaFile> items) => OrderingAware.UpdateOrderingKey(this, newPosition, items);
    }

    /// <summary>
    /// Keys with gaps: a moved item takes a key between its neighbours'.
    /// </summary>
    public static class OrderingAware
    {
        private const long Step = 1 << 20;

        public static void UpdateOrderingKey<T>(IOrderingAware<T> item, int position, IList<T> items)
        {
            long? previous = position > 0 ? ((IOrderingAware<T>)items[position - 1]).OrderingKey : null;
            long? next = position + 1 < items.Count ? ((IOrderingAware<T>)items[position + 1]).OrderingKey : null;

            if (previous.HasValue && next.HasValue && next.Value - previous.Value < 2)
                ResetOrderingKeys(items.Cast<IOrderingAware<T>>());
            else
                item.OrderingKey = previous.HasValue && next.HasValue ? (previous.Value + next.Value) / 2
                    : previous.HasValue ? previous.Value + Step : (next ?? 0) - Step;
        }

        public static void ResetOrderingKeys<T>(IEnumerable<IOrderingAware<T>> items)
        {
            long key = 0;
            foreach (var item in items)
            {
                item.OrderingKey = key;
                key += Step;
            }
        }
    }

    public class MediaFileComparer : IComparer<IMediaFile>
    {
        public static readonly MediaFileComparer Instance = new MediaFileComparer();

        public int Compare(IMediaFile x, IMediaFile y) =>
            ((IOrderingAware<IMediaFile>)x).OrderingKey.CompareTo(((IOrderingAware<IMediaFile>)y).OrderingKey);
    }

    /// <summary>
    /// The saved queue in its unshuffled order; loading restores it.
    /// </summary>
    public class NowPlayingSongsData
    {
        public static readonly StorageInstance<NowPlayingSongsData> Store = new(OnLoaded);

        public NowPlayingSongItem[] Songs { get; set; } = Array.Empty<NowPlayingSongItem>();

        public Task Save(NowPlayingSongItem[] items)
        {
            Songs = items;
            return Store.SaveAsync();
        }

        private static void OnLoaded(NowPlayingSongsData instance)
        {
            NowPlayingData.Store.Instance.Initialize(instance.Songs);
        }
    }
}
