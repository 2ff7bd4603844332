// Plain stand-in of the Play Billing API (Android.BillingClient.Api) for this build.
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;

namespace Android.BillingClient.Api
{
    public enum BillingResponseCode
    {
        Ok = 0,
        UserCancelled = 1,
        BillingUnavailable = 3,
        Error = 6,
        ItemAlreadyOwned = 7,
        ItemNotOwned = 8,
    }

    public enum PurchaseState
    {
        Purchased = 1,
    }

    public sealed class BillingResult : Java.Lang.Object
    {
        internal BillingResult(BillingResponseCode code)
        {
            ResponseCode = code;
        }

        public BillingResponseCode ResponseCode { get; }
        /// <summary>
        /// The real BillingResult carries a debug text from Google Play; here it is only the
        /// response code's name, such as UserCancelled.
        /// </summary>
        public string DebugMessage => ResponseCode.ToString();
    }

    public class SkuDetails : Java.Lang.Object
    {
        internal SkuDetails(string sku, string price, string period, string description)
        {
            Sku = sku;
            Price = price;
            SubscriptionPeriod = period;
            Description = description;
        }

        public string Sku { get; }
        public string Price { get; }
        public string SubscriptionPeriod { get; }
        public string Description { get; }
    }

    public class Purchase : Java.Lang.Object
    {
        internal Purchase(string sku)
        {
            Skus = new List<string> { sku };
        }

        public IList<string> Skus { get; }
        public string PurchaseToken { get; } = System.Guid.NewGuid().ToString("N");
        /// <summary>
        /// Every purchase here reports Purchased and auto-renewing; a real Purchase can also be
        /// pending, and its IsAutoRenewing reflects whether the subscription still renews.
        /// </summary>
        public PurchaseState PurchaseState => PurchaseState.Purchased;
        public bool IsAcknowledged { get; internal set; }
        public bool IsAutoRenewing => true;
    }

    public interface IBillingClientStateListener
    {
        void OnBillingSetupFinished(BillingResult p0);
        void OnBillingServiceDisconnected();
    }

    public interface IPurchasesUpdatedListener
    {
        void OnPurchasesUpdated(BillingResult p0, IList<Purchase> p1);
    }

    public interface ISkuDetailsResponseListener
    {
        void OnSkuDetailsResponse(BillingResult p0, IList<SkuDetails> p1);
    }

    public class QuerySkuDetailsResult
    {
        public BillingResult Result { get; internal set; }
        public IList<SkuDetails> SkuDetails { get; internal set; }
    }

    public class QueryPurchasesResult
    {
        public BillingResult Result { get; internal set; }
        public IList<Purchase> Purchases { get; internal set; }
    }

    /// <summary>NewBuilder() gives the params object itself (nothing names the Builder types).</summary>
    public sealed class SkuDetailsParams : Java.Lang.Object
    {
        internal IList<string> Skus;

        public static SkuDetailsParams NewBuilder() => new SkuDetailsParams();
        public SkuDetailsParams SetSkusList(IList<string> skusList) { Skus = skusList; return this; }
        /// <summary>
        /// The product type is ignored here, so SKUs match whatever their type; the real query is
        /// limited to the given type.
        /// </summary>
        public SkuDetailsParams SetType(string type) => this;
        public SkuDetailsParams Build() => this;
    }

    public sealed class QueryPurchasesParams : Java.Lang.Object
    {
        public static QueryPurchasesParams NewBuilder() => new QueryPurchasesParams();
        /// <summary>
        /// Also ignored: QueryPurchasesAsync returns every owned purchase whatever its type, unlike
        /// the real call.
        /// </summary>
        public QueryPurchasesParams SetProductType(string productType) => this;
        public QueryPurchasesParams Build() => this;
    }

    public sealed class AcknowledgePurchaseParams : Java.Lang.Object
    {
        internal string Token;

        public static AcknowledgePurchaseParams NewBuilder() => new AcknowledgePurchaseParams();
        public AcknowledgePurchaseParams SetPurchaseToken(string purchaseToken) { Token = purchaseToken; return this; }
        public AcknowledgePurchaseParams Build() => this;
    }

    public sealed class BillingFlowParams : Java.Lang.Object
    {
        internal SkuDetails SkuDetails;

        public static BillingFlowParams NewBuilder() => new BillingFlowParams();
        public BillingFlowParams SetSkuDetails(SkuDetails skuDetails) { SkuDetails = skuDetails; return this; }
        public BillingFlowParams Build() => this;
    }

    /// <summary>The billing service of a user who owns nothing: every purchase flow ends cancelled unless a test's Test* call says otherwise; listeners run on the main thread.</summary>
    public class BillingClient : Java.Lang.Object
    {
        static readonly SkuDetails[] catalogue =
        {
            new SkuDetails("subscription_monthly", "$1.99", "P1M", "No ads, billed monthly"),
            new SkuDetails("subscription_yearly", "$14.99", "P1Y", "No ads, billed yearly"),
            new SkuDetails("subscription_monthly_pro", "$2.99", "P1M", "No ads and early features, billed monthly"),
            new SkuDetails("subscription_legacy", "$0.99", "P1M", ""),
        };

