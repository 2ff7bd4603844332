namespace Music
{
    public class AppSettingsData
    {
        public static readonly StorageInstance<AppSettingsData> Store = new StorageInstance<AppSettingsData>(OnLoaded);

        /// <summary>
        /// Debug builds on a rooted device skip ads; this build never does.
        /// </summary>
        public static bool RootEnabled => false;

        public AppConfig AppConfig { get; set; } = new AppConfig();

        public long InstallTimeUtcTicks { get; set; }

        public int PlayCount { get; set; }

        public long AccelerometerStepCount { get; set; }

        public int SubscribeCancelCount { get; set; }

        /// <summary>
        /// A fresh install waits one interval, so its first plays are not interrupted.
        /// </summary>
        public DateTime NextFullScreenAdShowTime { get; set; } = DateTime.UtcNow.AddMinutes(new AppConfig().MinutesBetweenBeforePlayAdInterrupt);

        public OrdinalIgnoreCaseStringSet PurchasedSubscriptionSkus { get; set; } = new OrdinalIgnoreCaseStringSet();

        public List<SubscriptionSkuDetails> SubscriptionSkuDetails { get; set; } = new List<SubscriptionSkuDetails>();

        static void OnLoaded(AppSettingsData instance)
        {
            if (instance.InstallTimeUtcTicks == 0) { instance.InstallTimeUtcTicks = DateTimeOffset.UtcNow.UtcTicks; }
        }

        public bool HasPurchasedSkus()
        {
            return PurchasedSubscriptionSkus.Count > 0;
        }

        public TimeSpan GetInstallDuration()
        {
            return TimeSpan.FromTicks(DateTimeOffset.UtcNow.UtcTicks - InstallTimeUtcTicks);
        }

        /// <summary>
        /// Stores the owned SKUs and the configured SKUs' details; a failed part keeps its value.
        /// </summary>
        public async Task UpdatePurchasesAndSkuDetailsIfNeeded()
        {
            var skus = AppConfig.OneClickSubscriptionSkus.Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
            var (owned, details) = await BillingManager.Instance.QueryPurchasesAndSkuDetails_NullIfFailed(skus);
            if (owned != null) { PurchasedSubscriptionSkus = owned; }
            if (details != null) { SubscriptionSkuDetails = details.ToList(); }
            await Store.SaveAsync();
        }
    }

    /// <summary>
    /// Keys and client ids are empty by default: then no request is made.
    /// </summary>
    public class AppConfig
    {
        public string BingAutosuggestAccessKey { get; set; } = "";

        public string YouTubeApiKey { get; set; } = "";

        public string SoundCloudClientId { get; set; } = "";

        public string JamendoClientId { get; set; } = "";

        /// <summary>
        /// Class names of the enabled online music providers, semicolon-separated.
        /// </summary>
        public string SearchProviders { get; set; } = "SoundCloudProvider;JamendoProvider";

        public string OneClickSubscriptionSkus { get; set; } = "subscription_monthly;subscription_yearly;subscription_monthly_pro";

        public int MinutesBetweenBeforePlayAdInterrupt { get; set; } = 30;

        public int MinutesBetweenFullScreenAd { get; set; } = 15;

        public int MinutesBetweenRewardedAd { get; set; } = 60;

        public string BannerAdUnitId { get; set; } = "";

        public string NativeAdUnitId { get; set; } = "";

        public string InterstitialAdUnitId { get; set; } = "";

        public string RewardedAdUnitId { get; set; } = "";

        public string IpCountry { get; set; } = "";

        public string StoreUrl { get; set; } = "https://play.google.com/store/apps/details?id=music.d";
    }
}
