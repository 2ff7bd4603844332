/*
 * Exercises the search tab: library matches, online providers answered by LocalServer, video
 * search, typing suggestions, and the rules for combining provider result codes. Server maps the
 * provider hosts onto LocalServer. Each test sets keys in the shared AppConfig, and Reset clears
 * them in finally so later tests find those providers disabled. Search types a query through the
 * host UI, Wait polls the textual screen dump, and Section cuts out one list's part of it for
 * assertions.
 */
using AndroidHost;
using Xunit;

namespace Music.Tests
{
    public class SearchTests
    {
        static AppConfig Config => AppSettingsData.Store.Instance.AppConfig;

        /// <summary>
        /// Mapping repeats nothing after the first call, so each access returns the same
        /// LocalServer with all four hosts routed.
        /// </summary>
        static LocalServer Server => LocalServer.Map("api.soundcloud.com", "api.jamendo.com", "www.googleapis.com", "api.cognitive.microsoft.com");

        static string Wait(Func<string, bool> done)
        {
            // Polls up to 100 times, 50 ms apart (about 5 s), and returns the last screen either
            // way, so a timeout shows up as a failed assertion on the text.
            for (int i = 0; i < 100 && !done(Host.Screen()); i++) Thread.Sleep(50);
            return Host.Screen();
        }

        /// <summary>
        /// Types the query in the search box, submits it and waits for the text.
        /// </summary>
        static string Search(string query, string until)
        {
            // Starting the app here lets Search be a test's first call.
            AppFixture.Start();
            Host.Input("tap tab_search");
            Host.Input("type search_box " + query);
            Host.Input("enter search_box");
            return Wait(s => s.Contains(until));
        }

        /// <summary>
        /// The screen from a list's line to the next list's.
        /// </summary>
        static string Section(string screen, string list)
        {
            // From the line naming the list up to the next "list_" after it, or to the end of the
            // screen; with list_search_collection followed by list_search_online, only the
            // collection rows remain.
            int start = screen.IndexOf(list + " ");
            int end = screen.IndexOf("list_", start + 1);
            return screen.Substring(start, (end < 0 ? screen.Length : end) - start);
        }

        static void Reset()
        {
            // Empty keys disable those providers, and the enabled list goes back to the two named
            // providers.
            Config.SoundCloudClientId = Config.JamendoClientId = Config.YouTubeApiKey = Config.BingAutosuggestAccessKey = "";
            Config.SearchProviders = "SoundCloudProvider;JamendoProvider";
        }

        [Fact]
        public async Task Library_ListsSongsMatchingNameArtistOrAlbum()
        {
            AppFixture.Start();
            // Three songs contain "quokka" in name, artist or album, in different letter case;
            // "Quok only" shares only a prefix and must not appear.
            SongItem Song(string name, string artist, string album) => new SongItem { UniqueId = "srch-" + name, Name = name, Artist = artist, Album = album };
            await CollectionData.Store.Instance.AddToCollection_Notify_NotSave_NotSync(new[]
            {
                Song("Quokka Song", "x", "y"), Song("Second", "QUOKKA band", "y"), Song("Third", "x", "quokka live"), Song("Quok only", "x", "y"),
            }, true);

            var list = Section(Search("quokka", "3 results for \"quokka\""), "list_search_collection");
            Assert.Contains("\"Quokka Song\"", list);
            Assert.Contains("\"Second\"", list);
            Assert.Contains("\"Third\"", list);
            Assert.DoesNotContain("Quok only", list);

            var none = Section(Search("zzyzx-none", "0 results for \"zzyzx-none\""), "list_search_collection");
            Assert.DoesNotContain("[row", none);
        }

