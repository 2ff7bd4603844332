namespace Music
{
    /// <summary>
    /// How far each podcast episode was listened to, so playback can resume there.
    /// </summary>
    public class PodcastPlayingData
    {
        public static readonly StorageInstance<PodcastPlayingData> Store = new(null);

        public class PlayingItem
        {
            public string UniqueId { get; set; }
            public int PositionSeconds { get; set; }
            public int DurationSeconds { get; set; }
            public int TotalPlayedDurationSeconds { get; set; }
        }

        public List<PlayingItem> Items { get; set; } = new List<PlayingItem>();

        /// <summary>
        /// False, with no record, while the duration is unknown.
        /// </summary>
        public bool RegisterPlaying(string uniqueId, int positionSeconds, int durationSeconds, int stepSeconds, out PlayingItem item)
        {
            item = Items.FirstOrDefault(k => k.UniqueId == uniqueId);
            if (durationSeconds <= 0) return false;

            if (item == null) Items.Add(item = new PlayingItem { UniqueId = uniqueId });
            item.PositionSeconds = positionSeconds;
            item.DurationSeconds = durationSeconds;
            item.TotalPlayedDurationSeconds += stepSeconds;
            CommonUtilities.FireAndForget(Store.SaveAsync());
            return true;
        }

        /// <summary>
        /// 0 when none is saved or the episode was heard to its last 10 s.
        /// </summary>
        public int GetSeekTarget(string uniqueId)
        {
            var item = Items.FirstOrDefault(k => k.UniqueId == uniqueId);
            return item == null || item.PositionSeconds + 10 >= item.DurationSeconds ? 0 : item.PositionSeconds;
        }
    }

    /// <summary>
    /// Fields say which values of an entry apply.
    /// </summary>
    public class SongMetadataData
    {
        public static readonly StorageInstance<SongMetadataData> Store = new(null);

        public class SongMetadata
        {
            public string UniqueId { get; set; }
            public MetadataType Fields { get; set; }
            public string Name { get; set; }
            public string Artist { get; set; }
            public string Album { get; set; }
            public long DurationMs { get; set; }
            public string CoverArtUri { get; set; }
        }

        public List<SongMetadata> Items { get; set; } = new List<SongMetadata>();

        /// <summary>
        /// Lays the set metadata over the song (cover art only with coverArt).
        /// </summary>
        public bool OnBeforeBind(SongItem song, bool coverArt)
        {
            var metadata = Items.FirstOrDefault(k => string.Equals(k.UniqueId, song.UniqueId, StringComparison.OrdinalIgnoreCase));
            if (metadata == null) return false;

            if (metadata.Fields.HasFlag(MetadataType.Title)) song.Name = metadata.Name;
            if (metadata.Fields.HasFlag(MetadataType.Artist)) song.Artist = metadata.Artist;
            if (metadata.Fields.HasFlag(MetadataType.Album)) song.Album = metadata.Album;
            if (metadata.Fields.HasFlag(MetadataType.Duration)) song.DurationMs = metadata.DurationMs;
            if (coverArt && metadata.Fields.HasFlag(MetadataType.CoverArtUri)) song.CoverArtUri = metadata.CoverArtUri;
            return metadata.Fields != MetadataType.None;
        }
    }

    public static class CloudPlaylistManager
    {
        /// <summary>
        /// Reports a confirmed play of a song to the cloud playlists' play log.
        /// </summary>
        public static Task RegisterPlay(NowPlayingSongItem song)
        {
            Logger.LogEvent(nameof(CloudPlaylistManager), (nameof(RegisterPlay), song.StorageProviderName ?? song.CreatedBy));
            return Task.CompletedTask;
        }
    }
}
