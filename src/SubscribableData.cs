using Music.D;
using System.Net;
using System.Text;
using System.Xml.Serialization;

namespace Music
{
    public enum ReloadOption
    {
        /// <summary>
        /// Reloads from source only when the feed's update interval has passed.
        /// </summary>
        IfOutdated,
        ForceReloadFromSource,
    }

    /// <summary>
    /// Feed stores; each feed's episodes live in its cache file, read back by DoLoad.
    /// </summary>
    public abstract class SubscribableData<T> where T : FeedItemBase, new()
    {
        protected OrdinalIgnoreCaseDictionary<T> FeedItems { get; } = new OrdinalIgnoreCaseDictionary<T>();

        public T[] Feeds
        {
            get => FeedItems.Values.ToArray();
            set { foreach (var item in value) { FeedItems[item.FeedUrl] = item; } }
        }

        /// <summary>
        /// Subscription changes not yet synced: the feed urls added and deleted.
        /// </summary>
        public OrdinalIgnoreCaseStringSet UnsyncedAddedFeedUrls { get; set; } = new OrdinalIgnoreCaseStringSet();
        public OrdinalIgnoreCaseStringSet UnsyncedDeletedFeedUrls { get; set; } = new OrdinalIgnoreCaseStringSet();

        public event EventHandler<T> FeedAddedOrDeleted;

        /// <summary>
        /// Names the cache files of this store's feeds with the suffix and reads their episodes back.
        /// </summary>
        protected void DoLoad(string cacheFileSuffix)
        {
            FeedItemBase.CacheFileSuffixes[typeof(T)] = cacheFileSuffix;
            foreach (var item in FeedItems.Values)
            {
                if (File.Exists(item.CachePath))
                {
                    item.ReloadFromBytes_NotSave(File.ReadAllBytes(item.CachePath), false, true);
                }
            }
        }

        /// <summary>
        /// Reloads the subscribed feeds: all with forceReload, else the outdated ones.
        /// </summary>
        public virtual Task RefreshSubscribedItems(bool forceReload)
        {
            var reloadOption = forceReload ? ReloadOption.ForceReloadFromSource : ReloadOption.IfOutdated;
            return Task.WhenAll(FeedItems.Values.Where(k => k.Subscribed).Select(k => k.ReloadFeed(reloadOption)));
        }

        public T GetFeed(string feedUrl) => feedUrl != null && FeedItems.TryGetValue(feedUrl, out var item) ? item : null;

        public bool IsSubscribe(string feedUrl) => GetFeed(feedUrl)?.Subscribed == true;

        /// <summary>
        /// Adds the feed if it is new; a non-null subscribe sets its subscription.
        /// </summary>
        public ISubscribableItem AddFeed_NoSaveNoSync(IFeedable feedable, bool? subscribe)
        {
            var item = GetFeed(feedable.FeedUrl) ?? (FeedItems[feedable.FeedUrl] = CreateFeedItem(feedable));
            if (subscribe.HasValue && item.Subscribed != subscribe.Value)
            {
                SetSubscribed_NotSave(item, subscribe.Value);
            }
            return item;
        }

        /// <summary>
        /// A new feed is loaded from its source first; one that fails is not added.
        /// </summary>
        public async Task<OperationResult<T>> Subscribe_Save(string feedUrl)
        {
            var item = GetFeed(feedUrl);
            if (item == null)
            {
                var result = await CreateFeedItem(feedUrl);
                if (result.Code != ResultCode.Success)
                {
                    return result;
                }
                item = GetFeed(feedUrl) ?? (FeedItems[feedUrl] = result.Result);
            }
            if (!item.Subscribed)
            {
                SetSubscribed_NotSave(item, true);
                await SaveAsync();
            }
            return new OperationResult<T>(ResultCode.Success, item);
        }

        public async Task Unsubscribe_Save(string feedUrl)
        {
            var item = GetFeed(feedUrl);
            if (item?.Subscribed == true)
            {
                SetSubscribed_NotSave(item, false);
                await SaveAsync();
            }
        }

        public Task ToggleSubscribe_Save(string feedUrl)
        {
            return IsSubscribe(feedUrl) ? Unsubscribe_Save(feedUrl) : Subscribe_Save(feedUrl);
        }

        void SetSubscribed_NotSave(T item, bool subscribe)
        {
            item.Subscribed = subscribe;
            UnsyncedFeedItem_Changed_NotSave(item.FeedUrl, subscribe);
            OnSubscribeChanged(item);
            FeedAddedOrDeleted?.Invoke(this, item);
        }

        protected virtual Task<OperationResult<T>> CreateFeedItem(string feedUrl) => FeedItemBase.CreateFromSource(new T { FeedUrl = feedUrl });

        protected virtual T CreateFeedItem(IFeedable playlistItem) => new T { FeedUrl = playlistItem.FeedUrl };

        protected virtual void OnSubscribeChanged(T playlistItem)
        {
        }

        protected abstract Task SaveAsync();

        /// <summary>
        /// Records the change for the next sync; a later opposite change cancels it.
        /// </summary>
        protected virtual void UnsyncedFeedItem_Changed_NotSave(string feedUrl, bool addOrDelete)
        {
            (addOrDelete ? UnsyncedDeletedFeedUrls : UnsyncedAddedFeedUrls).Remove(feedUrl);
            (addOrDelete ? UnsyncedAddedFeedUrls : UnsyncedDeletedFeedUrls).Add(feedUrl);
        }
    }

