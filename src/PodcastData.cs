/*
 * Keeps the podcast collection: the feeds, a view of the subscribed ones ordered by newest
 * episode, and a recently played list held as a playlist's songs. After the store loads the saved
 * xml, the view and the per-feed recently played flags are rebuilt; refreshes, subscription
 * changes and each played episode rebuild them again and save through the same store.
 * CollectionPodcastItem turns a feed's RSS bytes into its name, art and episodes (newest first),
 * and sends saving and subscribing back to the store's single instance.
 */
using System.Collections.ObjectModel;
using System.Globalization;
using System.Xml.Linq;
using System.Xml.Serialization;

namespace Music
{
    public class PodcastData : SubscribableData<CollectionPodcastItem>
    {
        /// <summary>
        /// Cap on the recently played list; when a 21st episode is registered, the oldest entry at
        /// the end is dropped.
        /// </summary>
        const int MaxRecentlyPlayed = 20;

        public static readonly StorageInstance<PodcastData> Store = new StorageInstance<PodcastData>(OnLoaded);

        static void OnLoaded(PodcastData instance)
        {
            // Both updates below read FeedItems and the recently played songs, so they run only
            // after the load has filled them.
            instance.DoLoad(".podcast.xml");
            instance.UpdateSubscribedPodcastsView();
            instance.UpdateRecentlyPlayed();
        }

        [XmlIgnore]
        public ObservableCollection<CollectionPodcastItem> SubscribedPodcastsView { get; } = new ObservableCollection<CollectionPodcastItem>();

        [XmlIgnore]
        public PlaylistItem RecentlyPlayedPlaylistItem { get; } = new PlaylistItem { Name = "Recently played" };

        /// <summary>
        /// The recently played episodes, newest first; persisted through the playlist's songs.
        /// </summary>
        public SongItem[] RecentlyPlayedSongs
        {
            // ToArray gives a snapshot, so whoever reads it gets a fixed list even if Songs
            // changes afterwards.
            get => RecentlyPlayedPlaylistItem.Songs.ToArray();
            // The setter appends rather than replaces, so it relies on the list being empty, as it
            // is right after construction.
            set { foreach (var song in value) { RecentlyPlayedPlaylistItem.Songs.Add(song); } }
        }

        public override async Task RefreshSubscribedItems(bool forceReload)
        {
            await base.RefreshSubscribedItems(forceReload);
            SubscribedPodcastsView.Clear(); // so the rows of reloaded feeds bind anew
            UpdateSubscribedPodcastsView();
        }

        /// <summary>
        /// Moves a copy of the episode to the top of recently played.
        /// </summary>
        public async Task RegisterLastPlayed_Save(NowPlayingSongItem song)
        {
            var songs = RecentlyPlayedPlaylistItem.Songs;
            // Matching on UniqueId finds an earlier entry for the same episode, so replaying an
            // episode moves it to the top instead of listing it twice.
            var old = songs.FirstOrDefault(k => k.UniqueId == song.UniqueId);
            if (old != null)
            {
                songs.Remove(old);
            }
            // The list gets its own SongItem filled from the now-playing one, and only that copy
            // is stamped with LastPlayed.
            songs.Insert(0, song.CopyTo(new SongItem()));
            songs[0].LastPlayed = DateTime.UtcNow;
            while (songs.Count > MaxRecentlyPlayed)
            {
                songs.RemoveAt(songs.Count - 1);
            }
            // GetFeed can give null for an episode whose feed is not in the collection; in that
            // case only the list changes.
            var feed = GetFeed(song.PodcastFeedUrl);
            if (feed != null)
            {
                feed.LastPlayedTimeUtcTicks = DateTime.UtcNow.Ticks;
            }
            // Flags and the summary texts are refreshed before the save is awaited, so bound views
            // update even while saving runs.
            UpdateRecentlyPlayed();
            await Store.SaveAsync();
        }

        void UpdateRecentlyPlayed()
        {
            var item = RecentlyPlayedPlaylistItem;
            foreach (var feed in FeedItems.Values)
            {
                // A feed counts as recently played when any listed episode carries its url; with
                // at most 20 songs, each feed's check is a short scan.
                feed.IsRecentlyPlayed = item.Songs.Any(k => k.PodcastFeedUrl == feed.FeedUrl);
            }
            // For songs A, B, C, D this gives "4 episodes", the example "A, B, C" and A's cover;
            // with no songs it gives "0 episodes", an empty example and a null cover.
            item.Description = item.Songs.Count + " episodes";
            item.SongExample = string.Join(", ", item.Songs.Take(3).Select(k => k.Name));
            item.CoverArtUri = item.Songs.FirstOrDefault()?.CoverArtUri;
        }

