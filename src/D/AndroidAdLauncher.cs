/*
 * Forwards interstitial and rewarded ad requests to ActivityBase and returns its tasks unchanged.
 */
using System.Threading.Tasks;

namespace Music.D
{
	public class AndroidAdLauncher : AdLauncher
	{
		public override Task<AdResult> ShowInterstitialAd()
		{
			return ActivityBase.ShowInterstitialAd();
		}

		public override Task<AdResult> ShowRewardedAd()
		{
			return ActivityBase.ShowRewardedAd();
		}
	}
}
