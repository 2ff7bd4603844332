namespace Music
{
    /// <summary>
    /// The rules of when a full-screen ad may show, and the mapping of the ad SDK's load errors.
    /// </summary>
    public static class AdHelper
    {
        /// <summary>
        /// The ad SDK's error codes: 0 internal, 1 invalid request, 2 network, 3 no fill,
        /// 9 mediation no fill.
        /// </summary>
        public static AdState GetAdMobErrorAdLoadResult(int errorCode)
        {
            return errorCode switch
            {
                2 => AdState.NoConnectivity,
                3 or 9 => AdState.NoFill,
                _ => AdState.GenericError,
            };
        }

        public static async Task UpdateNextFullScreenAdShowTime_Save(int minutes)
        {
            // The time only moves later: the longer wait a watched rewarded ad earned is kept when
            // the shorter interval after any interruption follows it.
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
