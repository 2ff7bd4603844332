/*
 * Android audio player front end that binds to a media service of type TService and forwards
 * playback commands to it. Binding starts in the constructor. Commands await the Service task,
 * which completes once OnServiceConnected hands over the bound service, so calls made before
 * binding finishes wait rather than fail. Session state changes are mapped to MediaPlayerStatus
 * and raised as StatusChanged. They also drive a timer that raises PlayingChanged on the UI thread
 * about once a second while buffering, loading or playing. Position, Duration, Buffered and Status
 * read the service directly and fall back to zero or Stopped while it is unbound.
 */
using Plugin.MediaManager.Abstractions;
using Plugin.MediaManager.Abstractions.Enums;
using Plugin.MediaManager.Abstractions.EventArguments;
using Plugin.MediaManager.MediaSession;
using System;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Android.Support.V4.Media.Session;
using Music;
using Music.D;
using AndroidContext = Android.Content.Context;

namespace Plugin.MediaManager
{
    public class AudioPlayerBase<TService> : Java.Lang.Object, IAudioPlayer, IPlaybackManager, IServiceConnection
        where TService : MediaServiceBase
    {
        private readonly Timer playingTimer;
        private readonly MediaSessionManager sessionManager;
        private readonly TaskCompletionSource<MediaServiceBase> serviceTcs;

        // may be null if unbinded
        private MediaServiceBase serviceNullable;

        public AudioPlayerBase(MediaSessionManager sessionManager)
        {
            this.sessionManager = sessionManager;

            serviceTcs = new TaskCompletionSource<MediaServiceBase>();
            Service = serviceTcs.Task;

            var context = App.Instance.AppContext;

            var intent = new Intent(context, typeof(TService));
            context.BindService(intent, this, Bind.AutoCreate);


            // Created stopped, with Infinite due time and period; the status handler below starts
            // and stops it.
            playingTimer = new Timer(o =>
            {
                UIManager.InvokeUIAsync(() =>
                {
                    PlayingChanged?.Invoke(this, new PlayingChangedEventArgs(Position, Duration));
                });
            }, null, Timeout.Infinite, Timeout.Infinite);

            this.sessionManager.OnStatusChanged += (s, e) =>
            {
                var newStatus = GetStatusByCompatValue(e);

                StatusChanged?.Invoke(this, new StatusChangedEventArgs(newStatus));
                // Any other status stops the timer, so PlayingChanged is not raised while paused
                // or stopped.
                if (newStatus != MediaPlayerStatus.Buffering && newStatus != MediaPlayerStatus.Loading && newStatus != MediaPlayerStatus.Playing)
                {
                    playingTimer.Change(Timeout.Infinite, Timeout.Infinite);
                    return;
                }
                // Fires first after 100 ms, then every 1000 ms.
                playingTimer.Change(100, 1000);
            };
        }

        public event MediaFailedEventHandler MediaFailed;

        public event MediaFinishedEventHandler MediaFinished;

        public event StatusChangedEventHandler StatusChanged;

        public event PlayingChangedEventHandler PlayingChanged;

        public event BufferingChangedEventHandler BufferingChanged; // not supported yet, just make compiler happy

        public Task<MediaServiceBase> Service { get; }

        public TimeSpan Position => serviceNullable?.Position ?? TimeSpan.Zero;

        public TimeSpan Duration => serviceNullable?.Duration ?? TimeSpan.Zero;

        public TimeSpan Buffered => serviceNullable?.Buffered ?? TimeSpan.Zero;

        public virtual MediaPlayerStatus Status
        {
            get
            {
                if (serviceNullable == null) return MediaPlayerStatus.Stopped;
                return GetStatusByCompatValue(serviceNullable.MediaPlayerState);
            }
        }

        public void OnServiceConnected(ComponentName name, IBinder binder)
        {
            var mediaServiceBinder = (MediaServiceBinder)binder;

            serviceNullable = mediaServiceBinder.Service;
            serviceNullable.SessionManager = sessionManager;
            // Service events are re-raised with this player as the sender.
            serviceNullable.MediaFinished += (s, e) => MediaFinished?.Invoke(this, e);
            serviceNullable.MediaFailed += (s, e) => MediaFailed?.Invoke(this, e);

            // TrySetResult completes the task only on the first connection and ignores later
            // calls.
            serviceTcs.TrySetResult(serviceNullable);
        }

        public void OnServiceDisconnected(ComponentName name)
        {
            // Only the direct property reads fall back to defaults here; the Service task stays
            // completed.
            serviceNullable = null;
        }

        public async Task Play(IMediaFile mediaFile)
        {
            // The first command waits for the binding to complete. Awaiting without ConfigureAwait
            // resumes on the captured context.
            var service = await Service;
            await service.Play(mediaFile);
        }

        public async Task Pause()
        {
            var service = await Service;
            service.Pause();
        }

        public async Task Seek(TimeSpan position)
        {
            var service = await Service;
            service.Seek(position);
        }

        public async Task Stop()
        {
            var service = await Service;
            service.Stop();
        }

        /// <summary>
        /// Maps PlaybackStateCompat values to player status. Unknown values, none, stopped and
        /// error map to Stopped; connecting and buffering map to Buffering; playing, fast-forward,
        /// rewind and skipping states map to Playing.
        /// </summary>
        private MediaPlayerStatus GetStatusByCompatValue(int state)
        {
            switch (state)
            {
                default:
                case PlaybackStateCompat.StateNone:
                    return MediaPlayerStatus.Stopped;

                case PlaybackStateCompat.StateStopped:
                case PlaybackStateCompat.StateError:
                    return MediaPlayerStatus.Stopped;

                case PlaybackStateCompat.StatePaused:
                    return MediaPlayerStatus.Paused;

                case PlaybackStateCompat.StateBuffering:
                case PlaybackStateCompat.StateConnecting:
                    return MediaPlayerStatus.Buffering;

                case PlaybackStateCompat.StatePlaying:
                case PlaybackStateCompat.StateFastForwarding:
                case PlaybackStateCompat.StateRewinding:
                case PlaybackStateCompat.StateSkippingToPrevious:
                case PlaybackStateCompat.StateSkippingToNext:
                case PlaybackStateCompat.StateSkippingToQueueItem:
                    return MediaPlayerStatus.Playing;
            }
        }
    }
}
