// Plain stand-in of the Google Mobile Ads API (Android.Gms.Ads.*) for this build.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Gms.Ads.Rewarded;
using Android.Views;
using Android.Widget;

namespace Android.Gms.Ads
{
    /// <summary>The ad service: every load is answered on the main thread with a placeholder ad, or with NextLoadErrorCode.</summary>
    public static class MobileAds
    {
        /// <summary>Stand-in knob for tests: the next load (of any ad) fails with this code (AdRequest.ErrorCode*), then it is cleared.</summary>
        public static int? NextLoadErrorCode { get; set; }

        /// <summary>Stand-in knob for tests: the next native ad load answers this ad, then it is cleared.</summary>
        public static NativeAd.NativeAd NextNativeAd { get; set; }

        /// <summary>Answers a load on the main thread: loaded() or failed(error).</summary>
        internal static void Answer(Action loaded, Action<LoadAdError> failed)
        {
            var code = NextLoadErrorCode;
            NextLoadErrorCode = null;
            Android.OS.Looper.MainLooper.Post(() =>
            {
                if (code is int c)
                    failed(new LoadAdError(c, "Stand-in load error " + c));
                else
                    loaded();
            });
        }

        /// <summary>Answers OnAdLoaded(ad) of the callback's class (the real SDK calls it through JNI), or OnAdFailedToLoad.</summary>
        internal static void Load(AdLoadCallback callback, Java.Lang.Object ad) => Answer(
            () => callback.GetType().GetMethod("OnAdLoaded", new[] { ad.GetType() })?.Invoke(callback, new object[] { ad }),
            callback.OnAdFailedToLoad);

        /// <summary>A full-screen ad: an overlay reporting shown and impression; closing it (its button or back) reports dismissed.</summary>
        internal static void ShowFullScreen(string title, Func<FullScreenContentCallback> callback, Action watched)
        {
            ServiceOverlays.OnMain(() =>
            {
                var overlay = ServiceOverlays.Panel(ServiceOverlays.Text(title));
                Action close = () =>
                {
                    HostScreen.RemoveOverlay(overlay);
                    callback()?.OnAdDismissedFullScreenContent();
                };
                if (watched != null)
                {
                    Button watch = null;
                    watch = ServiceOverlays.Button("Watch to end", () =>
                    {
                        overlay.RemoveView(watch);
                        watched();
                    });
                    overlay.AddView(watch);
                }
                overlay.AddView(ServiceOverlays.Button("Close", close));
                HostScreen.AddOverlay(overlay, close);
                callback()?.OnAdShowedFullScreenContent();
                callback()?.OnAdImpression();
            });
        }
    }

    public class AdRequest : Java.Lang.Object
    {
        public const int ErrorCodeInternalError = 0;
        public const int ErrorCodeNetworkError = 2;
        public const int ErrorCodeNoFill = 3;

        public class Builder : Java.Lang.Object
        {
            public AdRequest Build() => new AdRequest();
        }
    }

    public class AdError : Java.Lang.Object
    {
        public AdError(int code, string message)
        {
            Code = code;
            Message = message;
        }

        public int Code { get; }
        public string Message { get; }
    }

    public sealed class LoadAdError : AdError
    {
        public LoadAdError(int code, string message) : base(code, message)
        {
        }
    }

    public abstract class AdListener : Java.Lang.Object
    {
        public virtual void OnAdLoaded() { }
        public virtual void OnAdFailedToLoad(LoadAdError p0) { }
        public virtual void OnAdClosed() { }
        public virtual void OnAdOpened() { }
        public virtual void OnAdClicked() { }
        public virtual void OnAdImpression() { }
    }

    public abstract class AdLoadCallback : Java.Lang.Object
    {
        public virtual void OnAdFailedToLoad(LoadAdError p0) { }
    }

    public abstract class FullScreenContentCallback : Java.Lang.Object
    {
        public virtual void OnAdShowedFullScreenContent() { }
        public virtual void OnAdDismissedFullScreenContent() { }
        public virtual void OnAdFailedToShowFullScreenContent(AdError p0) { }
        public virtual void OnAdClicked() { }
        public virtual void OnAdImpression() { }
    }

    public interface IOnUserEarnedRewardListener
    {
        void OnUserEarnedReward(IRewardItem rewardItem);
    }

    public sealed class AdSize : Java.Lang.Object
    {
        public static AdSize Banner { get; } = new AdSize();

        /// <summary>
        /// The width is ignored in this stub, and the returned size carries no dimensions, unlike
        /// the SDK, which derives them from it.
        /// </summary>
        public static AdSize GetCurrentOrientationAnchoredAdaptiveBannerAdSize(Context context, int width) => new AdSize();
    }

    /// <summary>A banner: once loaded it holds a placeholder text.</summary>
    public sealed class AdView : ViewGroup
    {
        public AdView(Context context) : base(context)
        {
        }

        public AdSize AdSize { get; set; }
        public string AdUnitId { get; set; }
        public AdListener AdListener { get; set; }

        /// <summary>
        /// AdSize and AdUnitId are never checked in this stub, while the SDK refuses to load a
        /// banner until both are set.
        /// </summary>
        public void LoadAd(AdRequest adRequest) => MobileAds.Answer(
            () =>
            {
                RemoveAllViews();
                AddView(ServiceOverlays.Text("Test ad: banner"));
                AdListener?.OnAdLoaded();
                AdListener?.OnAdImpression();
            },
            e => AdListener?.OnAdFailedToLoad(e));
    }

