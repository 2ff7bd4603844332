/*
 * Drives podcast and YouTube playlist subscriptions end to end against one local server that
 * answers for both the feed host and the Google API host. It checks the stores, the hosted screens
 * and how many requests reach the server. Each test restarts the app in the constructor and sets
 * responses for its own paths. It then calls store methods on the main looper or taps the UI, and
 * waits with Until for results that arrive later. Server, the stores and the YouTube key in
 * AppConfig are shared between tests. So each test uses its own feed paths and playlist ids, and
 * the key is set only inside WithYouTubeKey.
 */
using Android.Gms.Auth.Api.SignIn;
using Android.OS;
using AndroidHost;
using Music.D;
using Xunit;
using static Music.Tests.AppFixture;

namespace Music.Tests
{
    public class FeedsTests
    {
        const string FeedHost = "feeds.example.com";
        /// <summary>
        /// One server for the whole class; a response set with Set stays until overwritten, which
        /// is why each test keeps distinct paths.
        /// </summary>
        static readonly LocalServer Server = LocalServer.Map(FeedHost, "www.googleapis.com");

        /// <summary>
        /// xUnit makes a new instance for every test, so the app fixture is started before each
        /// one.
        /// </summary>
        public FeedsTests() => AppFixture.Start();

        /// <summary>
        /// Episode i (counting from zero) gets pubDate day i + 1, so later episodes are newer, an
        /// enclosure named after its title, and duration 01:02:0i; for i = 0 that is 1 h 2 min 0 s
        /// = 3,720,000 ms, the value the reload test checks.
        /// </summary>
        static string Rss(string title, params string[] episodes) =>
            $"<rss xmlns:itunes=\"http://www.itunes.com/dtds/podcast-1.0.dtd\"><channel><title>{title}</title><description>About {title}</description>" +
            "<itunes:image href=\"https://" + FeedHost + "/cover.jpg\"/>" +
            string.Concat(episodes.Select((e, i) => $"<item><title>{e}</title><pubDate>0{i + 1} Jun 2026 10:00:00 GMT</pubDate>" +
                $"<enclosure url=\"https://{FeedHost}/{e}.mp3\" type=\"audio/mpeg\"/><itunes:duration>01:02:0{i}</itunes:duration></item>")) +
            "</channel></rss>";

        static string Url(string path) => $"https://{FeedHost}/{path}";

        /// <summary>
        /// Subscribes on the main looper, asserts success and returns the stored podcast item;
        /// later refreshes update this same object, so tests watch its Songs grow.
        /// </summary>
        static CollectionPodcastItem Subscribe(string path)
        {
            var result = Looper.MainLooper.Run(() => PodcastData.Store.Instance.Subscribe_Save(Url(path)));
            Assert.Equal(ResultCode.Success, result.Code);
            return result.Result;
        }

        /// <summary>
        /// The finally resets the key to empty even if an assertion inside throws, so later tests
        /// such as the no-key test see no key.
        /// </summary>
        static T WithYouTubeKey<T>(Func<T> action)
        {
            var config = AppSettingsData.Store.Instance.AppConfig;
            config.YouTubeApiKey = "test-key";
            try { return action(); }
            finally { config.YouTubeApiKey = ""; }
        }

        /// <summary>
        /// The one video's id and title come from the playlistId query parameter, so PLother3
        /// yields videoId v-PLother3 and a test can tell which playlist was fetched.
        /// </summary>
        static void ServePlaylistItems() => Server.Set("/youtube/v3/playlistItems", r => (200,
            $"{{\"items\":[{{\"snippet\":{{\"title\":\"Video of {r.QueryString["playlistId"]}\"}},\"contentDetails\":{{\"videoId\":\"v-{r.QueryString["playlistId"]}\"}}}}]}}"));