    /// <summary>
    /// A feed fetched with If-Modified-Since, kept raw in a cache file.
    /// </summary>
    public abstract class FeedItemBase : ISubscribableItem
    {
        public abstract FeedType FeedType { get; }
        public string FeedUrl { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string CoverArtUri { get; set; }

        [XmlIgnore]
        public TaskCompletionSource<object> Loading { get; set; }
        public long LastReloadUtcTicks { get; set; }
        public bool Subscribed { get; set; }
        public long LastPlayedTimeUtcTicks { get; set; }
        public bool IsRecentlyPlayed { get; set; }

        [XmlIgnore]
        public List<SongItem> Songs { get; set; } = new List<SongItem>();

        internal static readonly Dictionary<Type, string> CacheFileSuffixes = new Dictionary<Type, string>();
        public string CacheFileName => string.Concat(FeedUrl.Select(c => char.IsLetterOrDigit(c) ? c : '_')) + CacheFileSuffixes[GetType()];
        internal string CachePath => Path.Combine(App.Instance.AppContext.FilesDir.AbsolutePath, CacheFileName);

        public bool IsSongCollectionEmpty => Songs.Count == 0;

        /// <summary>
        /// Recently played feeds are checked on the short interval, the others on the long one.
        /// </summary>
        public virtual TimeSpan DurationBetweenShortUpdate => TimeSpan.FromHours(1);
        public virtual TimeSpan DurationBetweenLongUpdate => TimeSpan.FromHours(12);

        /// <summary>
        /// The request url, or null when it cannot be built (a missing key): then no request is sent.
        /// </summary>
        protected abstract string SourceUrl { get; }

        /// <summary>
        /// Reads the feed; false (or a throw) when it is not a feed of this kind.
        /// </summary>
        protected abstract bool Parse(byte[] bytes, bool populateSongs);

        public abstract Task SaveData();

        public abstract void ToggleSubscribe_SaveSync(bool undo);

        public abstract ISubscribableItem AddToCollection_NoSaveNoSync(bool? subscribe);

        /// <summary>
        /// A reload already running is joined instead of started again.
        /// </summary>
        public async Task ReloadFeed(ReloadOption reloadOption)
        {
            if (Loading != null)
            {
                await Loading.Task;
                return;
            }
            if (reloadOption != ReloadOption.ForceReloadFromSource &&
                !CommonUtilities.TimePassThan(LastReloadUtcTicks, IsRecentlyPlayed ? DurationBetweenShortUpdate : DurationBetweenLongUpdate))
            {
                return;
            }
            Loading = new TaskCompletionSource<object>();
            try
            {
                var result = await ReloadFromSource_CacheFile_NotSave(true);
                if (result.Code == ResultCode.Success)
                {
                    await SaveData();
                }
            }
            finally
            {
                Loading.SetResult(null);
                Loading = null;
            }
        }

        public Task<bool?> ReloadFromBytes_NotSave(byte[] xml, bool cacheXmlToFile, bool populateSongs)
        {
            try
            {
                if (!Parse(xml, populateSongs))
                {
                    return Task.FromResult<bool?>(false);
                }
            }
            catch (Exception e)
            {
                Logger.LogException(e);
                return Task.FromResult<bool?>(false);
            }
            if (cacheXmlToFile)
            {
                File.WriteAllBytes(CachePath, xml);
            }
            return Task.FromResult<bool?>(true);
        }

        public async Task<OperationResult<byte[]>> HttpGetToBytes(string url, DateTimeOffset ifModifiedSince)
        {
            if (url == null)
            {
                return new OperationResult<byte[]>(ResultCode.Error, null);
            }
            var result = await HttpHelper.HttpGet((HttpWebRequest)WebRequest.Create(url),
                ifModifiedSince == DateTimeOffset.MinValue ? null : ifModifiedSince);
            return new OperationResult<byte[]>(result.Code, result.Code == ResultCode.Success ? Encoding.UTF8.GetBytes(result.Result) : null);
        }

        /// <summary>
        /// Without episodes no If-Modified-Since is sent; a 304 or a failure keeps them. True when read anew.
        /// </summary>
        public async Task<OperationResult<bool>> ReloadFromSource_CacheFile_NotSave(bool populateSongs)
        {
            var since = IsSongCollectionEmpty ? DateTimeOffset.MinValue : new DateTimeOffset(LastReloadUtcTicks, TimeSpan.Zero);
            var result = await HttpGetToBytes(SourceUrl, since);
            if (result.Code != ResultCode.Success)
            {
                return new OperationResult<bool>(result.Code, false);
            }
            var reloaded = result.Result.Length > 0;
            if (reloaded && await ReloadFromBytes_NotSave(result.Result, true, populateSongs) != true)
            {
                return new OperationResult<bool>(ResultCode.Error, false);
            }
            LastReloadUtcTicks = DateTime.UtcNow.Ticks;
            return new OperationResult<bool>(ResultCode.Success, reloaded);
        }

        /// <summary>
        /// A new feed is returned only when its source loads.
        /// </summary>
        internal static async Task<OperationResult<TItem>> CreateFromSource<TItem>(TItem item) where TItem : FeedItemBase
        {
            var result = await item.ReloadFromSource_CacheFile_NotSave(true);
            return new OperationResult<TItem>(result.Code, result.Code == ResultCode.Success ? item : null);
        }
    }
}
