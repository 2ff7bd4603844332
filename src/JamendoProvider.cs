using Newtonsoft.Json.Linq;

namespace Music
{
    /// <summary>
    /// Searches Jamendo's public API (v3.0) with the Jamendo client id setting.
    /// </summary>
    public class JamendoProvider : ClientIdMusicProvider
    {
        protected override string FormatSearchUrl => "https://api.jamendo.com/v3.0/tracks/?client_id={1}&format=json&limit=50&search={0}";

        protected override string FormatStreamUrl => "https://api.jamendo.com/v3.0/tracks/file/?client_id={1}&id={0}&action=stream";

        protected override string ClientId => AppSettingsData.Store.Instance.AppConfig.JamendoClientId;

        /// <summary>
        /// Jamendo answers 200 even for a bad client id; the "headers.status" field tells.
        /// </summary>
        protected override JArray ReadTracks(string answer)
        {
            var json = CommonUtilities.ReadToObject<JObject>(answer);
            return (string)json?["headers"]?["status"] == "success" ? json["results"] as JArray : null;
        }

        protected override DiscoveredSongItem ToSong(JToken track) => DiscoveredSongItem.Create(this, (string)track["id"], (string)track["name"],
            (string)track["artist_name"], (string)track["album_name"], ((long?)track["duration"] ?? 0) * 1000, (string)track["album_image"]);
    }
}
