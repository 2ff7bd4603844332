/*
 * Searches and streams tracks from online services that need only a client id in the url. The
 * abstract base fills the search and stream format strings, sends the search, and turns the reply
 * into songs through the subclass's ReadTracks and ToSong. The SoundCloud subclass supplies its
 * url formats, reads the client id from app settings, and maps the track JSON fields.
 */
using Newtonsoft.Json.Linq;

namespace Music
{
    /// <summary>
    /// A provider of public tracks read with its client id setting; with none, no request is sent.
    /// </summary>
    public abstract class ClientIdMusicProvider : OnlineMusicSearchProvider
    {
        protected abstract string ClientId { get; }

        protected abstract string FormatStreamUrl { get; }

        protected abstract string FormatSearchUrl { get; }

        /// <summary>
        /// The answer's tracks, or null for an answer of another shape, which counts as Error.
        /// </summary>
        protected abstract JArray ReadTracks(string answer);

        protected abstract DiscoveredSongItem ToSong(JToken track);

        /// <summary>
        /// Prefixing the runtime class name keeps ids from different providers apart: key 123
        /// becomes SoundCloudProvider_123.
        /// </summary>
        public override string GetSongUniqueId(string uriRetrieverKey)
        {
            return GetType().Name + "_" + uriRetrieverKey;
        }

        public override async Task<OperationResult<List<DiscoveredSongItem>>> Search(string query)
        {
            var songs = new List<DiscoveredSongItem>();
            if (String.IsNullOrEmpty(ClientId)) return new OperationResult<List<DiscoveredSongItem>>(ResultCode.Error, songs);

            // The escaped query fills {0} and the client id fills {1}; a failing HTTP code is
            // passed back unchanged, with an empty list.
            var operation = await HttpHelper.HttpGet(String.Format(FormatSearchUrl, Uri.EscapeDataString(query), ClientId)).ConfigureAwait(false);
            if (operation.Code != ResultCode.Success) return new OperationResult<List<DiscoveredSongItem>>(operation.Code, songs);

            var tracks = ReadTracks(operation.Result);
            if (tracks == null) return new OperationResult<List<DiscoveredSongItem>>(ResultCode.Error, songs);

            songs.AddRange(tracks.Select(ToSong));
            return new OperationResult<List<DiscoveredSongItem>>(ResultCode.Success, songs);
        }

        public override Task<OperationResult<string>> GetPlayUri(string uriRetrieverKey, bool fromUser)
        {
            // Nothing is fetched here; the stream url is only formatted, so key 42 gives
            // tracks/42/stream with the client id added. With no client id the result is Error
            // with a null uri.
            return Task.FromResult(String.IsNullOrEmpty(ClientId)
                ? new OperationResult<string>(ResultCode.Error, null)
                : new OperationResult<string>(ResultCode.Success, String.Format(FormatStreamUrl, uriRetrieverKey, ClientId)));
        }
    }

    public class SoundCloudProvider : ClientIdMusicProvider
    {
        protected override string FormatSearchUrl => "https://api.soundcloud.com/tracks?q={0}&client_id={1}&limit=50";

        protected override string FormatStreamUrl => "https://api.soundcloud.com/tracks/{0}/stream?client_id={1}";

        protected override string ClientId => AppSettingsData.Store.Instance.AppConfig.SoundCloudClientId;

        protected override JArray ReadTracks(string answer) => CommonUtilities.DeserializeJsonArray(answer);

        /// <summary>
        /// A missing user or duration does not throw: ?. gives a null artist and ?? gives a zero
        /// duration.
        /// </summary>
        protected override DiscoveredSongItem ToSong(JToken track) => DiscoveredSongItem.Create(this, (string)track["id"], (string)track["title"],
            (string)track["user"]?["username"], null, (long?)track["duration"] ?? 0, (string)track["artwork_url"]);
    }
}
