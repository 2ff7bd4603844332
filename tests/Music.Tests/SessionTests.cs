/*
 * Checks the media notification, the audio service and the media session: which actions the
 * notification offers, the wake and Wi-Fi locks held while playing, and what each action does.
 * Play holds helpers that other test files also use: main-looper accessors for status, current
 * track and queue, a WAV builder, and Load, which starts a queue and waits for Playing. Posted,
 * Actions and Locks turn platform manager state into strings. Stop waits until the notification,
 * foreground state and locks are all gone, so the next test starts with none of them.
 */
using System.Reflection;
using Android.App;
using Android.Content;
using Android.Net.Wifi;
using Android.OS;
using AndroidHost;
using Music.D;
using Plugin.MediaManager;
using Plugin.MediaManager.Abstractions.Enums;
using Xunit;
using static Music.Tests.AppFixture;
using static Music.Tests.Play;
using Status = Plugin.MediaManager.Abstractions.Enums.MediaPlayerStatus;

namespace Music.Tests
{
    internal static class Play
    {
        public static NowPlayingData Data => NowPlayingData.Store.Instance;
        public static Status State => Main(() => CrossMediaManager.Current.Status);
        public static string Current => Main(() => Data.CurrentTrack?.Name);
        public static string[] Queue => Main(() => Data.PlayQueue.Cast<SongItem>().Select(k => k.Name).ToArray());
        public static T Main<T>(Func<T> func) => Looper.MainLooper.Invoke(func);
        public static void Main(Action action) => Looper.MainLooper.Invoke(action);
        public static bool Shows(string text) => Host.Screen().Contains(text);
        /// <summary>
        /// Only the first line of the host's reply is checked for an error, so tapping something
        /// absent fails the test at once.
        /// </summary>
        public static void Tap(string what) => Assert.DoesNotContain("error:", Host.Input("tap " + what).Split('\n')[0]);

        /// <summary>
        /// A silent WAV file's bytes: 1000 Hz, 8 bit, mono, so one byte a millisecond.
        /// </summary>
        public static byte[] Wav(int ms)
        {
            // A 44-byte header, then ms zero bytes. The RIFF size is 36 plus the data length,
            // followed by a 16-byte PCM fmt chunk (format 1, one channel), 1000 samples and 1000
            // bytes a second, 1-byte blocks and 8 bits. Wav(2000) is 2044 bytes and lasts 2 s.
            var stream = new MemoryStream();
            var w = new BinaryWriter(stream);
            w.Write("RIFF"u8); w.Write(36 + ms); w.Write("WAVEfmt "u8); w.Write(16); w.Write((short)1); w.Write((short)1);
            w.Write(1000); w.Write(1000); w.Write((short)1); w.Write((short)8); w.Write("data"u8); w.Write(ms); w.Write(new byte[ms]);
            return stream.ToArray();
        }

        public static void Load(bool shuffle, params SongItem[] songs)
        {
            // A shuffled load passes a null start index. The podcast flag is read from the first
            // song, so at least one song is required.
            Looper.MainLooper.Run(() => Data.Reload_Save_Notify(songs, shuffle ? null : 0, songs[0].IsPodcast, "tests"));
            Until(() => State == Status.Playing);
        }
    }

    public class SessionTests
    {
        public SessionTests() => AppFixture.Start();

        static Notification Posted => App.Instance.GetService<NotificationManager>(Context.NotificationService).GetPosted(1);
        static string Actions => string.Join(",", Posted?.Actions.Select(a => a.Title) ?? new string[0]);
        static AudioService Service => Looper.MainLooper.Run(() => AudioService.BindService().GetService());
        /// <summary>
        /// Power lock flags followed by one "Wifi" per held Wi-Fi lock, comma-joined; an empty
        /// string when nothing is held.
        /// </summary>
        static string Locks => string.Join(",", App.Instance.GetService<PowerManager>(Context.PowerService).HeldLocks.Select(l => l.Flags.ToString())
            .Concat(App.Instance.GetService<WifiManager>(Context.WifiService).HeldLocks.Select(l => "Wifi")));

        static void Stop()
        {
            Main(() => Data.Stop());
            var service = Service;
            // The service is fetched once and its foreground flag polled alongside the
            // notification and the locks.
            Until(() => Posted == null && !service.IsForeground && Locks == "");
        }

        [Fact]
        public void Notification_ShowsSongOrPodcast_ServiceHoldsLocksUntilStopped()
        {
            Load(false, Song("sess-song"));
            // A playing song shows a favourite toggle. Pausing swaps Pause for Play and the
            // favourite toggle for Stop, releases the locks and leaves the foreground.
            Until(() => Actions == "Previous,Pause,Next,FavoriteOff");
            Assert.True(Shows("sess-song") && Shows("By sess-song") && Service.IsForeground);
            Assert.Equal("Partial,Wifi", Locks);

            Tap("Pause");
            var service = Service;
            Until(() => Actions == "Previous,Play,Next,Stop" && Locks == "" && !service.IsForeground);

            var video = Song("sess-video");
            video.IsYouTube = true;
            // A queue holding a YouTube item adds a ScreenDim lock, and OnDestroy drops all locks.
            Load(false, Song("sess-song"), video);
            Until(() => Locks == "Partial,ScreenDim,Wifi");
            Main(() => service.OnDestroy());
            Assert.Equal("", Locks);

            Load(false, Song("sess-episode", podcast: true));
            // A podcast shows Backword and Forward and a subscribe toggle instead of previous,
            // next and favourite.
            Until(() => Actions == "Backword,Pause,Forward,SubscribeOff" && Locks == "Partial,Wifi");
            Stop();
        }

