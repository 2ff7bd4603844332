using Android.Gms.Ads;

namespace Music
{
    /// <summary>
    /// When a full-screen ad may show; the ad SDK's load errors.
    /// </summary>
    public static class AdHelper
    {
        /// <summary>
        /// 2 network, 3 and 9 no fill, the rest errors.
        /// </summary>
        public static AdState GetAdMobErrorAdLoadResult(int errorCode)
        {
            return errorCode switch
            {
                AdRequest.ErrorCodeNetworkError => AdState.NoConnectivity,
                AdRequest.ErrorCodeNoFill or 9 => AdState.NoFill,
                _ => AdState.GenericError,
            };
        }

        public static async Task UpdateNextFullScreenAdShowTime_Save(int minutes)
        {
            // The time only moves later, so a rewarded ad's longer wait is kept.
            var data = AppSettingsData.Store.Instance;
            var next = DateTime.UtcNow.AddMinutes(minutes);
            if (next > data.NextFullScreenAdShowTime) { data.NextFullScreenAdShowTime = next; }
            await AppSettingsData.Store.SaveAsync();
        }

        /// <summary>
        /// No full-screen ad for a subscriber or before the next show time.
        /// </summary>
        public static bool ShouldShowAd_Subscriber_PreRelease_QuotaExpiration(out string reason)
        {
            var data = AppSettingsData.Store.Instance;
            reason = data.HasPurchasedSkus() ? "Subscriber"
                : DateTime.UtcNow < data.NextFullScreenAdShowTime ? "Quota"
                : null;
            return reason == null;
        }
    }
}