    public class AdLoader : Java.Lang.Object
    {
        NativeAd.NativeAd.IOnNativeAdLoadedListener nativeListener;
        AdListener adListener;

        AdLoader()
        {
        }

        public void LoadAd(AdRequest adRequest)
        {
            var ad = MobileAds.NextNativeAd ?? new NativeAd.NativeAd { Headline = "Test ad", Body = "Placeholder native ad", CallToAction = "Install", Store = "Google Play" };
            MobileAds.NextNativeAd = null;
            ad.Listener = adListener;
            MobileAds.Answer(() => nativeListener?.OnNativeAdLoaded(ad), e => adListener?.OnAdFailedToLoad(e));
        }

        public class Builder : Java.Lang.Object
        {
            readonly AdLoader loader = new AdLoader();

            /// <summary>
            /// The context and ad unit id are ignored in this stub; the SDK uses the unit id to
            /// choose the ads it serves.
            /// </summary>
            public Builder(Context context, string adUnitID)
            {
            }

            public Builder ForNativeAd(NativeAd.NativeAd.IOnNativeAdLoadedListener onNativeAdLoadedListener) { loader.nativeListener = onNativeAdLoadedListener; return this; }
            public Builder WithAdListener(AdListener listener) { loader.adListener = listener; return this; }
            public AdLoader Build() => loader;
        }
    }
}

namespace Android.Gms.Ads.Interstitial
{
    public class InterstitialAd : Java.Lang.Object
    {
        InterstitialAd()
        {
        }

        public FullScreenContentCallback FullScreenContentCallback { get; set; }

        /// <summary>
        /// The context, ad unit id and request are ignored in this stub, and each call answers a
        /// new placeholder ad.
        /// </summary>
        public static void Load(Context context, string adUnitId, AdRequest adRequest, InterstitialAdLoadCallback loadCallback) => MobileAds.Load(loadCallback, new InterstitialAd());

        public void Show(Activity activity)
        {
            MobileAds.ShowFullScreen("Test ad: interstitial", () => FullScreenContentCallback, null);
        }
    }

    public abstract class InterstitialAdLoadCallback : AdLoadCallback
    {
    }
}

namespace Android.Gms.Ads.Rewarded
{
    public interface IRewardItem
    {
    }

    public class RewardedAd : Java.Lang.Object
    {
        RewardedAd()
        {
        }

        public FullScreenContentCallback FullScreenContentCallback { get; set; }

        /// <summary>
        /// As with interstitials, the context, ad unit id and request are ignored in this stub.
        /// </summary>
        public static void Load(Context context, string adUnitId, AdRequest adRequest, RewardedAdLoadCallback loadCallback) => MobileAds.Load(loadCallback, new RewardedAd());

        /// <summary>The overlay offers "Watch to end" (grants the reward) and "Close".</summary>
        public void Show(Activity activity, IOnUserEarnedRewardListener onUserEarnedRewardListener)
        {
            // The reward is reported with a null item in this stub, where the SDK passes a reward
            // item carrying its type and amount.
            MobileAds.ShowFullScreen("Test ad: rewarded", () => FullScreenContentCallback, () => onUserEarnedRewardListener.OnUserEarnedReward(null));
        }
    }

    public abstract class RewardedAdLoadCallback : AdLoadCallback
    {
    }
}

namespace Android.Gms.Ads.NativeAd
{
    /// <summary>Stand-in extra: settable fields and a public constructor, so a test can hand one to MobileAds.NextNativeAd.</summary>
    public class NativeAd : Java.Lang.Object
    {
        public string Headline { get; set; }
        public string Body { get; set; }
        public string CallToAction { get; set; }
        public string Store { get; set; }
        public string Advertiser { get; set; }
        public string Price { get; set; }
        public Java.Lang.Double StarRating { get; set; }
        public Image Icon { get; set; }
        public IList<Image> Images { get; set; } = new List<Image>();
        internal AdListener Listener;

        public class Image : Java.Lang.Object
        {
            public Image(Android.Graphics.Drawables.Drawable drawable)
            {
                Drawable = drawable;
            }

            public Android.Graphics.Drawables.Drawable Drawable { get; }
        }

        public interface IOnNativeAdLoadedListener
        {
            void OnNativeAdLoaded(NativeAd ad);
        }
    }

    public class MediaView : FrameLayout
    {
        public MediaView(Context context) : base(context)
        {
        }
    }

    public sealed class NativeAdView : FrameLayout
    {
        public NativeAdView(Context context) : base(context)
        {
        }

        public MediaView MediaView { get; set; }
        public View BodyView { get; set; }
        public View CallToActionView { get; set; }
        public View HeadlineView { get; set; }
        public View ImageView { get; set; }

        NativeAd ad;
        readonly List<View> registered = new List<View>();

        /// <summary>Registers the asset views set so far for this ad: a tap on one reports OnAdClicked to its loader's AdListener; the ad reports an impression.</summary>
        public void SetNativeAd(NativeAd nativeAd)
        {
            registered.ForEach(v => v.Click -= OnAssetClick);
            registered.Clear();
            registered.AddRange(new View[] { MediaView, BodyView, CallToActionView, HeadlineView, ImageView }.Where(v => v != null));
            registered.ForEach(v => v.Click += OnAssetClick);
            ad = nativeAd;
            ad.Listener?.OnAdImpression();
        }

        void OnAssetClick(object sender, EventArgs e) => ad.Listener?.OnAdClicked();
    }
}
