/*
 * Tests the app's ads through the host console: the banner and native ad in MainActivity, how load
 * errors map to ad states, and when full-screen ads show before playback. The settings and
 * now-playing stores are shared singletons that the app uses on its main looper, so every change
 * goes through Do. The constructor and Dispose both call Reset, so each test starts and ends with
 * no subscriber and no full-screen ad due. The helpers are internal because BillingTests imports
 * them statically for its own playback and ad checks.
 */
using System.Globalization;
using Android.BillingClient.Api;
using Android.Gms.Ads;
using Android.Gms.Ads.NativeAd;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidHost;
using Music.D;
using Plugin.MediaManager;
using Plugin.MediaManager.Abstractions.Enums;
using Xunit;
using static Music.Tests.AppFixture;

namespace Music.Tests
{
    /// <summary>Banner and native ads in MainActivity, full-screen ads before playback.</summary>
    public class AdsTests : IDisposable
    {
        /// <summary>
        /// Internal, like the helpers below, so BillingTests reads the same settings store through
        /// its static import.
        /// </summary>
        internal static AppSettingsData Settings => AppSettingsData.Store.Instance;
        static NowPlayingData Data => NowPlayingData.Store.Instance;

        public AdsTests()
        {
            AppFixture.Start();
            Reset();
        }

        public void Dispose() => Reset();

        /// <summary>No subscriber, no full-screen ad due, nothing owned in the store.</summary>
        internal static void Reset()
        {
            // Pushing the next full-screen ad time a day ahead keeps ads out of playback until a
            // test calls AdDue. The store changes run on the main looper, where the app reads
            // them.
            BillingClient.TestReset();
            Do(() =>
            {
                Settings.PurchasedSubscriptionSkus.Clear();
                Settings.NextFullScreenAdShowTime = DateTime.UtcNow.AddDays(1);
            });
        }

        /// <summary>
        /// Runs the action on the main looper through Invoke, the same call Host uses to get a
        /// value back, so the change is done when Do returns.
        /// </summary>
        internal static void Do(Action action) => Looper.MainLooper.Invoke(action);

        /// <summary>
        /// Waits until the rendered screen contains the text, for steps the app finishes
        /// asynchronously after a click or a playback change.
        /// </summary>
        internal static void UntilShown(string text) => Until(() => Host.Screen().Contains(text));

        /// <summary>
        /// One minute in the past, so the next playback request finds an ad due.
        /// </summary>
        internal static void AdDue() => Do(() => Settings.NextFullScreenAdShowTime = DateTime.UtcNow.AddMinutes(-1));

        /// <summary>
        /// Read on the main looper. The checks below allow one minute of slack: a result of 59 to
        /// 60 after a rewarded ad means the app set the next ad about an hour ahead.
        /// </summary>
        static double MinutesToNextAd() => Looper.MainLooper.Invoke(() => (Settings.NextFullScreenAdShowTime - DateTime.UtcNow).TotalMinutes);

        /// <summary>
        /// Needs both the player status and the current track name, so a paused song or a different
        /// playing song does not count.
        /// </summary>
        internal static bool Playing(string name) => CrossMediaManager.Current.Status == MediaPlayerStatus.Playing && Data.CurrentTrack?.Name == name;

        /// <summary>Plays four new 60 s device songs (no ad due), the first one playing; gives their names.</summary>
        internal static string[] PlaySongs()
        {
            // Each name is "ad" plus the first six hex digits of a new GUID, so songs from one
            // call never match names from an earlier test.
            var songs = Enumerable.Range(0, 4).Select(i => Song("ad" + Guid.NewGuid().ToString("N")[..6], 60)).ToArray();
            Looper.MainLooper.Run(() => Data.Reload_Save_Notify(songs, 0, false, "test"));
            Until(() => Playing(songs[0].Name));
            return songs.Select(s => s.Name).ToArray();
        }

        /// <summary>
        /// Goes through OnTrackClicked, the path a row tap takes, which the rewarded test treats as
        /// a request from the main UI.
        /// </summary>
        internal static void ClickTrack(int index) => Do(() => Data.OnTrackClicked(Data.PlayQueue[index]));

        /// <summary>
        /// An empty drawable, enough to give the native ad one image.
        /// </summary>
        class TestDrawable : Android.Graphics.Drawables.Drawable { }

        /// <summary>What the app logs while the action runs.</summary>
        static string Logged(Action action)
        {
            // Swaps standard error for a buffer while the action runs and then restores it, so log
            // checks see only this action's output.
            var log = new StringWriter();
            var stderr = Console.Error;
            Console.SetError(log);
            action();
            Console.SetError(stderr);
            return log.ToString();
        }

