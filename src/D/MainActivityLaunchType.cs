/*
 * Launch kinds for the main activity, implicitly numbered from zero.
 */
namespace Music.D
{
    public enum MainActivityLaunchType
    {
        Normal,
        NowPlaying,
        NowPlayingAndLock,
    };
}
