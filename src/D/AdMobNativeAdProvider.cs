/*
 * Loads AdMob native ads and binds them into an inflated NativeAdView. ReloadInternal asks the
 * AdLoader for an ad. The nested listener hands a loaded ad to the constructor's handler, which
 * stores it and reports Loaded, while failures arrive through AdLoadResult.
 * TryGetLoadedNativeAdInternal exposes the stored ad, and SetNativeAdContent fills the view's
 * asset views from it.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using Android.Content;
using Android.Gms.Ads;
using Android.Gms.Ads.NativeAd;
using Android.Widget;

#nullable enable

namespace Music.D
{
	public sealed class AdMobNativeAdProvider : NativeAdProviderBase
	{
		readonly AdLoader nativeAdLoader;

		/// <summary>
		/// Holds the latest loaded ad; each successful load replaces it, and it stays null until
		/// the first one.
		/// </summary>
		NativeAd? loadedNativeAdNullable =null;

		public AdMobNativeAdProvider(string adUnitId, Context context, string instanceSender)
			: base(instanceSender)
		{
			AdView =
				(NativeAdView)Android.Views.View.Inflate(
					context,
					Resource.Layout.admob_native_ad_click_vertical,
					null);
			var nativeAdLoadedListener = new OnNativeAdLoadedListener(this);
			nativeAdLoadedListener.NativeAdLoaded +=
				(s, nativeAd) =>
				{
					loadedNativeAdNullable = nativeAd;
					OnAdLoadCompleted(AdState.Loaded);
				};
			nativeAdLoadedListener.AdLoadResult +=
				(s, e) => OnAdLoadCompleted(e);
			// One listener serves as both native-ad receiver and general ad listener, so load
			// failures and view events arrive through AdMobAdListener.
			nativeAdLoader =
				new AdLoader.Builder(context, adUnitId)
				.ForNativeAd(nativeAdLoadedListener)
				.WithAdListener(nativeAdLoadedListener)
				.Build();
		}

		public override Android.Views.ViewGroup AdView { get; }

		protected override void ReloadInternal()
		{
			nativeAdLoader.LoadAd(AdManager.AdMobAdRequest);
		}

		protected override bool TryGetLoadedNativeAdInternal(out Java.Lang.Object nativeAdObject)
		{
			nativeAdObject = loadedNativeAdNullable;
			return nativeAdObject != null;
		}

		protected override void SetNativeAdContent(Java.Lang.Object nativeAdObject, Java.Lang.Object previousNullable)
		{
			var adView = (NativeAdView)AdView;
			var nativeAd = (NativeAd)nativeAdObject;

			var icon = adView.FindViewById<ImageView>(Resource.Id.__my_native_ad__ad_icon_image_view);
			// The icon view shows the first entry of Images, not the Icon asset. With no image
			// drawable, the view is hidden and not registered as the ad's image view.
			if (nativeAd.Images?.FirstOrDefault()?.Drawable is Android.Graphics.Drawables.Drawable d)
			{
				icon.SetImageDrawable(d);
				adView.ImageView = icon;
				icon.Visibility = Android.Views.ViewStates.Visible;
			}
			else
			{
				icon.Visibility = Android.Views.ViewStates.Gone;
			}

			var media = adView.FindViewById<MediaView>(Resource.Id.__my_native_ad__ad_main_media_view);
			adView.MediaView = media;

			var cta = adView.FindViewById<Button>(Resource.Id.native_ad_call_to_action);
			cta.Text = nativeAd.CallToAction;
			adView.CallToActionView = cta;

			var title = adView.FindViewById<TextView>(Resource.Id.__my_native_ad__ad_headline_text_view);
			title.Text = nativeAd.Headline;
			adView.HeadlineView = title;

			string body = nativeAd.Body;
			// A positive star rating prefixes the body with the store name, if any, and the
			// rating. For example, rating 4.5 under an English culture gives a first line ending
			// in "4.5 ★", with the body on the next line. A missing or zero rating leaves the body
			// unchanged.
			if (nativeAd.StarRating is Java.Lang.Double starRating && (double)starRating is var rating && rating > 0)
			{
				var sb = new StringBuilder();
				if (!string.IsNullOrWhiteSpace(nativeAd.Store))
				{
					sb.Append(nativeAd.Store);
					sb.Append(": ");
				}
				sb.Append(rating.ToString("n1", CultureInfo.CurrentCulture));
				sb.Append(' ');
				sb.Append('★');
				sb.AppendLine();
				sb.Append(nativeAd.Body);
				body = sb.ToString();
			}

			var bodyView = adView.FindViewById<TextView>(Resource.Id.___my_native_ad__ad_body_text_view);
			bodyView.Text = body;
			adView.BodyView = bodyView;
			// Bound once its asset views are set, so clicks and impressions on them are tracked.
			adView.SetNativeAd(nativeAd);
		}

		class OnNativeAdLoadedListener : AdMobAdListener, NativeAd.IOnNativeAdLoadedListener
		{
			public OnNativeAdLoadedListener(AdProvider parent) : base(parent)
			{
			}

			public event EventHandler<NativeAd> NativeAdLoaded;

			/// <summary>
			/// Left empty so the base neither logs nor raises Loaded here; success is reported
			/// once, from OnNativeAdLoaded, together with the ad itself.
			/// </summary>
			public override void OnAdLoaded()
			{
				//do nothing
			}

			public void OnNativeAdLoaded(NativeAd ad)
			{
				Parent.LogEvent("Load", nameof(OnNativeAdLoaded));
				NativeAdLoaded?.Invoke(this, ad);
				// Records each asset, writing (null) for missing ones and only whether an icon
				// exists.
				Logger.LogEvent_Silence(
					"AdMobNativeAdContent",
					("Store", ad.Store ?? "(null)"),
					("Advertiser", ad.Advertiser ?? "(null)"),
					("Headline", ad.Headline ?? "(null)"),
					("Body", ad.Body ?? "(null)"),
					("Price", ad.Price ?? "(null)"),
					("CallToAction", ad.CallToAction ?? "(null)"),
					("StarRating", ad.StarRating?.ToString() ?? "(null)"),
					("Icon", (ad.Icon != null).ToString(CultureInfo.InvariantCulture)));
			}
		}
	}
}
