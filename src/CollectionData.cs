/*
 * Keeps the user's song library as a persisted list and builds a Favorites playlist from the songs
 * flagged IsFavorite. On load, OnLoaded fills that playlist from the flags; toggling a favourite
 * and deleting songs keep the two in step. The add and delete helpers change memory and raise
 * SongsAddedOrDeleted but do not write to disk, so callers must follow them with Save. Every save
 * goes through the shared Store.
 */
using System.Collections.ObjectModel;
using System.Xml.Serialization;

namespace Music
{
    /// <summary>
    /// The user's music library, its favourites and its refined view.
    /// </summary>
    public class CollectionData
    {
        public static readonly StorageInstance<CollectionData> Store = new(OnLoaded);

        public CollectionData()
        {
            // AllPlaylistsView is not serialized, so the constructor builds it again each time,
            // holding only the favourites item.
            AllPlaylistsView = new ObservableCollection<PlaylistItem> { FavoritesPlaylistItem };
            // Every insert or remove on the favourites list, including the adds made by OnLoaded,
            // refreshes its description and example names.
            FavoritesPlaylistItem.Songs.CollectionChanged += (s, e) => DescribePlaylist(FavoritesPlaylistItem);
            DescribePlaylist(FavoritesPlaylistItem);
        }

        public List<CollectionSongItem> Songs { get; set; } = new();

        public RefineType RefineType { get; set; }

        /// <summary>
        /// Raised with the songs added to or deleted from the library.
        /// </summary>
        public event EventHandler<ICollection<CollectionSongItem>> SongsAddedOrDeleted;

        public int SongCount => Songs.Count;

        public PlaylistItem FavoritesPlaylistItem { get; } = new PlaylistItem { Name = "Favorites" };

        [XmlIgnore]
        public IList<PlaylistItem> AllPlaylistsView { get; }

        /// <summary>
        /// The songs of the current refine type, as a new list on every read.
        /// </summary>
        [XmlIgnore]
        public IList<CollectionSongItem> SongsView => (RefineType == RefineType.OfflineMusic ? Songs.Where(k => k.IsAvailableOffline) : Songs).ToList();

        public void ChangeRefine(RefineType refineType)
        {
            RefineType = refineType;
        }

        public string GetRefineHeader()
        {
            return RefineType == RefineType.OfflineMusic ? "Offline music" : "My library";
        }

        /// <summary>
        /// Adds the songs not in the library: at the end on the first scan, else at the top.
        /// </summary>
        public Task<bool> AddToCollection_Notify_NotSave_NotSync(SongItem[] songs, bool notFirstScan)
        {
            var known = new HashSet<string>(Songs.Select(k => k.UniqueId), StringComparer.OrdinalIgnoreCase);
            // known.Add returns false for an id already seen, so songs already in the library are
            // skipped, and so are repeats within the array; "a" and "A" count as one, and only the
            // first is added.
            var added = songs.Where(k => known.Add(k.UniqueId)).Select(CollectionSongItem.Create).ToList();
            if (added.Count == 0)
                return Task.FromResult(false);

            // With 5 songs, notFirstScan true puts the new songs at index 0, in their given order;
            // false appends them at index 5.
            Songs.InsertRange(notFirstScan ? 0 : Songs.Count, added);
            SongsAddedOrDeleted?.Invoke(this, added);
            return Task.FromResult(true);
        }

        /// <summary>
        /// Removes the songs and, unless the option says not to, deletes them from their storage.
        /// </summary>
        public async Task DeleteFromCollection_Save(IEnumerable<SongItem> songs, DeleteIfStorageProviderOption option, SaveOption saveOption)
        {
            var removed = DeleteFromCollection_Notify_NotSave(songs.Select(k => k.UniqueId));
            if (removed.Count == 0)
                return;

            if (option != DeleteIfStorageProviderOption.DoNotDelete)
            {
                foreach (var song in removed)
                {
                    // A song whose provider name resolves to nothing stays out of the library, but
                    // no storage delete is attempted for it.
                    var provider = StorageProvider.Get(song.StorageProviderName);
                    if (provider != null)
                        await provider.Delete(song.UriRetrieverKey, option == DeleteIfStorageProviderOption.FromUser);
                }
            }

            // Only the DoNotSync flag of saveOption is read here.
            await Save(true, !saveOption.HasFlag(SaveOption.DoNotSync));
        }

