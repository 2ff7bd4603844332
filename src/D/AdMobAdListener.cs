/*
 * Bridges AdMob ad callbacks to an AdProvider: each callback is logged through the parent, a load
 * success or failure is raised as AdLoadResult, and closing raises AdClosed.
 */
using System;
using Android.Gms.Ads;

namespace Music.D
{
	public class AdMobAdListener : AdListener
	{
		public AdMobAdListener(AdProvider parent)
		{
			Parent = parent;
		}

		public event EventHandler<AdState> AdLoadResult;

		public event EventHandler AdClosed;

		protected AdProvider Parent { get; }

		public override void OnAdLoaded()
		{
			base.OnAdLoaded();
			Parent.LogEvent("Load", nameof(OnAdLoaded));
			AdLoadResult?.Invoke(this, AdState.Loaded);
		}

		public override void OnAdFailedToLoad(LoadAdError error)
		{
			base.OnAdFailedToLoad(error);
			// Maps the numeric AdMob error code to an AdState, so subscribers get one type for
			// both success and failure.
			var r = AdHelper.GetAdMobErrorAdLoadResult(error.Code);
			Parent.LogEvent("Load", $"{nameof(OnAdFailedToLoad)}: {error.Code} ({r})");
			AdLoadResult?.Invoke(this, r);
		}

		public override void OnAdClosed()
		{
			base.OnAdClosed();
			Parent.LogEvent("Event", nameof(OnAdClosed));
			AdClosed?.Invoke(this, EventArgs.Empty);
		}

		public override void OnAdOpened()
		{
			base.OnAdOpened();
			// Opened, clicked and impression callbacks only log and raise no event.
			Parent.LogEvent("Event", nameof(OnAdOpened), unnecessaryInDetailedMode: true);
		}

		public override void OnAdClicked()
		{
			base.OnAdClicked();
			Parent.LogEvent("Event", nameof(OnAdClicked), unnecessaryInDetailedMode: true);
		}

		public override void OnAdImpression()
		{
			base.OnAdImpression();
			Parent.LogEvent("Event", nameof(OnAdImpression), unnecessaryInDetailedMode: true);
		}
	}
}
