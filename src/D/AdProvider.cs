using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.OS;
using Android.Views;
using Android.Widget;

namespace Music.D
{
	/// <summary>
	/// Root of the ad providers: keeps the state of the last load and logs the SDK's events.
	/// </summary>
	public abstract class AdProvider
	{
		protected AdProvider(string instanceSender)
		{
			InstanceSender = instanceSender;
		}

		public string InstanceSender { get; }

		public AdState State { get; private set; }

		public event EventHandler<AdState> LoadCompleted;

		public void LogEvent(string category, string message, bool unnecessaryInDetailedMode = false)
		{
			Logger.LogDebug(GetType().Name, $"{InstanceSender} {category}: {message}");
		}

		public void Reload()
		{
			State = AdState.Unknown;
			ReloadInternal();
		}

		protected virtual void OnAdLoadCompleted(AdState state)
		{
			State = state;
			LoadCompleted?.Invoke(this, state);
		}

		protected abstract void ReloadInternal();
	}

	/// <summary>
	/// A provider whose ad lives in a view that the activity places in its layout.
	/// </summary>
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

		protected override void OnAdLoadCompleted(AdState state)
		{
			if (state == AdState.Loaded && TryGetLoadedNativeAdInternal(out var nativeAd))
			{
				SetNativeAdContent(nativeAd, shownNativeAd);
				shownNativeAd = nativeAd;
			}
			base.OnAdLoadCompleted(state);
		}

		protected abstract bool TryGetLoadedNativeAdInternal(out Java.Lang.Object nativeAdObject);

		protected abstract void SetNativeAdContent(Java.Lang.Object nativeAdObject, Java.Lang.Object previousNullable);
	}

	/// <summary>
	/// An interstitial or rewarded ad: shown over the activity, then dropped and reloaded for the
	/// next show.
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
		/// Runs showAction and, when it showed the ad, waits until the ad is closed and loads the
		/// next one.
		/// </summary>
		protected async Task<bool> ShowAdActivityHelper(Func<bool> showAction, IReadOnlyCollection<string> activityNames)
		{
			closedTcs = new TaskCompletionSource<bool>();
			if (!showAction())
			{
				return false;
			}

			await closedTcs.Task;
			Reload();
			return true;
		}

		protected void OnAdClosed()
		{
			closedTcs?.TrySetResult(true);
		}

		/// <summary>
		/// Asks the user before a rewarded ad; null when the user agrees to watch it, SomethingShown
		/// (the question) when the user declines, NothingShown when it cannot be asked.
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
