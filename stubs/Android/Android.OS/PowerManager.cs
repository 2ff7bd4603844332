// Plain stand-in of the Android API (Android.OS.PowerManager and its wake locks) for this build.
using System.Collections.Generic;
using System.Linq;

namespace Android.OS
{
    public enum WakeLockFlags
    {
        Partial = 1,
        ScreenDim = 6,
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
            var wakeLock = new WakeLock { Flags = levelAndFlags, Tag = tag };
            lock (locks)
                locks.Add(wakeLock);
            return wakeLock;
        }

        public sealed class WakeLock : CountedLock
        {
            internal WakeLock()
            {
            }

            public WakeLockFlags Flags { get; internal set; }
        }
    }

    /// <summary>Stand-in helper: a lock counted as wake and Wi-Fi locks are by default, each Acquire needing its Release.</summary>
    public abstract class CountedLock : Java.Lang.Object
    {
        int count;
        internal string Tag;
        public bool IsHeld => count > 0;
        public void Acquire() => count++;

        public void Release()
        {
            if (count == 0)
                throw new Java.Lang.RuntimeException(GetType().Name + " under-locked " + Tag);
            count--;
        }
    }
}
