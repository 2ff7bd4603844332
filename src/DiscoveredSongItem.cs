/*
 * A search-result song with an ordering key. Keys come from one process-wide counter, so each
 * ResetOrderingKey call gets a larger key than every earlier call. Sorting by the key restores the
 * order in which results were reset.
 */
using System.Xml.Serialization;

namespace Music
{
    /// <summary>
    /// A song found by a search; OrderingKey orders the results.
    /// </summary>
    public class DiscoveredSongItem : SongItem
    {
        /// <summary>
        /// Shared by all instances and starts at 0, so the first key handed out is 1.
        /// </summary>
        private static long lastOrderingKey;

        /// <summary>
        /// The key is not written to XML. A song loaded from XML has key 0 until it is reset.
        /// </summary>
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
            return song.CopyTo(new DiscoveredSongItem());
        }

        public void ResetOrderingKey()
        {
            // Interlocked gives threads that reset at the same time distinct keys that always
            // increase.
            OrderingKey = Interlocked.Increment(ref lastOrderingKey);
        }
    }
}
