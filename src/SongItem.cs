/*
 * A song record whose settable properties hold the stored data; the display strings built from
 * Artist and Album are get-only and marked XmlIgnore, and CopyTo moves every settable value into
 * another SongItem or subclass by reflection.
 */
using System.Xml.Serialization;

namespace Music
{
    /// <summary>
    /// StorageProviderName names the provider giving the play uri; without one the key is a path or URL.
    /// </summary>
    public class SongItem
    {
        public string UniqueId { get; set; }
        public string Name { get; set; }
        public string Artist { get; set; }
        public string Album { get; set; }
        public string CoverArtUri { get; set; }
        public bool IsPodcast { get; set; }
        public string PodcastFeedUrl { get; set; }
        public bool IsYouTube { get; set; }
        public long DurationMs { get; set; }
        public string StorageProviderName { get; set; }
        public string UriRetrieverKey { get; set; }
        public DateTime? LastPlayed { get; set; }
        public int PlayCount { get; set; }
        public bool IsAvailableOffline { get; set; }

        [XmlIgnore]
        public string ArtistOrUnknown => string.IsNullOrEmpty(Artist) ? "Unknown artist" : Artist;

        [XmlIgnore]
        public string AlbumOrUnknown => string.IsNullOrEmpty(Album) ? "Unknown album" : Album;

        /// <summary>
        /// With Artist null and Album "Live", this gives "Unknown artist - Live".
        /// </summary>
        [XmlIgnore]
        public string ArtistAlbumOrUnknown => ArtistOrUnknown + " - " + AlbumOrUnknown;

        /// <summary>
        /// Copies this song's settable SongItem properties into item.
        /// </summary>
        public T CopyTo<T>(T item) where T : SongItem
        {
            // Reads typeof(SongItem), not T, so properties a subclass adds keep their values in
            // item; CanWrite skips the computed display strings.
            foreach (var property in typeof(SongItem).GetProperties().Where(k => k.CanWrite))
                property.SetValue(item, property.GetValue(this));
            return item;
        }
    }
}
