// Plain stand-in of the Android API (Android.Support.V4.Media media session, controller, metadata, playback state) for this build.
using System.Collections.Generic;
using Android.App;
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

        readonly Dictionary<string, object> values;

        MediaMetadataCompat(Dictionary<string, object> values)
        {
            this.values = values;
        }

        public string GetString(string key) => values.TryGetValue(key, out var v) ? v as string : null;
        public long GetLong(string key) => values.TryGetValue(key, out var v) && v is long l ? l : 0;

        public sealed class Builder : Java.Lang.Object
        {
            readonly Dictionary<string, object> values = new Dictionary<string, object>();

            public Builder PutString(string key, string value) { values[key] = value; return this; }
            public Builder PutLong(string key, long value) { values[key] = value; return this; }
            public Builder PutBitmap(string key, Bitmap value) { values[key] = value; return this; }
            public MediaMetadataCompat Build() => new MediaMetadataCompat(new Dictionary<string, object>(values));
        }
    }
}

namespace Android.Support.V4.Media.Session
{
    public class PlaybackStateCompat : Java.Lang.Object
    {
        public const int StateNone = 0;
        public const int StateStopped = 1;
        public const int StatePaused = 2;
        public const int StatePlaying = 3;
        public const int StateFastForwarding = 4;
        public const int StateRewinding = 5;
        public const int StateBuffering = 6;
        public const int StateError = 7;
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

            public Builder SetActions(long capabilities) => this;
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

        internal Callback callback;
        internal PlaybackStateCompat playbackState;
        internal MediaMetadataCompat metadata;
        internal bool released;

        public MediaSessionCompat(Context context, string tag)
        {
            SessionToken = new Token(this);
            Controller = new MediaControllerCompat(context, SessionToken);
        }

        public bool Active { get; set; }
        public Token SessionToken { get; }
        public MediaControllerCompat Controller { get; }

        public void SetCallback(Callback callback) => this.callback = callback;
        public void SetFlags(int flags) { }
        public void SetPlaybackState(PlaybackStateCompat state) => playbackState = state;
        public void SetMetadata(MediaMetadataCompat metadata) => this.metadata = metadata;

        public void Release()
        {
            released = true;
            Active = false;
            callback = null;
        }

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

    /// <summary>Reads back what its session last set; its transport controls reach the session's callback on the main thread.</summary>
    public class MediaControllerCompat : Java.Lang.Object
    {
        readonly MediaSessionCompat session;

        public MediaControllerCompat(Context context, MediaSessionCompat.Token sessionToken)
        {
            session = sessionToken.Session;
        }

        public PlaybackStateCompat PlaybackState => session.playbackState;
        public MediaMetadataCompat Metadata => session.metadata;

        public TransportControls GetTransportControls() => new TransportControls(session);

        public class TransportControls : Java.Lang.Object
        {
            readonly MediaSessionCompat session;

            internal TransportControls(MediaSessionCompat session)
            {
                this.session = session;
            }

            void Send(System.Action<MediaSessionCompat.Callback> call) => ServiceOverlays.OnMain(() =>
            {
                if (!session.released && session.callback != null)
                    call(session.callback);
            });

            public void Play() => Send(c => c.OnPlay());
            public void Pause() => Send(c => c.OnPause());
            public void SkipToNext() => Send(c => c.OnSkipToNext());
            public void SkipToPrevious() => Send(c => c.OnSkipToPrevious());
            public void Stop() => Send(c => c.OnStop());
            public void SeekTo(long pos) => Send(c => c.OnSeekTo(pos));
        }
    }
}
