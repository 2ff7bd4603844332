using Android.Content;
using Android.Gms.Ads;
using Android.Views;

namespace Music.D
{
	/// <summary>
	/// Creates the four ad providers with their ad unit id settings and keeps them loaded.
	/// </summary>
	public static class AdManager
	{
		public static AdRequest AdMobAdRequest { get; } = new AdRequest.Builder().Build();

		public static IReadOnlyCollection<string> AllAdActivityNames { get; } = new[] { "com.google.android.gms.ads.AdActivity" };

		public static ViewGroupAdProviderBase Banner { get; private set; }

		public static NativeAdProviderBase Native { get; private set; }

		public static FullScreenAdProviderBase Interstitial { get; private set; }

		public static FullScreenAdProviderBase Rewarded { get; private set; }

		/// <summary>
		/// Puts the banner and the native ad in their slots; the providers are made once.
		/// </summary>
		public static void Initialize(Context context, ViewGroup bannerSlot, ViewGroup nativeSlot)
		{
			var config = AppSettingsData.Store.Instance.AppConfig;
			if (Banner == null)
			{
				Banner = new AdMobBannerAdProvider(config.BannerAdUnitId, context, nameof(AdManager), true);
				Native = new AdMobNativeAdProvider(config.NativeAdUnitId, context, nameof(AdManager));
				Interstitial = new AdMobInterstitialAdProvider(config.InterstitialAdUnitId, nameof(AdManager));
				Rewarded = new AdMobRewardedAdProvider(config.RewardedAdUnitId, nameof(AdManager));
				foreach (AdProvider provider in new AdProvider[] { Banner, Native, Interstitial, Rewarded })
				{
					provider.Reload();
				}
			}

			// A new activity takes the ad views over from the one before it.
			(Banner.AdView.Parent as ViewGroup)?.RemoveView(Banner.AdView);
			(Native.AdView.Parent as ViewGroup)?.RemoveView(Native.AdView);
			bannerSlot.AddView(Banner.AdView);
			nativeSlot.AddView(Native.AdView);
		}
	}
}
