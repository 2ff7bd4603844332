/*
 * Search tab identifiers, with explicit values from 0 to 4.
 */
namespace Music
{
    public enum SearchTabType
    {
        YouTube = 0,
        OnlineMusic = 1,
        OfflineMusic = 2,
        OnlinePodcasts = 3,
        MusicLibrary = 4,
    };
}
