/*
 * Cloud playlist tabs, with explicit values YouTube 0 and OnlineMusic 1.
 */
namespace Music.D
{
    public enum CloudPlaylistTabType
    {
        YouTube = 0,
        OnlineMusic = 1
    };
}