        [Fact]
        public void NotificationActions_DoWhatTheyName_FavouriteFollows()
        {
            var first = Song("sess-first");
            Load(false, first, Song("sess-second"));
            // A null, unknown or stale action changes nothing.
            Main(() => new[] { null, "x", MediaNotificationManager.ActionPlay }.ToList().ForEach(MediaSessionActionHandler.HandleNotificationActions));
            // A fixed sleep, because nothing is supposed to change and so there is no event to
            // wait for.
            Thread.Sleep(300);
            Assert.Equal((Status.Playing, "sess-first"), (State, Current));

            Tap("Pause");
            Until(() => State == Status.Paused);
            Tap("Play");
            Until(() => State == Status.Playing);
            // The session's media buttons take the same way.
            Main(() => MediaSessionActionHandler.Instance.OnPause());
            Until(() => State == Status.Paused);
            Main(() => MediaSessionActionHandler.Instance.OnPlay());
            Until(() => State == Status.Playing);
            Tap("Next");
            Until(() => Current == "sess-second" && State == Status.Playing);
            Tap("Previous");
            Until(() => Current == "sess-first" && State == Status.Playing);

            // The toggle's label flips each time, and the collection's favourites follow it.
            Tap("FavoriteOff");
            Until(() => Actions.EndsWith("FavoriteOn") && CollectionData.Store.Instance.IsInFavorites(first));
            Tap("FavoriteOn");
            Until(() => Actions.EndsWith("FavoriteOff") && !CollectionData.Store.Instance.IsInFavorites(first));

            // Stop is offered only while paused.
            Tap("Pause");
            Until(() => Actions.EndsWith("Stop"));
            Tap("Stop");
            Until(() => State == Status.Stopped && Posted == null);
        }

        [Fact]
        public void PodcastActions_Back10Forward30_Subscribe()
        {
            string feed = "https://session-cast.example.com/feed.xml";
            LocalServer.Map("session-cast.example.com").Set("/feed.xml", 200, "<rss><channel><title>Session Cast</title><item><title>One</title>" +
                "<enclosure url=\"https://session-cast.example.com/1.mp3\" type=\"audio/mpeg\"/></item></channel></rss>");
            // The feed URL's host is mapped, so any fetch of the feed gets the one-episode RSS
            // above.
            var episode = Song("sess-cast", 120, true);
            episode.PodcastFeedUrl = feed;
            Load(false, episode);
            Func<double> position = () => Main(() => Data.PlayingEventArgs.Position.TotalSeconds);

            // Forward moves at least 30 s; Backword then lands between 20 and 30, 10 s back from
            // just past 30.
            Tap("Forward");
            Until(() => position() >= 30);
            Tap("Backword");
            Until(() => position() is >= 20 and < 30);

            Tap("SubscribeOff");
            Until(() => Actions.EndsWith("SubscribeOn") && PodcastData.Store.Instance.IsSubscribe(feed));
            Tap("SubscribeOn");
            Until(() => Actions.EndsWith("SubscribeOff") && !PodcastData.Store.Instance.IsSubscribe(feed));
            Stop();
        }

        [Fact]
        public void NoisyBroadcast_PausesPlayback()
        {
            Load(false, Song("sess-noisy"));
            // The audio-becoming-noisy broadcast, sent when audio output is about to switch (such
            // as headphones being unplugged), must pause playback.
            Main(() => App.Instance.AppContext.SendBroadcast(new Intent { Action = Android.Media.AudioManager.ActionAudioBecomingNoisy }));
            Until(() => State == Status.Paused);
            Stop();
        }

        [Fact]
        public void Session_ReportsStates_PositionAndBufferedClampedToDuration()
        {
            var states = new List<Status>();
            EventHandler<Status> record = (s, e) => states.Add(e);
            CrossMediaManager.Current.StatusChanged += record;
            Load(false, Song("sess-states", 30));
            Until(() => Main(() => Data.PlayingEventArgs.Position) > TimeSpan.Zero);
            var args = Main(() => Data.PlayingEventArgs);
            // For a 30 s song, duration and buffered both report 30 once playback has moved.
            Assert.Equal((30d, 30d), (args.Duration.TotalSeconds, args.Buffered.TotalSeconds));
            Looper.MainLooper.Run(() => Data.Pause(true, true, "test"));
            Stop();
            CrossMediaManager.Current.StatusChanged -= record;
            // Only states from the first Loading on are compared, which drops any recorded before
            // this song loaded.
            Assert.Equal(new[] { Status.Loading, Status.Playing, Status.Paused, Status.Stopped }, Main(() => states.SkipWhile(k => k != Status.Loading).ToArray()));

            // The private session manager field is read by reflection so the test can feed it
            // values directly.
            var session = (MediaSessionManager)typeof(MediaManagerImplementation)
                .GetField("sessionManager", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(CrossMediaManager.Current);
            args = Main(() =>
            {
                // Position 95 and buffered 120 against a duration of 90 are all reported as 90;
                // the zero updates afterward reset the session.
                session.UpdateDuration(TimeSpan.FromSeconds(90));
                session.UpdatePositionAndBuffered(TimeSpan.FromSeconds(95), TimeSpan.FromSeconds(120));
                var reported = Data.PlayingEventArgs;
                session.UpdateDuration(TimeSpan.Zero);
                session.UpdatePositionAndBuffered(TimeSpan.Zero, TimeSpan.Zero);
                return reported;
            });
            Assert.Equal((90d, 90d, 90d), (args.Position.TotalSeconds, args.Duration.TotalSeconds, args.Buffered.TotalSeconds));
        }
    }
}
