using Music.D;

namespace Music
{
    /// <summary>
    /// Shows the full-screen ads of the platform.
    /// </summary>
    public abstract class AdLauncher
    {
        public static AdLauncher Instance { get; } = new AndroidAdLauncher();

        public abstract Task<AdResult> ShowInterstitialAd();

        public abstract Task<AdResult> ShowRewardedAd();
    }
}
