/*
 * Checks shared helpers against canned responses from a local server. These are cover-art lookup
 * through Wikipedia search and page meta tags, HTML download and node search, HTTP status mapping
 * and the suggestion provider without a key. Tab switching on the main screen and store
 * persistence are checked as well. Each test maps the host names it needs and sets answers per
 * path, and only tests that touch the app start AppFixture.
 */
using System.Net;
using HtmlAgilityPack;
using Xunit;

namespace Music.Tests
{
    public class FoundationTests
    {
        /// <summary>
        /// Asks for one result in the main namespace; {0} takes the URL-encoded query, such as
        /// Help%20song.
        /// </summary>
        const string OpenSearch = "/w/api.php?action=opensearch&search={0}&limit=1&namespace=0";

        [Fact]
        public async Task CoverArt_ReadsOgImageOfFirstWikipediaPage()
        {
            // Three cases: Help finds a page with an og:image, Nothing gets an empty search
            // result, and Bare finds a page without og:image.
            LocalServer.Map("en.wikipedia.org")
                .Set(string.Format(OpenSearch, "Help%20song"), 200, "[\"Help song\",[\"Help (song)\"],[\"\"],[\"https://en.wikipedia.org/wiki/Help_(song)\"]]")
                .Set("/wiki/Help_(song)", 200, "<html><head><meta property=\"og:image\" content=\"https://upload.example/help.jpg\"/></head></html>")
                .Set(string.Format(OpenSearch, "Nothing%20song"), 200, "[\"Nothing song\",[],[],[]]")
                .Set(string.Format(OpenSearch, "Bare%20song"), 200, "[\"Bare song\",[\"Bare\"],[\"\"],[\"https://en.wikipedia.org/wiki/Bare\"]]")
                .Set("/wiki/Bare", 200, "<html><head><title>Bare</title></head></html>");

            // The lookup searches for the query plus " song", so "Help" hits the Help%20song path.
            var found = await CoverArtManager.Instance.GetCoverArtUri("Help");
            Assert.Equal(ResultCode.Success, found.Code);
            Assert.Equal("https://upload.example/help.jpg", found.Result);

            foreach (var query in new[] { "Nothing", "Bare" })
            {
                // Both failing paths give Error with an empty string rather than null.
                var missing = await CoverArtManager.Instance.GetCoverArtUri(query);
                Assert.Equal(ResultCode.Error, missing.Code);
                Assert.Equal("", missing.Result);
            }
        }

        [Fact]
        public async Task Suggestions_NoRequestWithoutKey()
        {
            AppFixture.Start();
            // The suggestion host is mapped so any request would be counted; with no key, Suggest
            // gives Error and an empty result and sends nothing to /bing/.
            var server = LocalServer.Map("api.cognitive.microsoft.com");
            int before = server.CountRequests("/bing/");
            var none = await OnlineAutoCompleteProvider.Current.Suggest("hel lo");
            Assert.Equal(ResultCode.Error, none.Code);
            Assert.Empty(none.Result);
            Assert.Equal(before, server.CountRequests("/bing/"));
        }

        [Fact]
        public async Task HtmlDocument_DownloadsAndTraversesBreadthFirst()
        {
            LocalServer.Map("en.wikipedia.org")
                .Set("/wiki/Traverse", 200, "<html><body><div class=\"a\"><p>one</p><div class=\" B \"><p>deep</p></div></div><p>two</p></body></html>");

            var download = await HtmlHelper.DownloadHtmlDocument("https://en.wikipedia.org/wiki/Traverse");
            Assert.Equal(ResultCode.Success, download.Code);
            var root = download.Result.DocumentNode;

            var all = new List<string>();
            // Name matching ignores case, and shallower nodes come first: two, then one, then
            // deep.
            root.TraverseToFindNodeName("P", node => all.Add(node.InnerText));
            Assert.Equal(new[] { "two", "one", "deep" }, all);

            var first = new List<string>();
            // stopWhenFound ends after the first, shallowest match.
            root.TraverseToFindNodeName("p", node => first.Add(node.InnerText), stopWhenFound: true);
            Assert.Equal(new[] { "two" }, first);

            HtmlNode div = null;
            // Attribute matching trims and ignores case, so "b" matches " B ".
            root.TraverseToFindNodeNameWithAttributes("div", "class", "b", node => div = node);
            Assert.Equal("deep", div.InnerText);

            // A path with no answer set maps to NotFound_404 with a null document.
            var missing = await HtmlHelper.DownloadHtmlDocument("https://en.wikipedia.org/wiki/No_such_page");
            Assert.Equal(ResultCode.NotFound_404, missing.Code);
            Assert.Null(missing.Result);
        }

