/*
 * Owns the media session, its controller and the binding to AudioService. EnsureMediaSessionActive
 * lazily creates the session, the notification manager and the controller, activates the session
 * and returns the task for the bound service. Each Update method calls it first without awaiting.
 * The Update methods push metadata and playback state into the session. Status, position and
 * buffered time are read back from the controller, so they reflect what was last set. Changes
 * raise StatusChanged or PlayingChanged, while the foreground and lock calls wait for the binding
 * and then forward to AudioService.
 */
using Android.App;
using Android.Graphics;
using Android.Support.V4.Media;
using Android.Support.V4.Media.Session;
using Music.D;
using Plugin.MediaManager.Abstractions;
using Plugin.MediaManager.Abstractions.Enums;
using Plugin.MediaManager.Abstractions.EventArguments;
using System;
using System.Threading.Tasks;

namespace Music.D
{
    public class MediaSessionManager
    {
        private readonly MediaMetadataCompat.Builder metadataBuilder = new MediaMetadataCompat.Builder();
        /// <summary>
        /// Both builders are reused across calls. For example, a duration stored by UpdateDuration
        /// is kept when UpdateMetadata later rebuilds the metadata, and state updates keep the last
        /// buffered position.
        /// </summary>
        private readonly PlaybackStateCompat.Builder playbackStateBuilder = new PlaybackStateCompat.Builder()
            .SetActions(
                PlaybackStateCompat.ActionPlay | PlaybackStateCompat.ActionPause | PlaybackStateCompat.ActionStop |
                PlaybackStateCompat.ActionPlayPause |
                PlaybackStateCompat.ActionSkipToPrevious | PlaybackStateCompat.ActionSkipToNext |
                PlaybackStateCompat.ActionSeekTo);

        /// <summary>
        /// These fields stay null until the first EnsureMediaSessionActive, or until the first use
        /// of AudioServiceGetter for the getter.
        /// </summary>
        private MediaSessionCompat mediaSession;
        private MediaControllerCompat mediaController;
        private IServiceGetter audioServiceGetter;

        public IMediaNotificationManager NotificationManager { get; private set; }

        /// <summary>
        /// Reports Stopped while the controller or its playback state is null.
        /// </summary>
        public MediaPlayerStatus MediaPlayerState => GetStatusByCompatValue(mediaController?.PlaybackState?.State ?? PlaybackStateCompat.StateStopped);

        /// <summary>
        /// Kept locally rather than read from the session, and 0 until the first UpdateDuration.
        /// </summary>
        public long DurationMsec { get; private set; }
        /// <summary>
        /// Returns the position as last set through SetPlaybackState. It is not advanced between
        /// updates.
        /// </summary>
        public long PositionMsec => mediaController?.PlaybackState?.Position ?? 0;
        private long BufferedMsec => mediaController?.PlaybackState?.BufferedPosition ?? 0;

        private IServiceGetter AudioServiceGetter
        {
            get
            {
                // Binds on first access. Every later access reuses the same connection, so the
                // service is bound once per manager.
                return audioServiceGetter ?? (audioServiceGetter = AudioService.BindService());
            }
        }

        public event EventHandler<MediaPlayerStatus> StatusChanged;
        public event EventHandler<PlayingEventArgs> PlayingChanged;

        public Task EnsureMediaSessionActive()
        {
            // The creation runs synchronously before the method returns. Because of that, the
            // Update methods can use mediaSession immediately after calling this without awaiting
            // it.
            if (mediaSession == null)
            {
                var applicationContext = App.Instance.AppContext;

                mediaSession = new MediaSessionCompat(applicationContext, nameof(MediaSessionManager));
                mediaSession.SetCallback(MediaSessionActionHandler.Instance);
                mediaSession.SetFlags(MediaSessionCompat.FlagHandlesMediaButtons | MediaSessionCompat.FlagHandlesTransportControls);

                // The notification manager is built from the session token. Its constructor also
                // creates the notification channel and starts the event registration.
                NotificationManager = new MediaNotificationManager(this, mediaSession.SessionToken);

                mediaController = new MediaControllerCompat(applicationContext, mediaSession.SessionToken);
            }

            mediaSession.Active = true;

            // The Update methods discard this task through FireAndForget. Only the foreground and
            // lock methods actually wait for the service.
            return AudioServiceGetter.GetService();
        }

        public async Task<bool> ServiceForegroundActive()
        {
            var audioService = await AudioServiceGetter.GetService();

            return audioService.ServiceForegroundActive;
        }

        public async Task StartForeground_Wake_Wifi(int id, Notification notification, bool acquireScreenDim)
        {
            var audioService = await AudioServiceGetter.GetService();

            audioService.StartForeground_Wake_Wifi(id, notification, acquireScreenDim);
        }

        public async Task StopForeground_Wake_Wifi(bool removeNotification)
        {
            var audioService = await AudioServiceGetter.GetService();

            audioService.StopForeground_Wake_Wifi(removeNotification);
        }

        public void UpdateMetadata(SongItem song, Bitmap bitmap)
        {
            CommonUtilities.FireAndForget(EnsureMediaSessionActive());

            try
            {
                metadataBuilder
                    .PutString(MediaMetadataCompat.MetadataKeyTitle, song.Name)
                    .PutString(MediaMetadataCompat.MetadataKeyArtist, song.ArtistOrUnknown)
                    .PutString(MediaMetadataCompat.MetadataKeyAlbum, song.AlbumOrUnknown)
                    .PutBitmap(MediaMetadataCompat.MetadataKeyAlbumArt, bitmap);

                mediaSession.SetMetadata(metadataBuilder.Build());
            }
            catch (Exception ex)
            {
                Logger.LogException_Event(ex, (nameof(MediaSessionManager), "UpdateMetadata: " + ex.Message));
            }
        }

