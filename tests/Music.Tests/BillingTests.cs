using Android.BillingClient.Api;
using Android.OS;
using AndroidHost;
using Music.D;
using Xunit;
using static Music.Tests.AdsTests;
using static Music.Tests.AppFixture;

namespace Music.Tests
{
    /// <summary>Subscriptions through the Play Billing stand-in.</summary>
    public class BillingTests : IDisposable
    {
        /// <summary>
        /// The line the purchase dialog shows for the monthly SKU, in the form price / period:
        /// description.
        /// </summary>
        const string Monthly = "$1.99 / P1M: No ads, billed monthly";

        public BillingTests()
        {
            AppFixture.Start();
            Reset();
            Do(() => Settings.SubscriptionSkuDetails.Clear());
        }

        public void Dispose() => Reset();

        /// <summary>
        /// Waits until no turn-off-ads snackbar from an earlier step or test is left, so a later
        /// check for it sees only a new one.
        /// </summary>
        static void NoSnackbarLeft() => Until(() => !Host.Screen().Contains(AppResource.String.inapp_subscription_turn_off_ads));

        /// <summary>
        /// Runs the async call on the main looper and returns its result.
        /// </summary>
        static T Run<T>(Func<Task<T>> action) => Looper.MainLooper.Run(action);

        /// <summary>
        /// The settings file the app saves, read back to check what was persisted.
        /// </summary>
        static string SavedSettings() => File.ReadAllText(Path.Combine(AppFixture.FilesDir, "AppSettingsData.xml"));

        static Task<PurchaseResult?> ShowDialog() => Looper.MainLooper.Invoke(() => (Task<PurchaseResult?>)BillingManager.Instance.PurchaseWithDialog_NullIfNoSkuDetails());

        [Fact]
        public void Query_OwnedSkusAndDetailsInOrder_PurchasesFailureLeavesOwnedNull()
        {
            var (owned, details) = Run(() => BillingManager.Instance.QueryPurchasesAndSkuDetails_NullIfFailed(new[] { "subscription_yearly", "subscription_legacy", "subscription_monthly" }));
            Assert.Empty(owned);
            Assert.Equal(new[] { "subscription_yearly", "subscription_monthly" }, details.Select(d => d.Sku));

            // A failed purchases query gives null owned SKUs but still returns details.
            BillingClient.TestNextPurchasesQueryFails();
            (owned, details) = Run(() => BillingManager.Instance.QueryPurchasesAndSkuDetails_NullIfFailed(new[] { "subscription_monthly" }));
            Assert.Null(owned);
            Assert.Equal("$1.99", details.Single().Price);

            // Stores details for monthly, yearly and monthly_pro in that order and saves them to
            // the settings file.
            Looper.MainLooper.Run(() => Settings.UpdatePurchasesAndSkuDetailsIfNeeded());
            Assert.Equal(new[] { "subscription_monthly", "subscription_yearly", "subscription_monthly_pro" }, Settings.SubscriptionSkuDetails.Select(d => d.Sku));
            Assert.Contains("subscription_monthly_pro", SavedSettings());
        }

        [Fact]
        public void OneClick_CancelCountsAndFallsBackToDialog_NoSkusIsError()
        {
            // Without TestNextPurchaseSucceeds, the one-click purchase is canceled. The app counts
            // and saves the cancel, then falls back to the dialog that lists the monthly line.
            int cancels = Settings.SubscribeCancelCount;
            Task<PurchaseResult> result = null;
            Do(() => result = BillingManager.Instance.PurchaseWithOneClick());
            UntilShown(Monthly);
            Assert.Equal(cancels + 1, Settings.SubscribeCancelCount);
            Assert.Contains($"<SubscribeCancelCount>{cancels + 1}<", SavedSettings());
            Host.Input("tap Close");
            Until(() => result.IsCompleted);

            string skus = Settings.AppConfig.OneClickSubscriptionSkus;
            // With no one-click SKUs the purchase fails with SubscribeErrorNoSkus. The config is
            // restored before the assert so that a failure does not leave it empty.
            Do(() => Settings.AppConfig.OneClickSubscriptionSkus = "");
            var noSkus = Run(() => BillingManager.Instance.PurchaseWithOneClick());
            Do(() => Settings.AppConfig.OneClickSubscriptionSkus = skus);
            Assert.Equal(PurchaseResult.SubscribeErrorNoSkus, noSkus);
        }