        static readonly List<Purchase> owned = new List<Purchase>();
        static bool nextConnectionFails, nextPurchasesQueryFails, nextPurchaseSucceeds;

        readonly IPurchasesUpdatedListener listener;

        BillingClient(IPurchasesUpdatedListener listener)
        {
            this.listener = listener;
        }

        /// <summary>Stand-in knob for tests: the next StartConnection reports BillingUnavailable.</summary>
        public static void TestNextConnectionFails() => nextConnectionFails = true;

        /// <summary>Stand-in knob for tests: the next QueryPurchasesAsync answers Error with no list.</summary>
        public static void TestNextPurchasesQueryFails() => nextPurchasesQueryFails = true;

        /// <summary>Stand-in knob for tests: the next purchase flow buys its SKU (Ok, not yet acknowledged), which is owned from then on.</summary>
        public static void TestNextPurchaseSucceeds() => nextPurchaseSucceeds = true;

        /// <summary>Stand-in knob for tests: owns nothing again, no knob set.</summary>
        public static void TestReset()
        {
            lock (owned)
                owned.Clear();
            nextConnectionFails = nextPurchasesQueryFails = nextPurchaseSucceeds = false;
        }

        public static Builder NewBuilder(Context context) => new Builder();

        public void StartConnection(IBillingClientStateListener listener)
        {
            var result = new BillingResult(nextConnectionFails ? BillingResponseCode.BillingUnavailable : BillingResponseCode.Ok);
            nextConnectionFails = false;
            Looper.MainLooper.Post(() => listener.OnBillingSetupFinished(result));
        }

        /// <summary>
        /// Does nothing here, so the client keeps working after it; the real client closes its
        /// service connection.
        /// </summary>
        public void EndConnection() { }

        public void QuerySkuDetails(SkuDetailsParams @params, ISkuDetailsResponseListener listener)
        {
            var details = QuerySkuDetailsAsync(@params).Result;
            Looper.MainLooper.Post(() => listener.OnSkuDetailsResponse(details.Result, details.SkuDetails));
        }

        public Task<QuerySkuDetailsResult> QuerySkuDetailsAsync(SkuDetailsParams skuDetailsParams) => Task.FromResult(new QuerySkuDetailsResult
        {
            Result = new BillingResult(BillingResponseCode.Ok),
            SkuDetails = catalogue.Where(s => skuDetailsParams.Skus.Contains(s.Sku)).ToList(),
        });

        public Task<QueryPurchasesResult> QueryPurchasesAsync(QueryPurchasesParams purchasesParams)
        {
            var fails = nextPurchasesQueryFails;
            nextPurchasesQueryFails = false;
            lock (owned)
                return Task.FromResult(new QueryPurchasesResult
                {
                    Result = new BillingResult(fails ? BillingResponseCode.Error : BillingResponseCode.Ok),
                    Purchases = fails ? null : owned.ToList(),
                });
        }

        /// <summary>Returns Ok; the flow's end reaches the PurchasesUpdated listener on the main thread.</summary>
        public BillingResult LaunchBillingFlow(Activity activity, BillingFlowParams @params)
        {
            // The activity is ignored and no purchase screen appears; the real call opens Google
            // Play's purchase UI.
            var sku = @params.SkuDetails.Sku;
            var code = BillingResponseCode.UserCancelled;
            List<Purchase> purchases = null;
            lock (owned)
            {
                if (owned.Any(p => p.Skus.Contains(sku)))
                    code = BillingResponseCode.ItemAlreadyOwned;
                else if (nextPurchaseSucceeds)
                {
                    code = BillingResponseCode.Ok;
                    purchases = new List<Purchase> { new Purchase(sku) };
                    owned.AddRange(purchases);
                }
                nextPurchaseSucceeds = false;
            }
            Looper.MainLooper.Post(() => listener?.OnPurchasesUpdated(new BillingResult(code), purchases));
            return new BillingResult(BillingResponseCode.Ok);
        }

        public Task<BillingResult> AcknowledgePurchaseAsync(AcknowledgePurchaseParams acknowledgePurchaseParams)
        {
            lock (owned)
            {
                var purchase = owned.FirstOrDefault(p => p.PurchaseToken == acknowledgePurchaseParams.Token);
                if (purchase != null)
                    purchase.IsAcknowledged = true;
                return Task.FromResult(new BillingResult(purchase == null ? BillingResponseCode.ItemNotOwned : BillingResponseCode.Ok));
            }
        }

        public static class SkuType
        {
            public const string Subs = "subs";
        }

        public sealed class Builder : Java.Lang.Object
        {
            IPurchasesUpdatedListener listener;

            public Builder SetListener(IPurchasesUpdatedListener listener) { this.listener = listener; return this; }
            public Builder EnablePendingPurchases() => this;
            public BillingClient Build() => new BillingClient(listener);
        }
    }
}
