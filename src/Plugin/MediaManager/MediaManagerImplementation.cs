using Android.Media;
using Android.OS;
using Music;
using Music.D;
using Plugin.MediaManager.Abstractions;
using Plugin.MediaManager.Abstractions.Enums;
using Plugin.MediaManager.Abstractions.EventArguments;
using Plugin.MediaManager.Abstractions.Implementations;

namespace Plugin.MediaManager
{
    public static class CrossMediaManager
    {
        public static MediaManagerImplementation Current { get; } = new MediaManagerImplementation();
    }

    /// <summary>
    /// Plays the queue through one MediaPlayer; its state lives in the MediaSessionManager.
    /// </summary>
    public class MediaManagerImplementation : IPlaybackManager
    {
        private readonly MediaSessionManager sessionManager = new MediaSessionManager();
        private readonly MediaPlayer player = new MediaPlayer();
        private Func<IMediaFile, Task> onBeforePlay;
        /// <summary>
        /// The file the player holds; null when it holds none.
        /// </summary>
        private IMediaFile loadedFile;
        private bool prepared;
        private bool playWhenPrepared;
        private int bufferedPercent;
        /// <summary>
        /// Each Play and Stop moves it on, so a start whose before-play step was overtaken is dropped.
        /// </summary>
        private int playSession;
        /// <summary>
        /// Each start, pause or stop moves it on, which ends the running position ticks.
        /// </summary>
        private int tickSession;

        public MediaManagerImplementation()
        {
            PlaybackController = new PlaybackController(this);
            sessionManager.StatusChanged += OnSessionStatusChanged;
            sessionManager.PlayingChanged += (s, e) => PlayingChanged?.Invoke(this, e);
            player.Prepared += (s, e) => UIManager.OnMainThread(OnPrepared);
            player.Completion += (s, e) => UIManager.OnMainThread(OnCompletion);
            player.Error += (s, e) => UIManager.OnMainThread(() => OnError($"MediaPlayer error {e.What} {e.Extra}"));
            player.BufferingUpdate += (s, e) => bufferedPercent = e.Percent;
        }

        public event EventHandler<MediaFailedEventArgs> MediaFailed;
        public event EventHandler<IMediaFile> MediaFinished;
        public event EventHandler<MediaPlayerStatus> StatusChanged;
        public event EventHandler<PlayingEventArgs> PlayingChanged;
        public event EventHandler<string> MediaRaceCondition;

        public IMediaQueue MediaQueue { get; } = new MediaQueue();

        public PlaybackController PlaybackController { get; }

        public MediaPlayerStatus Status => sessionManager.MediaPlayerState;

        /// <summary>
        /// The loaded file was taken out of the queue (a removal not yet committed); the queue has
        /// already made the track after it current.
        /// </summary>
        private bool LoadedFileRemoved => loadedFile != null && !MediaQueue.Contains(loadedFile);

        internal TimeSpan Position => prepared ? TimeSpan.FromMilliseconds(player.CurrentPosition) : TimeSpan.Zero;

        /// <summary>
        /// Awaited before each start; a throw cancels the start and is reported through MediaFailed.
        /// </summary>
        public void SetOnBeforePlay(Func<IMediaFile, Task> onBeforePlay) => this.onBeforePlay = onBeforePlay;

        public async Task Play(bool fromUser, IMediaFile mediaFile)
        {
            int session = ++playSession;
            MediaQueue.SetTrackAsCurrent(mediaFile);
            try
            {
                if (onBeforePlay != null) await onBeforePlay(mediaFile);
            }
            catch (Exception ex)
            {
                MediaFailed?.Invoke(this, new MediaFailedEventArgs(ex, mediaFile));
                return;
            }

            if (session != playSession)
            {
                MediaRaceCondition?.Invoke(this, nameof(Play));
                return;
            }

            Load(mediaFile);
        }