        public void UpdateDuration(TimeSpan duration)
        {
            CommonUtilities.FireAndForget(EnsureMediaSessionActive());

            // The value is truncated to whole milliseconds. For example, 215.5 s becomes 215500
            // and 0.9 ms becomes 0.
            long durationMsec = (long)duration.TotalMilliseconds;

            // Unchanged durations are skipped. DurationMsec is stored only after SetMetadata
            // succeeds, so a failed update is retried on the next call.
            if (DurationMsec != durationMsec)
            {
                try
                {
                    metadataBuilder.PutLong(MediaMetadataCompat.MetadataKeyDuration, durationMsec);
                    mediaSession.SetMetadata(metadataBuilder.Build());

                    DurationMsec = durationMsec;
                    NotifyPlayingChanged();
                }
                catch (Exception ex)
                {
                    Logger.LogException_Event(ex, (nameof(MediaSessionManager), "UpdateDuration: " + ex.Message));
                }
            }
        }

        public void UpdatePositionAndBuffered(TimeSpan position, TimeSpan? buffered = null)
        {
            CommonUtilities.FireAndForget(EnsureMediaSessionActive());

            long positionMsec = (long)position.TotalMilliseconds;
            // When no buffered value is given, the one currently held by the controller is used.
            long bufferedMsec = BufferedMsec;

            if (buffered != null)
                bufferedMsec = (long)buffered.Value.TotalMilliseconds;

            if (PositionMsec != positionMsec || BufferedMsec != bufferedMsec)
            {
                // The status is taken from the current state, so a position update never changes
                // it. The playback speed is fixed at 1.
                playbackStateBuilder.SetState(GetCompatValue(MediaPlayerState), positionMsec, 1);
                playbackStateBuilder.SetBufferedPosition(bufferedMsec);
                mediaSession.SetPlaybackState(playbackStateBuilder.Build());

                NotifyPlayingChanged();
            }
        }

        public void UpdatePlaybackState(MediaPlayerStatus state)
        {
            CommonUtilities.FireAndForget(EnsureMediaSessionActive());

            // Compares against the state read back from the controller. The new state is written
            // with the current position, and StatusChanged is raised with the session as the
            // sender.
            if (MediaPlayerState != state)
            {
                playbackStateBuilder.SetState(GetCompatValue(state), PositionMsec, 1);
                mediaSession.SetPlaybackState(playbackStateBuilder.Build());

                StatusChanged?.Invoke(mediaSession, state);
            }
        }

        /// <summary>
        /// Loading, Playing and Paused map to their counterparts. Every other status, including
        /// Stopped, maps to StateStopped.
        /// </summary>
        private static int GetCompatValue(MediaPlayerStatus state)
        {
            switch (state)
            {
                case MediaPlayerStatus.Loading:
                    return PlaybackStateCompat.StateBuffering;
                case MediaPlayerStatus.Playing:
                    return PlaybackStateCompat.StatePlaying;
                case MediaPlayerStatus.Paused:
                    return PlaybackStateCompat.StatePaused;
                default:
                    return PlaybackStateCompat.StateStopped;
            }
        }

        /// <summary>
        /// Every moving state, such as fast-forwarding or skipping, counts as Playing. Buffering
        /// and Connecting count as Loading. Any other value counts as Stopped.
        /// </summary>
        private static MediaPlayerStatus GetStatusByCompatValue(int state)
        {
            switch (state)
            {
                case PlaybackStateCompat.StatePlaying:
                case PlaybackStateCompat.StateFastForwarding:
                case PlaybackStateCompat.StateRewinding:
                case PlaybackStateCompat.StateSkippingToPrevious:
                case PlaybackStateCompat.StateSkippingToNext:
                case PlaybackStateCompat.StateSkippingToQueueItem:
                    return MediaPlayerStatus.Playing;
                case PlaybackStateCompat.StatePaused:
                    return MediaPlayerStatus.Paused;
                case PlaybackStateCompat.StateBuffering:
                case PlaybackStateCompat.StateConnecting:
                    return MediaPlayerStatus.Loading;
                default:
                    return MediaPlayerStatus.Stopped;
            }
        }

        /// <summary>
        /// Non-positive times become zero, and position and buffered are capped at the duration.
        /// For example, a 250000 ms position with a 240000 ms duration is reported as 240 s. With
        /// an unknown duration of 0, position and buffered are both reported as zero.
        /// </summary>
        private void NotifyPlayingChanged()
        {
            TimeSpan positionTs = PositionMsec.FromMilliseconds_NormalizedToNonNegativeSeconds();
            TimeSpan durationTs = DurationMsec.FromMilliseconds_NormalizedToNonNegativeSeconds();
            TimeSpan bufferedTs = BufferedMsec.FromMilliseconds_NormalizedToNonNegativeSeconds();

            TimeSpan position = TimeSpan.Zero;
            TimeSpan duration = TimeSpan.Zero;
            TimeSpan buffered = TimeSpan.Zero;

            if (positionTs > TimeSpan.Zero)
                position = positionTs;

            if (durationTs > TimeSpan.Zero)
                duration = durationTs;

            if (position > duration)
                position = duration;

            if (bufferedTs > TimeSpan.Zero)
                buffered = bufferedTs;

            if (buffered > duration)
                buffered = duration;

            PlayingChanged?.Invoke(mediaSession, new PlayingEventArgs(position, duration, buffered));
        }
    }
}
