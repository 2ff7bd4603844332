using System;
using System.Xml.Serialization;

namespace Music
{
    /// <summary>
    /// A song or podcast episode. StorageProviderName names the provider class that gives its
    /// play uri from UriRetrieverKey; with none the key itself is a file path or URL.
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

        [XmlIgnore]
        public string ArtistAlbumOrUnknown => ArtistOrUnknown + " - " + AlbumOrUnknown;
    }
}