        [Fact]
        public void PodcastsScreen_ListsSubscribed_PlaysRecentlyPlayed_HeadingReloads()
        {
            // Starts with two episodes; a third is served later to show that tapping the heading
            // reloads the feed.
            Server.Set("/screen.xml", 200, Rss("Screen Cast", "s-one", "s-two"));
            var podcast = Subscribe("screen.xml");
            // Registering the second episode as last played makes the recently played row appear
            // on the podcasts screen.
            Looper.MainLooper.Run(() => PodcastData.Store.Instance.RegisterLastPlayed_Save(NowPlayingSongItem.Create(podcast.Songs[1])));

            var screen = Host.Input("tap tab_podcasts");
            Assert.Contains("Screen Cast", screen);
            Assert.Contains("s-one", screen);

            // Opens the recently played list in the library activity, whose title row shows that
            // episode; back returns to MainActivity.
            var opened = Host.Input("tap recently_played");
            Assert.Contains("== ActivityMyLibrary ==", opened);
            Assert.Contains("title TextView \"" + podcast.Songs[1].Name, opened);
            Assert.Contains("== MainActivity ==", Host.Input("back"));
            Host.Input("tap playlist_play");
            // Playing the podcast's playlist starts with the first episode, whose id is its
            // enclosure URL.
            Until(() => NowPlayingData.Store.Instance.CurrentTrack?.UniqueId == Url("s-one.mp3"));

            // After the feed gains a third episode, tapping the title shows the checking-updates
            // toast, and both the stored count and the example text on screen are awaited.
            Server.Set("/screen.xml", 200, Rss("Screen Cast", "s-one", "s-two", "s-three"));
            screen = Host.Input("tap title_layout");
            Assert.Contains(AppResource.String.toast_checking_updates, screen);
            Until(() => podcast.Songs.Count == 3);
            Until(() => Host.Screen().Contains("playlist_songs_example TextView \"s-three\""));
        }

        [Fact]
        public void PodcastFeed_ReloadsEpisodes_UnchangedFeedKeepsThem_PlayedGoesToRecentlyPlayed()
        {
            Server.Set("/reload.xml", 200, Rss("Reload Cast", "r-one"));
            var podcast = Subscribe("reload.xml");
            Assert.True(PodcastData.Store.Instance.IsSubscribe(Url("reload.xml")));
            var episode = Assert.Single(podcast.Songs);
            Assert.True(episode.IsPodcast);
            Assert.Equal(Url("reload.xml"), episode.PodcastFeedUrl);
            Assert.Equal(Url("r-one.mp3"), episode.UriRetrieverKey);
            // 01:02:00 from Rss for the first episode, in milliseconds.
            Assert.Equal(3720000, episode.DurationMs);
            Assert.Equal("Reload Cast", podcast.Name);

            Server.Set("/reload.xml", 200, Rss("Reload Cast", "r-one", "r-two"));
            // A forced refresh merges the new episode, and its later pubDate lists it first.
            Looper.MainLooper.Run(() => PodcastData.Store.Instance.RefreshSubscribedItems(true));
            Assert.Equal(new[] { "r-two", "r-one" }, podcast.Songs.Select(k => k.Name));

            // The server now answers 304 only to conditional requests and 500 otherwise. Keeping
            // two episodes therefore shows the refresh sent If-Modified-Since and treated 304 as
            // unchanged.
            Server.Set("/reload.xml", r => (r.Headers["If-Modified-Since"] != null ? 304 : 500, ""));
            Looper.MainLooper.Run(() => PodcastData.Store.Instance.RefreshSubscribedItems(true));
            Assert.Equal(2, podcast.Songs.Count);

            // Plays r-one, r-two, r-one in turn. The list keeps each episode once with the latest
            // first, so the last play of r-one moves it up once more.
            Looper.MainLooper.Run(() => PodcastData.Store.Instance.RegisterLastPlayed_Save(NowPlayingSongItem.Create(podcast.Songs[0])));
            Looper.MainLooper.Run(() => PodcastData.Store.Instance.RegisterLastPlayed_Save(NowPlayingSongItem.Create(podcast.Songs[1])));
            Looper.MainLooper.Run(() => PodcastData.Store.Instance.RegisterLastPlayed_Save(NowPlayingSongItem.Create(podcast.Songs[0])));
            var recent = PodcastData.Store.Instance.RecentlyPlayedPlaylistItem;
            Assert.Equal(new[] { "r-two", "r-one" }, recent.Songs.Take(2).Select(k => k.Name));
            Assert.Single(recent.Songs, k => k.Name == "r-two");
            // SongExample joins the names with ", " in list order.
            Assert.StartsWith("r-two, r-one", recent.SongExample);
            Assert.True(podcast.IsRecentlyPlayed);
        }