        [Fact]
        public void OnlineMusic_InterleavesProviders_AsksOnlyEnabledOnes()
        {
            AppFixture.Start();
            Config.SoundCloudClientId = "sc";
            Config.JamendoClientId = "jm";
            try
            {
                // Three results from the first provider and one from the second must show as A0,
                // B0, A1, A2: one from each in turn until one runs out. The second key is a bare
                // path, so any query gets that answer.
                Server.Set("/tracks", 200, "[{id:1,title:'wmbA0',user:{username:'u'},duration:1000},{id:2,title:'wmbA1'},{id:3,title:'wmbA2'}]")
                    .Set("/v3.0/tracks/", 200, "{headers:{status:'success'},results:[{id:'9',name:'wmbB0',artist_name:'b',duration:3}]}");
                var list = Section(Search("wombat", "4 results for \"wombat\""), "list_search_online");
                var positions = new[] { "wmbA0", "wmbB0", "wmbA1", "wmbA2" }.Select(k => list.IndexOf(k)).ToList();
                Assert.DoesNotContain(-1, positions);
                Assert.Equal(positions.OrderBy(k => k), positions);
                // The exact path and query pins the query encoding, the client id and the limit of
                // 50.
                Assert.Contains(Server.Requests, k => k.PathAndQuery == "/tracks?q=wombat&client_id=sc&limit=50");

                // With only the first provider enabled, the count of /v3.0/ requests must not grow
                // during the next search.
                Config.SearchProviders = "SoundCloudProvider";
                int jamendoAsked = Server.CountRequests("/v3.0/");
                Search("wombat2", "3 results for \"wombat2\"");
                Assert.Equal(jamendoAsked, Server.CountRequests("/v3.0/"));
            }
            finally
            {
                Reset();
            }
        }

        [Fact]
        public async Task YouTube_ListsVideosWithTitleChannelAndCover()
        {
            AppFixture.Start();
            Config.YouTubeApiKey = "yt";
            try
            {
                // A bare-path key answers whatever query parameters the app adds; the request
                // check then fixes how the query begins and ends.
                Server.Set("/youtube/v3/search", 200, "{items:[{id:{videoId:'v1'},snippet:{title:'Numbat Live',channelTitle:'Numbat TV',thumbnails:{high:{url:'https://i.ytimg.com/v1.jpg'}}}}]}");
                var list = Section(Search("numbat", "1 results for \"numbat\""), "list_search_youtube");
                Assert.Contains("\"Numbat Live\"", list);
                Assert.Contains("Numbat TV", list);
                Assert.Contains(Server.Requests, k => k.PathAndQuery.StartsWith("/youtube/v3/search?part=snippet&type=video") && k.PathAndQuery.EndsWith("&q=numbat&key=yt"));

                // The same search through the helper gives one song whose retriever key is the
                // video id and whose cover is the high thumbnail URL.
                var song = (await ItemActionHelper.PerformYouTubeSearch("numbat")).Single();
                Assert.Equal(("v1", "https://i.ytimg.com/v1.jpg", true), (song.UriRetrieverKey, song.CoverArtUri, song.IsYouTube));
            }
            finally
            {
                Reset();
            }
        }

        [Fact]
        public void Typing_ShowsSuggestions_TappingOneSearchesIt()
        {
            AppFixture.Start();
            Config.BingAutosuggestAccessKey = "bk";
            try
            {
                // The key includes the query, so suggestions come only for exactly "ech". Only the
                // first suggestion group is shown, so "echidna other" stays hidden.
                Server.Set("/bing/v7.0/suggestions/?q=ech", 200, "{suggestionGroups:[{searchSuggestions:[{query:'echidna facts'},{query:'echidna song'}]},{searchSuggestions:[{query:'echidna other'}]}]}");
                Host.Input("tap tab_search");
                Host.Input("type search_box ech");
                var screen = Wait(s => s.Contains("echidna song"));
                Assert.Contains("\"echidna facts\"", Section(screen, "search_suggestions"));
                Assert.DoesNotContain("echidna other", screen);
                // The access key travels as a request header, checked on the last request
                // recorded.
                Assert.Equal("bk", Server.Requests.Last().Headers["Ocp-Apim-Subscription-Key"]);

                // Tapping a suggestion puts it in the search box and runs that search, replacing
                // the suggestion list.
                Host.Input("tap echidna song");
                screen = Wait(s => s.Contains("results for \"echidna song\""));
                Assert.Contains("search_box EditText \"echidna song\"", screen);
                Assert.DoesNotContain("echidna facts", screen);
            }
            finally
            {
                Reset();
            }
        }

        /// <summary>
        /// Returns one song named after its own runtime type, with the code the test sets, so each
        /// fake's result and code are known in advance.
        /// </summary>
        class FakeProvider : OnlineMusicSearchProvider
        {
            public ResultCode Code;

            public override string GetSongUniqueId(string uriRetrieverKey) => uriRetrieverKey;

            public override Task<OperationResult<List<DiscoveredSongItem>>> Search(string query)
            {
                var songs = new List<DiscoveredSongItem> { DiscoveredSongItem.Create(this, GetType().Name, null, null, null, 0, null) };
                return Task.FromResult(new OperationResult<List<DiscoveredSongItem>>(Code, songs));
            }

