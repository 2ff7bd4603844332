/*
 * Wraps an AdMob AdView as a view-group ad provider. The constructor builds the view with either a
 * fixed banner size or an adaptive size, and routes load results to OnAdLoadCompleted.
 * ReloadInternal then requests a new ad into that same view.
 */
using Android.Content;
using Android.Gms.Ads;

#nullable enable

namespace Music.D
{
	public sealed class AdMobBannerAdProvider : ViewGroupAdProviderBase
	{
		public AdMobBannerAdProvider(
			string id,
			Context context,
			string instanceSender,
			bool useAdaptiveBanner)
			: base(instanceSender)
		{
			AdView adView = new AdView(context);
			var adListener = new AdMobAdListener(this);
			adListener.AdLoadResult +=
				(s, e) => OnAdLoadCompleted(e);
			adView.AdSize =
				useAdaptiveBanner
					? GetAdSize(context)
					: AdSize.Banner;
			adView.AdUnitId = id;
			adView.AdListener = adListener;

			AdView = adView;
		}

		public override Android.Views.ViewGroup AdView { get; }

		protected override void ReloadInternal()
		{
			((AdView)AdView).LoadAd(AdManager.AdMobAdRequest);
		}

		AdSize GetAdSize(Context context)
		{
			// Determine the screen width (less decorations) to use for the ad width.

			Android.Util.DisplayMetrics displayMetrics = new Android.Util.DisplayMetrics();
			App.Instance.CurrentActivity.WindowManager.DefaultDisplay.GetMetrics(displayMetrics);
			// Converts physical pixels to density-independent units, truncating; for example, 1080
			// px at density 2.625 gives 411.
			var adWidth = (int)(displayMetrics.WidthPixels / displayMetrics.Density);
			return AdSize.GetCurrentOrientationAnchoredAdaptiveBannerAdSize(context, adWidth);
		}
	}
}
