/*
 * Builds and posts the media-style playback notification that is linked to the media session. The
 * constructor creates the channel on Android O and later and sets up one reusable builder with
 * four action slots: previous, play/pause, next and favorite. UpdateNotifications refills those
 * slots based on whether the item is a podcast, whether it is playing, its favorite or
 * subscription state, and the foreground state. It skips the update when nothing has changed and
 * loads cover art in the background. DoNotify either puts the service in the foreground through
 * MediaSessionManager or posts a plain notification. Changes to favorites and to podcast feeds
 * trigger a fresh update.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using AndroidX.Core.App;
using MediaStyle = AndroidX.Media.App.NotificationCompat.MediaStyle;
using Music.D;
using Plugin.MediaManager;
using Plugin.MediaManager.Abstractions;
using Plugin.MediaManager.Abstractions.Enums;
using Plugin.MediaManager.Abstractions.EventArguments;
using SupportV4 = Android.Support.V4;
using System;
using System.Linq;

namespace Music.D
{
    public class MediaNotificationManager : IMediaNotificationManager
    {
        /// <summary>
        /// These strings are the intent actions carried by the button pending intents and listed in
        /// AudioService's intent filter. AudioService.OnStartCommand forwards each one to
        /// MediaSessionActionHandler.
        /// </summary>
        public const string ActionPlay = "com.xamarin.action.PLAY";
        public const string ActionPause = "com.xamarin.action.PAUSE";
        public const string ActionNext = "com.xamarin.action.NEXT";
        public const string ActionPrevious = "com.xamarin.action.PREVIOUS";
        public const string ActionToggleFavorite = "com.xamarin.action.TOGGLEFAVORITE";
        public const string ActionStop = "com.xamarin.action.STOP";

        /// <summary>
        /// The same id is used for both the foreground notification and plain Notify calls, so each
        /// update replaces the one existing notification.
        /// </summary>
        private const int NotificationId = 1;
        private const string PlaybackNotificationChannelId = "PlaybackNotificationChannel";

        private readonly MediaSessionManager sessionManager;

        /// <summary>
        /// A single builder is reused for every update. Its MActions slots 0 to 3 are overwritten
        /// in place instead of being rebuilt.
        /// </summary>
        private readonly NotificationCompat.Builder builder;
        private readonly NotificationCompat.Action playAction;
        private readonly NotificationCompat.Action pauseAction;
        private readonly NotificationCompat.Action previousAction;
        private readonly NotificationCompat.Action nextAction;
        /// <summary>
        /// The backward and forward actions take the place of previous and next in slots 0 and 2
        /// when the item is a podcast.
        /// </summary>
        private readonly NotificationCompat.Action backward10Action;
        private readonly NotificationCompat.Action forward30Action;
        private readonly NotificationCompat.Action favoriteOnAction;
        private readonly NotificationCompat.Action favoriteOffAction;
        private readonly NotificationCompat.Action subscribeOnAction;
        private readonly NotificationCompat.Action subscribeOffAction;
        private readonly NotificationCompat.Action stopAction;

        /// <summary>
        /// Holds the last posted item and state. It is compared on each update to skip duplicate
        /// posts, and it is checked after cover loading to discard art that belongs to a previous
        /// item.
        /// </summary>
        private (NowPlayingSongItem item, bool isPlayingState, bool isFavorite) currentSongAndState;
        /// <summary>
        /// Holds the cover URI currently set as the large icon. It is cleared while a new cover is
        /// loading and after StopNotifications.
        /// </summary>
        private string loadedCoverArtUri;

        public MediaNotificationManager(MediaSessionManager sessionManager, SupportV4.Media.Session.MediaSessionCompat.Token sessionToken)
        {
            this.sessionManager = sessionManager;

            var applicationContext = App.Instance.AppContext;

            CreateChannelIfNeeded();

            var mediaStyle = new MediaStyle();
            mediaStyle.SetMediaSession(sessionToken);
            // Indexes refer to the action slots. Compact view therefore shows play/pause, next or
            // forward, and favorite or stop, and hides slot 0.
            mediaStyle.SetShowActionsInCompactView(1, 2, 3);

            builder = new NotificationCompat.Builder(applicationContext, PlaybackNotificationChannelId);
            builder.SetStyle(mediaStyle);
            builder.SetSmallIcon(Resource.Drawable.icon_status_bar_notification);
            builder.SetShowWhen(false);
            builder.SetOnlyAlertOnce(true);
            builder.SetVisibility(NotificationCompat.VisibilityPublic);
            builder.SetContentIntent(MainActivity.CreateLaunchNowPlayingPendingIntent());

            previousAction = CreateAction(Resource.Drawable.notification_previous, "Previous", ActionPrevious, applicationContext);
            backward10Action = CreateAction(Resource.Drawable.notification_backword, "Backword", ActionPrevious, applicationContext);
            // The order of the AddAction calls fixes the slot indexes used by UpdateNotifications.
            // Exactly four actions are added here; stopAction is only ever swapped into slot 3.
            builder.AddAction(previousAction);

            playAction = CreateAction(Resource.Drawable.notification_play, "Play", ActionPlay, applicationContext);
            pauseAction = CreateAction(Resource.Drawable.notification_pause, "Pause", ActionPause, applicationContext);
            builder.AddAction(pauseAction);

            nextAction = CreateAction(Resource.Drawable.notification_next, "Next", ActionNext, applicationContext);
            forward30Action = CreateAction(Resource.Drawable.notification_forward, "Forward", ActionNext, applicationContext);
            builder.AddAction(nextAction);

            favoriteOnAction = CreateAction(Resource.Drawable.notification_favourite_on, "FavoriteOn", ActionToggleFavorite, applicationContext);
            favoriteOffAction = CreateAction(Resource.Drawable.notification_favourite_off, "FavoriteOff", ActionToggleFavorite, applicationContext);
            subscribeOnAction = CreateAction(Resource.Drawable.icon_subscribe_filled, "SubscribeOn", ActionToggleFavorite, applicationContext);
            subscribeOffAction = CreateAction(Resource.Drawable.icon_subscribe, "SubscribeOff", ActionToggleFavorite, applicationContext);
            builder.AddAction(favoriteOffAction);

            stopAction = CreateAction(Resource.Drawable.notification_stop, "Stop", ActionStop, applicationContext);

            // Not awaited. The event handlers are attached only after the three data stores finish
            // loading.
            RegisterEventsAsync();
        }

        /// <summary>
        /// Clears the cached state so that the next UpdateNotifications rebuilds everything and
        /// reloads the cover, even for the same item. It then leaves the foreground and removes the
        /// notification.
        /// </summary>
        public async void StopNotifications()
        {
            currentSongAndState = (null, false, false);
            loadedCoverArtUri = string.Empty;

            await sessionManager.StopForeground_Wake_Wifi(true);
        }

        public async void UpdateNotifications(IMediaFile mediaFileNullable, MediaPlayerStatus status)
        {
            if (mediaFileNullable == null)
                return;

            // Awaiting this also waits for AudioService to finish binding.
            var forgroundServiceActive = await sessionManager.ServiceForegroundActive();

            // CODE: Wait for readiness. not to start with no media file situation
            if (status == MediaPlayerStatus.Stopped && !forgroundServiceActive)
                return;

            // Every media file passed in must be a NowPlayingSongItem, or this cast throws.
            var item = (NowPlayingSongItem)mediaFileNullable;
            // For podcasts, favorite means subscribed to the feed. For songs, it means membership
            // in the favorites collection.
            var isFavorite = item.IsPodcast
                ? PodcastData.Store.Instance.IsSubscribe(item.PodcastFeedUrl)
                : CollectionData.Store.Instance.IsInFavorites(item);
            // Loading counts as playing, so the pause button stays visible and DoNotify keeps the
            // service in the foreground while buffering.
            var isPlayingState = status == MediaPlayerStatus.Playing || status == MediaPlayerStatus.Loading;
            var latest = (item, isPlayingState, isFavorite);

            // Compares the item by reference. For example, a change from Playing to Loading on the
            // same item leaves all three values equal, so nothing is reposted.
            if (ReferenceEquals(currentSongAndState.item, latest.item) &&
                currentSongAndState.isPlayingState == latest.isPlayingState &&
                currentSongAndState.isFavorite == latest.isFavorite)
            {
                return;
            }

            currentSongAndState = latest;

            builder.SetContentTitle(item.Name);
            builder.SetContentText(item.ArtistAlbumOrUnknown);
            
            builder.MActions[0] = item.IsPodcast ? backward10Action : previousAction;
            builder.MActions[1] = isPlayingState ? pauseAction : playAction;
            builder.MActions[2] = item.IsPodcast ? forward30Action : nextAction;
            // For example, while in the foreground and paused, slot 3 shows stop. When playing, or
            // when not in the foreground, it shows the favorite or subscribe toggle.
            if (forgroundServiceActive && !isPlayingState)
                builder.MActions[3] = stopAction; // display stop button if not playing
            else
                builder.MActions[3] = item.IsPodcast
                    ? (isFavorite ? subscribeOnAction : subscribeOffAction)
                    : (isFavorite ? favoriteOnAction : favoriteOffAction);

            // The URI comparison ignores case. On a new cover, the old art is cleared so it never
            // appears with the new title. The notification is posted at once without art and
            // posted again when the bitmap arrives.
            if (!string.Equals(loadedCoverArtUri, item.CoverArtUri, StringComparison.OrdinalIgnoreCase))
            {
                loadedCoverArtUri = string.Empty;
                builder.SetLargeIcon(null);

                GetBitmapAndNotifyAsync(item);
            }

            DoNotify(item, isPlayingState);
        }

        /// <summary>
        /// Each button gets a PendingIntent that starts AudioService with the given action and
        /// request code 0. Buttons that share an intent action, such as previous and backward,
        /// resolve to the same PendingIntent.
        /// </summary>
        private static NotificationCompat.Action CreateAction(int icon, string title, string intentAction, Context applicationContext)
        {
            var intent = new Intent(applicationContext, typeof(AudioService));
            intent.SetAction(intentAction);
            var pendingIntent = PendingIntent.GetService(applicationContext, 0, intent, PendingIntentFlags.Immutable | PendingIntentFlags.UpdateCurrent);

            return new NotificationCompat.Action.Builder(
                icon,
                title,
                pendingIntent).Build();
        }

        private static void CreateChannelIfNeeded()
        {
            // Notification channels exist only from Android O, so older versions skip this step.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
            {
                var notificationManager = App.Instance.GetService<NotificationManager>(Context.NotificationService);

                // The channel is created only when it is missing, which leaves an existing
                // channel's settings unchanged. It uses low importance, no badge and public
                // lock-screen visibility.
                if (notificationManager.GetNotificationChannel(PlaybackNotificationChannelId) == null)
                {
                    var notificationchannel = new NotificationChannel(
                        PlaybackNotificationChannelId,
                        AppResource.String.notification_title_playback,
                        NotificationImportance.Low);

                    notificationchannel.SetShowBadge(false);

                    notificationchannel.LockscreenVisibility = NotificationVisibility.Public;

                    notificationManager.CreateNotificationChannel(notificationchannel);
                }
            }
        }

        /// <summary>
        /// If another item became current while the bitmap was loading, or the load returned null,
        /// the result is dropped. A null result leaves loadedCoverArtUri unset, so a later update
        /// for this item tries again.
        /// </summary>
        private async void GetBitmapAndNotifyAsync(NowPlayingSongItem item)
        {
            var bitmap = await ImageHelper.CreateAvartarBitmap(item.CoverArtUri);

            // CODE: If it's not loaded image for current item.
            if (bitmap != null && ReferenceEquals(item, currentSongAndState.item))
            {
                try
                {
                    builder.SetLargeIcon(bitmap);
                }
                catch (Exception ex)
                {
                    Logger.LogException_Event(ex, (nameof(MediaNotificationManager), "GetBitmapAndNotifyAsync: " + ex.Message));
                }

                // The URI is recorded even when SetLargeIcon threw, so later updates for this URI
                // do not reload it.
                loadedCoverArtUri = item.CoverArtUri;

                // Posts using the play state cached at this moment, not the state at the time
                // loading began.
                DoNotify(item, currentSongAndState.isPlayingState);
            }
        }

        /// <summary>
        /// When playing, the notification is posted through the foreground service, which also
        /// takes the locks. Otherwise it is posted with a plain Notify under the same id, and the
        /// service's foreground state is left as it is.
        /// </summary>
        private async void DoNotify(NowPlayingSongItem item, bool isPlayingState)
        {
            try
            {
                var notification = builder.Build();

                if (isPlayingState)
                {
                    // CODE: We must acquire wake and wifi to access youtube video's source uri.
                    var acquireScreenDim = item.IsYouTube || NowPlayingData.Store.Instance.PlayQueue.Any(k => ((NowPlayingSongItem)k).IsYouTube);

                    await sessionManager.StartForeground_Wake_Wifi(NotificationId, notification, acquireScreenDim);
                }
                else
                {
                    var notificationManager = App.Instance.GetService<NotificationManager>(Context.NotificationService);

                    notificationManager.Notify(NotificationId, notification);
                }
            }
            catch (Exception ex)
            {
                Logger.LogException_Event(ex, (nameof(MediaNotificationManager), "DoNotify: " + ex.Message));
            }
        }

        /// <summary>
        /// Each event re-runs UpdateNotifications with the current track and player status. Because
        /// of the duplicate check, only a change in the favorite or subscription state causes a
        /// repost.
        /// </summary>
        private async void RegisterEventsAsync()
        {
            var nowPlayingData = await NowPlayingData.Store.GetInstanceAsync();
            var collectionData = await CollectionData.Store.GetInstanceAsync();
            var podcastData = await PodcastData.Store.GetInstanceAsync();

            collectionData.FavoritesPlaylistItem.Songs.CollectionChanged += (s, e) =>
            {
                UpdateNotifications(nowPlayingData.CurrentTrack, CrossMediaManager.Current.Status);
            };

            podcastData.FeedAddedOrDeleted += (s, e) =>
            {
                UpdateNotifications(nowPlayingData.CurrentTrack, CrossMediaManager.Current.Status);
            };
        }
    }
}
