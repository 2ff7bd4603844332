using Newtonsoft.Json.Linq;

namespace Music
{
    /// <summary>
    /// Searches Jamendo's public API (v3.0) with the Jamendo client id setting.
    /// </summary>
    public class JamendoProvider : ClientIdMusicProvider
    {
        private const string FormatSearchUrl = "https://api.jamendo.com/v3.0/tracks/?client_id={1}&format=json&limit=50&search={0}";

        protected override string FormatStreamUrl => "https://api.jamendo.com/v3.0/tracks/file/?client_id={1}&id={0}&action=stream";

        protected override string ClientId => AppSettingsData.Store.Instance.AppConfig.JamendoClientId;

        /// <summary>
        /// Jamendo answers 200 even for a bad client id; the "headers.status" field tells. An answer
        /// of another shape counts as Error.
        /// </summary>
        public override async Task<OperationResult<List<DiscoveredSongItem>>> Search(string query)
        {
            var songs = new List<DiscoveredSongItem>();
            if (String.IsNullOrEmpty(ClientId)) return new OperationResult<List<DiscoveredSongItem>>(ResultCode.Error, songs);

            var operation = await HttpHelper.HttpGet(String.Format(FormatSearchUrl, Uri.EscapeDataString(query), ClientId)).ConfigureAwait(false);
            if (operation.Code != ResultCode.Success) return new OperationResult<List<DiscoveredSongItem>>(operation.Code, songs);

            var json = CommonUtilities.ReadToObject<JObject>(operation.Result);
            if ((string)json?["headers"]?["status"] != "success" || json["results"] is not JArray results) return new OperationResult<List<DiscoveredSongItem>>(ResultCode.Error, songs);

            foreach (var track in results)
            {
                songs.Add(DiscoveredSongItem.Create(this, (string)track["id"], (string)track["name"], (string)track["artist_name"],
                    (string)track["album_name"], ((long?)track["duration"] ?? 0) * 1000, (string)track["album_image"]));
            }

            return new OperationResult<List<DiscoveredSongItem>>(ResultCode.Success, songs);
        }
    }
}
