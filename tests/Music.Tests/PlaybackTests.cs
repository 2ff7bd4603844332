/*
 * Drives the now-playing store, its play queue and the media player on the Android main looper,
 * checking queue order, current track, status and position after each action. The constructor
 * resets shared state before every test: player stopped, no sleep timer, shuffle off, repeat-all,
 * and no full-screen ad due. Reload starts a queue and waits for Playing. Run awaits async work
 * and Do runs plain work on the main looper, and Until from AppFixture polls for outcomes that
 * arrive later. Tracks come from AppFixture.Song, and LocalServer serves WAV bytes where a test
 * streams a remote file.
 */
using Android.OS;
using AndroidHost;
using Plugin.MediaManager;
using Plugin.MediaManager.Abstractions;
using Plugin.MediaManager.Abstractions.Enums;
using Xunit;
using static Music.Tests.AppFixture;

namespace Music.Tests
{
    /// <summary>
    /// The play queue, the engine and the now-playing screen, with WAV files of the
    /// test's own in the device's music folder.
    /// </summary>
    public class PlaybackTests
    {
        static NowPlayingData Data => NowPlayingData.Store.Instance;
        static IMediaQueue Queue => Data.PlayQueue;
        static MediaPlayerStatus Status => CrossMediaManager.Current.Status;
        /// <summary>
        /// Read from the store's last playing event, so it moves only as the store reports
        /// progress.
        /// </summary>
        static double Position => Data.PlayingEventArgs.Position.TotalSeconds;

        public PlaybackTests()
        {
            AppFixture.Start();
            Looper.MainLooper.Invoke(() =>
            {
                // Sets the next full-screen ad a day ahead so that no ad falls due while a test
                // runs.
                AppSettingsData.Store.Instance.NextFullScreenAdShowTime = DateTime.UtcNow.AddDays(1);
                // Each test starts from the same state, whatever the previous test left behind.
                Data.Stop();
                Data.SetSleepTimer(null);
                Queue.IsShuffled = false;
                Queue.Repeat = RepeatType.RepeatAll;
            });
        }

        /// <summary>
        /// Run awaits an async action on the main looper, and Do runs a plain action there; store
        /// calls in these tests go through one of the two.
        /// </summary>
        static void Run(Func<Task> action) => Looper.MainLooper.Run(action);

        static void Do(Action action) => Looper.MainLooper.Invoke(action);

        static void Reload(SongItem[] songs, int? start, bool podcast = false)
        {
            // A null start index means shuffle, as the first test shows. The call returns before
            // playback starts, so Until waits for Playing.
            Run(() => Data.Reload_Save_Notify(songs, start, podcast, "test"));
            Until(() => Status == MediaPlayerStatus.Playing);
        }

        /// <summary>
        /// Names in current queue order, read on the main looper; while shuffled this is the
        /// shuffled order.
        /// </summary>
        static string[] Names() => Looper.MainLooper.Invoke(() => Queue.Cast<SongItem>().Select(k => k.Name).ToArray());

        /// <summary>
        /// True only while the player is playing and the store's current track has this name; a
        /// paused or loading track does not count.
        /// </summary>
        static bool Playing(string name) => Status == MediaPlayerStatus.Playing && Data.CurrentTrack?.Name == name;

        [Fact]
        public void Reload_PlaysStartSong_ShufflesOnNull_IgnoresEmpty()
        {
            // Start index 1 plays b unshuffled; a null start shuffles and makes the new first
            // queue item current; an empty list leaves the current track and the three-item queue
            // untouched.
            var songs = new[] { Song("a"), Song("b"), Song("c") };
            Reload(songs, 1);
            Assert.True(Playing("b"));
            Assert.False(Queue.IsShuffled);

            Reload(songs, null);
            Assert.True(Queue.IsShuffled);
            Assert.Same(Queue[0], Data.CurrentTrack);

            var current = Data.CurrentTrack;
            // Called directly rather than through Reload, because an empty list starts nothing and
            // Reload would wait for Playing forever.
            Run(() => Data.Reload_Save_Notify(Array.Empty<SongItem>(), 0, false, "none"));
            Assert.Same(current, Data.CurrentTrack);
            Assert.Equal(3, Queue.Count);
        }

