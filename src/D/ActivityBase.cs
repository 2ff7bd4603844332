using Android.OS;
using Android.Support.V7.App;
using Android.Views;

namespace Music.D
{
    /// <summary>
    /// Tracks the current activity and whether it is resumed.
    /// </summary>
    public class ActivityBase : AppCompatActivity
    {
        internal static ActivityBase Current { get; private set; }

        private bool running;

        /// <summary>
        /// The view snackbars anchor to; set by the activity that has one.
        /// </summary>
        public View BottomSheetLayout { get; protected set; }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            Current = this;
        }

        protected override void OnResume()
        {
            base.OnResume();
            Current = this;
            running = true;
        }

        protected override void OnPause()
        {
            running = false;
            base.OnPause();
        }

        protected override void OnDestroy()
        {
            if (Current == this) { Current = null; }
            base.OnDestroy();
        }

        public static bool TryGetIfCurrentAndRunning(string caller, out ActivityBase activity)
        {
            activity = Current;
            if (activity != null && activity.running && !activity.IsFinishing)
            {
                return true;
            }

            Logger.LogDebug(caller, "No current running activity");
            activity = null;
            return false;
        }

        /// <summary>
        /// Runs the action on the main thread with the running activity; false when there is none.
        /// </summary>
        public static bool ExecuteIfCurrentAndRunning(string text, Action<ActivityBase> action)
        {
            if (!TryGetIfCurrentAndRunning(text, out var activity))
            {
                return false;
            }

            Looper.MainLooper.Invoke(() => action(activity));
            return true;
        }

        public static Task<AdResult> ShowInterstitialAd()
        {
            return ShowFullScreenAd(AdManager.Interstitial);
        }

        public static Task<AdResult> ShowRewardedAd()
        {
            return ShowFullScreenAd(AdManager.Rewarded);
        }

        /// <summary>
        /// A subscriber counts as served without an ad; before the next show time nothing shows.
        /// </summary>
        static Task<AdResult> ShowFullScreenAd(FullScreenAdProviderBase provider)
        {
            if (AppSettingsData.Store.Instance.HasPurchasedSkus())
            {
                return Task.FromResult(AdResult.AdShownOrSubscribed);
            }

            if (provider == null || !AdHelper.ShouldShowAd_Subscriber_PreRelease_QuotaExpiration(out string reason))
            {
                return Task.FromResult(AdResult.NothingShown);
            }

            return provider.Show();
        }
    }
}
