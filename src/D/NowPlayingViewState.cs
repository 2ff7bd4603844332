/*
 * Now-playing view states, starting from Uninitialized (0).
 */
namespace Music.D
{
    public enum NowPlayingViewState
    {
        Uninitialized = 0,
        Moving = 1,
        Shown = 2,
        Paused = 3,
    };
}
