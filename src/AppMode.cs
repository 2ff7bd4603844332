/*
 * Bit flags for application modes: Music (3) combines the two lowest bits, and All (7) sets all
 * three.
 */
using System;

namespace Music
{
    /// <summary>
    /// Application mode
    /// </summary>
    [Flags]
    public enum AppMode
    {
        OptionalOnlineMusic  = 0b0___0___0___1,
        RequiredCloudMusicLibrary   = 0b0___0___1___0,
        Podcast  = 0b0___1___0___0,
        Music    = 0b0___0___1___1,
        All      = 0b0___1___1___1
    }
}