        [Fact]
        public void AddToPlayNext_AddToNowPlaying_EndPodcastQueue()
        {
            // Play-next on a podcast queue replaces it instead of extending it: the queue becomes
            // x1, x2, IsPodcast turns false and x1 starts.
            var episode = Song("episode", podcast: true);
            Reload(new[] { episode }, 0, true);

            Run(() => Data.AddToPlayNext_Save(new[] { Song("x1"), Song("x2") }));
            Assert.False(Data.IsPodcast);
            Assert.Equal(new[] { "x1", "x2" }, Names());
            Until(() => Playing("x1"));

            // With x1 playing, play-next inserts right after the current track (x1, n1, n2, x2)
            // and leaves x1 playing.
            Run(() => Data.AddToPlayNext_Save(new[] { Song("n1"), Song("n2") }));
            Assert.Equal(new[] { "x1", "n1", "n2", "x2" }, Names());
            Assert.True(Playing("x1"));

            // These arguments put i1 at the head and make it current; the next call, with true and
            // null, appends e1 at the end and keeps i1 playing.
            Run(() => Data.AddToNowPlaying_Save_Notify(new[] { Song("i1") }, false, true));
            Assert.Equal(new[] { "i1", "x1", "n1", "n2", "x2" }, Names());
            Until(() => Playing("i1"));

            Run(() => Data.AddToNowPlaying_Save_Notify(new[] { Song("e1") }, true, null));
            Assert.Equal("e1", Names().Last());
            Assert.Equal("i1", Data.CurrentTrack.Name);
        }

        [Fact]
        public void NowPlayingScreen_ListsQueue_TapPlays_TapCurrentRestarts_NotificationTapOpensIt()
        {
            Reload(new[] { Song("s1"), Song("s2"), Song("s3") }, 0);
            Host.Input("tap tab_playlists");
            // Waits until s1 appears on screen before tapping it.
            Until(() => Host.Screen().Contains("TextView \"s1\""));
            // A tap on the notification's title sends its content intent: the now-playing screen.
            string screen = Host.Input("tap s1");
            Assert.Contains("s3", screen);
            Assert.Contains("Now playing", screen);

            // Row 2 is s3. Tapping the current row again after a seek to 7 s restarts the track,
            // so Position falls under 2.
            Host.Input("tap list_now_playing 2");
            Until(() => Playing("s3"));

            Do(() => Data.SeekTo(7));
            Host.Input("tap list_now_playing 2");
            Until(() => Position < 2);

            var episode = Song("ep3", podcast: true);
            // Registers saved progress for the episode. After Reload it resumes at 6 s or later,
            // and tapping its row after a seek to 2 s goes back to the saved point instead of
            // restarting.
            Do(() => PodcastPlayingData.Store.Instance.RegisterPlaying(episode.UniqueId, 6, 45, 4, out _));
            Reload(new[] { episode }, 0, true);
            Until(() => Position >= 6);
            Do(() => Data.SeekTo(2));
            Host.Input("tap list_now_playing 0");
            Until(() => Position >= 6);
        }

        [Fact]
        public void PlayPause_Next_Previous_Seek_Back10_Forward30_Stop_MediaButtons()
        {
            // Media buttons pause and resume first, then PlayPause toggles twice from the main UI.
            Reload(new[] { Song("t1"), Song("t2"), Song("t3") }, 0);
            // A headset's buttons reach the app through the media session's callback.
            Host.Input("media pause");
            Until(() => Status == MediaPlayerStatus.Paused);
            Host.Input("media play");
            Until(() => Playing("t1"));
            Run(() => Data.PlayPause(RequestFrom.FromUser_MainUI));
            // A pause from PlayPause has taken effect when Run returns, so it is asserted at once;
            // resuming is polled.
            Assert.Equal(MediaPlayerStatus.Paused, Status);
            Run(() => Data.PlayPause(RequestFrom.FromUser_MainUI));
            Until(() => Playing("t1"));

            Run(() => Data.PlayNext(RequestFrom.FromUser_MainUI));
            Until(() => Playing("t2"));
            Run(() => Data.PlayPrevious(RequestFrom.FromUser_MainUI));
            Until(() => Playing("t1"));

            // Backward10 from 20 s lands near 10; from 3 s it stops at 0 rather than going
            // negative.
            Do(() => Data.SeekTo(20));
            Assert.InRange(Position, 20, 21);
            Do(Data.Backward10);
            Assert.InRange(Position, 10, 11);
            Do(() => Data.SeekTo(3));
            Do(Data.Backward10);
            Assert.InRange(Position, 0, 1);

            // Forward 30 s from 30 s is clamped to the end (45 s): the track ends and the next plays.
            Do(() => Data.SeekTo(30));
            Do(Data.Forward30);
            Until(() => Playing("t2"));
            // Next after removing the playing track (undo pending) plays the track that followed it.
            Do(() => Queue.Remove(Data.CurrentTrack));
            Run(() => Data.PlayNext(RequestFrom.FromUser_MainUI));
            Until(() => Playing("t3"));

            // Stop also resets the reported duration to zero, not only the status.
            Host.Input("media stop");
            Assert.Equal(MediaPlayerStatus.Stopped, Status);
            Assert.Equal(TimeSpan.Zero, Data.PlayingEventArgs.Duration);
        }

