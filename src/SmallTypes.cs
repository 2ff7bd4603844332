/*
 * Declares a one-value toggle kind, two YouTube player enums with no values, and an empty song
 * class.
 */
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
        }

        public enum PlayerError
        {
        }
    }

    public class DropboxSong
    {
    }
}