        [Fact]
        public void Start_ShowsMainScreenAndTabsMoveBetweenScreens()
        {
            AppFixture.Start();
            Assert.Contains("list_playlists", AndroidHost.Host.Input("tap tab_playlists"));

            string nowPlaying = AndroidHost.Host.Input("tap tab_now_playing");
            Assert.Contains("list_now_playing", nowPlaying);
            Assert.DoesNotContain("list_playlists", nowPlaying);

            string search = AndroidHost.Host.Input("tap tab_search");
            Assert.Contains("search_box", search);
            Assert.Contains("list_search_collection", search);
            Assert.Contains("list_search_online", search);
            Assert.Contains("list_search_youtube", search);

            string podcasts = AndroidHost.Host.Input("tap tab_podcasts");
            Assert.Contains("list_podcasts", podcasts);
            Assert.DoesNotContain("search_box", podcasts);
        }

        [Fact]
        public async Task HttpGet_MapsStatusAndUnreachableHostToResultCodes()
        {
            // /changed returns content only to unconditional requests and 304 when
            // If-Modified-Since is sent.
            var server = LocalServer.Map("codes.foundation.test")
                .Set("/ok", 200, "body")
                .Set("/401", 401, "")
                .Set("/500", 500, "")
                .Set("/changed", r => r.Headers["If-Modified-Since"] == null ? (200, "new") : (304, ""));

            async Task<OperationResult<string>> Get(string url, DateTimeOffset? since = null) =>
                await HttpHelper.HttpGet((HttpWebRequest)WebRequest.Create(url), since);

            // 200 gives Success and the body, 401 its own code and 500 plain Error; an unreachable
            // address gives NoConnectivity, and 304 gives Success with an empty body.
            Assert.Equal((ResultCode.Success, "body"), ToPair(await Get("https://codes.foundation.test/ok")));
            Assert.Equal(ResultCode.Unauthorized_401, (await Get("https://codes.foundation.test/401")).Code);
            Assert.Equal(ResultCode.Error, (await Get("https://codes.foundation.test/500")).Code);
            Assert.Equal(ResultCode.NoConnectivity, (await Get("http://127.0.0.1:1/")).Code);
            Assert.Equal((ResultCode.Success, "new"), ToPair(await Get("https://codes.foundation.test/changed")));
            Assert.Equal((ResultCode.Success, ""), ToPair(await Get("https://codes.foundation.test/changed", DateTimeOffset.UtcNow.AddDays(-1))));

            static (ResultCode, string) ToPair(OperationResult<string> result) => (result.Code, result.Result);
        }

        [Fact]
        public void Stores_LibrarySurvivesRestart()
        {
            AppFixture.Start();
            // A fresh GUID keeps this song apart from favorites saved by earlier runs.
            var song = new SongItem { UniqueId = "stored-" + Guid.NewGuid().ToString("N"), Name = "stored" };
            Android.OS.Looper.MainLooper.Run(() => CollectionData.Store.Instance.ToggleFavorite_Save(song));
            // A new StorageInstance reads the saved data back, so the favorite outlived the save.
            Assert.True(new StorageInstance<CollectionData>(null).Instance.IsInFavorites(song));
        }
    }
}
