/*
 * Declares the purchase operations the app calls and the subscription details a store query
 * returns; the shared instance is the Android implementation.
 */
using Music.D;

namespace Music
{
    public abstract class BillingManager
    {
        /// <summary>
        /// Bound once when the type is first used; every caller shares this object.
        /// </summary>
        public static BillingManager Instance { get; } = new AndroidBillingManager();

        public abstract Task<(OrdinalIgnoreCaseStringSet, ICollection<SubscriptionSkuDetails>)> QueryPurchasesAndSkuDetails_NullIfFailed(string[] skusToQueryDetails);

        public abstract Task<PurchaseResult> PurchaseWithOneClick();

        public abstract Task PurchaseWithDialog_NullIfNoSkuDetails();
    }

    public enum PurchaseResult
    {
        Subscribed,
        SubscribeCanceled,
        SubscribeError,
        SubscribeErrorNoSkus,
    }

    public class SubscriptionSkuDetails
    {
        /// <summary>
        /// The public parameterless constructor and setters let XmlSerializer rebuild stored
        /// details.
        /// </summary>
        public SubscriptionSkuDetails()
        {
        }

        public SubscriptionSkuDetails(string sku, string price, string subscriptionPeriod, string description)
        {
            Sku = sku;
            Price = price;
            SubscriptionPeriod = subscriptionPeriod;
            Description = description;
        }

        public string Sku { get; set; }

        public string Price { get; set; }

        public string SubscriptionPeriod { get; set; }

        public string Description { get; set; }
    }
}
