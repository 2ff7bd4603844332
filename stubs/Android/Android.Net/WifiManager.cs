// Plain stand-in of the Android API (Android.Net.Wifi.WifiManager and its Wi-Fi locks) for this build.
using System.Collections.Generic;
using System.Linq;

namespace Android.Net.Wifi
{
    public enum WifiMode
    {
        Full = 1,
        ScanOnly = 2,
        FullHighPerf = 3,
    }

    public class WifiManager : Java.Lang.Object
    {
        readonly List<WifiLock> locks = new List<WifiLock>();

        internal WifiManager()
        {
        }

        /// <summary>Stand-in extra: the Wi-Fi locks held now.</summary>
        public IList<WifiLock> HeldLocks
        {
            get { lock (locks) return locks.Where(l => l.IsHeld).ToList(); }
        }

        public WifiLock CreateWifiLock(WifiMode lockType, string tag)
        {
            var wifiLock = new WifiLock(lockType, tag);
            lock (locks)
                locks.Add(wifiLock);
            return wifiLock;
        }

        /// <summary>Reference counted, as by default: each Acquire needs its Release.</summary>
        public class WifiLock : Java.Lang.Object
        {
            int count;

            internal WifiLock(WifiMode mode, string tag)
            {
                Mode = mode;
                Tag = tag;
            }

            public WifiMode Mode { get; }
            public string Tag { get; }
            public bool IsHeld => count > 0;

            public void Acquire() => count++;

            public void Release()
            {
                if (count == 0)
                    throw new Java.Lang.RuntimeException("WifiLock under-locked " + Tag);
                count--;
            }
        }
    }
}
