// Plain stand-in of the Android API (Android.Support.V4.Media media session, controller, metadata, playback state) for this build.
using Android.Content;
using Android.Graphics;

namespace Android.Support.V4.Media
{
    public class MediaMetadataCompat : Java.Lang.Object
    {
        public const string MetadataKeyTitle = "android.media.metadata.TITLE";
        public const string MetadataKeyArtist = "android.media.metadata.ARTIST";
        public const string MetadataKeyAlbum = "android.media.metadata.ALBUM";
        public const string MetadataKeyAlbumArt = "android.media.metadata.ALBUM_ART";
        public const string MetadataKeyDuration = "android.media.metadata.DURATION";

        public sealed class Builder : Java.Lang.Object
        {
            public Builder PutString(string key, string value) => this;
            public Builder PutLong(string key, long value) => this;
            public Builder PutBitmap(string key, Bitmap value) => this;
            /// <summary>
            /// Every value put is ignored, so the built metadata is always empty, unlike Android,
            /// which keeps the title, artist, album, art and duration.
            /// </summary>
            public MediaMetadataCompat Build() => new MediaMetadataCompat();
        }
    }
}

namespace Android.Support.V4.Media.Session
{
    public class PlaybackStateCompat : Java.Lang.Object
    {
        public const int StateStopped = 1;
        public const int StatePaused = 2;
        public const int StatePlaying = 3;
        public const int StateFastForwarding = 4;
        public const int StateRewinding = 5;
        public const int StateBuffering = 6;
        public const int StateConnecting = 8;
        public const int StateSkippingToPrevious = 9;
        public const int StateSkippingToNext = 10;
        public const int StateSkippingToQueueItem = 11;

        public const long ActionStop = 1;
        public const long ActionPause = 2;
        public const long ActionPlay = 4;
        public const long ActionSkipToPrevious = 16;
        public const long ActionSkipToNext = 32;
        public const long ActionSeekTo = 256;
        public const long ActionPlayPause = 512;

        public int State { get; private set; }
        public long Position { get; private set; }
        public long BufferedPosition { get; private set; }

        public sealed class Builder : Java.Lang.Object
        {
            int state;
            long position, bufferedPosition;

            /// <summary>
            /// The actions are dropped, unlike Android, where the built state reports them.
            /// </summary>
            public Builder SetActions(long capabilities) => this;
            /// <summary>
            /// The playback speed is ignored and not kept on the built state, unlike Android.
            /// </summary>
            public Builder SetState(int state, long position, float playbackSpeed) { this.state = state; this.position = position; return this; }
            public Builder SetBufferedPosition(long bufferedPosition) { this.bufferedPosition = bufferedPosition; return this; }

            public PlaybackStateCompat Build() => new PlaybackStateCompat
            {
                State = state, Position = position, BufferedPosition = bufferedPosition,
            };
        }
    }

    public class MediaSessionCompat : Java.Lang.Object
    {
        public const int FlagHandlesMediaButtons = 1;
        public const int FlagHandlesTransportControls = 2;

        static MediaSessionCompat mediaButtonSession;
        internal PlaybackStateCompat playbackState;
        Callback callback;
        bool active;

        public MediaSessionCompat(Context context, string tag)
        {
            SessionToken = new Token(this);
        }

        /// <summary>Stand-in extra: the callback of the last session made active, which the media buttons (headset, Bluetooth) reach; null when none.</summary>
        public static Callback MediaButtonCallback => mediaButtonSession?.callback;

        public bool Active
        {
            get => active;
            set { active = value; if (value) mediaButtonSession = this; else if (mediaButtonSession == this) mediaButtonSession = null; }
        }

        public Token SessionToken { get; }

        public void SetCallback(Callback callback) => this.callback = callback;
        /// <summary>
        /// Flags are ignored in this stub; media button callbacks depend only on which session was
        /// made active.
        /// </summary>
        public void SetFlags(int flags) { }
        public void SetPlaybackState(PlaybackStateCompat state) => playbackState = state;
        public void SetMetadata(MediaMetadataCompat metadata) { }

        public sealed class Token : Java.Lang.Object
        {
            internal Token(MediaSessionCompat session)
            {
                Session = session;
            }

            internal MediaSessionCompat Session { get; }
        }

        /// <summary>Receives the transport controls; each does nothing by default.</summary>
        public abstract class Callback : Java.Lang.Object
        {
            public virtual void OnPlay() { }
            public virtual void OnPause() { }
            public virtual void OnSkipToNext() { }
            public virtual void OnSkipToPrevious() { }
            public virtual void OnStop() { }
            public virtual void OnSeekTo(long pos) { }
        }
    }

    /// <summary>Reads back the playback state its session last set.</summary>
    public class MediaControllerCompat : Java.Lang.Object
    {
        readonly MediaSessionCompat session;

        public MediaControllerCompat(Context context, MediaSessionCompat.Token sessionToken)
        {
            session = sessionToken.Session;
        }

        public PlaybackStateCompat PlaybackState => session.playbackState;
    }
}
