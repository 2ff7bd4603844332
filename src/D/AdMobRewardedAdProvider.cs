/*
 * Loads and shows AdMob rewarded ads. The load callback stores the ad through SetInstance, showing
 * clears it, and dismissal calls OnAdClosed. ShowInternal may first return a result from
 * ShowRewardedAdAskOrNull. Otherwise it shows the ad on a running activity and uses the isRewarded
 * flag, set by OnUserEarnedRewardListener, to tell whether the user earned the reward.
 */
using System;
using System.Threading.Tasks;
using Android.Gms.Ads;
using Android.Gms.Ads.Rewarded;
using Android.Runtime;
using Java.Lang;

#nullable enable

namespace Music.D
{
	public class AdMobRewardedAdProvider : FullScreenAdProviderBase
	{
		private readonly string rewardedVideoAdUnitId;

		private readonly RewardedAdLoadCallbackImpl rewardedAdLoadCallbackImpl;

		private readonly FullScreenContentCallbackImpl fullScreenContentCallbackImpl;

		private readonly OnUserEarnedRewardListener onUserEarnedRewardListener;

		private RewardedAd? rewardedVideoAd;

		/// <summary>
		/// Set only by the reward listener and reset before each show, so it reflects the current
		/// show alone.
		/// </summary>
		private bool isRewarded;

		public AdMobRewardedAdProvider(string rewardedVideoAdUnitId, string instanceSender)
			: base(instanceSender)
		{
			this.rewardedVideoAdUnitId = rewardedVideoAdUnitId;
			rewardedAdLoadCallbackImpl = new RewardedAdLoadCallbackImpl(this);
			fullScreenContentCallbackImpl = new FullScreenContentCallbackImpl(this);
			onUserEarnedRewardListener = new OnUserEarnedRewardListener(this);

			fullScreenContentCallbackImpl.AdShowedFullScreenContent += (s, e) => { rewardedVideoAd = null; };
			fullScreenContentCallbackImpl.AdDismissedFullScreenContent += (s, e) => OnAdClosed();
		}

		public override bool IsAvailable => rewardedVideoAd != null;

		protected override async Task<AdResult> ShowInternal()
		{
			// Any non-null result from this step ends the call without showing the ad.
			if (await ShowRewardedAdAskOrNull() is AdResult r)
			{
				return r;
			}

			isRewarded = false;

			if (await ShowAdActivityHelper(
				() =>
				{
					if (rewardedVideoAd != null
						&& ActivityBase.TryGetIfCurrentAndRunning(
							nameof(AdMobRewardedAdProvider),
							out var act))
					{
						rewardedVideoAd.Show(act, onUserEarnedRewardListener);
						return true;
					}
					else return false;
				},
				AdManager.AllAdActivityNames))
			{
				// Only a show during which the reward callback ran before the helper returned
				// counts as AdShownOrSubscribed; a show without a reward returns SomethingShown
				// alone.
				if (isRewarded)
				{
					Logger.ShowDebugMessageBox("Reward");

					return AdResult.SomethingShown | AdResult.AdShownOrSubscribed;
				}
				else
				{
					Logger.ShowDebugMessageBox("NoReward");
					return AdResult.SomethingShown;
				}
			}
			else return AdResult.SomethingShown;
		}

		protected override void ReloadInternal()
		{
			RewardedAd.Load(
				App.Instance.AppContext,
				rewardedVideoAdUnitId,
				AdManager.AdMobAdRequest,
				rewardedAdLoadCallbackImpl);
		}

		void SetInstance(RewardedAd ad)
		{
			// Detaches the callback from the replaced ad so its later events no longer reach this
			// provider.
			if (rewardedVideoAd != null)
			{
				rewardedVideoAd.FullScreenContentCallback = null;
			}
			rewardedVideoAd = ad;
			rewardedVideoAd.FullScreenContentCallback = fullScreenContentCallbackImpl;
		}

		/// <summary>
		/// Gives the Java onAdLoaded(RewardedAd) callback a managed override point. The Register
		/// attribute names GetOnAdLoadedHandler, which builds the native delegate once and caches
		/// it.
		/// </summary>
		private abstract class RewardedAdLoadCallbackTemp : RewardedAdLoadCallback
		{
			private static Delegate? onAdLoaded;

			protected RewardedAdLoadCallbackTemp()
			{
			}

			[Register("onAdLoaded", "(Lcom/google/android/gms/ads/rewarded/RewardedAd;)V", "GetOnAdLoadedHandler")]
			public virtual void OnAdLoaded(RewardedAd ad)
			{
			}

			private static Delegate GetOnAdLoadedHandler()
			{
				return onAdLoaded ??= JNINativeWrapper.CreateDelegate(
					new Action<IntPtr, IntPtr, IntPtr>(StaticOnAdLoaded));
			}

			private static void StaticOnAdLoaded(IntPtr jnienv, IntPtr nativeThis, IntPtr nativeAd)
			{
				// Wraps the handles without taking ownership and forwards them to the virtual
				// OnAdLoaded.
				var callback = Java.Lang.Object.GetObject<RewardedAdLoadCallbackTemp>(
					jnienv, nativeThis, JniHandleOwnership.DoNotTransfer);
				var ad = Java.Lang.Object.GetObject<RewardedAd>(
					nativeAd, JniHandleOwnership.DoNotTransfer);
				callback!.OnAdLoaded(ad!);
			}
		}

		private class RewardedAdLoadCallbackImpl : RewardedAdLoadCallbackTemp
		{
			private readonly AdMobRewardedAdProvider parent;

			public RewardedAdLoadCallbackImpl(AdMobRewardedAdProvider parent)
			{
				this.parent = parent;
			}

			public override void OnAdLoaded(RewardedAd ad)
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

		private class OnUserEarnedRewardListener
			: Java.Lang.Object, IOnUserEarnedRewardListener
		{
			private readonly AdMobRewardedAdProvider parent;

			public OnUserEarnedRewardListener(AdMobRewardedAdProvider parent)
			{
				this.parent = parent;
			}

			/// <summary>
			/// This is async void because the interface method returns void. The flag is set
			/// synchronously, before the await that saves when the next ad may be shown using
			/// MinutesBetweenRewardedAd.
			/// </summary>
			public async void OnUserEarnedReward(IRewardItem rewardItem)
			{
				parent.isRewarded = true;
				await AdHelper.UpdateNextFullScreenAdShowTime_Save(
					AppSettingsData.Store.Instance.AppConfig.MinutesBetweenRewardedAd);
			}
		}
	}
}