        /// <summary>
        /// Resumes the loaded current track, or starts the current (else first) track.
        /// </summary>
        internal Task Resume(bool fromUser)
        {
            if (loadedFile != null && (loadedFile == MediaQueue.Current || LoadedFileRemoved))
            {
                if (prepared)
                {
                    StartPlayer();
                }
                else
                {
                    playWhenPrepared = true;
                    sessionManager.UpdatePlaybackState(MediaPlayerStatus.Loading);
                }
                return Task.CompletedTask;
            }

            var file = MediaQueue.Current ?? MediaQueue.FirstOrDefault();
            return file == null ? Task.CompletedTask : Play(fromUser, file);
        }

        internal async Task Pause(bool stopForeground)
        {
            playWhenPrepared = false;
            tickSession++;
            if (prepared && player.IsPlaying) player.Pause();
            if (Status != MediaPlayerStatus.Stopped) sessionManager.UpdatePlaybackState(MediaPlayerStatus.Paused);
            PublishPosition();
            // The notification is updated first, so it still offers stop while leaving the foreground.
            if (stopForeground) await sessionManager.StopForeground_Wake_Wifi(false);
        }

        internal void Stop()
        {
            playSession++;
            tickSession++;
            player.Reset();
            loadedFile = null;
            prepared = playWhenPrepared = false;
            sessionManager.UpdatePlaybackState(MediaPlayerStatus.Stopped);
            sessionManager.UpdateDuration(TimeSpan.Zero);
            sessionManager.UpdatePositionAndBuffered(TimeSpan.Zero, TimeSpan.Zero);
            sessionManager.NotificationManager?.StopNotifications();
        }

        internal void SeekTo(int seconds, bool play)
        {
            if (!prepared) return;
            player.SeekTo(seconds * 1000);
            PublishPosition();
            if (play && !player.IsPlaying) StartPlayer();
            else if (player.IsPlaying) ScheduleTick(++tickSession);
        }

        /// <summary>
        /// The next index by the Repeat rule; null when the queue ends.
        /// </summary>
        internal int? NextIndex(bool trackEnded)
        {
            int index = MediaQueue.Index;
            if (MediaQueue.Count == 0) return null;
            if (index >= 0 && LoadedFileRemoved) return index;
            if (trackEnded && MediaQueue.Repeat == RepeatType.RepeatOne && index >= 0) return index;
            if (index + 1 < MediaQueue.Count) return index + 1;
            return MediaQueue.Repeat == RepeatType.None ? null : 0;
        }

        private void Load(IMediaFile file)
        {
            player.Reset();
            loadedFile = file;
            prepared = false;
            playWhenPrepared = true;
            bufferedPercent = file.Url.StartsWith("http", StringComparison.OrdinalIgnoreCase) ? 0 : 100;
            tickSession++;

            // Status first, so old positions are not taken as the new track's.
            sessionManager.UpdatePlaybackState(MediaPlayerStatus.Loading);
            sessionManager.UpdateDuration(TimeSpan.Zero);
            sessionManager.UpdatePositionAndBuffered(TimeSpan.Zero, TimeSpan.Zero);
            sessionManager.NotificationManager?.UpdateNotifications(file, MediaPlayerStatus.Loading);
            UpdateMetadata(file);

            try
            {
                player.SetDataSource(file.Url);
                player.PrepareAsync();
            }
            catch (Exception ex)
            {
                OnError(ex.Message);
            }
        }

        private async void UpdateMetadata(IMediaFile file)
        {
            var song = (SongItem)file;
            sessionManager.UpdateMetadata(song, null);
            var bitmap = await ImageHelper.CreateAvartarBitmap(song.CoverArtUri);
            if (bitmap != null && file == loadedFile) sessionManager.UpdateMetadata(song, bitmap);
        }

        private void StartPlayer()
        {
            playWhenPrepared = false;
            player.Start();
            sessionManager.UpdatePlaybackState(MediaPlayerStatus.Playing);
            // A new track's duration is published once it plays, so its first Playing update is at
            // 0 s even for a stream that has buffered nothing yet.
            if (sessionManager.DurationMsec == player.Duration) PublishPosition();
            else sessionManager.UpdateDuration(TimeSpan.FromMilliseconds(player.Duration));
            ScheduleTick(++tickSession);
        }