        [Fact]
        public void ShuffleRepeat_Saved_RepeatOneFallsBack()
        {
            // Shuffle moves the playing track r2 to queue index 0, and unshuffling brings back the
            // original order. The saved XML is polled because it is written after the toggle
            // returns.
            Reload(new[] { Song("r1"), Song("r2"), Song("r3"), Song("r4") }, 1);
            Do(Data.ToggleShuffle);
            Assert.True(Data.IsShuffled);
            Assert.Same(Queue[0], Data.CurrentTrack);
            string file = Path.Combine(AppFixture.FilesDir, "NowPlayingData.xml");
            Until(() => File.ReadAllText(file).Contains("<IsShuffled>true"));
            Do(Data.ToggleShuffle);
            Assert.Equal(new[] { "r1", "r2", "r3", "r4" }, Names());

            // One toggle from RepeatAll gives RepeatOne. A user Next still moves on to r3 and
            // drops back to RepeatAll, so RepeatOne does not trap an explicit skip.
            Do(Data.ToggleRepeat);
            Assert.Equal(RepeatType.RepeatOne, Data.Repeat);
            Until(() => File.ReadAllText(file).Contains("<Repeat>RepeatOne"));
            Run(() => Data.PlayNext(RequestFrom.FromUser_MainUI));
            Until(() => Playing("r3"));
            Assert.Equal(RepeatType.RepeatAll, Data.Repeat);
        }

        [Fact]
        public void SleepTimer_PausesWhenDue()
        {
            Reload(new[] { Song("z1") }, 0);
            // A 2 s timer reports between 1 and 2 s left, pauses playback when due, and then
            // reports no timer at all.
            Do(() => Data.SetSleepTimer(TimeSpan.FromSeconds(2)));
            Assert.InRange(Data.GetSleepTimerLeftDuration_IfExists().Value.TotalSeconds, 1, 2);
            Until(() => Status == MediaPlayerStatus.Paused);
            Assert.Null(Data.GetSleepTimerLeftDuration_IfExists());
        }

        [Fact]
        public void Failure_SkipsToPlayable_StopsOnSecondFailure_RemovesMissingFile()
        {
            // The unplayable song is first put in the collection so its removal can be observed;
            // Reload still reaches Playing because playback skips to good.
            var missing = Song("missing", 0);
            Run(() => CollectionData.Store.Instance.AddToCollection_Notify_NotSave_NotSync(new[] { missing }, true));
            Reload(new[] { missing, Song("good") }, 0);
            Assert.True(Playing("good"));
            Until(() => !CollectionData.Store.Instance.Songs.Any(k => k.UniqueId == missing.UniqueId));

            // Two failing tracks in a row stop playback but stay in the queue; called directly
            // because Playing never comes.
            Run(() => Data.Reload_Save_Notify(new[] { Song("bad1", -1), Song("bad2", -1) }, 0, false, "test"));
            Until(() => Status == MediaPlayerStatus.Stopped);
            Assert.Equal(2, Queue.Count);
        }

        [Fact]
        public void ConfirmedPlayback_SavesPlay_CachesNext_PodcastProgress()
        {
            // A 2 s WAV served locally as the track after the confirmed one.
            LocalServer.Map("music.test").Set("/next.wav", 200, Play.Wav(2000));
            var song = Song("confirmed");
            var next = new SongItem { UniqueId = "http://music.test/next.wav", UriRetrieverKey = "http://music.test/next.wav", Name = "next" };
            Run(() => CollectionData.Store.Instance.AddToCollection_Notify_NotSave_NotSync(new[] { song }, true));
            int playCount = AppSettingsData.Store.Instance.PlayCount;

            Reload(new[] { song, next }, 0);
            Do(() => Data.SeekTo(1));
            Do(() => Data.SeekTo(5));
            // Once playback counts as confirmed, the settings play count rises by one, the
            // following remote track is downloaded, and the song's own LastPlayed and PlayCount
            // change.
            Until(() => AppSettingsData.Store.Instance.PlayCount == playCount + 1);
            Until(() => DownloadManager.Instance.GetDownloadState(next) == DownloadManager.DownloadState.Downloaded);
            var item = CollectionData.Store.Instance.Songs.First(k => k.UniqueId == song.UniqueId);
            Assert.NotNull(item.LastPlayed);
            Assert.Equal(1, item.PlayCount);

            var episode = Song("ep8", podcast: true);
            Reload(new[] { episode }, 0, true);
            // Past the first second, where the resume seek (to 0: nothing saved) happens.
            Until(() => Playing("ep8") && Position is >= 1 and < 5);
            Do(() => Data.SeekTo(9));
            // A seek to 9 s becomes the episode's saved position.
            Until(() => PodcastPlayingData.Store.Instance.Items.FirstOrDefault(k => k.UniqueId == episode.UniqueId)?.PositionSeconds == 9);
            Assert.True(Position >= 9);
        }

