/*
 * Connects the app's playback API to a bound Android media service and a media session.
 * Construction starts binding to TService; OnServiceConnected stores the service, wires it to the
 * session manager and its finished and failed events, and completes the Service task that Play,
 * Pause, Seek and Stop await. Compat state integers from the session manager are mapped to
 * MediaPlayerStatus and start or stop a timer that reports position on the UI thread. Position,
 * Duration, Buffered and Status fall back to zero or Stopped while no service is connected.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

using Android.Content;
using Android.OS;

using Java.Lang;

using Music;
using Music.D;

namespace Plugin.MediaManager
{
    public class AudioPlayer<TService> : Java.Lang.Object, Abstractions.IPlaybackManager, IServiceConnection
        where TService : MediaServiceBase
    {
        /// <summary>
        /// Position ticker, created idle and started or halted by status changes.
        /// </summary>
        private readonly Timer playingTimer;

        private readonly MediaSession.MediaSessionManager sessionManager;
        /// <summary>
        /// Completed by OnServiceConnected and never faulted here, so awaiting Service waits until
        /// binding succeeds.
        /// </summary>
        private readonly TaskCompletionSource<MediaServiceBase> serviceTcs;

        public AudioPlayer(MediaSession.MediaSessionManager sessionManager)
        {
            this.sessionManager = sessionManager;
            this.serviceTcs = new TaskCompletionSource<MediaServiceBase>();

            this.Service = this.serviceTcs.Task;

            var context = App.Instance.AppContext;
            var intent = new Intent(context, typeof(TService));
            // AutoCreate starts the service if it isn't running; this object gets the connection
            // callbacks because it implements IServiceConnection.
            context.BindService(intent, this, Bind.AutoCreate);

            // Infinite due time and period keep the timer idle until the first status change; each
            // tick hops to the UI thread before raising PlayingChanged.
            this.playingTimer = new Timer(
                (o) => UIManager.InvokeUIAsync(() => this.PlayingChanged?.Invoke(this, this.Position)),
                null,
                Timeout.Infinite,
                Timeout.Infinite);

            this.sessionManager.OnStatusChanged += (sender, e) =>
                {
                    var status = this.GetStatusByCompatValue(e);

                    this.StatusChanged?.Invoke(this, status);

                    if (status == Abstractions.Enums.MediaPlayerStatus.Playing ||
                        status == Abstractions.Enums.MediaPlayerStatus.Loading)
                    {
                        // First tick after 100 ms, then every 750 ms, so listeners see the
                        // position about 1.3 times a second.
                        this.playingTimer.Change(100, 750);
                    }
                    else
                    {
                        // Halting the ticker and then sending one last position lets listeners
                        // show where playback stopped; this event is raised on the thread that
                        // reported the status, unlike the timer ticks.
                        this.playingTimer.Change(Timeout.Infinite, Timeout.Infinite);

                        this.PlayingChanged?.Invoke(this, this.Position);
                    }
                };
        }

        /// <summary>
        /// Null until connected and again after OnServiceDisconnected; every getter checks it on
        /// each read.
        /// </summary>
        private MediaServiceBase serviceNullable;

        public event EventHandler<Abstractions.Enums.MediaPlayerStatus> StatusChanged;
        public event EventHandler<TimeSpan> PlayingChanged;
        public event EventHandler<Abstractions.IMediaFile> MediaFinished;
        public event EventHandler<Abstractions.EventArguments.MediaFailedEventArgs> MediaFailed;

        public Task<MediaServiceBase> Service { get; }

        public TimeSpan Position => this.serviceNullable?.Position ?? TimeSpan.Zero;
        public TimeSpan Duration => this.serviceNullable?.Duration ?? TimeSpan.Zero;
        public TimeSpan Buffered => this.serviceNullable?.Buffered ?? TimeSpan.Zero;

        public virtual Abstractions.Enums.MediaPlayerStatus Status => this.serviceNullable == null
            ? Abstractions.Enums.MediaPlayerStatus.Stopped
            : this.GetStatusByCompatValue(this.serviceNullable.MediaPlayerState);

        public void OnServiceConnected(ComponentName name, IBinder binder)
        {
            // Any binder other than MediaServiceBinder throws InvalidCastException here.
            var serviceBinder = (MediaServiceBinder)binder;

            this.serviceNullable = serviceBinder.Service;
            this.serviceNullable.SessionManager = this.sessionManager;

            // Forwards service events with this player as sender, so listeners deal only with the
            // player.
            this.serviceNullable.MediaFinished += (sender, e) => this.MediaFinished?.Invoke(this, e);
            this.serviceNullable.MediaFailed += (sender, e) => this.MediaFailed?.Invoke(this, e);

            this.serviceTcs.TrySetResult(this.serviceNullable);
        }

        public void OnServiceDisconnected(ComponentName name)
        {
            this.serviceNullable = null;

            Logger.LogDebugError(nameof(AudioPlayer<TService>), "OnServiceDisconnected");
        }

        /// <summary>
        /// Awaits the bound service first, so a call made right after construction waits until
        /// binding finishes.
        /// </summary>
        public async Task Play(Abstractions.IMediaFile mediaFile)
        {
            var service = await this.Service;

            await service.Play(mediaFile);
        }

        public async Task Pause()
        {
            var service = await this.Service;

            service.Pause();
        }

        public async Task Seek(TimeSpan position)
        {
            var service = await this.Service;

            service.Seek(position);
        }

        public async Task Stop()
        {
            var service = await this.Service;

            service.Stop();
        }

        /// <summary>
        /// Skipping, fast-forwarding and rewinding count as Playing, buffering and connecting as
        /// Loading, and None, Stopped, Error or any unknown value fall to Stopped.
        /// </summary>
        private Abstractions.Enums.MediaPlayerStatus GetStatusByCompatValue(int state)
        {
            switch (state)
            {
                case Android.Support.V4.Media.Session.PlaybackStateCompat.StatePlaying:
                case Android.Support.V4.Media.Session.PlaybackStateCompat.StateFastForwarding:
                case Android.Support.V4.Media.Session.PlaybackStateCompat.StateRewinding:
                case Android.Support.V4.Media.Session.PlaybackStateCompat.StateSkippingToPrevious:
                case Android.Support.V4.Media.Session.PlaybackStateCompat.StateSkippingToNext:
                case Android.Support.V4.Media.Session.PlaybackStateCompat.StateSkippingToQueueItem:
                    return Abstractions.Enums.MediaPlayerStatus.Playing;

                case Android.Support.V4.Media.Session.PlaybackStateCompat.StatePaused:
                    return Abstractions.Enums.MediaPlayerStatus.Paused;

                case Android.Support.V4.Media.Session.PlaybackStateCompat.StateBuffering:
                case Android.Support.V4.Media.Session.PlaybackStateCompat.StateConnecting:
                    return Abstractions.Enums.MediaPlayerStatus.Loading;

                case Android.Support.V4.Media.Session.PlaybackStateCompat.StateNone:
                default:
                    return Abstractions.Enums.MediaPlayerStatus.Stopped;
            }
        }
    }

    /// <summary>
    /// Lets a client bound in the same process reach the service object by casting the binder, as
    /// OnServiceConnected does.
    /// </summary>
    public class MediaServiceBinder : Binder
    {
        public MediaServiceBinder(MediaServiceBase service)
        {
            this.Service = service;
        }

        public MediaServiceBase Service { get; }
    }
}
