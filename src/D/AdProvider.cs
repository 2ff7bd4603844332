/*
 * Defines ad providers that track a load state, reload on request and report completion through
 * OnAdLoadCompleted. Native providers copy each loaded ad into their view. Full-screen providers
 * show the ad, wait for it to close and reload for the next show. Rewarded ads can first ask the
 * user in a dialog whose answer decides whether the ad is shown.
 */
using Android.OS;
using Android.Views;
using Android.Widget;

namespace Music.D
{
	public abstract class AdProvider
	{
		protected AdProvider(string instanceSender)
		{
			InstanceSender = instanceSender;
		}

		public string InstanceSender { get; }

		public AdState State { get; private set; }

		public void LogEvent(string category, string message, bool unnecessaryInDetailedMode = false)
		{
			// Writes a debug log tagged with the concrete provider type and prefixed with the
			// instance sender.
			Logger.LogDebug(GetType().Name, $"{InstanceSender} {category}: {message}");
		}

		public void Reload()
		{
			// Reset before reloading, so State reads Unknown until a subclass reports the result.
			State = AdState.Unknown;
			ReloadInternal();
		}

		protected virtual void OnAdLoadCompleted(AdState state)
		{
			State = state;
		}

		protected abstract void ReloadInternal();
	}

	public abstract class ViewGroupAdProviderBase : AdProvider
	{
		protected ViewGroupAdProviderBase(string instanceSender) : base(instanceSender)
		{
		}

		public abstract ViewGroup AdView { get; }
	}

	/// <summary>
	/// Copies each loaded native ad into its view.
	/// </summary>
	public abstract class NativeAdProviderBase : ViewGroupAdProviderBase
	{
		private Java.Lang.Object shownNativeAd;

		protected NativeAdProviderBase(string instanceSender) : base(instanceSender)
		{
		}

		/// <summary>
		/// Runs before State is updated, so the view already holds the new ad when State turns
		/// Loaded.
		/// </summary>
		protected override void OnAdLoadCompleted(AdState state)
		{
			if (state == AdState.Loaded && TryGetLoadedNativeAdInternal(out var nativeAd))
			{
				// The ad shown until now is passed along with the new one, then replaced as the
				// one shown.
				SetNativeAdContent(nativeAd, shownNativeAd);
				shownNativeAd = nativeAd;
			}
			base.OnAdLoadCompleted(state);
		}

		protected abstract bool TryGetLoadedNativeAdInternal(out Java.Lang.Object nativeAdObject);

		protected abstract void SetNativeAdContent(Java.Lang.Object nativeAdObject, Java.Lang.Object previousNullable);
	}

	/// <summary>
	/// A full-screen ad: dropped and reloaded after each show.
	/// </summary>
	public abstract class FullScreenAdProviderBase : AdProvider
	{
		private TaskCompletionSource<bool> closedTcs;

		protected FullScreenAdProviderBase(string instanceSender) : base(instanceSender)
		{
		}

		public abstract bool IsAvailable { get; }

		public Task<AdResult> Show()
		{
			return IsAvailable ? ShowInternal() : Task.FromResult(AdResult.NothingShown);
		}

		protected abstract Task<AdResult> ShowInternal();

		/// <summary>
		/// When showAction showed the ad, waits until it closes and reloads.
		/// </summary>
		protected async Task<bool> ShowAdActivityHelper(Func<bool> showAction, IReadOnlyCollection<string> activityNames)
		{
			// A fresh source is made before showing, so a close that arrives during showAction
			// completes this show and not an earlier one.
			closedTcs = new TaskCompletionSource<bool>();
			if (!showAction())
			{
				// Nothing was shown, so there is nothing to wait for and no reload.
				return false;
			}

			await closedTcs.Task;
			Reload();
			return true;
		}

		protected void OnAdClosed()
		{
			// TrySetResult ignores a second close; before any show the source is null and nothing
			// happens.
			closedTcs?.TrySetResult(true);
		}

		/// <summary>
		/// Null when the user agrees; SomethingShown when declined, NothingShown when not asked.
		/// </summary>
		protected async Task<AdResult?> ShowRewardedAdAskOrNull()
		{
			var fragment = new RewardedAdAskFragment();
			if (!fragment.SafeShow())
			{
				return AdResult.NothingShown;
			}

			return await fragment.Answer ? null : AdResult.SomethingShown;
		}

		private class RewardedAdAskFragment : AppCompatDialogBase
		{
			private readonly TaskCompletionSource<bool> tcs = new TaskCompletionSource<bool>();

			public Task<bool> Answer => tcs.Task;

			public override void OnDismiss(Android.Content.IDialogInterface dialog)
			{
				base.OnDismiss(dialog);
				// After the watch button has set true, this is ignored; any other dismissal
				// answers false.
				tcs.TrySetResult(false);
			}

			public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
			{
				View layout = inflater.Inflate(Resource.Layout.fragment_rewarded_ad_ask, container, attachToRoot: false);
				layout.FindViewById<TextView>(Resource.Id.textview_message).Text = AppResource.String.rewarded_ad_ask;
				layout.FindViewById<View>(Resource.Id.button_watch).Click += (s, e) =>
				{
					tcs.TrySetResult(true);
					SafeDismiss();
				};
				layout.FindViewById<View>(Resource.Id.button_cancel).Click += (s, e) => SafeDismiss();
				return layout;
			}
		}
	}
}
