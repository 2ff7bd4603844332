using System.Linq;
using System.Threading;
using System.Xml.Serialization;

namespace Music
{
    /// <summary>
    /// A song found by a search; OrderingKey gives the order in which results are listed.
    /// </summary>
    public class DiscoveredSongItem : SongItem
    {
        private static long lastOrderingKey;

        [XmlIgnore]
        public long OrderingKey { get; private set; }

        public static DiscoveredSongItem Create(OnlineMusicSearchProvider provider, string uriRetrieverKey, string name, string artist, string album, long durationMs, string coverArtUri)
        {
            return new DiscoveredSongItem
            {
                UniqueId = provider.GetSongUniqueId(uriRetrieverKey),
                StorageProviderName = provider.GetType().Name,
                UriRetrieverKey = uriRetrieverKey,
                Name = name,
                Artist = artist,
                Album = album,
                DurationMs = durationMs,
                CoverArtUri = coverArtUri,
            };
        }

        /// <summary>
        /// A copy of a library song.
        /// </summary>
        public static DiscoveredSongItem Create(SongItem song)
        {
            var item = new DiscoveredSongItem();
            foreach (var property in typeof(SongItem).GetProperties().Where(k => k.CanWrite))
                property.SetValue(item, property.GetValue(song));
            return item;
        }

        public void ResetOrderingKey()
        {
            OrderingKey = Interlocked.Increment(ref lastOrderingKey);
        }
    }
}
