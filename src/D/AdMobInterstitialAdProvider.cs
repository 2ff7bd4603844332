/*
 * Loads and shows AdMob interstitial ads. ReloadInternal starts a load whose callback stores the
 * ad through SetInstance and reports the result. ShowInternal displays the stored ad on a running
 * activity and saves when the next full-screen ad may appear. The stored ad is single-use: it is
 * cleared as soon as it is shown, so IsAvailable is false until the next load succeeds. Dismissal
 * is reported through OnAdClosed.
 */
using System;
using System.Threading.Tasks;
using Android.Gms.Ads;
using Android.Gms.Ads.Interstitial;
using Android.Runtime;
using Java.Lang;


#nullable enable

namespace Music.D
{
	public class AdMobInterstitialAdProvider : FullScreenAdProviderBase
	{
		private readonly string adUnitId;

		private readonly InterstitialAdLoadCallbackImpl interstitialAdLoadCallbackImpl;

		private readonly FullScreenContentCallbackImpl fullScreenContentCallbackImpl;

		private InterstitialAd? interstitialAd;

		public AdMobInterstitialAdProvider(string adUnitId, string instanceSender) : base(instanceSender)
		{
			this.adUnitId = adUnitId;
			interstitialAdLoadCallbackImpl = new InterstitialAdLoadCallbackImpl(this);
			fullScreenContentCallbackImpl = new FullScreenContentCallbackImpl(this);

			fullScreenContentCallbackImpl.AdShowedFullScreenContent += (s, e) => { interstitialAd = null; };
			fullScreenContentCallbackImpl.AdDismissedFullScreenContent += (s, e) => OnAdClosed();
		}

		public override bool IsAvailable => interstitialAd != null;

		protected override async Task<AdResult> ShowInternal()
		{
			if (await ShowAdActivityHelper(
				() =>
				{
					// Returns true only when an ad is stored and a current, running activity is
					// found to host it; otherwise nothing is shown.
					if (interstitialAd != null
						&& ActivityBase.TryGetIfCurrentAndRunning(
							nameof(AdMobInterstitialAdProvider),
							out var act))
					{
						interstitialAd.Show(act);
						return true;
					}
					else return false;
				},
				AdManager.AllAdActivityNames))
			{
				// Reached only after a successful show, so the spacing between full-screen ads is
				// saved only when an ad was displayed.
				await AdHelper.UpdateNextFullScreenAdShowTime_Save(
					AppSettingsData.Store.Instance.AppConfig.MinutesBetweenFullScreenAd);

				return AdResult.SomethingShown | AdResult.AdShownOrSubscribed;
			}
			else return AdResult.NothingShown;
		}

		protected override void ReloadInternal()
		{
			InterstitialAd.Load(
				App.Instance.AppContext,
				adUnitId,
				AdManager.AdMobAdRequest,
				interstitialAdLoadCallbackImpl);
		}

		void SetInstance(InterstitialAd ad)
		{
			// Detaches the callback from the replaced ad so its later events no longer reach this
			// provider.
			if (interstitialAd != null)
			{
				interstitialAd.FullScreenContentCallback = null;
			}
			interstitialAd = ad;
			interstitialAd.FullScreenContentCallback = fullScreenContentCallbackImpl;
		}

		/// <summary>
		/// Binds the Java onAdLoaded(InterstitialAd) callback to a managed virtual method through
		/// the Register attribute. The runtime calls GetOnAdLoadedHandler, which creates the native
		/// delegate once and caches it in a static field.
		/// </summary>
		private abstract class InterstitialAdLoadCallbackTemp : InterstitialAdLoadCallback
		{
			private static Delegate? onAdLoaded;

			protected InterstitialAdLoadCallbackTemp()
			{
			}

			[Register("onAdLoaded", "(Lcom/google/android/gms/ads/interstitial/InterstitialAd;)V", "GetOnAdLoadedHandler")]
			public virtual void OnAdLoaded(InterstitialAd ad)
			{
			}

			private static Delegate GetOnAdLoadedHandler()
			{
				return onAdLoaded ??= JNINativeWrapper.CreateDelegate(
					new Action<IntPtr, IntPtr, IntPtr>(StaticOnAdLoaded));
			}

			private static void StaticOnAdLoaded(IntPtr jnienv, IntPtr nativeThis, IntPtr nativeAd)
			{
				// Wraps the JNI handles in managed objects without taking ownership, then
				// dispatches to the override.
				var callback = Java.Lang.Object.GetObject<InterstitialAdLoadCallbackTemp>(
					jnienv, nativeThis, JniHandleOwnership.DoNotTransfer);
				var ad = Java.Lang.Object.GetObject<InterstitialAd>(
					nativeAd, JniHandleOwnership.DoNotTransfer);
				callback!.OnAdLoaded(ad!);
			}
		}

		private class InterstitialAdLoadCallbackImpl : InterstitialAdLoadCallbackTemp
		{
			private readonly AdMobInterstitialAdProvider parent;

			public InterstitialAdLoadCallbackImpl(AdMobInterstitialAdProvider parent)
			{
				this.parent = parent;
			}

			public override void OnAdLoaded(InterstitialAd ad)
			{
				base.OnAdLoaded(ad);
				parent.LogEvent("Load", nameof(OnAdLoaded));
				parent.SetInstance(ad);
				parent.OnAdLoadCompleted(AdState.Loaded);
			}

			public override void OnAdFailedToLoad(LoadAdError error)
			{
				base.OnAdFailedToLoad(error);
				var r = AdHelper.GetAdMobErrorAdLoadResult(error.Code);
				parent.LogEvent("Load",
					$"{nameof(OnAdFailedToLoad)}: {error.Code} ({r})");
				parent.OnAdLoadCompleted(r);
			}
		}
	}
}
