/*
 * Gives the app one shared ad launcher, the Android one, for interstitial and rewarded ads.
 */
using Music.D;

namespace Music
{
    public abstract class AdLauncher
    {
        public static AdLauncher Instance { get; } = new AndroidAdLauncher();

        public abstract Task<AdResult> ShowInterstitialAd();

        public abstract Task<AdResult> ShowRewardedAd();
    }
}