        void UpdateSubscribedPodcastsView()
        {
            // SequenceEqual compares item by item in order, so the view is rebuilt only when
            // membership or order differs, and bound lists are not reset without need.
            var subscribed = FeedItems.Values.Where(k => k.Subscribed).OrderByDescending(k => k.LastUpdatedUtcTicks).ToList();
            if (!subscribed.SequenceEqual(SubscribedPodcastsView))
            {
                SubscribedPodcastsView.Clear();
                subscribed.ForEach(SubscribedPodcastsView.Add);
            }
        }

        protected override void OnSubscribeChanged(CollectionPodcastItem playlistItem)
        {
            UpdateSubscribedPodcastsView();
        }

        protected override Task SaveAsync()
        {
            return Store.SaveAsync();
        }
    }

    /// <summary>
    /// An RSS feed; its items with an enclosure are the episodes.
    /// </summary>
    public class CollectionPodcastItem : FeedItemBase
    {
        static readonly XNamespace Itunes = "http://www.itunes.com/dtds/podcast-1.0.dtd";

        public override FeedType FeedType => FeedType.Podcast;

        /// <summary>
        /// Date of the newest episode.
        /// </summary>
        [XmlIgnore]
        public long LastUpdatedUtcTicks { get; set; }

        protected override string SourceUrl => FeedUrl;

        protected override bool Parse(byte[] bytes, bool populateSongs)
        {
            // A document with no root, or with no channel under its root, gives false and leaves
            // the feed's fields untouched; malformed xml throws from XDocument.Load instead.
            var channel = XDocument.Load(new MemoryStream(bytes)).Root?.Element("channel");
            if (channel == null)
            {
                return false;
            }
            Name = (string)channel.Element("title");
            Description = (string)channel.Element("description");
            // The itunes:image href is preferred, the plain RSS image url is the fallback, and
            // with neither the art is null.
            CoverArtUri = (string)channel.Element(Itunes + "image")?.Attribute("href") ?? (string)channel.Element("image")?.Element("url");
            // Only items with an enclosure count as episodes. A missing or unparseable pubDate
            // gives 0 ticks, so that episode sorts last. UniqueId and the retriever key are both
            // the enclosure url, and artist and album take the feed Name set just above; ToList
            // runs the query right here, so it sees that name.
            var episodes = channel.Elements("item").Where(k => k.Element("enclosure") != null).Select(k => (
                date: DateTimeOffset.TryParse((string)k.Element("pubDate"), CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out var date) ? date.UtcTicks : 0,
                song: new SongItem
                {
                    UniqueId = (string)k.Element("enclosure").Attribute("url"),
                    UriRetrieverKey = (string)k.Element("enclosure").Attribute("url"),
                    Name = (string)k.Element("title"),
                    Artist = Name,
                    Album = Name,
                    CoverArtUri = (string)k.Element(Itunes + "image")?.Attribute("href") ?? CoverArtUri,
                    DurationMs = ParseDurationMs((string)k.Element(Itunes + "duration")),
                    IsPodcast = true,
                    PodcastFeedUrl = FeedUrl,
                })).OrderByDescending(k => k.date).ToList();
            // With no episodes, FirstOrDefault gives the default tuple, so the date is 0.
            LastUpdatedUtcTicks = episodes.FirstOrDefault().date;
            // Without populateSongs only the header fields and the date change, and Songs keeps
            // its earlier value.
            if (populateSongs)
            {
                Songs = episodes.Select(k => k.song).ToList();
            }
            return true;
        }

        /// <summary>
        /// itunes:duration is seconds, MM:SS or HH:MM:SS.
        /// </summary>
        static long ParseDurationMs(string duration)
        {
            // Each colon part multiplies the running total by 60 before adding: "1:02:03" gives
            // (1*60+2)*60+3 = 3723 s, which is 3723000 ms; "90" gives 90000. A part that is not a
            // whole number counts as 0, and null or empty input gives 0.
            long seconds = 0;
            foreach (var part in (duration ?? "").Split(':'))
            {
                seconds = seconds * 60 + (long.TryParse(part, out var n) ? n : 0);
            }
            return seconds * 1000;
        }

        public override Task SaveData() => PodcastData.Store.SaveAsync();

        /// <summary>
        /// The toggle's task is started without being awaited, and undo is not passed on.
        /// </summary>
        public override void ToggleSubscribe_SaveSync(bool undo) => CommonUtilities.FireAndForget(PodcastData.Store.Instance.ToggleSubscribe_Save(FeedUrl));

        public override ISubscribableItem AddToCollection_NoSaveNoSync(bool? subscribe) => PodcastData.Store.Instance.AddFeed_NoSaveNoSync(this, subscribe);
    }
}
