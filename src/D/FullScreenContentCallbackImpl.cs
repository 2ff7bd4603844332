/*
 * Adapts AdMob full-screen content callbacks for an AdProvider. Each callback is logged through
 * the parent, and only showing and dismissal are also raised as events for the owning provider to
 * act on.
 */
using System;
using Android.Gms.Ads;

#nullable enable

namespace Music.D
{
	public class FullScreenContentCallbackImpl : FullScreenContentCallback
	{
		private readonly AdProvider parent;

		public FullScreenContentCallbackImpl(AdProvider parent)
		{
			this.parent = parent;
		}

		public event EventHandler AdShowedFullScreenContent;

		public event EventHandler AdDismissedFullScreenContent;

		public override void OnAdShowedFullScreenContent()
		{
			base.OnAdShowedFullScreenContent();
			parent.LogEvent("Event", nameof(OnAdShowedFullScreenContent));
			AdShowedFullScreenContent?.Invoke(this, EventArgs.Empty);
		}

		public override void OnAdDismissedFullScreenContent()
		{
			base.OnAdDismissedFullScreenContent();
			parent.LogEvent("Event", nameof(OnAdDismissedFullScreenContent));
			AdDismissedFullScreenContent?.Invoke(this, EventArgs.Empty);
		}

		/// <summary>
		/// A failure to show is only logged; no event fires, so subscribers do not learn of it from
		/// here.
		/// </summary>
		public override void OnAdFailedToShowFullScreenContent(AdError error)
		{
			base.OnAdFailedToShowFullScreenContent(error);
			parent.LogEvent("Event",
					$"{nameof(OnAdFailedToShowFullScreenContent)}: {error.Code} ({error.Message})");
		}

		public override void OnAdClicked()
		{
			base.OnAdClicked();
			parent.LogEvent("Event", nameof(OnAdClicked));
		}

		public override void OnAdImpression()
		{
			base.OnAdImpression();
			parent.LogEvent("Event", nameof(OnAdImpression));
		}
	}
}
