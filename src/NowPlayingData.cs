/*
 * Keeps the app's now-playing state (queue, current track, repeat, shuffle and podcast mode) in
 * step with the shared media manager, and persists it. OnLoaded, passed to the Store, subscribes
 * this instance to the media manager's events and installs OnBeforePlay as its before-play hook.
 * That hook sets CurrentTrack, revalidates the URL and may show an ad, using a session Guid so
 * that a newer play, a Stop or a user pause cancels it. Queue-editing methods change
 * CrossMediaManager's MediaQueue, raise PlayQueueChanged and call Save, and removals go through an
 * undo transaction whose commit is debounced. Position updates drive podcast resume seeks, a
 * one-time play confirmation, podcast progress and the sleep timer, while failures either pick a
 * next playable track or stop.
 */
using Music.D;
using Plugin.MediaManager;
using Plugin.MediaManager.Abstractions;
using Plugin.MediaManager.Abstractions.Enums;
using Plugin.MediaManager.Abstractions.EventArguments;
using Plugin.MediaManager.Abstractions.Implementations;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using System.Xml.Serialization;

namespace Music
{
    public class NowPlayingData : NotifyPropertyChangedBase
    {
        /// <summary>
        /// Debounces removal commits: the saveAndNotify step of each removal transaction returns
        /// early while calls keep arriving inside this 600 window, which the commit comment below
        /// treats as milliseconds.
        /// </summary>
        private readonly BurstManager commitBurstManager = new(600);
        /// <summary>
        /// NowPlayingIds of tracks that failed since the last confirmed playback.
        /// HandlePlaybackFailure searches for a next track only when Add reports a new ID, so a
        /// track failing a second time stops playback instead of cycling forever;
        /// OnConfirmAudioPlaying and the stop path clear it.
        /// </summary>
        private readonly OrdinalIgnoreCaseStringSet playbackFailureNowPlayingIds = new();
        /// <summary>
        /// Source of the latest play, skip or pause request. OnBeforePlay reads it to decide
        /// whether to pause current audio first, whether the URL fetch is user-initiated, and
        /// whether the ad wait is time-limited; ResetStatesForNextPlayback puts it back to NonUI.
        /// </summary>
        private RequestFrom requestFrom;
        /// <summary>
        /// When true, the next position update received while Playing seeks a podcast to its stored
        /// resume point. It is cleared after that first Playing update and re-armed on track
        /// change, finish, failure and stop.
        /// </summary>
        private bool seekOnNextPlaybackIfPodcast = true;
        /// <summary>
        /// Persisted repeat mode, defaulting to RepeatAll; OnLoaded pushes it into the media queue
        /// and OnMediaQueuePropertyChanged copies the queue's value back.
        /// </summary>
        private RepeatType repeat = RepeatType.RepeatAll;

        /// <summary>
        /// Holder for the persisted instance; OnLoaded runs with the loaded instance to wire it to
        /// the media manager.
        /// </summary>
        public static readonly StorageInstance<NowPlayingData> Store = new(OnLoaded);

        /// <summary>
        /// Raised by the CurrentTrack setter with the old and new items whenever the reference
        /// changes, including changes to or from null.
        /// </summary>
        public event EventHandler<(NowPlayingSongItem? oldTrack, NowPlayingSongItem? newTrack)>? CurrentTrackChanged;

        /// <summary>
        /// The argument is false for notifications raised as soon as the queue changes, and true
        /// only from Reload_Save_Notify once saving, playback start and download reconciliation
        /// have all finished.
        /// </summary>
        public event EventHandler<bool>? PlayQueueChanged;

        /// <summary>
        /// Raised on every position update from the media manager, after PlayingEventArgs has been
        /// replaced.
        /// </summary>
        public event EventHandler? PlayingChanged;

        /// <summary>
        /// Raised on media status changes and whenever the before-play session or its pause flag
        /// changes, so IsLoading and IsPlayingState can be re-read.
        /// </summary>
        public event EventHandler? PlaybackStatusChanged;

        /// <summary>
        /// Mirror of the queue's repeat mode for persistence and binding; assigning it does not
        /// change the queue. The queue changes through PlayQueue.Repeat or ToggleRepeat, and its
        /// change returns here through OnMediaQueuePropertyChanged, which also saves.
        /// </summary>
        public RepeatType Repeat
        {
            get => repeat;
            set
            {
                if (value != repeat)
                {
                    repeat = value;
                    NotifyPropertyChanged(nameof(Repeat));
                }
            }
        }

        /// <summary>
        /// Latest position and duration snapshot from the media manager, starting at Zero and not
        /// persisted; SeekTo treats a zero Duration as nothing loaded and skips the seek.
        /// </summary>
        [XmlIgnore]
        public PlayingEventArgs PlayingEventArgs { get; private set; } = PlayingEventArgs.Zero;

        private bool isShuffled;
        /// <summary>
        /// Mirror of PlayQueue.IsShuffled. Initialize copies it into the queue on first load, and
        /// queue shuffle changes copy it back here.
        /// </summary>
        public bool IsShuffled
        {
            get => isShuffled;
            set
            {
                if (value != isShuffled)
                {
                    isShuffled = value;
                    NotifyPropertyChanged(nameof(IsShuffled));
                }
            }
        }

        private string reloadSource;
        /// <summary>
        /// Identifier of what the queue was loaded from, as given to Reload_Save_Notify; reset to
        /// empty when a podcast queue is ended or the queue becomes empty.
        /// </summary>
        public string ReloadSource
        {
            get => reloadSource;
            set
            {
                if (value != reloadSource)
                {
                    reloadSource = value;
                    NotifyPropertyChanged(nameof(ReloadSource));
                }
            }
        }

        /// <summary>
        /// Serialized backing value of IsPodcast, so deserialization restores the flag without
        /// running the repeat-mode side effects in the IsPodcast setter.
        /// </summary>
        public bool SerializedIsPodcast { get; set; }

        /// <summary>
        /// Persisted NowPlayingId of the current track, or an empty string when there is none;
        /// Initialize uses it after load to find CurrentTrack again, and IsCurrentTrack compares
        /// against it.
        /// </summary>
        public string CurrentTrackNowPlayingId { get; set; } = null!;

        /// <summary>
        /// Entering podcast mode forces the queue's repeat to None before subscribers are notified,
        /// and leaving it restores RepeatAll after they are notified; both queue changes flow back
        /// into Repeat and are saved by OnMediaQueuePropertyChanged.
        /// </summary>
        [XmlIgnore]
        public bool IsPodcast
        {
            get => SerializedIsPodcast;
            set
            {
                if (value != SerializedIsPodcast)
                {
                    if (value)
                    {
                        PlayQueue.Repeat = RepeatType.None; // Podcast has its playback position stored, but RepeatOne will always
                                                            // start from the starting point. The item also does not go through OnConfirmAudioPlaying.
                    }

                    SerializedIsPodcast = value;
                    NotifyPropertyChanged(nameof(IsPodcast));

                    if (value == false)
                    {
                        PlayQueue.Repeat = RepeatType.RepeatAll;
                    }
                }
            }
        }

