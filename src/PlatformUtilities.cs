using System.Globalization;
using System.Net.NetworkInformation;
using Android.Content;
using Music.D;

namespace Music
{
    public static class PlatformUtilities
    {
        public static void PlayErrorSound()
        {
            SoundHelper.Instance.PlayErrorSound();
        }

        public static int GetSdkVersion()
        {
            return (int)Android.OS.Build.VERSION.SdkInt;
        }

        public static string GetTwoLetterCountryCode()
        {
            return RegionInfo.CurrentRegion.TwoLetterISORegionName;
        }

        public static string GetTwoLetterLanguageCode()
        {
            return CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
        }

        /// <summary>
        /// e.g. ("{0} removed", 1200, "n0") gives "1,200 removed".
        /// </summary>
        public static string FormatUnicodeWrap(string format, int value, string numberFormat)
        {
            return string.Format(CultureInfo.CurrentCulture, format, value.ToString(numberFormat, CultureInfo.CurrentCulture));
        }

        /// <summary>
        /// Opens the URL in the browser through an ACTION_VIEW intent.
        /// </summary>
        public static void LaunchUrl(string url)
        {
            var intent = new Intent(Intent.ActionView, Android.Net.Uri.Parse(url));
            intent.AddFlags(ActivityFlags.NewTask);
            App.Instance.AppContext.StartActivity(intent);
        }
    }

    public sealed class ConnectivityHelper
    {
        public static ConnectivityHelper Instance { get; } = new ConnectivityHelper();

        public Task<ConnectivityState> GetConnectivityState()
        {
            return Task.FromResult(NetworkInterface.GetIsNetworkAvailable() ? ConnectivityState.Online : ConnectivityState.Offline);
        }
    }

    public sealed class ScreenManager
    {
        public static ScreenManager Instance { get; } = new ScreenManager();

        /// <summary>
        /// The host's screen never turns off.
        /// </summary>
        public Task<bool> IsScreenOnOrAllowScreenOff()
        {
            return Task.FromResult(true);
        }
    }

    public static class FloatingViewManager
    {
        /// <summary>
        /// The floating player needs the display-over-other-apps permission, which the host never grants.
        /// </summary>
        public static bool HasPermission => false;
    }

    public static class SyncData
    {
        /// <summary>
        /// The highest play count among the synced devices; only this device is known.
        /// </summary>
        public static int GetMaxPlayCount()
        {
            return AppSettingsData.Store.Instance.PlayCount;
        }
    }
}
