/*
 * Owns one compat media session and a controller on its token, created lazily by
 * EnsureMediaSessionActive and dropped by Release. UpdatePlaybackState pushes a new state only
 * when it differs from the controller's current one and then raises OnStatusChanged, which
 * AudioPlayer maps to its own status. UpdateMetadata sets the title, artist, album and art shown
 * for the session, and actions are handed to the shared MediaSessionActionHandler.
 */
using System;

using Android.Graphics;
using Android.Support.V4.Media;
using Android.Support.V4.Media.Session;

using Music;
using Music.D;

namespace Plugin.MediaManager.MediaSession
{
    public class MediaSessionManager
    {
        private readonly PlaybackStateCompat.Builder playbackStateBuilder;

        private MediaSessionCompat mediaSession;
        private MediaControllerCompat mediaController;

        public MediaSessionManager()
        {
            this.playbackStateBuilder = new PlaybackStateCompat.Builder();
            // The builder is reused, so these allowed transport actions stay set on every state
            // built later.
            this.playbackStateBuilder.SetActions(0
                | PlaybackStateCompat.ActionPause
                | PlaybackStateCompat.ActionPlay
                | PlaybackStateCompat.ActionPlayPause
                | PlaybackStateCompat.ActionSkipToNext
                | PlaybackStateCompat.ActionSkipToPrevious
                | PlaybackStateCompat.ActionStop);
        }

        public event EventHandler<int> OnStatusChanged;

        public Abstractions.IMediaNotificationManager NotificationManager { get; private set; }

        /// <summary>
        /// StateStopped when no session exists yet or the controller has no playback state.
        /// </summary>
        public int MediaPlayerState => this.mediaController?.PlaybackState?.State ?? PlaybackStateCompat.StateStopped;

        public void EnsureMediaSessionActive()
        {
            // Session, notification manager and controller are built together once; later calls
            // only reactivate the session.
            if (this.mediaSession == null)
            {
                var context = App.Instance.AppContext;

                this.mediaSession = new MediaSessionCompat(context, "MediaSessionManager");
                this.mediaSession.SetCallback(MediaSessionActionHandler.Instance);
                this.mediaSession.SetFlags(MediaSessionCompat.FlagHandlesMediaButtons
                    | MediaSessionCompat.FlagHandlesTransportControls);

                this.NotificationManager = new MediaNotificationManagerImpl(this.mediaSession.SessionToken);
                this.mediaController = new MediaControllerCompat(context, this.mediaSession.SessionToken);
            }

            // Set on every call, so an inactive session is turned back on.
            this.mediaSession.Active = true;
        }

        public void Release()
        {
            this.mediaSession?.Release();
            // Nulling both lets the next EnsureMediaSessionActive rebuild them from scratch.
            this.mediaSession = null;
            this.mediaController = null;
        }

        public void HandleAction(string action)
        {
            MediaSessionActionHandler.Instance.HandleNotificationActions(action);
        }

        public void UpdatePlaybackState(int state)
        {
            // Creates the session first, since the controller read below would otherwise be null.
            this.EnsureMediaSessionActive();

            var sessionState = this.mediaController.PlaybackState?.State;
            // A repeated state is skipped, so listeners get no event when the same state is
            // reported twice.
            if (sessionState != state)
            {
                // Position -1 marks the playback position as unknown and speed 1.0 is normal rate;
                // the session object becomes the event's sender.
                this.playbackStateBuilder.SetState(state, -1, 1.0f);

                this.mediaSession.SetPlaybackState(this.playbackStateBuilder.Build());
                this.OnStatusChanged?.Invoke(this.mediaSession, state);
            }
        }

        public void UpdateMetadata(Music.SongItem song, Bitmap bitmap)
        {
            try
            {
                var mediaMetadata = new MediaMetadataCompat.Builder()
                    .PutString(MediaMetadataCompat.MetadataKeyTitle, song.Name)
                    .PutBitmap(MediaMetadataCompat.MetadataKeyAlbumArt, bitmap)
                    .PutString(MediaMetadataCompat.MetadataKeyArtist, song.ArtistOrUnknown)
                    .PutString(MediaMetadataCompat.MetadataKeyAlbum, song.AlbumOrUnknown);

                // With no session yet the metadata is built and discarded; any exception, such as
                // from a null song, is logged rather than thrown.
                this.mediaSession?.SetMetadata(mediaMetadata.Build());
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }
        }
    }
}
