namespace Music
{
    /// <summary>
    /// Refreshes the library and the subscribed feeds when the user asks for it.
    /// </summary>
    public sealed class ContentRefresher
    {
        public static ContentRefresher Instance { get; } = new ContentRefresher();

        public Task SyncFromUser()
        {
            throw new NotImplementedException("Music library, playlists screen and device music scan");
        }

        public Task SyncYouTubePlaylistsFromUser()
        {
            throw new NotImplementedException("Podcasts screen, feed subscriptions, sign-in and input dialogs");
        }
    }
}
