/*
 * Declares the shared enums and interfaces used by playback, charts, feeds, ads, list views and
 * the YouTube player bridge. These are declarations only and contain no behavior. The types are
 * split across the Music and AndroidYouTubePlayer namespaces, and the YouTube interfaces there and
 * in Music refer to each other.
 */
using Android.Graphics;
using System;
using System.Collections.Generic;
using System.Text.Json;

namespace Music
{
    public enum PlayType
    {
        None,
        Play,
        ShufflePlay
    }

    public enum ChartSongItemActionType
    {
        ContextMenuEnabled
        , Click
    }

    public enum DeleteIfStorageProviderOption
    {
        DoNotDelete,    // CODE: We can't delete FileProvider at all. So use this after deleting file.
        FromUser,
        Programatically,
    }

    /// <summary>
    /// A flags enum, so the values combine bitwise. For example, Title | Duration is 9, and All is
    /// 1+2+4+8+16 = 31.
    /// </summary>
    [Flags]
    public enum MetadataType
    {
        None = 0,
        Title = 1,
        Artist = 2,
        Album = 4,
        Duration = 8,
        CoverArtUri = 16,
        All = Title | Artist | Album | Duration | CoverArtUri
    }

    public enum AdState
    {
        Unknown,
        Loaded,
        GenericError,   // Invalid View Hierarchy, ActivityGone etc. You can retry.
        NoConnectivity,
        NoFill,
        NoLoadTimeout,
    }

    /// <summary>
    /// Each value is a separate bit, so several results can be reported together. None is zero.
    /// </summary>
    [Flags]
    public enum AdResult
    {
        None = 0,
        NothingShown = 1,
        SomethingShown = 2,
        MoreThanTimeLimitButNotLoaded = 4, // CODE: Menas oldAd is too old but it's not loaded yet.
        AdShownOrSubscribed = 8
    }

    /// <summary>
    /// Has three states, which lets callers tell a plain denial apart from NeverAsk.
    /// </summary>
    public enum PermissionState
    {
        NeverAsk,
        Granted,
        Denied,
    }

    public enum GetSyncDataResult
    {
        SyncError,
        ServerNotChanged,
        ServerChanged,
        BlobNotFound,
    }

    public enum ConnectivityState
    {
        Unknown,
        Online,
        Offline
    }

    public enum FeedType
    {
        Podcast,
        CloudPlaylist,
        YouTubePlaylist,
        SoundCloudPlaylist,
    }

    /// <summary>
    /// Both methods work from the same uriRetrieverKey. The play URI comes back inside an
    /// OperationResult instead of being returned bare.
    /// </summary>
    public interface IPlayableProvider
    {
        string GetSongUniqueId(string uriRetrieverKey);
        System.Threading.Tasks.Task<OperationResult<string>> GetPlayUri(string uriRetrieverKey, bool fromUser, bool download);
    }

    public enum PlaylistItemActionType
    {
        ContextMenuEnabled,

        Click,

        PlayClick,
        ShufflePlay,

        ToggleSubscribe,

        AddSongs,

        ToggleOffline,

        Delete,
        Rename,

        Refresh,

        Share,
    }

    public interface IChartItem
    {
        string ChartId { get; }
        string ChartName { get; }
        string ChartCategory { get; }

        int Count { get; }

        long LastUpdateTimeUtcTicks { get; }

        string GetChartName();

        IChartItem Clone();

        /// <summary>
        /// Returns charts asynchronously as a collection of IChartItem.
        /// </summary>
        System.Threading.Tasks.Task<ICollection<IChartItem>> GetCharts();
    }

    public interface IYouTubePlayerListener
    {
        /// <summary>
        /// Each state change arrives together with an IPlayerBridge, through which the listener
        /// reads the player's times.
        /// </summary>
        void OnStateChange(YouTubePlayerConstants.PlayerState state, IPlayerBridge bridge);

        void OnError(YouTubePlayerConstants.PlayerError error);
    }
}

namespace AndroidYouTubePlayer
{
    /// <summary>
    /// Exposes the bridge's load attempt count and its listener collection, along with the
    /// readiness callback.
    /// </summary>
    public interface IYouTubePlayerBridgeCallbacks
    {
        int LoadAttemptCount { get; }

        ICollection<Music.IYouTubePlayerListener> Listeners { get; }

        void OnPlayerReady();
    }

    public interface IYouTubePlayer
    {
        string GetPlayerOriginUrl();