        private NowPlayingSongItem? currentTrack;
        /// <summary>
        /// The setter is where per-track state is reset: the podcast seek flag, the confirmation
        /// tick counter and the persisted CurrentTrackNowPlayingId. Change is detected by
        /// reference, so a new item object for the same song still counts as a track change.
        /// </summary>
        [XmlIgnore]
        public NowPlayingSongItem? CurrentTrack
        {
            get => currentTrack;
            private set
            {
                if (!ReferenceEquals(value, currentTrack))
                {
                    NowPlayingSongItem? oldTrack = currentTrack;
                    currentTrack = value;
                    seekOnNextPlaybackIfPodcast = true;
                    currentTrackTotalPlayedFourSecDurationSteps = 0;
                    // An empty string, not null, when cleared, so IsCurrentTrack's IsNullOrEmpty
                    // check makes "no track" match nothing.
                    CurrentTrackNowPlayingId = value?.NowPlayingId ?? string.Empty;
                    CurrentTrackChanged?.Invoke(this, (oldTrack, value));

                    // Update the current repeat mode to last used so it does not repeat this song next time.
                    if (oldTrack != null && PlayQueue.Repeat == RepeatType.RepeatOne)
                    {
                        // Example: RepeatOne is on for track A; when CurrentTrack moves to B,
                        // repeat drops to RepeatAll. Setting the first track after null leaves
                        // RepeatOne untouched.
                        PlayQueue.Repeat = RepeatType.RepeatAll;
                    }
                }
            }
        }

        /// <summary>
        /// Returns true when buffering (including before play) or on before play
        /// </summary>
        [XmlIgnore]
        public bool IsLoading => OnBeforePlaySession != null || PlaybackStatus == MediaPlayerStatus.Loading;

        /// <summary>
        /// Returns true when playing, resuming play, pause while buffering playback
        /// or play state before the playback start
        /// </summary>
        [XmlIgnore]
        public bool IsPlayingState
        {
            get
            {
                // During a before-play session the state counts as playing unless the user toggled
                // pause during it. Outside a session, Loading also counts as playing, so buffering
                // shows the playing state.
                return OnBeforePlaySession != null
                    ? !PauseWhileOnBeforePlay
                    : PlaybackStatus == MediaPlayerStatus.Playing || PlaybackStatus == MediaPlayerStatus.Loading;
            }
        }

        /// <summary>
        /// Queue and status are read live from the shared media manager on each access; nothing
        /// here caches them.
        /// </summary>
        [XmlIgnore]
        public IMediaQueue PlayQueue => CrossMediaManager.Current.MediaQueue;

        [XmlIgnore]
        private MediaPlayerStatus PlaybackStatus => CrossMediaManager.Current.Status;