        private void Tick(int tick)
        {
            if (tick != tickSession) return;
            PublishPosition();
            ScheduleTick(tick);
        }

        /// <summary>
        /// Just after the position's next whole second, so each second of play is published once.
        /// </summary>
        private void ScheduleTick(int tick) => Looper.MainLooper.PostDelayed(() => Tick(tick), 1000 - player.CurrentPosition % 1000 + 20);

        private void PublishPosition()
        {
            if (!prepared) return;
            sessionManager.UpdatePositionAndBuffered(
                TimeSpan.FromMilliseconds(player.CurrentPosition),
                TimeSpan.FromMilliseconds((long)player.Duration * bufferedPercent / 100));
        }

        private void OnSessionStatusChanged(object sender, MediaPlayerStatus status)
        {
            if (status != MediaPlayerStatus.Stopped) sessionManager.NotificationManager?.UpdateNotifications(LoadedFileRemoved ? loadedFile : MediaQueue.Current, status);
            StatusChanged?.Invoke(this, status);
        }

        private void OnPrepared()
        {
            if (loadedFile == null || prepared) return;
            prepared = true;
            if (playWhenPrepared) StartPlayer();
            else sessionManager.UpdateDuration(TimeSpan.FromMilliseconds(player.Duration));
        }

        /// <summary>
        /// At the end of a track the queue moves on by its Repeat rule, or playback stops.
        /// </summary>
        private void OnCompletion()
        {
            var finished = loadedFile;
            if (finished == null) return;
            tickSession++;
            // The end is published unless its second already was.
            if (sessionManager.PositionMsec / 1000 != player.CurrentPosition / 1000) PublishPosition();
            MediaFinished?.Invoke(this, finished);

            int? next = NextIndex(true);
            if (next.HasValue)
            {
                sessionManager.UpdatePlaybackState(MediaPlayerStatus.Loading);
                CommonUtilities.FireAndForget(Play(false, MediaQueue[next.Value]));
            }
            else
            {
                Stop();
            }
        }

        private void OnError(string message)
        {
            var file = loadedFile;
            if (file == null) return;
            tickSession++;
            player.Reset();
            loadedFile = null;
            prepared = false;
            MediaFailed?.Invoke(this, new MediaFailedEventArgs(new Exception(message), file));
        }
    }

    public class PlaybackController
    {
        private readonly MediaManagerImplementation manager;

        public PlaybackController(MediaManagerImplementation manager) => this.manager = manager;

        public Task Play(bool fromUser) => manager.Resume(fromUser);

        public Task Pause(bool stopForeground, string caller) => manager.Pause(stopForeground);

        public void Stop() => manager.Stop();

        public Task PlayNext(bool fromUser)
        {
            int? next = manager.NextIndex(false);
            return next.HasValue ? manager.Play(fromUser, manager.MediaQueue[next.Value]) : Task.CompletedTask;
        }

        /// <summary>
        /// Restarts the track when it is the first or has played more than 3 seconds.
        /// </summary>
        public Task PlayPrevious(bool fromUser)
        {
            int index = manager.MediaQueue.Index;
            if (index <= 0 || manager.Position > TimeSpan.FromSeconds(3))
            {
                manager.SeekTo(0, false);
                return Task.CompletedTask;
            }
            return manager.Play(fromUser, manager.MediaQueue[index - 1]);
        }

        public void SeekTo(int seconds, bool play) => manager.SeekTo(seconds, play);

        public void ToggleShuffle() => manager.MediaQueue.IsShuffled = !manager.MediaQueue.IsShuffled;

        /// <summary>
        /// None, RepeatAll, RepeatOne, then None again.
        /// </summary>
        public void ToggleRepeat()
        {
            var queue = manager.MediaQueue;
            queue.Repeat = queue.Repeat == RepeatType.None ? RepeatType.RepeatAll
                : queue.Repeat == RepeatType.RepeatAll ? RepeatType.RepeatOne : RepeatType.None;
        }
    }
}