        [Fact]
        public void BannerAndNativeAd_ShowInMainActivity_NativeFieldsFillViews()
        {
            // The banner loads when MainActivity starts, so it is on screen before any reload.
            Assert.Contains("Test ad: banner", Host.Screen());

            MobileAds.NextNativeAd = new NativeAd { Headline = "Rated app", Body = "Great", CallToAction = "Get", Store = "Play", StarRating = new Java.Lang.Double(4.5) };
            Do(() => AdManager.Native.Reload());
            // The screen command waits for the main looper to go idle, so the reloaded native ad
            // has filled its views before they are read.
            string screen = Host.Input("screen");
            Assert.Contains("Rated app", screen);
            View ad = AdManager.Native.AdView;
            string Body() => ad.FindViewById<TextView>(Resource.Id.___my_native_ad__ad_body_text_view).Text;
            var icon = ad.FindViewById<ImageView>(Resource.Id.__my_native_ad__ad_icon_image_view);
            // The body joins the store, the rating with one decimal in the current culture and a
            // star, a newline, then the body text. With en-US, 4.5 gives "Play: 4.5 ★" followed by
            // "Great". The icon stays gone because this ad has no image.
            Assert.Equal($"Play: {4.5.ToString("n1", CultureInfo.CurrentCulture)} ★{System.Environment.NewLine}Great", Body());
            Assert.Equal(ViewStates.Gone, icon.Visibility);

            // A zero rating and no store leave the body as the plain text, and one image makes the
            // icon visible. Tapping the icon must log a click event.
            MobileAds.NextNativeAd = new NativeAd { Headline = "Unrated", Body = "Plain", StarRating = new Java.Lang.Double(0), Images = { new NativeAd.Image(new TestDrawable()) } };
            Do(() => AdManager.Native.Reload());
            Assert.Contains("Unrated", Host.Input("screen"));
            Assert.Equal("Plain", Body());
            Assert.Equal(ViewStates.Visible, icon.Visibility);
            Assert.Contains("Event: OnAdClicked", Logged(() => Host.Input("tap __my_native_ad__ad_icon_image_view")));
        }

        [Fact]
        public void LoadError_MapsToAdState_AndIsLogged()
        {
            // Makes the next load fail with no fill; the log shows the code followed by its name.
            MobileAds.NextLoadErrorCode = AdRequest.ErrorCodeNoFill;
            string log = Logged(() =>
            {
                Do(() => AdManager.Banner.Reload());
                Host.Input("screen");
            });
            Assert.Equal(AdState.NoFill, AdManager.Banner.State);
            Assert.Contains("OnAdFailedToLoad: 3 (NoFill)", log);

            // Network errors map to NoConnectivity and internal errors to GenericError.
            foreach (var (code, state) in new[] { (AdRequest.ErrorCodeNetworkError, AdState.NoConnectivity), (AdRequest.ErrorCodeInternalError, AdState.GenericError) })
            {
                MobileAds.NextLoadErrorCode = code;
                Do(() => AdManager.Native.Reload());
                Host.Input("screen");
                Assert.Equal(state, AdManager.Native.State);
            }
            // No error code is set here, so both loads are expected to succeed.
            Do(() => { AdManager.Banner.Reload(); AdManager.Native.Reload(); });
            Host.Input("screen");
            Assert.Equal(AdState.Loaded, AdManager.Banner.State);
        }

        [Fact]
        public void RewardedFromMainUI_InterstitialOtherwise_NotBeforeNextTime_NorForSubscriber()
        {
            // With an ad due, a UI click first asks about a rewarded ad. Watching it to the end
            // and closing it lets song 1 play and moves the next ad about an hour ahead.
            var names = PlaySongs();
            AdDue();
            ClickTrack(1);
            UntilShown(AppResource.String.rewarded_ad_ask);
            Host.Input("tap button_watch");
            Assert.Contains("Test ad: rewarded", Host.Screen());
            Host.Input("tap Watch to end");
            Host.Input("tap Close");
            Until(() => Playing(names[1]));
            Assert.InRange(MinutesToNextAd(), 59, 60);

            // The next ad is no longer due, so this click plays at once. The pattern matches
            // interstitial or rewarded ads but not the banner.
            ClickTrack(2);
            Until(() => Playing(names[2]));
            Assert.DoesNotMatch("Test ad: [ir]", Host.Screen());

            // A non-UI request with an ad due gets an interstitial instead of the ask, and after
            // it the next ad is about 15 minutes away.
            AdDue();
            Do(() => Data.PlayNext(RequestFrom.NonUI));
            UntilShown("Test ad: interstitial");
            Host.Input("tap Close");
            Until(() => Playing(names[3]));
            Assert.InRange(MinutesToNextAd(), 14, 15);

            AdDue();
            // An owned subscription skips both ad kinds even though one is due.
            Do(() => Settings.PurchasedSubscriptionSkus.Add("subscription_monthly"));
            ClickTrack(1);
            Until(() => Playing(names[1]));
            Assert.DoesNotMatch("Test ad: [ir]|" + AppResource.String.rewarded_ad_ask, Host.Screen());
        }

        [Fact]
        public void ShownFullScreenAd_IsDroppedAndReloadedForNextShow()
        {
            // Runs twice so that the second show needs the ad reloaded after the first.
            for (int i = 0; i < 2; i++)
            {
                AdDue();
                Task<AdResult> shown = null;
                Do(() => shown = AdLauncher.Instance.ShowInterstitialAd());
                Assert.Contains("Test ad: interstitial", Host.Screen());
                // The shown ad is dropped while on screen, and a new one is available after it
                // closes; the result carries both flags.
                Assert.False(AdManager.Interstitial.IsAvailable);
                Host.Input("tap Close");
                Until(() => shown.IsCompleted);
                Assert.Equal(AdResult.SomethingShown | AdResult.AdShownOrSubscribed, shown.Result);
                Assert.True(AdManager.Interstitial.IsAvailable);
            }
        }

        [Fact]
        public void RewardedAskDeclined_OffersTurnOffAds()
        {
            var names = PlaySongs();
            AdDue();
            ClickTrack(1);
            UntilShown(AppResource.String.rewarded_ad_ask);
            // Declining the ask with back still plays the song, sets the next ad about 30 minutes
            // ahead and offers the turn-off-ads snackbar.
            Host.Input("back");
            Until(() => Playing(names[1]));
            Assert.InRange(MinutesToNextAd(), 29, 30);
            UntilShown(AppResource.String.inapp_subscription_turn_off_ads);
        }
    }
}