        [Fact]
        public void PlayingUpdates_EachSecondOnce_StreamFromZero()
        {
            LocalServer.Map("music.test").Set("/ticks.wav", 200, Play.Wav(3500));
            var seconds = new List<int>();
            // Records the whole second of each PlayingChanged event while playing; a 3.5 s stream
            // must give 0, 1, 2, 3, each exactly once and starting from 0.
            EventHandler record = (s, e) => { if (Status == MediaPlayerStatus.Playing) seconds.Add((int)Position); };
            // Repeat none so the single track stops at its end instead of looping forever.
            Do(() => { Queue.Repeat = RepeatType.None; Data.PlayingChanged += record; });
            Reload(new[] { new SongItem { UniqueId = "http://music.test/ticks.wav", UriRetrieverKey = "http://music.test/ticks.wav" } }, 0);
            Until(() => Status == MediaPlayerStatus.Stopped);
            Do(() => Data.PlayingChanged -= record);
            Assert.Equal(new[] { 0, 1, 2, 3 }, seconds);
        }

        [Fact]
        public void EndOfTrack_RepeatOneReplays_NoneStopsAtEnd_DragMovesTrack()
        {
            int finished = 0;
            EventHandler<IMediaFile> onFinished = (s, e) => finished++;
            CrossMediaManager.Current.MediaFinished += onFinished;
            // With RepeatOne, m1 finishes once and plays again. Switched to None, m1's second end
            // and m2's end make three finishes, and then playback stops.
            Reload(new[] { Song("m1", 1), Song("m2", 1) }, 0);
            Do(() => Queue.Repeat = RepeatType.RepeatOne);
            Until(() => finished == 1 && Playing("m1"));
            Do(() => Queue.Repeat = RepeatType.None);
            Until(() => finished == 3 && Status == MediaPlayerStatus.Stopped);
            CrossMediaManager.Current.MediaFinished -= onFinished;

            Host.Input("tap tab_now_playing");
            // Dragging row 0 onto row 1 swaps the two, and the comparer then orders the new first
            // item before the second, so the ordering keys follow the move.
            Host.Input("move list_now_playing 0 1");
            Assert.Equal(new[] { "m2", "m1" }, Names());
            Assert.True(MediaFileComparer.Instance.Compare(Queue[0], Queue[1]) < 0);
        }

        [Fact]
        public void QueueCurrentShuffleRepeat_SurviveRestart()
        {
            Reload(new[] { Song("q1"), Song("q2"), Song("q3") }, 1);
            Do(Data.ToggleShuffle);
            Do(Data.ToggleRepeat);
            string current = Data.CurrentTrackNowPlayingId;
            // Save(true) writes the state and the songs; fresh StorageInstance objects read them
            // back as a restart would. The saved songs stay in original order while shuffled.
            Run(() => Data.Save(true));

            var saved = new StorageInstance<NowPlayingData>(null).Instance;
            var savedSongs = new StorageInstance<NowPlayingSongsData>(null).Instance.Songs;
            Assert.Equal(new[] { "q1", "q2", "q3" }, savedSongs.Select(k => k.Name));

            // Clears the live queue and rebuilds it from the saved copy: the saved current track
            // comes first, shuffle and repeat are restored, and unshuffling gives the original
            // order.
            Do(() =>
            {
                Data.Stop();
                Queue.IsShuffled = false;
                Queue.Clear();
                saved.Initialize(savedSongs);
                Queue.Repeat = saved.Repeat;
            });
            Assert.Equal(current, saved.CurrentTrack.NowPlayingId);
            Assert.Same(saved.CurrentTrack, Queue[0]);
            Assert.True(Queue.IsShuffled);
            Assert.Equal(RepeatType.RepeatOne, Queue.Repeat);
            Do(Data.ToggleShuffle);
            Assert.Equal(new[] { "q1", "q2", "q3" }, Names());
        }
    }
}
