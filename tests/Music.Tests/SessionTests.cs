using System.Diagnostics;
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
using Status = Plugin.MediaManager.Abstractions.Enums.MediaPlayerStatus;

namespace Music.Tests
{
    /// <summary>Plays tiny WAV files through the app's queue and waits on its state.</summary>
    internal static class Play
    {
        public static NowPlayingData Data => NowPlayingData.Store.Instance;
        public static Status Status => Main(() => CrossMediaManager.Current.Status);
        public static string Current => Main(() => Data.CurrentTrack?.Name);
        public static string[] Queue => Main(() => Data.PlayQueue.Cast<SongItem>().Select(k => k.Name).ToArray());
        public static T Main<T>(Func<T> func) => Looper.MainLooper.Invoke(func);
        public static void Main(Action action) => Looper.MainLooper.Invoke(action);
        public static bool Shows(string text) => Host.Screen().Contains(text);
        public static void Tap(string what) => Assert.DoesNotContain("error:", Host.Input("tap " + what).Split('\n')[0]);

        public static SongItem Song(string name, int seconds = 60, bool podcast = false)
        {
            string path = Path.Combine(Directory.CreateDirectory(Path.Combine(AppFixture.FilesDir, "..", "wav")).FullName, name + ".wav");
            int size = 100 * seconds; // 100 Hz, 8 bit, mono
            using (var w = new BinaryWriter(File.Create(path)))
            {
                w.Write("RIFF"u8); w.Write(36 + size); w.Write("WAVEfmt "u8); w.Write(16); w.Write(0x10001);
                w.Write(100); w.Write(100); w.Write(0x80001); w.Write("data"u8); w.Write(size); w.Write(new byte[size]);
            }
            return new SongItem { UniqueId = "wav:" + name, Name = name, Artist = "By " + name, UriRetrieverKey = path, IsPodcast = podcast };
        }

        public static void Load(bool shuffle, params SongItem[] songs)
        {
            Looper.MainLooper.Run(() => Data.Reload_Save_Notify(songs, shuffle ? null : 0, songs[0].IsPodcast, "tests"));
            WaitFor(() => Status == Status.Playing);
        }

        public static void WaitFor(Func<bool> condition)
        {
            var watch = Stopwatch.StartNew();
            while (!condition() && watch.ElapsedMilliseconds < 10000) { Thread.Sleep(50); }
            Assert.True(condition());
        }
    }

    public class SessionTests
    {
        public SessionTests() => AppFixture.Start();

        static Notification Posted => App.Instance.GetService<NotificationManager>(Context.NotificationService).GetPosted(1);
        static string Actions => string.Join(",", Posted?.Actions.Select(a => a.Title) ?? new string[0]);
        static AudioService Service => Looper.MainLooper.Run(() => AudioService.BindService().GetService());
        static string Locks => string.Join(",", App.Instance.GetService<PowerManager>(Context.PowerService).HeldLocks.Select(l => l.Flags.ToString())
            .Concat(App.Instance.GetService<WifiManager>(Context.WifiService).HeldLocks.Select(l => "Wifi")));

        static void Stop()
        {
            Play.Main(() => Play.Data.Stop());
            Play.WaitFor(() => Posted == null && !Service.IsForeground && Locks == "");
        }

        [Fact]
        public void Notification_ShowsSongOrPodcast_ServiceHoldsLocksUntilStopped()
        {
            Play.Load(false, Play.Song("sess-song"));
            Play.WaitFor(() => Actions == "Previous,Pause,Next,FavoriteOff");
            Assert.True(Play.Shows("sess-song") && Play.Shows("By sess-song") && Service.IsForeground);
            Assert.Equal("Partial,Wifi", Locks);

            Play.Tap("Pause");
            Play.WaitFor(() => Actions == "Previous,Play,Next,Stop" && Locks == "" && !Service.IsForeground);

            var video = Play.Song("sess-video");
            video.IsYouTube = true;
            Play.Load(false, Play.Song("sess-song"), video);
            Play.WaitFor(() => Locks == "Partial,ScreenDim,Wifi");

            Play.Load(false, Play.Song("sess-episode", podcast: true));
            Play.WaitFor(() => Actions == "Backword,Pause,Forward,SubscribeOff" && Locks == "Partial,Wifi");
            Stop();
        }

