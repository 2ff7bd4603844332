namespace Music
{
    public enum ToggleType
    {
        Playlists,
    }

    public static class YouTubePlayerConstants
    {
        public enum PlayerState
        {
            Unstarted,
            Ended,
            Playing,
            Paused,
            Buffering,
            VideoCued,
        }

        public enum PlayerError
        {
            InvalidParameter,
            Html5Error,
            VideoNotFound,
            VideoNotPlayableInEmbeddedPlayer,
        }
    }

    /// <summary>
    /// A Dropbox file's metadata as the search API returns it.
    /// </summary>
    public class DropboxSong
    {
        public string id { get; set; }
        public string name { get; set; }
        public string path_lower { get; set; }
        public long size { get; set; }
    }
}
