/*
 * Refreshes the library from two sources: the device's music, which the storage provider checks
 * against the ids already stored for it, and the signed-in user's YouTube playlists. For YouTube
 * the path is key check, Google sign-in, one authorized request, then each returned playlist is
 * recorded, added to the collection and reloaded before one save.
 */
namespace Music
{
    public sealed class ContentRefresher
    {
        public static ContentRefresher Instance { get; } = new ContentRefresher();

        public Task SyncFromUser() => Sync(true);

        /// <summary>
        /// Rescans the device's music into the library.
        /// </summary>
        public async Task Sync(bool fromUser)
        {
            var collectionData = await CollectionData.Store.GetInstanceAsync();
            // Only ids of songs stored under the device provider's name are passed, the same name
            // the Android provider gives each song it finds.
            await DeviceStorageProvider.Instance.Fetch(fromUser, collectionData.GetSongUniqueIds(nameof(DeviceStorageProvider)));
        }

        /// <summary>
        /// Signs in to Google and subscribes the user's own YouTube playlists; no API key, no request.
        /// </summary>
        public async Task SyncYouTubePlaylistsFromUser()
        {
            var key = AppSettingsData.Store.Instance.AppConfig.YouTubeApiKey;
            // With no key the sign-in is skipped and token stays null, so both cases end in the
            // error message; the flag tells them apart.
            var token = string.IsNullOrEmpty(key) ? null : await GoogleAuthManager.Instance.SignIn();
            if (token == null)
            {
                UIManager.CheckResultAndShowMessageIfNeeded(ResultCode.Error, string.IsNullOrEmpty(key));
                return;
            }

            // One request for up to 50 of the user's own playlists; no further pages are
            // requested.
            var request = (System.Net.HttpWebRequest)System.Net.WebRequest.Create(
                "https://www.googleapis.com/youtube/v3/playlists?part=snippet,status&mine=true&maxResults=50&key=" + Uri.EscapeDataString(key));
            request.Headers["Authorization"] = "Bearer " + token;
            var result = await HttpHelper.HttpGet(request);
            if (result.Code != ResultCode.Success)
            {
                // A 401 signs the account out, so the user can sign in again.
                await AuthManager.InvalidateIfUnauthorized_401WithConnectivity_NonUI_Save(null, result.Code, nameof(SyncYouTubePlaylistsFromUser));
                UIManager.CheckResultAndShowMessageIfNeeded(result.Code, true);
                return;
            }

            var data = await YouTubePlaylistData.Store.GetInstanceAsync();
            var now = DateTimeOffset.UtcNow.UtcTicks;
            var feeds = new List<ISubscribableItem>();
            foreach (var playlist in Newtonsoft.Json.JsonConvert.DeserializeObject<YouTubePlaylistDetail>(result.Result).items)
            {
                data.AllMyYouTubePlaylistIds.Add(playlist.id);
                if (playlist.status?.privacyStatus == "private")
                {
                    // Private playlists also get this sync time, the same tick value stored as the
                    // overall sync time below.
                    data.PrivateMyYouTubePlaylistIdsToLastSyncTimeUtcTicks[playlist.id] = now;
                }
                feeds.Add(playlist.AddToCollection_NoSaveNoSync(true));
            }
            data.LastYouTubePlaylistSyncTimeUtcTicks = now;
            // All feeds reload at once, and the store is saved only after every reload has
            // finished.
            await Task.WhenAll(feeds.Select(k => k.ReloadFromSource_CacheFile_NotSave(true)));
            await YouTubePlaylistData.Store.SaveAsync();
        }
    }
}