        [Fact]
        public void NotificationActions_DoWhatTheyName_FavouriteFollows()
        {
            var first = Play.Song("sess-first");
            Play.Load(false, first, Play.Song("sess-second"));
            // A null, unknown or stale action changes nothing.
            Play.Main(() => new[] { null, "x", MediaNotificationManager.ActionPlay }.ToList().ForEach(MediaSessionActionHandler.HandleNotificationActions));
            Thread.Sleep(300);
            Assert.Equal((Status.Playing, "sess-first"), (Play.Status, Play.Current));

            Play.Tap("Pause");
            Play.WaitFor(() => Play.Status == Status.Paused);
            Play.Tap("Play");
            Play.WaitFor(() => Play.Status == Status.Playing);
            Play.Tap("Next");
            Play.WaitFor(() => Play.Current == "sess-second" && Play.Status == Status.Playing);
            Play.Tap("Previous");
            Play.WaitFor(() => Play.Current == "sess-first" && Play.Status == Status.Playing);

            Play.Tap("FavoriteOff");
            Play.WaitFor(() => Actions.EndsWith("FavoriteOn") && CollectionData.Store.Instance.IsInFavorites(first));
            Play.Tap("FavoriteOn");
            Play.WaitFor(() => Actions.EndsWith("FavoriteOff") && !CollectionData.Store.Instance.IsInFavorites(first));

            Play.Tap("Pause");
            Play.WaitFor(() => Actions.EndsWith("Stop"));
            Play.Tap("Stop");
            Play.WaitFor(() => Play.Status == Status.Stopped && Posted == null);
        }

        [Fact]
        public void PodcastActions_Back10Forward30_Subscribe()
        {
            string feed = "https://session-cast.example.com/feed.xml";
            LocalServer.Map("session-cast.example.com").Set("/feed.xml", 200, "<rss><channel><title>Session Cast</title><item><title>One</title>" +
                "<enclosure url=\"https://session-cast.example.com/1.mp3\" type=\"audio/mpeg\"/></item></channel></rss>");
            var episode = Play.Song("sess-cast", 120, true);
            episode.PodcastFeedUrl = feed;
            Play.Load(false, episode);
            Func<double> position = () => Play.Main(() => Play.Data.PlayingEventArgs.Position.TotalSeconds);

            Play.Tap("Forward");
            Play.WaitFor(() => position() >= 30);
            Play.Tap("Backword");
            Play.WaitFor(() => position() is >= 20 and < 30);

            Play.Tap("SubscribeOff");
            Play.WaitFor(() => Actions.EndsWith("SubscribeOn") && PodcastData.Store.Instance.IsSubscribe(feed));
            Play.Tap("SubscribeOn");
            Play.WaitFor(() => Actions.EndsWith("SubscribeOff") && !PodcastData.Store.Instance.IsSubscribe(feed));
            Stop();
        }

        [Fact]
        public void NoisyBroadcast_PausesPlayback()
        {
            Play.Load(false, Play.Song("sess-noisy"));
            Play.Main(() => App.Instance.AppContext.SendBroadcast(new Intent { Action = Android.Media.AudioManager.ActionAudioBecomingNoisy }));
            Play.WaitFor(() => Play.Status == Status.Paused);
            Stop();
        }

        [Fact]
        public void Session_ReportsStates_PositionAndBufferedClampedToDuration()
        {
            var states = new List<Status>();
            EventHandler<Status> record = (s, e) => states.Add(e);
            CrossMediaManager.Current.StatusChanged += record;
            Play.Load(false, Play.Song("sess-states", 30));
            Play.WaitFor(() => Play.Main(() => Play.Data.PlayingEventArgs.Position) > TimeSpan.Zero);
            var args = Play.Main(() => Play.Data.PlayingEventArgs);
            Assert.Equal((30d, 30d), (args.Duration.TotalSeconds, args.Buffered.TotalSeconds));
            Looper.MainLooper.Run(() => Play.Data.Pause(true, true, "test"));
            Stop();
            CrossMediaManager.Current.StatusChanged -= record;
            Assert.Equal(new[] { Status.Loading, Status.Playing, Status.Paused, Status.Stopped }, Play.Main(() => states.SkipWhile(k => k != Status.Loading).ToArray()));

            var session = (MediaSessionManager)typeof(MediaManagerImplementation)
                .GetField("sessionManager", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(CrossMediaManager.Current);
            args = Play.Main(() =>
            {
                session.UpdateDuration(TimeSpan.FromSeconds(90));
                session.UpdatePositionAndBuffered(TimeSpan.FromSeconds(95), TimeSpan.FromSeconds(120));
                var reported = Play.Data.PlayingEventArgs;
                session.UpdateDuration(TimeSpan.Zero);
                session.UpdatePositionAndBuffered(TimeSpan.Zero, TimeSpan.Zero);
                return reported;
            });
            Assert.Equal((90d, 90d, 90d), (args.Position.TotalSeconds, args.Duration.TotalSeconds, args.Buffered.TotalSeconds));
        }

        [Fact]
        public void BroadcastReceiver_RegisteredTwice_ReceivesOnce_NoneAfterUnregister()
        {
            int received = 0;
            var context = App.Instance.AppContext;
            var receiver = new AndroidBroadcastReceiver(new[] { "session.PING" }, context, false);
            receiver.Received += (s, e) => received++;
            Play.Main(() => { receiver.Register(); receiver.Register(); context.SendBroadcast(new Intent { Action = "session.PING" }); });
            Play.WaitFor(() => received == 1);
            Play.Main(() => { receiver.Unregister(); context.SendBroadcast(new Intent { Action = "session.PING" }); });
            Looper.MainLooper.WaitIdle();
            Assert.Equal(1, received);
        }
    }
}
