using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Serialization;
using System.Collections.Concurrent;
using Music.D;


namespace Music
{
    public class YouTubePlaylistData : SubscribableData<CollectionYouTubePlaylistItem>
    {
        public long LastYouTubePlaylistSyncTimeUtcTicks { get; set; }
        public OrdinalIgnoreCaseStringSet AllMyYouTubePlaylistIds { get; set; }
        public OrdinalIgnoreCaseDictionary<long> PrivateMyYouTubePlaylistIdsToLastSyncTimeUtcTicks { get; set; }

        /// <summary>
        /// Only ids already tracked as private get a new sync time, and only then is the store
        /// saved; unknown ids are left out so the map never grows here.
        /// </summary>
        public async Task UpdateLastSyncTimeIfPrivateMyYouTubePlaylist_Save(string id)
        {
            if (PrivateMyYouTubePlaylistIdsToLastSyncTimeUtcTicks.ContainsKey(id))
            {
                PrivateMyYouTubePlaylistIdsToLastSyncTimeUtcTicks[id] = DateTimeOffset.UtcNow.UtcTicks;
                await YouTubePlaylistData.Store.SaveAsync();
            }
        }

        public static readonly StorageInstance<YouTubePlaylistData> Store = new StorageInstance<YouTubePlaylistData>(OnLoaded, null);

        /// <summary>
        /// Runs when the store loads; the two collections are filled in afterwards so later code
        /// can use them without null checks, even if the saved file lacked them.
        /// </summary>
        private static void OnLoaded(YouTubePlaylistData instance)
        {
            instance.DoLoad(".youtubeplaylist.xml");

            if (instance.AllMyYouTubePlaylistIds == null) { instance.AllMyYouTubePlaylistIds = new OrdinalIgnoreCaseStringSet(); }
            if (instance.PrivateMyYouTubePlaylistIdsToLastSyncTimeUtcTicks == null) { instance.PrivateMyYouTubePlaylistIdsToLastSyncTimeUtcTicks = new OrdinalIgnoreCaseDictionary<long>(); }
        }

        /// <summary>
        /// Without forceReload nothing is refreshed. With it, every subscribed feed reloads from
        /// source at once, and the call finishes only after all of them have.
        /// </summary>
        public async Task RefreshSubscribedItems(bool forceReload)
        {
            if (forceReload)
            {
                await Task.WhenAll(FeedItems.Values.Where(k => k.Subscribed).Select(k => k.ReloadFeed(ReloadOption.ForceReloadFromSource)));
            }
        }

        // this method overrides the base method because the YoutubePlaylist returns a different kind of object
        protected override Task<OperationResult<CollectionYouTubePlaylistItem>> CreateFeedItem(string feedUrl)
        {
            return CollectionYouTubePlaylistItem.Create(feedUrl);

        }

        // this method overrides the base method because the YoutubePlaylist returns a different kind of object
        protected override CollectionYouTubePlaylistItem CreateFeedItem(IFeedable playlistItem)
        {
            return CollectionYouTubePlaylistItem.Create(playlistItem);
        }

        protected override void OnSubscribeChanged(CollectionYouTubePlaylistItem playlistItem)
        {
            // do nothing here because youtube podcasts don't need any special handling - treat them the same as all other podcasts
        }

        /// <summary>
        /// Saving goes through the shared static store, so it writes the whole stored playlist
        /// data, not just the changed item.
        /// </summary>
        protected override Task SaveAsync()
        {
            return Store.SaveAsync();
        }

        /// <summary>
        /// Feeds listed in AllMyYouTubePlaylistIds are skipped; every other feed change is handled by the base method.
        /// </summary>
        /// <param name="feedUrl"></param>
        /// <param name="addOrDelete"></param>
        protected override void UnsyncedFeedItem_Changed_NotSave(string feedUrl, bool addOrDelete)
        {
            // Ids here are the user's own playlists; their changes are not passed on to the base
            // change tracking. The match ignores case.
            if (!AllMyYouTubePlaylistIds.Contains(feedUrl))
            {
                base.UnsyncedFeedItem_Changed_NotSave(feedUrl, addOrDelete);
            }
        }
    }
}
