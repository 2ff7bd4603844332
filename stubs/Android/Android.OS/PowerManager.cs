// Plain stand-in of the Android API (Android.OS.PowerManager and its wake locks) for this build.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Android.OS
{
    [Flags]
    public enum WakeLockFlags
    {
        Partial = 1,
        ScreenDim = 6,
        ScreenBright = 10,
        Full = 26,
    }

    public sealed class PowerManager : Java.Lang.Object
    {
        readonly List<WakeLock> locks = new List<WakeLock>();

        internal PowerManager()
        {
        }

        /// <summary>Stand-in extra: the wake locks held now.</summary>
        public IList<WakeLock> HeldLocks
        {
            get { lock (locks) return locks.Where(l => l.IsHeld).ToList(); }
        }

        public WakeLock NewWakeLock(WakeLockFlags levelAndFlags, string tag)
        {
            var wakeLock = new WakeLock(levelAndFlags, tag);
            lock (locks)
                locks.Add(wakeLock);
            return wakeLock;
        }

        /// <summary>Reference counted, as by default: each Acquire needs its Release.</summary>
        public sealed class WakeLock : Java.Lang.Object
        {
            int count;

            internal WakeLock(WakeLockFlags flags, string tag)
            {
                Flags = flags;
                Tag = tag;
            }

            public WakeLockFlags Flags { get; }
            public string Tag { get; }
            public bool IsHeld => count > 0;

            public void Acquire() => count++;

            public void Release()
            {
                if (count == 0)
                    throw new Java.Lang.RuntimeException("WakeLock under-locked " + Tag);
                count--;
            }
        }
    }
}