            public override Task<OperationResult<string>> GetPlayUri(string uriRetrieverKey, bool fromUser) => throw new NotSupportedException();
        }

        /// <summary>
        /// Two subclasses give two distinct type names that SearchProviders can select.
        /// </summary>
        class FakeA : FakeProvider { }

        class FakeB : FakeProvider { }

        [Fact]
        public async Task OnlineMusic_ResultCodeRules()
        {
            AppFixture.Start();
            // The shared static provider array is patched in place and restored from this copy in
            // finally, so later tests get the real providers back.
            var real = OnlineMusicSearchProvider.AllProviders.ToArray();
            var fakeA = new FakeA();
            var fakeB = new FakeB();
            OnlineMusicSearchProvider.AllProviders[0] = fakeA;
            OnlineMusicSearchProvider.AllProviders[1] = fakeB;
            try
            {
                Config.SearchProviders = "FakeA;FakeB";
                // Combined codes: a success wins over an error, no connectivity outranks a plain
                // error, and unauthorized paired with an error gives error.
                foreach (var (a, b, expected) in new[]
                {
                    (ResultCode.Error, ResultCode.Success, ResultCode.Success),
                    (ResultCode.NoConnectivity, ResultCode.Error, ResultCode.NoConnectivity),
                    (ResultCode.Unauthorized_401, ResultCode.Error, ResultCode.Error),
                })
                {
                    (fakeA.Code, fakeB.Code) = (a, b);
                    Assert.Equal(expected, (await OnlineMusicSearchProvider.PerformSearch("q")).Code);
                }

                // With no provider enabled, the search reports Error with an empty result array.
                Config.SearchProviders = "";
                var none = await OnlineMusicSearchProvider.PerformSearch("q");
                Assert.Equal((ResultCode.Error, 0), (none.Code, none.Result.Length));
            }
            finally
            {
                real.CopyTo(OnlineMusicSearchProvider.AllProviders, 0);
                Reset();
            }
        }

        [Fact]
        public async Task Providers_EmptyClientIdIsErrorWithoutRequest_FailedStatusOrOtherAnswerIsError()
        {
            AppFixture.Start();
            Reset();
            // With every key empty, each provider fails both calls without sending any request, so
            // the recorded count stays unchanged.
            int asked = Server.Requests.Count;
            foreach (var provider in OnlineMusicSearchProvider.AllProviders)
            {
                var search = await provider.Search("anything");
                Assert.Equal((ResultCode.Error, 0), (search.Code, search.Result.Count));
                Assert.Equal(ResultCode.Error, (await provider.GetPlayUri("5", true, false)).Code);
            }
            Assert.Equal(asked, Server.Requests.Count);

            try
            {
                Config.SoundCloudClientId = "sc";
                // With a client id set, the play URI is built from the track id and that id.
                Assert.Equal("https://api.soundcloud.com/tracks/5/stream?client_id=sc", (await new SoundCloudProvider().GetPlayUri("5", true, false)).Result);

                Config.JamendoClientId = "bad";
                // An HTTP 200 whose JSON header reports failure is still an Error.
                Server.Set("/v3.0/tracks/?client_id=bad&format=json&limit=50&search=x", 200, "{headers:{status:'failed',code:5},results:[]}");
                Assert.Equal(ResultCode.Error, (await new JamendoProvider().Search("x")).Code);

                // Not the expected JSON: Error, and the other provider's results still show.
                Config.SoundCloudClientId = Config.JamendoClientId = Config.YouTubeApiKey = "k";
                Server.Set("/tracks", 200, "<html/>").Set("/v3.0/tracks/", 200, "{headers:{status:'success'}}").Set("/youtube/v3/search", 200, "<html/>");
                Assert.Equal(ResultCode.Error, (await new JamendoProvider().Search("x")).Code);
                await Assert.ThrowsAsync<OperationResultException>(() => ItemActionHelper.PerformYouTubeSearch("x"));
                Server.Set("/v3.0/tracks/", 200, "{headers:{status:'success'},results:[{id:'9',name:'kiwiB0'}]}");
                // The one result comes from the second provider alone, since the others got
                // non-JSON answers.
                Assert.Contains("kiwiB0", Section(Search("kiwi", "1 results for \"kiwi\""), "list_search_online"));
            }
            finally
            {
                Reset();
            }
        }
    }
}
