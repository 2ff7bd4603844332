using Music.D;

namespace Music
{
    /// <summary>
    /// The actions that screens run on songs: play, search and cache decisions.
    /// </summary>
    public static class ItemActionHelper
    {
        public static bool AllowCache(SongItem song)
        {
            throw new NotImplementedException("Play queue, playback engine and the now-playing screen");
        }

        public static Task NowPlaying_Reload_Shuffle_Save(SongItem[] songs, string reloadSource)
        {
            throw new NotImplementedException("Music library, playlists screen and device music scan");
        }

        public static Task<ICollection<DiscoveredSongItem>> PerformCollectionSearch(string query)
        {
            throw new NotImplementedException("Search: my library, online music, YouTube, and suggestions");
        }

        public static Task<ICollection<DiscoveredSongItem>> PerformOnlineMusicSearch(string query)
        {
            throw new NotImplementedException("Search: my library, online music, YouTube, and suggestions");
        }

        public static Task<ICollection<DiscoveredSongItem>> PerformYouTubeSearch(string query)
        {
            throw new NotImplementedException("Search: my library, online music, YouTube, and suggestions");
        }
    }
}
