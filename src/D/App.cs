using Android.App;
using Android.Content;

namespace Music.D
{
    public class App : Application
    {
        public static App Instance { get; private set; }

        public App()
        {
            Instance = this;
        }

        public Context AppContext => this;

        /// <summary>
        /// The start scans the device's music once, not from the user, and asks the store again for
        /// the owned subscriptions, so a lapsed one shows the ads again.
        /// </summary>
        public override void OnCreate()
        {
            base.OnCreate();
            CommonUtilities.FireAndForget(ContentRefresher.Instance.Sync(false));
            CommonUtilities.FireAndForget(UpdatePurchases());
        }

        async Task UpdatePurchases()
        {
            await AppSettingsData.Store.Instance.UpdatePurchasesAndSkuDetailsIfNeeded();
            (CurrentActivity as MainActivity)?.ShowAdsUnlessSubscribed();
        }

        /// <summary>
        /// The activity shown last, while it is not destroyed; null before the first one.
        /// </summary>
        public Activity CurrentActivity => ActivityBase.Current;

        public T GetService<T>(string serviceName) where T : class
        {
            return (T)(object)GetSystemService(serviceName);
        }
    }
}