        void LoadVideo(string videoId);

        void Play();
        void Pause();
        /// <summary>
        /// Takes whole seconds, while MediaSessionManager works in milliseconds and TimeSpans.
        /// </summary>
        void SeekTo(int seconds);

        /// <summary>
        /// Adding and removing listeners each report their outcome as a bool.
        /// </summary>
        bool AddListener(Music.IYouTubePlayerListener listener);
        bool RemoveListener(Music.IYouTubePlayerListener listener);
    }

    public interface IYouTubePlayerInitListener
    {
        void OnReady(IYouTubePlayer youTubePlayer);
    }
}

namespace Music
{
    /// <summary>
    /// All times here are whole seconds as int.
    /// </summary>
    public interface IPlayerBridge
    {
        int DurationSeconds { get; }

        int PositionSeconds { get; }
        int BufferedSeconds { get; }
    }

    public interface IViewResettable
    {
        bool ViewResetting { get; }
    }

    public interface IFeedable
    {
        /// <summary>
        /// Each feed reports its FeedType and its URL.
        /// </summary>
        FeedType FeedType { get; }
        string FeedUrl { get; }

        ISubscribableItem AddToCollection_NoSaveNoSync(bool? subscribe);
    }

    /// <summary>
    /// Combines the feed members with the recently-played fields, so one object serves both.
    /// </summary>
    public interface ISubscribableItem : IFeedable, IRecentlyPlayedItem
    {
        // CODE: Custom things
        System.Threading.Tasks.TaskCompletionSource<object> Loading { get; set; }
        long LastReloadUtcTicks { get; set; }

        bool Subscribed { get; set; }

        // CODE: Derived things
        string CacheFileName { get; }

        bool IsSongCollectionEmpty { get; }

        TimeSpan DurationBetweenShortUpdate { get; }

        TimeSpan DurationBetweenLongUpdate { get; }

        System.Threading.Tasks.Task ReloadFeed(ReloadOption reloadOption);

        System.Threading.Tasks.Task SaveData();

        /// <summary>
        /// Returns a nullable bool, so callers must handle three outcomes.
        /// </summary>
        System.Threading.Tasks.Task<bool?> ReloadFromBytes_NotSave(byte[] xml, bool cacheXmlToFile, bool populateSongs);

        /// <summary>
        /// Takes an if-modified-since timestamp along with the URL and returns the body bytes
        /// inside an OperationResult.
        /// </summary>
        System.Threading.Tasks.Task<OperationResult<byte[]>> HttpGetToBytes(string url, DateTimeOffset ifModifiedSince);

        System.Threading.Tasks.Task<OperationResult<bool>> ReloadFromSource_CacheFile_NotSave(bool populateSongs);

        void ToggleSubscribe_SaveSync(bool undo);
    }

    public interface IRecentlyPlayedItem
    {
        long LastPlayedTimeUtcTicks { get; set; }
        bool IsRecentlyPlayed { get; set; }
        string Name { get; set; }
    }

    public interface IActionMode
    {
        void Finish();
        void ClearMenu();
        /// <summary>
        /// A generic method that receives the item along with its ItemActionBase and reports its
        /// outcome as a bool.
        /// </summary>
        bool CreateMenu<T>(object item, ItemActionBase<T> itemAction);
        void SetTitle(string value);
    }

    /// <summary>
    /// The position-based notifications carry the old and new items alongside the indexes. A move
    /// reports both positions.
    /// </summary>
    public interface IItemChangedHandler
    {
        void NotifyItemInsertedInternal(int position, object newItem);
        void NotifyItemRemovedInternal(int position, object oldItem);
        void NotifyItemChangedInternal(int position, object newItem, object oldItem);
        void NotifyItemMovedInternal(int oldPosition, int newPosition);
        void NotifyDataSetChangedInternal();
        void NotifyItemPropertyChangedInternal(int position, object item, string propertyName);
    }

    /// <summary>
    /// Pairs a settable long ordering key with a callback that receives the new position and the
    /// full list after a move.
    /// </summary>
    public interface IOrderingAware<T>
    {
        long OrderingKey { get; set; }

        void OnItemMoved(int newPosition, IList<T> items);
    }

    public interface IBackdropItem
    {
        string GetImageUrl();

        /// <summary>
        /// Lets each item decide whether it is shown centered over a blurred background.
        /// </summary>
        bool ShouldShowCenterWithBlurBackground();

        void OnClick();
    }
}
