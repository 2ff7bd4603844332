namespace Music
{
    public class CollectionSongItem : SongItem
    {
        public bool IsFavorite { get; set; }

        /// <summary>
        /// A library copy of the song.
        /// </summary>
        public static CollectionSongItem Create(SongItem song)
        {
            return song as CollectionSongItem ?? song.CopyTo(new CollectionSongItem());
        }
    }
}
