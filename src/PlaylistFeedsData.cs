/*
 * Feed types for playlists held outside the app: YouTube playlists, cloud playlists stored as XML,
 * and SoundCloud playlists. Each item gives FeedItemBase a SourceUrl and a Parse that reads the
 * fetched bytes into name, description, cover and, when asked, Songs. Save, subscribe and
 * add-to-collection go to each type's own store. The reply classes' property names match the JSON
 * fields they are read from. SourceUrl is null when the setting it needs is empty.
 */
using System.Text;
using System.Xml.Serialization;
using Newtonsoft.Json;

namespace Music
{
    /// <summary>
    /// A YouTube playlist (feed url = playlist id) read from the Data API's playlistItems.
    /// </summary>
    public class CollectionYouTubePlaylistItem : FeedItemBase
    {
        public override FeedType FeedType => FeedType.YouTubePlaylist;

        protected override string SourceUrl
        {
            get
            {
                var key = AppSettingsData.Store.Instance.AppConfig.YouTubeApiKey;
                // For example, FeedUrl PLx and key k give
                // ...playlistItems?...&playlistId=PLx&key=k. The request asks for up to 50 items
                // per response.
                return string.IsNullOrEmpty(key) ? null : "https://www.googleapis.com/youtube/v3/playlistItems?part=snippet,contentDetails&maxResults=50&playlistId="
                    + Uri.EscapeDataString(FeedUrl) + "&key=" + Uri.EscapeDataString(key);
            }
        }

        public static Task<OperationResult<CollectionYouTubePlaylistItem>> Create(string feedUrl)
        {
            // Name starts as the feed url. This class's Parse never changes it.
            return CreateFromSource(new CollectionYouTubePlaylistItem { FeedUrl = feedUrl, Name = feedUrl });
        }

        /// <summary>
        /// Takes the title, description and thumbnail when the feedable is a playlist of the API.
        /// </summary>
        public static CollectionYouTubePlaylistItem Create(IFeedable feedable)
        {
            // Any other IFeedable gives a null snippet, so Name falls back to the feed url and no
            // description or cover is set.
            var snippet = (feedable as YouTubePlaylistDetailItem)?.snippet;
            return new CollectionYouTubePlaylistItem
            {
                FeedUrl = feedable.FeedUrl,
                Name = snippet?.localized?.title ?? snippet?.title ?? feedable.FeedUrl,
                Description = snippet?.localized?.description ?? snippet?.description,
                CoverArtUri = snippet?.ThumbnailUrl,
            };
        }

        protected override bool Parse(byte[] bytes, bool populateSongs)
        {
            // Replies are read as UTF-8 JSON. A reply without an items array makes Parse return
            // false.
            var detail = JsonConvert.DeserializeObject<YouTubePlaylistDetail>(Encoding.UTF8.GetString(bytes));
            if (detail?.items == null)
            {
                return false;
            }
            // With populateSongs false the reply is only checked, and Songs stays as it was.
            if (populateSongs)
            {
                // Entries without a videoId are skipped. The video id serves as both UniqueId and
                // retriever key. IsYouTube keeps these songs out of the cache.
                Songs = detail.items.Where(k => k.contentDetails?.videoId != null).Select(k => new SongItem
                {
                    UniqueId = k.contentDetails.videoId,
                    UriRetrieverKey = k.contentDetails.videoId,
                    Name = k.snippet?.title,
                    Artist = k.snippet?.videoOwnerChannelTitle,
                    CoverArtUri = k.snippet?.ThumbnailUrl,
                    IsYouTube = true,
                }).ToList();
            }
            return true;
        }

        public override Task SaveData() => YouTubePlaylistData.Store.SaveAsync();

        public override void ToggleSubscribe_SaveSync(bool undo) => CommonUtilities.FireAndForget(YouTubePlaylistData.Store.Instance.ToggleSubscribe_Save(FeedUrl));

        /// <summary>
        /// Adds the playlist to the YouTube store without saving. Saving is left to the caller.
        /// </summary>
        public override ISubscribableItem AddToCollection_NoSaveNoSync(bool? subscribe) => YouTubePlaylistData.Store.Instance.AddFeed_NoSaveNoSync(this, subscribe);
    }

    /// <summary>
    /// A page of playlistItems, or of the user's playlists (mine=true).
    /// </summary>
    public class YouTubePlaylistDetail
    {
        public List<YouTubePlaylistDetailItem> items { get; set; }
    }

    /// <summary>
    /// A playlist item (a video), or a playlist of the user's, which can be added as a feed.
    /// </summary>
    public class YouTubePlaylistDetailItem : IFeedable
    {
        public string id { get; set; }
        public YouTubePlaylistDetailSnippet snippet { get; set; }
        public YouTubePlaylistDetailContentDetails contentDetails { get; set; }
        public YouTubePlaylistDetailStatus status { get; set; }

        /// <summary>
        /// The item's id becomes the feed url. A playlist from the user's own list can therefore be
        /// added as a feed directly.
        /// </summary>
        FeedType IFeedable.FeedType => FeedType.YouTubePlaylist;
        string IFeedable.FeedUrl => id;

        public ISubscribableItem AddToCollection_NoSaveNoSync(bool? subscribe) => YouTubePlaylistData.Store.Instance.AddFeed_NoSaveNoSync(this, subscribe);
    }