        internal List<CollectionSongItem> DeleteFromCollection_Notify_NotSave(IEnumerable<string> uniqueIds)
        {
            var ids = new HashSet<string>(uniqueIds, StringComparer.OrdinalIgnoreCase);
            // The matches are collected before RemoveAll so they can be returned and passed to the
            // event.
            var removed = Songs.Where(k => ids.Contains(k.UniqueId)).ToList();
            if (removed.Count > 0)
            {
                Songs.RemoveAll(k => ids.Contains(k.UniqueId));
                // The favourites list holds the same instances as Songs, so Remove finds them by
                // reference.
                foreach (var song in removed.Where(k => k.IsFavorite))
                    FavoritesPlaylistItem.Songs.Remove(song);
                SongsAddedOrDeleted?.Invoke(this, removed);
            }

            return removed;
        }

        /// <summary>
        /// The UniqueIds of the library's songs kept by the named storage provider.
        /// </summary>
        public OrdinalIgnoreCaseStringSet GetSongUniqueIds(string storageProviderName)
        {
            // Provider names are compared exactly here, while UniqueIds elsewhere ignore case.
            return new OrdinalIgnoreCaseStringSet(Songs.Where(k => k.StorageProviderName == storageProviderName).Select(k => k.UniqueId));
        }

        /// <summary>
        /// Writes the library file; songsData and sync only state intent, as nothing syncs.
        /// </summary>
        public static Task Save(bool songsData, bool sync)
        {
            return Store.SaveAsync();
        }

        public async Task RegisterLastPlayed_Save(SongItem song)
        {
            var item = Find(song.UniqueId);
            // A song outside the library gets no play record.
            if (item == null)
                return;

            item.LastPlayed = DateTime.UtcNow;
            item.PlayCount++;
            await Save(false, true);
        }

        public bool IsInFavorites(SongItem song)
        {
            return Find(song.UniqueId)?.IsFavorite == true;
        }

        /// <summary>
        /// A song outside the library joins it when it becomes a favourite.
        /// </summary>
        public async Task ToggleFavorite_Save(SongItem song)
        {
            var item = Find(song.UniqueId);
            if (item == null)
            {
                // Create returns the same object when the song is already a CollectionSongItem.
                item = CollectionSongItem.Create(song);
                // The new song goes to the top of the library and is saved only by the Save at the
                // end of this method.
                await AddToCollection_Notify_NotSave_NotSync(new SongItem[] { item }, true);
            }

            item.IsFavorite = !item.IsFavorite;
            if (item.IsFavorite)
                FavoritesPlaylistItem.Songs.Insert(0, item);
            else
                FavoritesPlaylistItem.Songs.Remove(item);
            await Save(true, true);
        }

        CollectionSongItem Find(string uniqueId)
        {
            // UniqueIds ignore case, and the first match wins.
            return Songs.FirstOrDefault(k => string.Equals(k.UniqueId, uniqueId, StringComparison.OrdinalIgnoreCase));
        }

        static void DescribePlaylist(PlaylistItem playlist)
        {
            // "n0" adds group separators to the count, e.g. 1234 becomes "1,234" under an English
            // culture.
            playlist.Description = string.Format(AppResource.String.button_my_library_num_songs, playlist.Songs.Count.ToString("n0"));
            // The example holds at most the first three names, e.g. "A, B, C".
            playlist.SongExample = string.Join(", ", playlist.Songs.Take(3).Select(k => k.Name));
        }

        static void OnLoaded(CollectionData instance)
        {
            // After a load, favourites follow library order; toggling later puts new favourites at
            // the top.
            foreach (var song in instance.Songs.Where(k => k.IsFavorite))
                instance.FavoritesPlaylistItem.Songs.Add(song);
        }
    }

    public enum RefineType
    {
        MusicLibrary,
        OfflineMusic,
    }

    [Flags]
    public enum SaveOption
    {
        None = 0,
        DoNotCreateUndo = 1,
        DoNotSync = 2,
    }
}
