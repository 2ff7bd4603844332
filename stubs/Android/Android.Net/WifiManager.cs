// Plain stand-in of the Android API (Android.Net.Wifi.WifiManager, its Wi-Fi locks and their Android.Net.WifiMode) for this build.
using System.Collections.Generic;
using System.Linq;

namespace Android.Net
{
    public enum WifiMode
    {
        Full = 1,
    }
}

namespace Android.Net.Wifi
{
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
            var wifiLock = new WifiLock { Tag = tag };
            lock (locks)
                locks.Add(wifiLock);
            return wifiLock;
        }

        public class WifiLock : Android.OS.CountedLock
        {
            internal WifiLock()
            {
            }
        }
    }
}