        [Fact]
        public void YouTubePlaylists_RefreshOnlyWithForce_PrivateSyncTimes_OwnPlaylistsNotTracked()
        {
            ServePlaylistItems();
            var data = YouTubePlaylistData.Store.Instance;
            // PLmine3 is marked as the user's own playlist before subscribing, so it must not be
            // queued in UnsyncedAddedFeedUrls.
            data.AllMyYouTubePlaylistIds.Add("PLmine3");
            WithYouTubeKey(() =>
            {
                Looper.MainLooper.Run(() => data.Subscribe_Save("PLother3"));
                Looper.MainLooper.Run(() => data.Subscribe_Save("PLmine3"));
                // Subscribing fetches items at once, one video per ServePlaylistItems.
                Assert.Equal("v-PLother3", Assert.Single(data.GetFeed("PLother3").Songs).UniqueId);
                int before = Server.CountRequests("/youtube/v3/playlistItems");
                // A refresh without force sends no playlistItems request here; the forced one
                // sends at least one for each of the two subscriptions.
                Looper.MainLooper.Run(() => data.RefreshSubscribedItems(false));
                Assert.Equal(before, Server.CountRequests("/youtube/v3/playlistItems"));
                Looper.MainLooper.Run(() => data.RefreshSubscribedItems(true));
                Assert.True(Server.CountRequests("/youtube/v3/playlistItems") >= before + 2);
                return 0;
            });
            Assert.Contains("PLother3", data.UnsyncedAddedFeedUrls);
            Assert.DoesNotContain("PLmine3", data.UnsyncedAddedFeedUrls);

            // Only ids already in the map get a sync time. Lookup ignores case, since plprivate3
            // updates PLprivate3, and unknown ids are not added.
            data.PrivateMyYouTubePlaylistIdsToLastSyncTimeUtcTicks["PLprivate3"] = 0;
            Looper.MainLooper.Run(() => data.UpdateLastSyncTimeIfPrivateMyYouTubePlaylist_Save("plprivate3"));
            Looper.MainLooper.Run(() => data.UpdateLastSyncTimeIfPrivateMyYouTubePlaylist_Save("PLunknown3"));
            Assert.True(data.PrivateMyYouTubePlaylistIdsToLastSyncTimeUtcTicks["PLprivate3"] > 0);
            Assert.False(data.PrivateMyYouTubePlaylistIdsToLastSyncTimeUtcTicks.ContainsKey("PLunknown3"));
        }

