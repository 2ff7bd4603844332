using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Music
{
    /// <summary>
    /// Searches Jamendo's public API (v3.0) with the Jamendo client id setting.
    /// </summary>
    public class JamendoProvider : OnlineMusicSearchProvider
    {
        private const string FormatSearchUrl = "https://api.jamendo.com/v3.0/tracks/?client_id={1}&format=json&limit=50&search={0}";

        private const string FormatStreamUrl = "https://api.jamendo.com/v3.0/tracks/file/?client_id={1}&id={0}&action=stream";

        private static string ClientId => AppSettingsData.Store.Instance.AppConfig.JamendoClientId;

        public override string GetSongUniqueId(string uriRetrieverKey)
        {
            return nameof(JamendoProvider) + "_" + uriRetrieverKey;
        }

        /// <summary>
        /// Jamendo answers 200 even for a bad client id; the "headers.status" field tells.
        /// </summary>
        public override async Task<OperationResult<List<DiscoveredSongItem>>> Search(string query)
        {
            var songs = new List<DiscoveredSongItem>();
            if (String.IsNullOrEmpty(ClientId)) return new OperationResult<List<DiscoveredSongItem>>(ResultCode.Error, songs);

            var operation = await HttpHelper.HttpGet(String.Format(FormatSearchUrl, Uri.EscapeDataString(query), ClientId)).ConfigureAwait(false);
            if (operation.Code != ResultCode.Success) return new OperationResult<List<DiscoveredSongItem>>(operation.Code, songs);

            var json = JObject.Parse(operation.Result);
            if ((string)json["headers"]?["status"] != "success") return new OperationResult<List<DiscoveredSongItem>>(ResultCode.Error, songs);

            foreach (var track in json["results"])
            {
                songs.Add(DiscoveredSongItem.Create(this, (string)track["id"], (string)track["name"], (string)track["artist_name"],
                    (string)track["album_name"], ((long?)track["duration"] ?? 0) * 1000, (string)track["album_image"]));
            }

            return new OperationResult<List<DiscoveredSongItem>>(ResultCode.Success, songs);
        }

        public override Task<OperationResult<string>> GetPlayUri(string uriRetrieverKey, bool fromUser)
        {
            return Task.FromResult(String.IsNullOrEmpty(ClientId)
                ? new OperationResult<string>(ResultCode.Error, null)
                : new OperationResult<string>(ResultCode.Success, String.Format(FormatStreamUrl, uriRetrieverKey, ClientId)));
        }
    }
}
