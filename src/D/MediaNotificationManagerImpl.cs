/*
 * Builds and keeps current the media-style playback notification for AudioService, and holds wake
 * and Wi-Fi locks while playback runs. The constructor creates the channel, one reusable builder
 * with four action slots, and a fixed set of prebuilt actions. UpdateNotifications then swaps
 * those slots by podcast or song, play state and favorite or subscription status. While playing,
 * it promotes the service to foreground and takes locks; otherwise it only reposts the
 * notification. The (id, playing, favorite) tuple and the last cover URI suppress redundant
 * rebuilds; StopNotifications resets both and tears down the foreground state.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Media;
using Android.Net;
using Android.Net.Wifi;
using Android.OS;
using Android.Support.V4.App;
using Android.Support.V4.Media;
using Android.Support.V4.Media.Session;
using Plugin.MediaManager;
using Plugin.MediaManager.Abstractions;
using Plugin.MediaManager.Abstractions.Enums;
using System.Linq;
using System.Threading.Tasks;

namespace Music.D
{
    public class MediaNotificationManagerImpl : IMediaNotificationManager
    {
        public MediaNotificationManagerImpl(MediaSessionCompat.Token sessionToken)
        {
            // The application context is used for the builder and for every PendingIntent, so none
            // of them depend on an activity's lifetime.
            var context = App.Instance.AppContext;
            var mediaStyle = new Android.Support.V4.Media.App.NotificationCompat.MediaStyle();
            // Runs before the builder is created, so the channel that the builder names exists on
            // API 26 and later.
            CreateChannelIfNeeded();
            mediaStyle.SetMediaSession(sessionToken);
            // Indices refer to the four actions added below: play/pause, next/forward and the
            // favorite-or-stop slot appear in compact view, while previous (index 0) shows only
            // when expanded.
            mediaStyle.SetShowActionsInCompactView(1, 2, 3);

            // This single builder is reused and mutated on every update; UpdateNotifications
            // overwrites MActions[0..3], which exist only because exactly four AddAction calls
            // follow.
            builder = new NotificationCompat.Builder(context, PlaybackNotificationChannelId);
            builder.SetStyle(mediaStyle);
            builder.SetSmallIcon(Resource.Drawable.ic_notification_elbetec);     // non transparent icon or centered icon will be used instead
            builder.SetShowWhen(false);
            builder.SetOnlyAlertOnce(true);
            builder.SetVisibility((int) NotificationVisibility.Public);      // on lock screen
            // Tapping the notification body opens the now-playing screen.
            builder.SetContentIntent(MainActivity.CreateLaunchNowPlayingPendingIntent(context));

            // The rewind action sends the same PREVIOUS intent to AudioService as the
            // previous-track action; only its icon and label differ.
            previousAction = CreateAction(Resource.Drawable.ic_action_skip_previous, "Previous", "com.xamarin.action.PREVIOUS", context);
            backward10Action = CreateAction(Resource.Drawable.ic_action_replay_10, "Backword", "com.xamarin.action.PREVIOUS", context);
            builder.AddAction(previousAction);

            // Slot 1 starts as pause; play is kept ready for swapping in when playback is not
            // running.
            playAction = CreateAction(Resource.Drawable.ic_action_play, "Play", "com.xamarin.action.PLAY", context);
            pauseAction = CreateAction(Resource.Drawable.ic_action_pause, "Pause", "com.xamarin.action.PAUSE", context);
            builder.AddAction(pauseAction);

            nextAction = CreateAction(Resource.Drawable.ic_action_skip_next, "Next", "com.xamarin.action.NEXT", context);
            // Like the rewind action, forward reuses the NEXT intent action and differs only in
            // icon and label.
            forward30Action = CreateAction(Resource.Drawable.ic_action_forward_30, "Forward", "com.xamarin.action.NEXT", context);
            builder.AddAction(nextAction);

            // All four favorite and subscribe actions send TOGGLEFAVORITE; slot 3 starts as
            // favorite-off and is replaced on each update.
            favoriteOnAction = CreateAction(Resource.Drawable.ic_action_favorite_on, "FavoriteOn", "com.xamarin.action.TOGGLEFAVORITE", context);
            favoriteOffAction = CreateAction(Resource.Drawable.ic_action_favorite_off, "FavoriteOff", "com.xamarin.action.TOGGLEFAVORITE", context);
            subscribeOnAction = CreateAction(Resource.Drawable.ic_action_subscribe_on, "SubscribeOn", "com.xamarin.action.TOGGLEFAVORITE", context);
            subscribeOffAction = CreateAction(Resource.Drawable.ic_action_subscribe_off, "SubscribeOff", "com.xamarin.action.TOGGLEFAVORITE", context);
            builder.AddAction(favoriteOffAction);

            // Never added to the builder here; it is only swapped into slot 3 when playback is
            // paused while the service is in foreground.
            stopAction = CreateAction(Resource.Drawable.ic_action_close, "Stop", "com.xamarin.action.STOP", context);

            // Fire-and-forget async call: the constructor returns before the favorite and
            // subscription handlers are attached.
            RegisterEventsAsync();
        }

        #region IMediaNotificationManager

        /// <summary>
        /// Resetting the tuple ensures the next UpdateNotifications is not skipped as a duplicate,
        /// and clearing the URI forces the cover art to reload.
        /// </summary>
        public async void StopNotifications()
        {
            // Clear tracking
            currentSongUniqueIdAndState = (string.Empty, false, false);
            loadedCoverArtUri = string.Empty;

            // Stop notification and service
            await StopForegroundWakeWifi(removeNotification: true);
        }

        /// <summary>
        /// Update Notifaction and notifier or stop foreground notification
        /// </summary>
        /// <param name="mediaFileNullable">Media file</param>
        /// <param name="status">Playback status</param>
        public async void UpdateNotifications(IMediaFile mediaFileNullable, MediaPlayerStatus status)
        {
            // With no current track there is nothing to show, so the notification is left as it
            // is.
            if (mediaFileNullable == null)
                return;

            // A Stopped status is ignored unless the service is in foreground. In that case the
            // update goes on, posts a non-playing notification and shows the stop button in slot
            // 3.
            if (status == MediaPlayerStatus.Stopped)
                if (serviceForegroundActive == false)
                    return;

            // For the playing song
            var item = (NowPlayingSongItem)mediaFileNullable;

            // Player state
            var isInFavorite = item.IsPodcast ? PodcastData.Store.Instance.IsSubscribe(item.PodcastFeedUrl) : CollectionData.Store.Instance.IsInFavorites(item);
            // Counting Loading as playing keeps the pause button, foreground start and locks in
            // place while a track buffers.
            var isPlayingState = (status == MediaPlayerStatus.Playing) || (status == MediaPlayerStatus.Loading);  // Loading counts as playing

            // Check if notification update is requred
            var newState = (item.UniqueId, isPlayingState, isInFavorite);
            // Tuple equality compares all three parts. For example, the same song moving from
            // Playing to Loading yields an unchanged (id, true, favorite), so nothing is rebuilt;
            // toggling the favorite yields a new tuple and forces a rebuild.
            if (currentSongUniqueIdAndState == newState)
                return;

            // Play state changed, continue
            currentSongUniqueIdAndState = newState;

            // Update image if new uri
            if (string.Equals(loadedCoverArtUri, item.CoverArtUri, System.StringComparison.OrdinalIgnoreCase) == false)
            {
                // Avartar bitmap (256, 256)
                var bitmap = await ImageHelper.CreateAvartarBitmap(item.CoverArtUri);

                // Another tread change it?
                if (currentSongUniqueIdAndState != newState)
                    return;

                // This point is reached only if no other update replaced the state while the
                // bitmap loaded. A failing SetLargeIcon is logged and does not stop the text and
                // action updates.
                try
                {
                    builder.SetLargeIcon(bitmap);
                }
                catch (System.Exception ex)
                {
                    Logger.LogException(ex);
                }

                // The URI is recorded even when SetLargeIcon threw, so the same cover is not
                // retried until the URI changes or StopNotifications clears it.
                loadedCoverArtUri = item.CoverArtUri;
            }

            // Textual info
            builder.SetContentTitle(item.Name);                     // Title
            // The artist, album or unknown subtitle comes from the item's ArtistAlbumOrUnknown
            // property.
            builder.SetContentText(item.ArtistAlbumOrUnknown);      // Subtitle

            // Previous / Rewind & Play/Pause & Next / Forward
            builder.MActions[0] = item.IsPodcast ? backward10Action : previousAction;
            // Slot 1 shows the action that changes the current state: pause while playing or
            // loading, play otherwise.
            builder.MActions[1] = isPlayingState ? pauseAction : playAction;
            builder.MActions[2] = item.IsPodcast ? forward30Action : nextAction;

            // serviceForegroundActive stays true after a pause, because only
            // StopForegroundWakeWifi clears it. Once paused after playing, slot 3 therefore shows
            // stop until the service leaves foreground; when not in foreground it shows the
            // favorite or subscribe toggle.
            if (serviceForegroundActive && !isPlayingState)      // Display close button when paused while in foreground
                builder.MActions[3] = stopAction;
            else
                builder.MActions[3] = item.IsPodcast
                ? (isInFavorite ? subscribeOnAction : subscribeOffAction)
                : (isInFavorite ? favoriteOnAction : favoriteOffAction);

            // The tuple was already updated above, so if building or posting throws here, the same
            // state will not be retried by a later identical call.
            try
            {
                // Build the notification
                var notification = builder.Build();

                // Start foreground service or trigger an update
                if (isPlayingState)
                {
                    // Keep alive if youTube song is in the queue even if not played
                    var acquireScreenDim = item.IsYouTube || NowPlayingData.Store.Instance.PlayQueue.Any(k => ((NowPlayingSongItem)k).IsYouTube);

                    // The partial wake lock and Wi-Fi lock always, plus the dim lock when YouTube
                    // is involved.
                    ToggleWakeAndWifi(true, acquireScreenDim, true);
                    // Reached on every playing-state update that passes the duplicate check.
                    // Repeated StartForeground calls reuse the same NotificationId, and the lock
                    // helpers skip locks already held, so repeats do not stack.
                    var service = await AudioService.GetInstance();
                    service.StartForeground(NotificationId, notification);
                    // This flag gates the Stopped early return and the stop button in slot 3.
                    serviceForegroundActive = true;
                }
                else
                    App.Instance.GetService<NotificationManager>(Context.NotificationService).Notify(NotificationId, notification);
            }
            catch (System.Exception ex)
            {
                Logger.LogException(ex);
            }
        }
        #endregion

        #region Notification Helper Methods

        /// <summary>
        /// The only place that releases locks and clears the foreground flag; a paused
        /// UpdateNotifications keeps them held. removeNotification is passed to StopForeground to
        /// choose whether the notification stays visible.
        /// </summary>
        public async Task StopForegroundWakeWifi(bool removeNotification)
        {
            // Passing all false releases the partial wake lock, the dim wake lock and the Wi-Fi
            // lock.
            ToggleWakeAndWifi(false, false, false);

            // Stop foreground service
            var service = await AudioService.GetInstance();
            service.StopForeground(removeNotification);
            serviceForegroundActive = false;
        }

        /// <summary>
        /// Each action is a PendingIntent that starts AudioService with the given intent action.
        /// Request code 0 and the same component mean that actions sharing an action string, such
        /// as PREVIOUS, resolve to the same PendingIntent.
        /// </summary>
        static NotificationCompat.Action CreateAction(int icon, string title, string intentAction, Context applicationContext)
        {
            var intent = new Intent(applicationContext, typeof(AudioService));
            intent.SetAction(intentAction);
            var pendingIntent = PendingIntent.GetService(applicationContext, 0, intent, PendingIntentFlags.UpdateCurrent);
            return new NotificationCompat.Action.Builder(icon, title, pendingIntent).Build();
        }

        /// <summary>
        /// Notification channels exist only from Android O, so older versions skip this step. An
        /// existing channel is reused as it stands, and low importance keeps playback updates
        /// silent.
        /// </summary>
        void CreateChannelIfNeeded()
        {
            if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
            {
                var notificationManager = App.Instance.GetService<NotificationManager>(Context.NotificationService);
                if (notificationManager.GetNotificationChannel(PlaybackNotificationChannelId) == null)
                {
                    var channel = new NotificationChannel(PlaybackNotificationChannelId, AppResource.String.notification_title_playback, NotificationImportance.Low);
                    channel.SetShowBadge(false);
                    channel.LockscreenVisibility = NotificationVisibility.Public;
                    notificationManager.CreateNotificationChannel(channel);
                }
            }
        }

        /// <summary>
        /// Store instances are awaited first. Each handler then re-runs UpdateNotifications with
        /// the current track and status, and the duplicate check ensures only a changed favorite or
        /// subscription state triggers a rebuild.
        /// </summary>
        async void RegisterEventsAsync()
        {
            // Update notification when subscriptions or favorites change
            var nowPlaying = await NowPlayingData.Store.GetInstanceAsync();
            {
                var collection = await CollectionData.Store.GetInstanceAsync();
                collection.FavoritesPlaylistItem.Songs.CollectionChanged += (s, e) => UpdateNotifications(nowPlaying.CurrentTrack, CrossMediaManager.Current.Status);

                var podcast = await PodcastData.Store.GetInstanceAsync();
                podcast.FeedAddedOrDeleted += (s, e) => UpdateNotifications(nowPlaying.CurrentTrack, CrossMediaManager.Current.Status);
            }
        }

        /// <summary>
        /// Each flag independently acquires or releases its lock. For example, (true, false, true)
        /// keeps the partial and Wi-Fi locks but releases a dim lock taken for an earlier YouTube
        /// queue.
        /// </summary>
        void ToggleWakeAndWifi(bool partial, bool screenDim, bool wifi)
        {
            if (partial)
                AcquireWakeLock(ref partialWakeLock, WakeLockFlags.Partial);
            else
                ReleaseWakeLock(ref partialWakeLock);

            if (screenDim)
                AcquireWakeLock(ref screenDimWakeLock, WakeLockFlags.ScreenDim);
            else
                ReleaseWakeLock(ref screenDimWakeLock);

            if (wifi)
                AcquireWifiLock();
            else
                ReleaseWifiLock();
        }

        /// <summary>
        /// ref lets a newly created lock be stored back into the caller's field. The lock is
        /// created once and reused, so flags matter only on first creation. Acquire has no timeout;
        /// the lock is held until released, and runtime errors are logged rather than thrown.
        /// </summary>
        void AcquireWakeLock(ref PowerManager.WakeLock wakeLock, WakeLockFlags flags)
        {
            try
            {
                // Android wake locks are reference-counted by default, so acquiring an already
                // held lock would need a matching extra release; skipping held locks keeps one
                // acquire per release.
                if (wakeLock == null || !wakeLock.IsHeld)
                {
                    if (wakeLock == null)
                    {
                        var powerManager = App.Instance.GetService<PowerManager>(Context.PowerService);
                        wakeLock = powerManager.NewWakeLock(flags, nameof(MediaNotificationManagerImpl));
                    }

                    wakeLock.Acquire();
                }
            }
            catch (Java.Lang.RuntimeException ex)
            {
                Logger.LogException(ex);
            }
        }

        /// <summary>
        /// Releases only a held lock, and leaves the object in the field so a later acquire reuses
        /// it.
        /// </summary>
        static void ReleaseWakeLock(ref PowerManager.WakeLock wakeLock)
        {
            // Release wakelock
            try
            {
                if (wakeLock?.IsHeld ?? false)
                    wakeLock.Release();
            }
            catch (Java.Lang.RuntimeException ex)
            {
                Logger.LogException(ex);
            }
        }

        /// <summary>
        /// Follows the same lazy-create, acquire-if-not-held pattern as AcquireWakeLock, using a
        /// full Wi-Fi lock tagged with the class name.
        /// </summary>
        void AcquireWifiLock()
        {
            try
            {

                // Wi-Fi locks are also reference-counted by default, so a held lock is not
                // acquired again.
                if (wifiLock == null || !wifiLock.IsHeld)
                {
                    if (wifiLock == null)
                    {
                        var wifiManager = App.Instance.GetService<WifiManager>(Context.WifiService);
                        wifiLock = wifiManager.CreateWifiLock(WifiMode.Full, nameof(MediaNotificationManagerImpl));
                    }

                    wifiLock.Acquire();
                }
            }
            catch (Java.Lang.RuntimeException ex)
            {
                Logger.LogException(ex);
            }
        }

        /// <summary>
        /// Releases only a held Wi-Fi lock and keeps the instance for reuse.
        /// </summary>
        void ReleaseWifiLock()
        {
            // Release wifi lock
            try
            {
                if (wifiLock?.IsHeld ?? false)
                    wifiLock.Release();
            }
            catch (Java.Lang.RuntimeException ex)
            {
                Logger.LogException(ex);
            }
        }
        #endregion

        #region Fields
        /// <summary>
        /// StartForeground and Notify both use this id, so paused and playing states replace the
        /// same notification instead of adding a second one.
        /// </summary>
        const int NotificationId = 1;
        /// <summary>
        /// Must match between CreateChannelIfNeeded and the builder, or the notification would
        /// target a channel that was never created.
        /// </summary>
        const string PlaybackNotificationChannelId = "PlaybackNotificationChannel";

        // Playback notifications
        readonly NotificationCompat.Builder builder;
        /// <summary>
        /// The prebuilt actions below are swapped into builder.MActions slots 0 to 3 rather than
        /// recreated on each update.
        /// </summary>
        readonly NotificationCompat.Action playAction;
        readonly NotificationCompat.Action pauseAction;
        readonly NotificationCompat.Action previousAction;
        readonly NotificationCompat.Action nextAction;
        readonly NotificationCompat.Action backward10Action;
        readonly NotificationCompat.Action forward30Action;
        readonly NotificationCompat.Action favoriteOnAction;    // Podcast uses subscribe
        readonly NotificationCompat.Action favoriteOffAction;   // Podcast uses subscribe
        readonly NotificationCompat.Action subscribeOnAction;
        readonly NotificationCompat.Action subscribeOffAction;
        readonly NotificationCompat.Action stopAction;          // Display close action only when paused in foreground

        // Wakelock, Foreground, Wifi
        PowerManager.WakeLock partialWakeLock;
        /// <summary>
        /// Taken only when the current track or any queued track is YouTube.
        /// </summary>
        PowerManager.WakeLock screenDimWakeLock;
        WifiManager.WifiLock wifiLock;

        // Check status
        (string uniqueSongId, bool isPlayingState, bool isInFavorite) currentSongUniqueIdAndState;

        // Image
        string loadedCoverArtUri;

        /// <summary>
        /// True from a successful StartForeground until StopForegroundWakeWifi; pausing alone does
        /// not clear it.
        /// </summary>
        bool serviceForegroundActive;
        #endregion
    }
}
