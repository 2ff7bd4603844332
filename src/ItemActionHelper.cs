/*
 * Helpers behind item actions and the search lists. Each search returns DiscoveredSongItem results
 * from one source: the local collection, the online search provider or the YouTube Data API.
 * Online failures are thrown as OperationResultException, which the search list turns into a
 * failure title. Other helpers decide whether a song may be cached and reload the now-playing
 * queue.
 */
using Music.D;

namespace Music
{
    public static class ItemActionHelper
    {
        /// <summary>
        /// Only streamed songs are cached: not YouTube songs nor local files.
        /// </summary>
        public static bool AllowCache(SongItem song)
        {
            // All three conditions must hold. A song whose UriRetrieverKey is an existing file
            // path, such as /sdcard/a.mp3, is never cached.
            return !song.IsYouTube && StorageProvider.Get(song.StorageProviderName) == null && !File.Exists(song.UriRetrieverKey);
        }

        public static async Task NowPlaying_Reload_Shuffle_Save(SongItem[] songs, string reloadSource)
        {
            // Awaiting GetInstanceAsync lets this run before the now-playing store has loaded,
            // unlike Instance.
            await (await NowPlayingData.Store.GetInstanceAsync()).Reload_Save_Notify(songs, null, false, reloadSource);
        }

        public static Task<ICollection<DiscoveredSongItem>> PerformCollectionSearch(string query)
        {
            // A song matches when its name, artist or album contains the query, ignoring case. For
            // example, bea matches The Beatles. Null fields never match.
            var songs = CollectionData.Store.Instance.Songs.Where(k => new[] { k.Name, k.Artist, k.Album }.Any(v => v?.Contains(query, StringComparison.OrdinalIgnoreCase) == true));
            // Results are copies, so changing a result leaves the library's songs alone.
            return Task.FromResult<ICollection<DiscoveredSongItem>>(songs.Select(DiscoveredSongItem.Create).ToList());
        }

        public static async Task<ICollection<DiscoveredSongItem>> PerformOnlineMusicSearch(string query)
        {
            var operation = await OnlineMusicSearchProvider.PerformSearch(query);
            if (operation.Code != ResultCode.Success) throw new OperationResultException(operation.Code);
            // Sorting by OrderingKey restores the order the provider recorded with
            // ResetOrderingKey.
            return operation.Result.OrderBy(k => k.OrderingKey).ToList();
        }

        public static async Task<ICollection<DiscoveredSongItem>> PerformYouTubeSearch(string query)
        {
            const string FormatUrl = "https://www.googleapis.com/youtube/v3/search?part=snippet&type=video&maxResults=25&q={0}&key={1}";
            string key = AppSettingsData.Store.Instance.AppConfig.YouTubeApiKey;
            // With no API key configured, no request is sent.
            if (String.IsNullOrEmpty(key)) throw new OperationResultException(ResultCode.Error);

            // The query is escaped, while the key is inserted as it is.
            var operation = await HttpHelper.HttpGet(String.Format(FormatUrl, Uri.EscapeDataString(query), key));
            if (operation.Code != ResultCode.Success) throw new OperationResultException(operation.Code);

            // An answer that is not JSON with an items array counts as Error.
            var items = CommonUtilities.ReadToObject<Newtonsoft.Json.Linq.JObject>(operation.Result)?["items"] as Newtonsoft.Json.Linq.JArray;
            if (items == null) throw new OperationResultException(ResultCode.Error);

            // The id and snippet fields are read without null checks. Only the thumbnail path is
            // optional and gives a null cover when absent.
            return items.Select(k => new DiscoveredSongItem
            {
                UniqueId = (string)k["id"]["videoId"],
                UriRetrieverKey = (string)k["id"]["videoId"],
                Name = (string)k["snippet"]["title"],
                Artist = (string)k["snippet"]["channelTitle"],
                CoverArtUri = (string)k["snippet"]["thumbnails"]?["high"]?["url"],
                IsYouTube = true,
            }).ToList();
        }
    }
}