        [Fact]
        public void Dialog_ListsDetails_CloseIsCancel_NoDetailsGivesNull()
        {
            int cancels = Settings.SubscribeCancelCount;
            var result = ShowDialog();
            UntilShown(Monthly);
            string screen = Host.Screen();
            Assert.Contains(Monthly, screen);
            // The dialog lists every detail, including a second monthly SKU and a yearly one, and
            // closing it counts as a cancel.
            Assert.Contains("$2.99 / P1M", screen);
            Assert.Contains("$14.99 / P1Y", screen);
            Host.Input("tap Close");
            Until(() => result.IsCompleted);
            Assert.Equal(PurchaseResult.SubscribeCanceled, result.Result);
            Assert.Equal(cancels + 1, Settings.SubscribeCancelCount);

            // With no cached details and a failed connection there is nothing to show, so the
            // result is null.
            Do(() => Settings.SubscriptionSkuDetails.Clear());
            BillingClient.TestNextConnectionFails();
            result = ShowDialog();
            Until(() => result.IsCompleted);
            Assert.Null(result.Result);
        }

        [Fact]
        public void SucceededPurchase_IsAcknowledgedSaved_AndEndsAds()
        {
            // A successful purchase is saved, and a query from a fresh client shows it
            // acknowledged for the same SKU.
            BillingClient.TestNextPurchaseSucceeds();
            Assert.Equal(PurchaseResult.Subscribed, Run(() => BillingManager.Instance.PurchaseWithOneClick()));
            string sku = Settings.PurchasedSubscriptionSkus.Single();
            Assert.Contains(sku, SavedSettings());
            var store = BillingClient.NewBuilder(App.Instance).Build().QueryPurchasesAsync(QueryPurchasesParams.NewBuilder().Build()).Result;
            Assert.True(store.Purchases.Single().IsAcknowledged);
            Assert.Equal(sku, store.Purchases.Single().Skus.Single());

            // As a subscriber, no full-screen ad, rewarded ask, snackbar or banner appears, even
            // with an ad due for both UI and non-UI requests.
            var names = PlaySongs();
            NoSnackbarLeft();
            AdDue();
            ClickTrack(1);
            Until(() => Playing(names[1]));
            AdDue();
            Do(() => NowPlayingData.Store.Instance.PlayNext(RequestFrom.NonUI));
            Until(() => Playing(names[2]));
            Host.Input("tap tab_playlists");
            Host.Input("tap play_music_library");
            string screen = Host.Input("back");
            Assert.DoesNotMatch("Test ad: |" + AppResource.String.rewarded_ad_ask + "|" + AppResource.String.inapp_subscription_turn_off_ads, screen);
            // Once Reset removes the subscription, the banner returns when MainActivity is shown
            // again.
            Reset();
            Host.Input("tap play_music_library");
            Assert.Contains("Test ad: banner", Host.Input("back"));
        }

        [Fact]
        public void AfterAnAd_TurnOffAds_StartsOneClickPurchase()
        {
            // After an interstitial the turn-off-ads snackbar appears. Tapping it by its text
            // starts a one-click purchase that succeeds, and song 1 keeps playing.
            var names = PlaySongs();
            NoSnackbarLeft();
            AdDue();
            Do(() => NowPlayingData.Store.Instance.PlayNext(RequestFrom.NonUI));
            UntilShown("Test ad: interstitial");
            Host.Input("tap Close");
            UntilShown(AppResource.String.inapp_subscription_turn_off_ads);

            BillingClient.TestNextPurchaseSucceeds();
            Host.Input("tap " + AppResource.String.inapp_subscription_turn_off_ads);
            Until(() => Settings.HasPurchasedSkus());
            Assert.True(Playing(names[1]));
        }
    }
}