        /// <summary>
        /// Guid of the OnBeforePlay call in progress, or null. Each call creates a new Guid, so a
        /// later call, Stop or a clearing Pause replaces it, and the earlier call's finally block
        /// sees the mismatch and throws a cancellation.
        /// </summary>
        private Guid? backingOnBeforePlaySession = null;
        /// <summary>
        /// Shows "OnBeforePlay" session or null otherwise
        /// </summary>
        [XmlIgnore]
        private Guid? OnBeforePlaySession
        {
            get => backingOnBeforePlaySession;
            set
            {
                if (value != backingOnBeforePlaySession)
                {
                    backingOnBeforePlaySession = value;
                    PlaybackStatusChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        private bool backingPauseWhileOnBeforePlay = false;
        /// <summary>
        /// Determines whether the on before play should cancel and what the pause state it should remain at.
        /// Only valid if OnBeforePlaySession has a value, do not use outside the context.
        /// </summary>
        [XmlIgnore]
        private bool PauseWhileOnBeforePlay
        {
            get => backingPauseWhileOnBeforePlay;
            set
            {
                if (value != backingPauseWhileOnBeforePlay)
                {
                    backingPauseWhileOnBeforePlay = value;
                    PlaybackStatusChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Counts position updates whose whole second is 1, 5, 9 and so on since the last track
        /// change; reaching exactly 2 runs OnConfirmAudioPlaying once per track.
        /// </summary>
        private int currentTrackTotalPlayedFourSecDurationSteps = 0;
        /// <summary>
        /// Set at the first confirmed playback and kept for this object's lifetime; only used to
        /// bucket uptime in the config log.
        /// </summary>
        private DateTimeOffset? uptimeStarted;

        /// <summary>
        /// Example: CurrentTrackNowPlayingId "abc" matches an item whose NowPlayingId is "ABC". A
        /// null argument or one that is not a NowPlayingSongItem gives a null ID and returns false.
        /// </summary>
        public bool IsCurrentTrack(IMediaFile? songNullable)
        {
            // Pointer equality not sufficient since internet song can be revalidated on play
            return !string.IsNullOrEmpty(CurrentTrackNowPlayingId) &&
                string.Equals(CurrentTrackNowPlayingId, (songNullable as NowPlayingSongItem)?.NowPlayingId, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Reload Play Queue On Music Library
        /// </summary>
        public async Task Reload_Save_Notify(SongItem[] songs, int? startPlayingPositionOrNullToShuffle, bool isPodcast, string reloadSource)
        {
            // Empty input leaves the queue and all state untouched.
            if (songs.Length == 0) return;

            PlayQueue.Clear();
            // Each SongItem is wrapped in a newly created NowPlayingSongItem.
            PlayQueue.AddRange(songs.Select(k => NowPlayingSongItem.Create(k)));

            IsPodcast = isPodcast;
            ReloadSource = reloadSource;

            // A null start position is what selects shuffled playback.
            bool isShuffled = !startPlayingPositionOrNullToShuffle.HasValue;
            if (isShuffled)
            {
                // Prevents repeating the first song again due to shuffled queue
                int indexToStart = RandomHelper.GetNext(0, PlayQueue.Count);
                PlayQueue.SetIndexAsCurrent(indexToStart);
            }

            PlayQueue.IsShuffled = isShuffled;
            PlayQueueChanged?.Invoke(this, false);

            // With an explicit position, that entry of the new queue is played, and the caller
            // must pass an index within songs. With shuffle, index 0 is taken from the queue as it
            // stands after IsShuffled was set.
            var trackToPlay = PlayQueue[startPlayingPositionOrNullToShuffle ?? 0];
            // Saving, starting playback and dropping preloaded now-playing downloads run
            // concurrently; the second PlayQueueChanged, carrying true, fires only after all three
            // finish.
            await Task.WhenAll(
                Save(true),
                PlaySongWithOnBeforePlay(trackToPlay, RequestFrom.FromUser_MainUI),
                DownloadManager.Instance.Reconcile(ReconcileDownloadOptions.DeletePreloadedSongs_NowPlaying)
            );

            PlayQueueChanged?.Invoke(this, true);
        }

        public async Task AddToPlayNext_Save(SongItem[] songs)
        {
            if (songs.Length == 0) return;

            // Adding to a podcast queue first discards it and leaves podcast mode.
            EndPodcastPlayQueueIfNeeded();

            // Captured before inserting, because the queue is no longer empty afterwards.
            bool shouldStartPlaying = PlayQueue.Count == 0;

            // Add in reverse order since each Insert(...) call will push to the next index.
            // songs will originally be in order, but the next insert call will reverse the order.
            foreach (var track in songs.Select(k => NowPlayingSongItem.Create(k)).Reverse())
            {
                if (PlayQueue.Count == 0)
                {
                    PlayQueue.Add(track);
                }
                else
                {
                    // Worked example: songs [A, B, C] with Index 2 are processed as C, B, A, each
                    // inserted at 3, leaving A, B, C at 3, 4 and 5.
                    int insertPosition = PlayQueue.Index + 1;
                    PlayQueue.Insert(insertPosition, track);
                    // Gives the inserted item an ordering key that matches its insert position in
                    // the queue.
                    OrderingAware.UpdateOrderingKey(track, insertPosition, PlayQueue);
                }
            }

            PlayQueueChanged?.Invoke(this, false);

            // Save starts with the queue already changed and runs alongside playback start; it is
            // awaited last.
            var saveTask = Save(true);

            // Only start playing if the queue was empty, but UI indicated a need to start playing
            if (shouldStartPlaying)
            {
                await PlaySongWithOnBeforePlay(PlayQueue[0], RequestFrom.FromUser_MainUI);
            }

            // await Save after playback has been primed
            await saveTask;
        }

        public async Task AddToNowPlaying_Save_Notify(SongItem[] songs, bool addOrInsert, bool? play)
        {
            EndPodcastPlayQueueIfNeeded();

            // When the caller leaves play unspecified and the queue is empty, play defaults to
            // true.
            if (!play.HasValue && PlayQueue.Count == 0) play = true;

            // If the queue is not loaded, add songs instead of initialize the same songs in the queue.
            bool add = addOrInsert || PlayQueue.Count <= 0;

            // First created item; it becomes the track that is played or selected.
            NowPlayingSongItem? firstSong = null;

            // Insert mode starts at the current index, clamped to 0 when Index is negative, and
            // each insert advances it, keeping input order ahead of the current track. Example:
            // [A, B] with Index 3 go to 3 and 4, pushing the current track to 5.
            int indexToInsert = Math.Max(0, PlayQueue.Index);
            foreach (var track in songs.Select(k => NowPlayingSongItem.Create(k)))
            {
                firstSong ??= track;

                if (add)
                {
                    PlayQueue.Add(track);
                }
                else
                {
                    PlayQueue.Insert(indexToInsert, track);
                    OrderingAware.UpdateOrderingKey(track, indexToInsert, PlayQueue);
                    indexToInsert++;
                }
            }

            PlayQueueChanged?.Invoke(this, false);

            var saveTask = Save(true);

            // play true starts firstSong through the before-play path. play false, or no current
            // track, selects firstSong without playing. play null with a current track leaves
            // playback and selection as they were.
            if (play == true)
            {
                await PlaySongWithOnBeforePlay(firstSong!, RequestFrom.FromUser_MainUI);
            }
            else if (play == false || CurrentTrack == null)
            {
                // Selects the track directly, bypassing OnBeforePlay, then points the queue's
                // current index at it.
                CurrentTrack = firstSong;
                PlayQueue.SetTrackAsCurrent(CurrentTrack);
            }

            await saveTask;
        }

        /// <summary>
        /// Acts only in podcast mode: it clears the queue, leaves podcast mode (restoring RepeatAll
        /// through IsPodcast), clears ReloadSource, and sets CurrentTrack to null, which raises
        /// CurrentTrackChanged.
        /// </summary>
        private void EndPodcastPlayQueueIfNeeded()
        {
            if (IsPodcast)
            {
                PlayQueue.Clear();
                IsPodcast = false;
                ReloadSource = string.Empty;

                // Force update CurrentTrack state property and fire properties so subscribers can clear saved data.
                // Do not save since the following saves will store the required data.
                CurrentTrack = null;
            }
        }

        public void Clear_Save_Undo_Notify()
        {
            // The unshuffled snapshot is taken and its ordering keys reset before Clear, so the
            // undo transaction holds the songs in source order.
            var unshuffled = GetUnshuffledSongs();
            OrderingAware.ResetOrderingKeys(unshuffled);
            PlayQueue.Clear();
            CommitRemove_Save_Undo_Notify_Internal(unshuffled, false);
        }

        public void Remove_Save_Undo_Notify(NowPlayingSongItem[] songsToRemove, bool deleteFromCollectionFromUser)
        {
            var songsRemoved = new List<NowPlayingSongItem>(songsToRemove.Length);
            foreach (var songToRemove in songsToRemove)
            {
                // Only songs that Remove actually found are recorded, so absent items are not
                // added back by the transaction.
                if (PlayQueue.Remove(songToRemove))
                {
                    songsRemoved.Add(songToRemove);
                }
            }
            CommitRemove_Save_Undo_Notify_Internal(songsRemoved, deleteFromCollectionFromUser);
        }

        /// <summary>
        /// Builds the undo transaction for a removal: doAction puts the removed songs back, and
        /// saveAndNotify deletes them from the collection if requested and commits. Nothing is
        /// created when no songs were removed.
        /// </summary>
        private void CommitRemove_Save_Undo_Notify_Internal(ICollection<NowPlayingSongItem> songsRemoved, bool deleteFromCollectionFromUser)
        {
            if (songsRemoved.Count == 0) return;

            // Subscribers see the removal immediately, before the debounced commit.
            PlayQueueChanged?.Invoke(this, false);

            var transaction = new UndoManager.UndoTransaction(songsRemoved.Count,
                doAction: () =>
                {
                    // Don't bother caching, since undo scenario is rare
                    foreach (var songRemoved in songsRemoved)
                    {
                        // Songs go back in MediaFileComparer order, not at the indexes they were
                        // removed from.
                        PlayQueue.InsertInOrder(songRemoved, false, MediaFileComparer.Instance);
                    }

                    // Inserts shift positions, so the queue's current index is re-pointed at
                    // CurrentTrack.
                    PlayQueue.SetTrackAsCurrent(CurrentTrack);
                    PlayQueueChanged?.Invoke(this, false);
                },
                saveAndNotify: async () =>
                {
                    // Stop() + PlayQueueChanged + PlaySongWithOnBeforePlay can result in bad state if executed back to back.
                    // So we simply debounce if the same method is called within 600ms. We can't combine the event, because
                    // we don't know whether deleteFromCollectionFromUser will come in at the same frame as the last burst
                    // of calls.
                    if (deleteFromCollectionFromUser)
                    {
                        // The collection delete comes before the burst check, so each call deletes
                        // its own songs even when its commit is skipped.
                        CollectionData.Store.Instance.DeleteFromCollection_Save(songsRemoved, DeleteIfStorageProviderOption.FromUser, SaveOption.DoNotCreateUndo);
                    }

                    // Calls inside the burst window stop here and leave the commit to a later call
                    // in the burst.
                    if (await commitBurstManager.IsBursting())
                    {
                        // Commit should eventually happen from the last event time, but the last event time must
                        // have bursted by this point
                        return;
                    }

                    // An emptied queue resets podcast mode, the source and the current track,
                    // stops playback, then saves and drops preloaded now-playing downloads.
                    if (PlayQueue.Count == 0)
                    {
                        IsPodcast = false;
                        ReloadSource = string.Empty;
                        CurrentTrack = null;
                        Stop();

                        await Task.WhenAll(
                            Save(true),
                            DownloadManager.Instance.Reconcile(ReconcileDownloadOptions.DeletePreloadedSongs_NowPlaying)
                        );
                    }
                    else
                    {
                        // If removal moved the queue's current entry to a different track, that
                        // track is started as NonUI, so OnBeforePlay skips the initial pause and
                        // any ad wait is time-limited.
                        IMediaFile current = PlayQueue.Current;
                        if (!IsCurrentTrack(current))
                        {
                            await PlaySongWithOnBeforePlay(current, RequestFrom.NonUI);
                        }

                        await Save(true);
                    }
                }
            );

            UndoManager.Instance.CreateTransaction(transaction);
        }

        /// <summary>
        /// Absolute UTC due time of the sleep timer, or null when none is set;
        /// UpdatePlayingPosition enforces it.
        /// </summary>
        private DateTimeOffset? sleepDueTime;
        public TimeSpan? GetSleepTimerLeftDuration_IfExists()
        {
            // A timer that has already passed returns null: due 2 seconds ago gives a negative
            // duration, so null.
            if (sleepDueTime.HasValue)
            {
                TimeSpan leftDuration = sleepDueTime.Value - DateTimeOffset.UtcNow;
                if (leftDuration >= TimeSpan.Zero)
                {
                    return leftDuration;
                }
            }

            return null;
        }

        public void SetSleepTimer(TimeSpan? dueTimeSpan)
        {
            if (dueTimeSpan != null)
            {
                // Stored as an absolute time so the remaining duration is measured against the
                // clock; a null argument cancels the timer.
                sleepDueTime = DateTimeOffset.UtcNow.Add(dueTimeSpan.Value);
            }
            else
            {
                sleepDueTime = null;
            }
        }

        public void ToggleShuffle()
        {
            // The controller flips the queue, and the resulting IsShuffled or Repeat change comes
            // back through OnMediaQueuePropertyChanged, which saves it.
            CrossMediaManager.Current.PlaybackController.ToggleShuffle();
        }

        public void ToggleRepeat()
        {
            CrossMediaManager.Current.PlaybackController.ToggleRepeat();
        }

        public void Backward10()
        {
            // Clamped at 0 and truncated: at 7.8 s the target is max(-2.2, 0) = 0; at 25.6 s it is
            // 15.
            SeekTo((int)Math.Max(PlayingEventArgs.Position.TotalSeconds - 10, 0));
        }

        public void Forward30()
        {
            // Clamped at the duration: at 100.4 s of 120 s the target is min(130.4, 120) = 120.
            SeekTo((int)Math.Min(PlayingEventArgs.Position.TotalSeconds + 30, PlayingEventArgs.Duration.TotalSeconds));
        }

        /// <summary>
        /// Event handler for queue property changes. A shuffle change also resets ordering keys
        /// over the current queue order. Save(false) persists only this object, not the queue
        /// songs.
        /// </summary>
        private async void OnMediaQueuePropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            var queue = (IMediaQueue)sender!;
            if (nameof(queue.IsShuffled) == e.PropertyName)
            {
                IsShuffled = queue.IsShuffled;
                OrderingAware.ResetOrderingKeys(PlayQueue.Cast<IOrderingAware<IMediaFile>>());
                await Save(false);
            }
            else if (nameof(queue.Repeat) == e.PropertyName)
            {
                Repeat = queue.Repeat;
                await Save(false);
            }
        }

        public async Task OnTrackClicked(IMediaFile nowPlayingSong)
        {
            // The cast requires callers to pass a NowPlayingSongItem.
            NowPlayingSongItem song = (NowPlayingSongItem)nowPlayingSong;
            if (IsCurrentTrack(song))
            {
                // Clicking the current track while it loads changes nothing beyond the debug
                // toast.
                if (IsLoading)
                {
                    Logger.ShowDebugToast($"OnTrackClickedWhileLoading OnBeforePlaySession({OnBeforePlaySession is not null})", false);
                    // Usually true if clicking on the same clicked song, but
                    // Still show it buffering, since pause currently has 1 seconds.
                }
                else if (PlaybackStatus == MediaPlayerStatus.Stopped)
                {
                    await PlaySongWithOnBeforePlay(nowPlayingSong, RequestFrom.FromUser_MainUI);
                }
                else
                {
                    // Clicking the current track while playing or paused restarts it with play
                    // set: from 0, or for a podcast from its stored resume target.
                    int currentPositionOrEndPodcastSeekSeconds = song.IsPodcast
                        ? GetSeekTargetForPodcast() : 0;

                    SeekTo(currentPositionOrEndPodcastSeekSeconds, true);
                }
            }
            else
            {
                await PlaySongWithOnBeforePlay(nowPlayingSong, RequestFrom.FromUser_MainUI);
            }
        }

        public async Task PlayPause(RequestFrom requestFrom)
        {
            // While loading inside a before-play session, a main-UI request toggles the pause flag
            // that OnBeforePlay checks, and any other source starts the current track again in a
            // new session. Buffering without a session is simply paused.
            if (IsLoading)
            {
                Logger.ShowDebugToast($"PlayPauseWhileLoading OnBeforePlaySession({OnBeforePlaySession != null})", false);
                if (OnBeforePlaySession != null)
                {
                    if (requestFrom == RequestFrom.FromUser_MainUI)
                    {
                        PauseWhileOnBeforePlay = !PauseWhileOnBeforePlay;
                    }
                    else
                    {
                        await PlaySongWithOnBeforePlay(CurrentTrack!, requestFrom);
                    }
                }
                else
                {
                    await Pause(true, true, "Buffering");
                }
            }
            else
            {
                // Recorded before the controller call for any before-play run this request causes.
                this.requestFrom = requestFrom;

                if (PlaybackStatus == MediaPlayerStatus.Paused || PlaybackStatus == MediaPlayerStatus.Stopped)
                {
                    // Paused or Stopped resumes; any other status pauses. fromUser is true for
                    // both UI sources.
                    await Play(requestFrom != RequestFrom.NonUI);
                }
                else
                {
                    await Pause(true, true, nameof(PlayPause));
                }
            }
        }

        public Task PlayNext(RequestFrom requestFrom)
        {
            this.requestFrom = requestFrom;
            // The source is stored before delegating, so a before-play run for the next track sees
            // it.
            return CrossMediaManager.Current.PlaybackController.PlayNext(requestFrom != RequestFrom.NonUI);
        }

        public Task PlayPrevious(RequestFrom requestFrom)
        {
            this.requestFrom = requestFrom;
            return CrossMediaManager.Current.PlaybackController.PlayPrevious(requestFrom != RequestFrom.NonUI);
        }

        public void SeekTo(int targetSeconds, bool play = false)
        {
            // Skips when the whole-second position already equals the target (12.9 s against
            // target 12) or when Duration is zero.
            if ((int)PlayingEventArgs.Position.TotalSeconds == targetSeconds ||
                PlayingEventArgs.Duration == TimeSpan.Zero)
            {
                return;
            }

            CrossMediaManager.Current.PlaybackController.SeekTo(targetSeconds, play);
        }

        public void Stop()
        {
            // Clearing the session first makes a running OnBeforePlay's finally block see a
            // mismatch and throw a cancellation.
            ClearOnBeforePlaySession();
            CrossMediaManager.Current.PlaybackController.Stop();
        }

        public Task Pause(bool clearOnBeforePlaySession, bool stopForeground, string caller)
        {
            // OnBeforePlay passes false so its own session survives its pause; other callers clear
            // the session to cancel any pending before-play.
            if (clearOnBeforePlaySession)
            {
                ClearOnBeforePlaySession();
            }

            return CrossMediaManager.Current.PlaybackController.Pause(stopForeground, caller);
        }

        private Task PlaySongWithOnBeforePlay(IMediaFile song, RequestFrom requestFrom)
        {
            // Cancels any play in progress
            this.requestFrom = requestFrom;
            // Playback is handed to the media manager with the item; OnBeforePlay is the hook
            // OnLoaded installed on it, and fromUser is true for UI sources.
            return CrossMediaManager.Current.Play(requestFrom != RequestFrom.NonUI, song);
        }

        /// <summary>
        /// For resume play only.
        /// </summary>
        private Task Play(bool fromUser)
        {
            // Resumes without naming an item.
            return CrossMediaManager.Current.PlaybackController.Play(fromUser);
        }

        private void ClearOnBeforePlaySession()
        {
            // Each setter raises PlaybackStatusChanged when its value changes.
            OnBeforePlaySession = null;
            PauseWhileOnBeforePlay = false;
        }

        private async Task OnBeforePlay(IMediaFile mediaFile)
        {
            // A fresh session per call; comparing it after the awaits shows whether this call was
            // superseded or cancelled.
            Guid session = Guid.NewGuid();
            OnBeforePlaySession = session;
            PauseWhileOnBeforePlay = false;

            try
            {
                NowPlayingSongItem nowPlayingSong = (NowPlayingSongItem)mediaFile;
                // CurrentTrack is set before any await, so subscribers see the new track while it
                // loads; only this object is saved, without waiting.
                CurrentTrack = nowPlayingSong;
                CommonUtilities.FireAndForget(Save(false));

                // UI requests pause current audio before loading; NonUI requests do not. Passing
                // false keeps this session alive.
                if (requestFrom != RequestFrom.NonUI)
                {
                    await Pause(false, false, nameof(OnBeforePlay)); // Stop current playing to start loading
                }

                // Revalidate URL
                var urlResult = await nowPlayingSong.GetUri(requestFrom == RequestFrom.FromUser_MainUI);
                // On success the item's Url is replaced; otherwise the result code is thrown in an
                // OperationResultException, the type HandlePlaybackFailure reads its code from.
                if (urlResult.Code == ResultCode.Success)
                {
                    nowPlayingSong.Url = urlResult.Result!;
                    // The ad is attempted only while this is still the active session and the user
                    // has not paused it.
                    if (session == OnBeforePlaySession && !PauseWhileOnBeforePlay)
                    {
                        var adTask = TryShowAd_BeforeStartAndAfterEnd(requestFrom);
                        if (requestFrom != RequestFrom.FromUser_MainUI)
                        {
                            // Requests not from the main UI wrap the ad in RunWithTimeout with
                            // 15000, so their playback is not held by the ad beyond that limit.
                            adTask = CommonUtilities.RunWithTimeout(adTask, 15000);
                        }

                        await adTask;
                    }
                }
                else
                {
                    throw new OperationResultException(urlResult.Code);
                }

                // Another before-play run changed CurrentTrack during the awaits, so this one
                // cancels.
                if (!ReferenceEquals(nowPlayingSong, CurrentTrack))
                {
                    throw new OperationCanceledException(nameof(OnBeforePlay) + "CurrentTrackChanged");
                }

                // Reached only when the URL succeeded and the track is still current.
                SongMetadataData.Store.Instance.OnBeforeBind(nowPlayingSong, true);
            }
            finally
            {
                // Runs on success and on exceptions. If this session is still current it is
                // cleared, and a pause requested during it pauses and throws a cancellation. If
                // the session was replaced or cleared, a cancellation is thrown. A throw here
                // replaces any exception from the try block.
                if (session == OnBeforePlaySession)
                {
                    bool pauseWhileOnBeforePlay = PauseWhileOnBeforePlay;
                    ClearOnBeforePlaySession();
                    if (pauseWhileOnBeforePlay)
                    {
                        CommonUtilities.FireAndForget(Pause(true, true, nameof(PauseWhileOnBeforePlay)));
                        throw new OperationCanceledException(nameof(PauseWhileOnBeforePlay));
                    }
                }
                else
                {
                    throw new OperationCanceledException($"OnBeforePlaySessionChanged Session: {OnBeforePlaySession != null}");
                }
            }
        }

        private static async Task TryShowAd_BeforeStartAndAfterEnd(RequestFrom requestFrom)
        {
            // RootEnabled skips all ads.
            if (AppSettingsData.RootEnabled) return;

            if (requestFrom == RequestFrom.FromUser_MainUI)
            {

                AdResult? interstitialResult = null;

                // Main-UI path: a rewarded ad first. interstitialResult becomes NothingShown only
                // when the rewarded result lacks AdShownOrSubscribed; no interstitial is launched
                // on this path.
                AdResult result = await AdLauncher.Instance.ShowRewardedAd();
                if (!result.HasFlag(AdResult.AdShownOrSubscribed))
                {
                    interstitialResult = AdResult.NothingShown;
                }

                // If anything was shown, the subscription snackbar appears and the next
                // full-screen ad time is pushed out by the configured minutes.
                if (result.HasFlag(AdResult.SomethingShown) || interstitialResult?.HasFlag(AdResult.SomethingShown) == true)
                {
                    ShowSubscriptionSnackbarIfNeeded();
                    CommonUtilities.FireAndForget(AdHelper.UpdateNextFullScreenAdShowTime_Save(AppSettingsData.Store.Instance.AppConfig.MinutesBetweenBeforePlayAdInterrupt));
                }

                // When neither result shows anything and the helper says an ad is due, the next ad
                // time is pushed out and the purchase dialog is awaited, so playback waits on it.
                if (result.HasFlag(AdResult.NothingShown) && interstitialResult?.HasFlag(AdResult.NothingShown) == true &&
                    AdHelper.ShouldShowAd_Subscriber_PreRelease_QuotaExpiration(out string? reason))
                {
                    CommonUtilities.FireAndForget(AdHelper.UpdateNextFullScreenAdShowTime_Save(AppSettingsData.Store.Instance.AppConfig.MinutesBetweenBeforePlayAdInterrupt));

                    await BillingManager.Instance.PurchaseWithDialog_NullIfNoSkuDetails();
                }
            }
            else
            {
                // Do not interrupt playback or it won't resume
                AdResult result = await AdLauncher.Instance.ShowInterstitialAd();
                // Other sources get only an interstitial, plus the snackbar if it showed
                // something.
                if (result.HasFlag(AdResult.SomethingShown))
                {
                    ShowSubscriptionSnackbarIfNeeded();
                }
            }
        }

        private void OnMediaFinished(object? sender, IMediaFile e)
        {
            // Finishing resets the request source to NonUI and re-arms the podcast seek, so an
            // automatic next track is treated as NonUI.
            ResetStatesForNextPlayback();
        }

        private void OnMediaRaceCondition(object? sender, string e)
        {
            // Only logged; no state changes.
            Logger.LogEvent("AudioPlayer", ("MediaRace_NowPlayingData", $"{nameof(OnMediaRaceCondition)} {e} Queue: {PlayQueue.Any()}"));
        }

        private void OnMediaFailed(object? sender, MediaFailedEventArgs e)
        {
            Exception exception = e.Exception;

            // Cancellations, such as those thrown by OnBeforePlay when superseded or paused, are
            // logged only, with no recovery.
            if (exception is OperationCanceledException)
            {
                Logger.LogEvent("AudioPlayer", ("MediaRace_NowPlayingData", $"{nameof(OnMediaFailed)} {exception.Message} Queue: {PlayQueue.Any()}"));
                return;
            }

            // Sanity, but will likely never hit
            if (!IsCurrentTrack(e.File))
            {
                Logger.LogEvent("AudioPlayer", ("MediaRace_NowPlayingData", $"{nameof(OnMediaFailed)} CurrentTrackChanged Queue: {PlayQueue.Any()}"));
                return;
            }

            // States are reset before recovery, so a replacement track starts as NonUI.
            ResetStatesForNextPlayback();

            HandlePlaybackFailure(exception, (NowPlayingSongItem)e.File);
        }

        /// <summary>
        /// Failure handling: error sound, then code-specific cleanup, then a next playable track or
        /// Stop, then a user message and a log event.
        /// </summary>
        private async void HandlePlaybackFailure(Exception? exception, NowPlayingSongItem songItem)
        {
            PlatformUtilities.PlayErrorSound();

            // Error is used when the exception is not an OperationResultException.
            var resultCode = ResultCode.Error;

            // result

            if (exception is OperationResultException result)
            {
                resultCode = result.ResultCode;
                if (result.ResultCode == ResultCode.Unauthorized_401)
                {
                    await AuthManager.InvalidateIfUnauthorized_401WithConnectivity_NonUI_Save(songItem, resultCode, nameof(HandlePlaybackFailure));
                }
                else if (result.ResultCode == ResultCode.DeviceStorageFileNotFound ||
                    result.ResultCode == ResultCode.YouTubeSongNotFound ||
                    result.ResultCode == ResultCode.NotFound_404)
                {
                    await DownloadManager.Instance.RegisterNotFound_Notify(songItem.UniqueId, true);

                    if (result.ResultCode == ResultCode.DeviceStorageFileNotFound)
                    {
                        // A missing device file is removed from the collection without sync and
                        // without undo, and the storage file is not deleted.
                        CollectionData.Store.Instance.DeleteFromCollection_Save(new[] { songItem }, DeleteIfStorageProviderOption.DoNotDelete, SaveOption.DoNotSync | SaveOption.DoNotCreateUndo);
                    }
                }
            }

            // next item to play

            IMediaFile? nextSongToPlay = null;

            // Example: queue [A, B], RepeatAll, both failing. A fails and is added, so B plays. B
            // fails and is added, so A is found again. A fails again, Add returns false, and
            // playback stops with the set cleared.
            if (playbackFailureNowPlayingIds.Add(songItem.NowPlayingId))
            {
                nextSongToPlay = await FindNextSongToPlay(songItem, resultCode);
            }

            if (nextSongToPlay != null)
            {
                await PlaySongWithOnBeforePlay(nextSongToPlay, RequestFrom.NonUI);
            }
            else
            {
                // Clearing lets a later manual play retry every track.
                playbackFailureNowPlayingIds.Clear();

                // Do not do Reset() or else the queue is gone.
                Stop();
            }

            // feedback

            UIManager.CheckResultAndShowMessageIfNeeded(resultCode, nextSongToPlay == null);

            // The implementation type name also prefixes the log key for the message.
            string? songItemImplType = songItem.SongItemImpl.GetType().Name;

            Logger.LogEvent_Message("PlaybackFailure",
                ("StopPlayback", (nextSongToPlay == null).ToString(CultureInfo.InvariantCulture)),
                ("Message_" + songItemImplType, SimplifyExceptionMessage(exception?.Message)),
                ("Repeat", Repeat.ToString()),
                ("SongItemImpl", songItemImplType),
                ("DownloadState", songItem.DownloadStateString()));
        }

        /// <summary>
        /// Tries three prefixes in order and keeps the first simplification; otherwise the message
        /// is returned unchanged, including null.
        /// </summary>
        private static string? SimplifyExceptionMessage(string? message)
        {
            if (CommonUtilities.TrySimplifyExceptionMessage(message, "AudioTrack init failed", out string? simplerMessage))
            {
                message = simplerMessage;
            }
            else if (CommonUtilities.TrySimplifyExceptionMessage(message, "Unable to connect to", out simplerMessage))
            {
                message = simplerMessage;
            }
            else if (CommonUtilities.TrySimplifyExceptionMessage(message, "java.io.FileNotFoundException", out simplerMessage))
            {
                message = simplerMessage;
            }

            return message;
        }

        /// <summary>
        /// Current repeat settings and online state is taken into account for cascading playback.
        /// </summary>
        private async Task<IMediaFile?> FindNextSongToPlay(NowPlayingSongItem songItem, ResultCode resultCode)
        {
            // Podcasts never auto-advance after a failure.
            if (songItem.IsPodcast)
            {
                // Podcast should wait for user action.
                return null;
            }

            var connectivity = await ConnectivityHelper.Instance.GetConnectivityState();
            bool offline = connectivity == ConnectivityState.Offline;

            // Computed once and captured by IsPlayable for every candidate.
            bool screenOnOrAllowYouTubeScreenOff = await ScreenManager.Instance.IsScreenOnOrAllowScreenOff();

            bool displayOverOtherAppsPermissionDenied = resultCode == ResultCode.DisplayOverOtherAppsPermissionDenied;

            // RepeatOne retries the same track if it is playable; together with the failure set, a
            // second failure of that track stops playback.
            if (Repeat == RepeatType.RepeatOne)
            {
                return IsPlayable(songItem) ? songItem : null;
            }

            // Loop through rest of queue
            int currentIndex = PlayQueue.IndexOf(songItem);
            // Searches only after the failed track. If IndexOf returns -1 because the track is
            // gone, Skip(0) scans the whole queue.
            IMediaFile? nextSongToPlay = PlayQueue.Skip(currentIndex + 1).FirstOrDefault(IsPlayable);

            // Otherwise, loop to top
            if (nextSongToPlay == null && Repeat == RepeatType.RepeatAll)
            {
                // Only RepeatAll wraps to the top, which may return the failed track itself; any
                // other mode returns null, which stops playback.
                nextSongToPlay = PlayQueue.FirstOrDefault(IsPlayable);
            }

            return nextSongToPlay;

            // Offline, a track needs offline availability and allowed cache playing. YouTube needs
            // the screen on or screen-off allowed, and no denied overlay permission.
            bool IsPlayable(IMediaFile k)
            {
                var song = (NowPlayingSongItem)k;
                if (offline && (!song.IsAvailableOffline || !song.AllowOfflineCachePlaying))
                {
                    return false;
                }

                // YouTube should be online and ignore cache check.
                if (song.IsYouTube && (!screenOnOrAllowYouTubeScreenOff || displayOverOtherAppsPermissionDenied))
                {
                    return false;
                }

                return true;
            }
        }

        internal static void ShowSubscriptionSnackbarIfNeeded()
        {
            // Users with any purchase never see the snackbar.
            if (AppSettingsData.Store.Instance.HasPurchasedSkus()) return;

            UIManager.ShowSnackbar(AppResource.String.inapp_subscription_toast, AppResource.String.inapp_subscription_turn_off_ads,
                async () => await BillingManager.Instance.PurchaseWithOneClick());
        }

        private void OnStatusChanged(object? sender, MediaPlayerStatus e)
        {
            // A Stopped status resets states just like a finish.
            if (e == MediaPlayerStatus.Stopped)
            {
                // May possibly be eliminated due to resetting of states at OnMediaFailed, etc
                ResetStatesForNextPlayback();
            }

            PlaybackStatusChanged?.Invoke(this, EventArgs.Empty);
        }

        private async void UpdatePlayingPosition(object? sender, PlayingEventArgs args)
        {
            // Stored and broadcast on every update, whatever the status.
            PlayingEventArgs = args;
            PlayingChanged?.Invoke(this, EventArgs.Empty);

            NowPlayingSongItem? currentTrack = CurrentTrack;
            if (currentTrack != null && PlaybackStatus == MediaPlayerStatus.Playing)
            {
                // Once per track, the first update received while Playing seeks a podcast to its
                // resume target.
                if (seekOnNextPlaybackIfPodcast)
                {
                    seekOnNextPlaybackIfPodcast = false;

                    if (currentTrack.IsPodcast)
                    {
                        SeekTo(GetSeekTargetForPodcast());
                    }
                }

                var positionSeconds = (int)args.Position.TotalSeconds;
                // Example: positions 1 and 5 each tick, so the count reaches 2 at about 5 seconds
                // and confirmation runs.
                if (positionSeconds % 4 == 1) // Shortest refresh rate is ~1 second, and ideally be on 1 since the seek on next playback podcast triggers at 0
                {
                    currentTrackTotalPlayedFourSecDurationSteps++;
                    // Exact equality makes confirmation run once per track, since the CurrentTrack
                    // setter resets the counter.
                    if (currentTrackTotalPlayedFourSecDurationSteps == 2)
                    {
                        await OnConfirmAudioPlaying(currentTrack);
                    }

                    if (currentTrack.IsPodcast && positionSeconds > 4) // Only start playing counting from after the initial seek
                    {
                        await Task.Delay(600); // Delay to reduce accidentally triggering on short playback.
                        if (ReferenceEquals(currentTrack, CurrentTrack)) // Check track still the same
                        {
                            // Records a 4-second step of podcast progress; once RegisterPlaying
                            // succeeds with more than 30 seconds played in total and the episode
                            // is not downloaded, a download is queued without waiting.
                            if (PodcastPlayingData.Store.Instance
                                .RegisterPlaying(currentTrack.UniqueId, positionSeconds, (int)args.Duration.TotalSeconds, 4, out PodcastPlayingData.PlayingItem playingItem) &&
                                playingItem.TotalPlayedDurationSeconds > 30 &&
                                DownloadManager.Instance.GetDownloadState(currentTrack) == DownloadManager.DownloadState.NotDownloaded)
                            {
                                CommonUtilities.FireAndForget(DownloadManager.Instance.Enqueue(currentTrack, false));
                            }
                        }
                    }
                }

                // The sleep timer is checked only on Playing updates. Within 3 seconds of the due
                // time it pauses; an update that arrives after the due time has already passed
                // clears the timer without pausing.
                if (sleepDueTime != null)
                {
                    var leftDuration = sleepDueTime.Value - DateTimeOffset.UtcNow;
                    if (leftDuration <= TimeSpan.FromSeconds(3))
                    {
                        if (leftDuration >= TimeSpan.Zero)
                        {
                            await Pause(true, true, "SleepTimer");
                        }

                        sleepDueTime = null;
                    }
                }
            }

        }

        /// <summary>
        /// Runs once per track, after about two 4-second ticks of real playback.
        /// </summary>
        private async Task OnConfirmAudioPlaying(NowPlayingSongItem currentTrack)
        {
            // Also clear not found files so the song stays playable
            await DownloadManager.Instance.RegisterNotFound_Notify(currentTrack.UniqueId, false);

            // A confirmed playback clears the failure set, allowing auto-skip on later failures
            // again.
            playbackFailureNowPlayingIds.Clear();

            // Download next songs in queue
            if (PlayQueue.Index >= 0 && PlayQueue.Count > 0)
            {
                // Wraps to the start: Index 9 of 10 gives 0. The next entry is pre-cached only if
                // it is not a podcast and caching is allowed.
                int nextIndex = (PlayQueue.Index + 1) % PlayQueue.Count;
                var song = (SongItem)PlayQueue[nextIndex];
                if (!song.IsPodcast && ItemActionHelper.AllowCache(song))
                {
                    CommonUtilities.FireAndForget(DownloadManager.Instance.Enqueue(song, false));
                }
            }

            // RegisterLastPlayed_Save before AddToHistory_Save_Notify, so that NowPlaying can receive update
            if (currentTrack.IsPodcast)
            {
                await PodcastData.Store.Instance.RegisterLastPlayed_Save(currentTrack);
            }
            else
            {
                await CollectionData.Store.Instance.RegisterLastPlayed_Save(currentTrack);
                await CloudPlaylistManager.RegisterPlay(currentTrack);
            }

            var appSettingsData = AppSettingsData.Store.Instance;

            // Post-increment: with a stored 41, 41 is logged and 42 is saved.
            int playCount = appSettingsData.PlayCount++;
            await AppSettingsData.Store.SaveAsync();

            // Set only at the first confirmation, so Uptime measures from then.
            uptimeStarted ??= DateTimeOffset.UtcNow;

            string? songItemImplType = currentTrack.SongItemImpl.GetType().Name;

            // Country Match When user is logged into a VPN in Malaysia but has settings language in English
            // may result in matching of twoLetterCountryCode 'US' while actual location is 'MY'.

            // However, a download that starts in Spain and ends while failing over to United States due
            // to VPN kicking in while still playing music will stay as the initial country source
            // which is what we want for analytics downloads anyways.

            int sdkVersion = PlatformUtilities.GetSdkVersion();
            string sdkVersionString = sdkVersion.ToString(CultureInfo.InvariantCulture);

            string twoLetterCountryCode = PlatformUtilities.GetTwoLetterCountryCode();
            string country = appSettingsData.AppConfig.IpCountry;

            // Used to prevent country cardinality explosion
            string countryCardinalityBucket = twoLetterCountryCode + " (" + country + ")";

            // Case-insensitive: "US" and "us" match and log "US"; "US" against "MY" logs the
            // bucket "US (MY)".
            bool countryMatch = string.Equals(twoLetterCountryCode, country, StringComparison.OrdinalIgnoreCase);
            string countryLog = countryMatch ? twoLetterCountryCode : countryCardinalityBucket;

            // Counts and durations are logged as buckets rather than raw values.
            Logger.LogEvent_Silence("Config", ("HasFloatingPermission", FloatingViewManager.HasPermission.ToString(CultureInfo.InvariantCulture)),
                (nameof(appSettingsData.AccelerometerStepCount), appSettingsData.AccelerometerStepCount.ToString(CultureInfo.InvariantCulture)),
                ("CountryMatch", countryMatch + (countryMatch ? string.Empty : " " + countryCardinalityBucket)),
                ("Uptime", CommonUtilities.GetNumberBucket((DateTimeOffset.UtcNow - uptimeStarted)!.Value.TotalHours, 10)!),
                ("Version", sdkVersionString),
                ("Language", PlatformUtilities.GetTwoLetterLanguageCode()),
                ("Country", countryLog),
                ("InstallDuration", CommonUtilities.GetNumberBucket(appSettingsData.GetInstallDuration().TotalDays, 10)!),
                ("SignedIn", AuthManager.IsAnySignedIn().ToString(CultureInfo.InvariantCulture)));

            // SongCount, PlayCount and SyncDataPlayCount may help better check for auto-account creation errors during PreRelease.
            Logger.LogEvent(nameof(Play),
                ("SongCount", CommonUtilities.GetNumberBucket(CollectionData.Store.Instance.SongCount, 200)!),
                ("MyYouTubePlaylistCount", CommonUtilities.GetNumberBucket(YouTubePlaylistData.Store.Instance.AllMyYouTubePlaylistIds.Count, 10)!),
                ("PlayCount", CommonUtilities.GetNumberBucket(playCount, 100)!),
                ("SyncDataPlayCount", CommonUtilities.GetNumberBucket(SyncData.GetMaxPlayCount(), 100)!),
                ("CreatedBy", currentTrack.CreatedBy.ToString()),
                ("SongItemImpl", songItemImplType),
                ("DownloadState_" + songItemImplType, currentTrack.DownloadStateString())
            );
        }

        private int GetSeekTargetForPodcast()
        {
            // Returns 0 when there is no current track or its UniqueId is empty.
            int seekTarget = 0;
            string? uniqueId = CurrentTrack?.UniqueId;
            if (!string.IsNullOrEmpty(uniqueId))
            {
                seekTarget = PodcastPlayingData.Store.Instance.GetSeekTarget(uniqueId);
            }

            return seekTarget;
        }

        private void ResetStatesForNextPlayback()
        {
            // NonUI is the default until the next request records a source.
            requestFrom = RequestFrom.NonUI;
            seekOnNextPlaybackIfPodcast = true;
        }

        private NowPlayingSongItem[] GetUnshuffledSongs()
        {
            // Not fun but does the job for now.
            // Considered implementing a flip instead, but there will probably be issues
            // with songs added while shuffle is enabled, move PlayQueue.Index seeking, etc.

            // Use reflection to pull the source queue
            var unshuffledField = typeof(MediaQueue).GetField("unshuffledQueue",
                BindingFlags.NonPublic | BindingFlags.Instance);

            // Pull from unshuffled if available, otherwise just assume the PlayQueue itself
            IList<IMediaFile>? source = (IList<IMediaFile>?)unshuffledField?.GetValue(PlayQueue);
            // Falls back to the visible queue when the field does not exist or holds null.
            source ??= PlayQueue;

            // The cast requires every queue item to be a NowPlayingSongItem.
            return source.Cast<NowPlayingSongItem>().ToArray();
        }

        /// <summary>
        /// First-load path: only an empty queue is filled, and the current track and shuffle flag
        /// are restored into it. Otherwise the queue already has content, and this object adopts
        /// the queue's shuffle flag instead.
        /// </summary>
        public void Initialize(NowPlayingSongItem[] nowPlayingSongItems)
        {
            if (PlayQueue.Count == 0)
            {
                PlayQueue.AddRange(nowPlayingSongItems);
                PlayQueueChanged?.Invoke(this, false);
                string nowPlayingId = CurrentTrackNowPlayingId;
                if (!string.IsNullOrEmpty(nowPlayingId))
                {
                    // The match on the saved ID ignores case; if none matches, CurrentTrack gets
                    // null.
                    CurrentTrack = nowPlayingSongItems.FirstOrDefault(key => key.NowPlayingId.EqualsIgnoreCase(nowPlayingId));
                    PlayQueue.SetTrackAsCurrent(CurrentTrack);
                }

                // Shuffle is applied after the songs and current track are in place.
                PlayQueue.IsShuffled = IsShuffled;
            }
            else
            {
                IsShuffled = PlayQueue.IsShuffled;
            }
        }

        /// <summary>
        /// Saves only according to individual need. If <paramref name="songsData"/> is false, <see cref="CollectionData.Store.Instance"/> must manage its saves.
        /// </summary>
        /// <param name="songsData">Save queue not including insignificant track properties, i.e. UI properties.</param>
        public async Task Save(bool songsData)
        {
            // This object is always saved; songsData additionally writes the queue songs.
            await Store.SaveAsync();

            if (songsData)
            {
                NowPlayingSongItem[] unshuffled = GetUnshuffledSongs();
                // The unshuffled order is written, so the stored queue does not depend on the
                // shuffle state.
                await (await NowPlayingSongsData.Store.GetInstanceAsync()).Save(unshuffled);
            }
        }

        private static void OnLoaded(NowPlayingData instance)
        {
            var mediaQueue = CrossMediaManager.Current.MediaQueue;
            mediaQueue.PropertyChanged += instance.OnMediaQueuePropertyChanged;
            // Pushes the persisted repeat into the queue; shuffle is pushed later by Initialize.
            mediaQueue.Repeat = instance.Repeat;
            CrossMediaManager.Current.MediaFailed += instance.OnMediaFailed;
            CrossMediaManager.Current.MediaFinished += instance.OnMediaFinished;
            CrossMediaManager.Current.StatusChanged += instance.OnStatusChanged;
            CrossMediaManager.Current.PlayingChanged += instance.UpdatePlayingPosition;
            CrossMediaManager.Current.MediaRaceCondition += instance.OnMediaRaceCondition;
            // Every play through the media manager's before-play hook runs OnBeforePlay on this
            // instance.
            CrossMediaManager.Current.SetOnBeforePlay(instance.OnBeforePlay);

            // Initializes to read the NowPlayingData for the queue to be populated.
            CommonUtilities.FireAndForget(NowPlayingSongsData.Store.GetInstanceAsync());
        }
    }
}