    public class YouTubePlaylistDetailSnippet
    {
        public string title { get; set; }
        public string description { get; set; }
        public string videoOwnerChannelTitle { get; set; }
        public Localized localized { get; set; }
        public Dictionary<string, YouTubeThumbnail> thumbnails { get; set; }

        /// <summary>
        /// The largest: the API lists thumbnails from the smallest.
        /// </summary>
        public string ThumbnailUrl => thumbnails?.Values.LastOrDefault()?.url;
    }

    public class YouTubeThumbnail
    {
        public string url { get; set; }
    }

    public class YouTubePlaylistDetailStatus
    {
        public string privacyStatus { get; set; }
    }

    /// <summary>
    /// Cloud playlists: each feed url holds a playlist saved as PlaylistItem XML.
    /// </summary>
    public class CloudPlaylistData : SubscribableData<CollectionCloudPlaylistItem>
    {
        /// <summary>
        /// The store loads from .cloudplaylist.xml.
        /// </summary>
        public static readonly StorageInstance<CloudPlaylistData> Store = new StorageInstance<CloudPlaylistData>(k => k.DoLoad(".cloudplaylist.xml"));

        protected override Task SaveAsync()
        {
            return Store.SaveAsync();
        }
    }

    public class CollectionCloudPlaylistItem : FeedItemBase
    {
        /// <summary>
        /// Built once and shared, because every parse uses the same PlaylistItem type.
        /// </summary>
        static readonly XmlSerializer serializer = new XmlSerializer(typeof(PlaylistItem));

        public override FeedType FeedType => FeedType.CloudPlaylist;

        /// <summary>
        /// The feed url is fetched as it is.
        /// </summary>
        protected override string SourceUrl => FeedUrl;

        protected override bool Parse(byte[] bytes, bool populateSongs)
        {
            // The bytes must hold PlaylistItem XML, or Deserialize throws. When it succeeds, Parse
            // always returns true.
            var playlist = (PlaylistItem)serializer.Deserialize(new MemoryStream(bytes));
            (Name, Description, CoverArtUri) = (playlist.Name, playlist.Description, playlist.CoverArtUri);
            if (populateSongs)
            {
                // Copies the songs into a new list.
                Songs = playlist.Songs.ToList();
            }
            return true;
        }

        public override Task SaveData() => CloudPlaylistData.Store.SaveAsync();

        public override void ToggleSubscribe_SaveSync(bool undo) => CommonUtilities.FireAndForget(CloudPlaylistData.Store.Instance.ToggleSubscribe_Save(FeedUrl));

        public override ISubscribableItem AddToCollection_NoSaveNoSync(bool? subscribe) => CloudPlaylistData.Store.Instance.AddFeed_NoSaveNoSync(this, subscribe);
    }

    /// <summary>
    /// SoundCloud playlists by id, read with the SoundCloudClientId setting.
    /// </summary>
    public class SoundCloudPlaylistData : SubscribableData<CollectionSoundCloudPlaylistItem>
    {
        /// <summary>
        /// The store loads from .soundcloudplaylist.xml.
        /// </summary>
        public static readonly StorageInstance<SoundCloudPlaylistData> Store = new StorageInstance<SoundCloudPlaylistData>(k => k.DoLoad(".soundcloudplaylist.xml"));

        protected override Task SaveAsync()
        {
            return Store.SaveAsync();
        }
    }

    public class CollectionSoundCloudPlaylistItem : FeedItemBase
    {
        public override FeedType FeedType => FeedType.SoundCloudPlaylist;

        protected override string SourceUrl
        {
            get
            {
                var clientId = AppSettingsData.Store.Instance.AppConfig.SoundCloudClientId;
                return string.IsNullOrEmpty(clientId) ? null : "https://api.soundcloud.com/playlists/" + Uri.EscapeDataString(FeedUrl) + "?client_id=" + Uri.EscapeDataString(clientId);
            }
        }

        protected override bool Parse(byte[] bytes, bool populateSongs)
        {
            // Missing title, description or artwork_url fields become null.
            var playlist = Newtonsoft.Json.Linq.JObject.Parse(Encoding.UTF8.GetString(bytes));
            (Name, Description, CoverArtUri) = ((string)playlist["title"], (string)playlist["description"], (string)playlist["artwork_url"]);
            if (populateSongs)
            {
                // One provider is used for every track. It sets each song's UniqueId and the
                // provider name.
                var provider = new SoundCloudProvider();
                // A track's id is read as a string. A missing duration becomes 0 ms, and album is
                // always null.
                Songs = playlist["tracks"].Select(track => (SongItem)DiscoveredSongItem.Create(provider, (string)track["id"],
                    (string)track["title"], (string)track["user"]?["username"], null, (long?)track["duration"] ?? 0, (string)track["artwork_url"])).ToList();
            }
            return true;
        }

        public override Task SaveData() => SoundCloudPlaylistData.Store.SaveAsync();

        public override void ToggleSubscribe_SaveSync(bool undo) => CommonUtilities.FireAndForget(SoundCloudPlaylistData.Store.Instance.ToggleSubscribe_Save(FeedUrl));

        public override ISubscribableItem AddToCollection_NoSaveNoSync(bool? subscribe) => SoundCloudPlaylistData.Store.Instance.AddFeed_NoSaveNoSync(this, subscribe);
    }
}
