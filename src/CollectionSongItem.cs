using System.Linq;

namespace Music
{
    /// <summary>
    /// A song of the user's library.
    /// </summary>
    public class CollectionSongItem : SongItem
    {
        public bool IsFavorite { get; set; }

        /// <summary>
        /// A library copy of the song, made from its settable SongItem properties.
        /// </summary>
        public static CollectionSongItem Create(SongItem song)
        {
            if (song is CollectionSongItem collectionSongItem)
                return collectionSongItem;

            var item = new CollectionSongItem();
            foreach (var property in typeof(SongItem).GetProperties().Where(k => k.CanRead && k.CanWrite && k.GetIndexParameters().Length == 0))
                property.SetValue(item, property.GetValue(song));
            return item;
        }
    }
}