        [Fact]
        public void YouTubeSyncButton_SignsIn_ThenSubscribesTheUsersPlaylists()
        {
            ServePlaylistItems();
            // Lists the user's playlists only for the bearer token that sign-in yields; anything
            // else gets 401. PLsync4 is private with a title, PLpublic4 is public.
            Server.Set("/youtube/v3/playlists", r => r.Headers["Authorization"] == "Bearer test-access-token"
                ? (200, "{\"items\":[{\"id\":\"PLsync4\",\"snippet\":{\"title\":\"Mine\"},\"status\":{\"privacyStatus\":\"private\"}},{\"id\":\"PLpublic4\",\"status\":{\"privacyStatus\":\"public\"}}]}")
                : (401, ""));
            GoogleSignIn.TestAnswer = null;
            var data = YouTubePlaylistData.Store.Instance;
            WithYouTubeKey(() =>
            {
                Host.Input("tap tab_playlists");
                // The sync button asks for sign-in first. Tapping Sign in then lists the user's
                // playlists and subscribes to each, and the wait ends when the public one has its
                // single video.
                Assert.Contains("Sign in", Host.Input("tap playlists_yt_sync"));
                Host.Input("tap Sign in");
                Until(() => data.GetFeed("PLpublic4")?.Songs.Count == 1);
                return 0;
            });
            Assert.True(data.IsSubscribe("PLsync4"));
            // The stored name comes from the playlist's snippet title.
            Assert.Equal("Mine", data.GetFeed("PLsync4").Name);
            Assert.Contains("PLsync4", data.AllMyYouTubePlaylistIds);
            // Only the private playlist gets a sync-time entry, and the user's own playlist is not
            // queued as unsynced.
            Assert.True(data.PrivateMyYouTubePlaylistIdsToLastSyncTimeUtcTicks.ContainsKey("PLsync4"));
            Assert.False(data.PrivateMyYouTubePlaylistIdsToLastSyncTimeUtcTicks.ContainsKey("PLpublic4"));
            Assert.DoesNotContain("PLsync4", data.UnsyncedAddedFeedUrls);
            Assert.True(AuthManager.IsAnySignedIn());
            // Signs out so later tests start signed out.
            GoogleAuthManager.Instance.SignOut();
        }

        [Fact]
        public void SignInAndUserInputDialogs_ReturnWhatTheUserChose()
        {
            // The dialog is shown from the main looper and its Result is read after the tap:
            // Google for the Google row, None for back.
            var signIn = Looper.MainLooper.Invoke(() => SignInFragment.ShowDialog());
            Host.Input("tap textview_google");
            Assert.Equal(SignInType.Google, signIn.Result);

            signIn = Looper.MainLooper.Invoke(() => SignInFragment.ShowDialog());
            Host.Input("back");
            Assert.Equal(SignInType.None, signIn.Result);

            signIn = Looper.MainLooper.Invoke(() => SignInFragment.ShowDialog());
            // The privacy button opens an external link without closing the dialog, so cancel
            // still resolves it to None.
            Host.Input("tap button_privacy");
            Assert.Equal("https://privacy.example/privacy.html", Android.App.ActivityStack.LastExternalIntent.Data.ToString());
            Host.Input("tap button_cancel");
            Assert.Equal(SignInType.None, signIn.Result);

            // Typed text comes back on OK.
            var input = Looper.MainLooper.Invoke(() => UserInputFragment.GetUserInput("Playlist name"));
            Assert.Contains("Playlist name", Host.Screen());
            Host.Input("type user_input_text Road trip");
            Host.Input("tap button_ok");
            Assert.Equal("Road trip", input.Result);

            input = Looper.MainLooper.Invoke(() => UserInputFragment.GetUserInput("Other"));
            Host.Input("back");
            // Back gives an empty string, not null.
            Assert.Equal("", input.Result);
        }

        [Fact]
        public void FeedThatIsNotRss_IsNotAdded()
        {
            // An HTML page is rejected: the code is not success and no subscription is kept.
            Server.Set("/page.html", 200, "<html><body>not a feed</body></html>");
            var result = Looper.MainLooper.Run(() => PodcastData.Store.Instance.Subscribe_Save(Url("page.html")));
            Assert.NotEqual(ResultCode.Success, result.Code);
            Assert.False(PodcastData.Store.Instance.IsSubscribe(Url("page.html")));
        }

        [Fact]
        public void YouTubePlaylist_WithoutKey_SendsNoRequest()
        {
            int before = Server.CountRequests("/youtube/v3/playlistItems");
            // With the key left empty, creating the item fails with Error before any request
            // reaches the server.
            var result = Looper.MainLooper.Run(() => CollectionYouTubePlaylistItem.Create("PLnokey"));
            Assert.Equal(ResultCode.Error, result.Code);
            Assert.Equal(before, Server.CountRequests("/youtube/v3/playlistItems"));
        }
    }
}
