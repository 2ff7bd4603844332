using System.Diagnostics;
using Android.Content;
using AndroidHost;
using Google.Android.Material.Snackbar;
using Music.D;
using Plugin.MediaManager.Abstractions.Enums;
using Xunit;

namespace Music.Tests
{
    public class UndoTests
    {
        public UndoTests() => AppFixture.Start();

        static void Remove(params string[] names) => Play.Main(() => Play.Data.Remove_Save_Undo_Notify(
            Play.Data.PlayQueue.Cast<NowPlayingSongItem>().Where(k => names.Contains(k.Name)).ToArray(), false));

        static void Clear() => Play.Main(() => Play.Data.Clear_Save_Undo_Notify());

        static SongItem[] Songs(params string[] names) => names.Select(n => Play.Song(n)).ToArray();

        [Fact]
        public void RemoveFromQueue_UndoRestoresInPlace_LettingGoCommits()
        {
            Play.Load(false, Songs("undo-a", "undo-b", "undo-c"));
            Play.Tap("tab_now_playing");
            Play.Tap("remove 0");
            Play.WaitFor(() => Play.Shows("1 removed"));
            Assert.Equal(new[] { "undo-b", "undo-c" }, Play.Queue);
            Play.Tap("Undo");
            Assert.Equal(new[] { "undo-a", "undo-b", "undo-c" }, Play.Queue);
            Assert.Equal("undo-a", Play.Main(() => ((SongItem)Play.Data.PlayQueue.Current).Name));

            Play.Tap("remove 0");
            Play.WaitFor(() => Play.Shows("1 removed"));
            Snackbar.TestTimeOutShown();
            Play.WaitFor(() => Play.Current == "undo-b" && Play.Status == MediaPlayerStatus.Playing);
            Play.WaitFor(() => Play.Main(() => string.Join(",", NowPlayingSongsData.Store.Instance.Songs.Select(k => k.Name))) == "undo-b,undo-c");

            Remove("undo-b", "undo-c");
            Play.WaitFor(() => Play.Shows("2 removed"));
            Snackbar.TestTimeOutShown();
            Play.WaitFor(() => Play.Status == MediaPlayerStatus.Stopped && Play.Current == null);
        }

        [Fact]
        public void BurstOfRemovals_CountedTogether_CommittedWhenNoUndoSnackbarLeft()
        {
            Play.Load(false, Songs("burst-a", "burst-b", "burst-c", "burst-d"));
            Remove("burst-b");
            Remove("burst-c");
            Play.WaitFor(() => Play.Shows("2 removed"));
            Play.Tap("Undo");
            Assert.Equal(new[] { "burst-a", "burst-b", "burst-c", "burst-d" }, Play.Queue);

            Remove("burst-a");
            Play.WaitFor(() => Play.Shows("1 removed"));
            Remove("burst-b");
            Play.WaitFor(() => Play.Shows("2 removed"));
            Thread.Sleep(800);
            Assert.Equal("burst-a", Play.Current);
            Snackbar.TestTimeOutShown();
            Play.WaitFor(() => Play.Current == "burst-c");
            Assert.Equal(new[] { "burst-c", "burst-d" }, Play.Queue);
            Play.Main(() => Play.Data.Stop());
        }

        [Fact]
        public void ClearQueue_UndoRestoresUnshuffledOrder_LettingGoStops()
        {
            var names = new[] { "clear-a", "clear-b", "clear-c", "clear-d", "clear-e" };
            Play.Load(true, Songs(names));
            string current = Play.Current;
            Clear();
            Assert.Empty(Play.Queue);
            Play.WaitFor(() => Play.Shows("5 removed"));
            Play.Tap("Undo");
            Assert.Equal(names, Play.Queue);
            Assert.Equal(current, Play.Current);

            Clear();
            Play.WaitFor(() => Play.Shows("5 removed"));
            Snackbar.TestTimeOutShown();
            Play.WaitFor(() => Play.Status == MediaPlayerStatus.Stopped && Play.Current == null);
        }

        [Fact]
        public void OneShotNotice_WaitsAfterPrevious_NoNewlines_ToastWithoutActivity()
        {
            Play.Main(() => OneShotSnackbar.Instance.Show("first\nnotice", 5000));
            Play.WaitFor(() => Play.Shows("first notice"));
            var watch = Stopwatch.StartNew();
            Play.Main(() => UIManager.ShowSnackbar("second\r\nnotice", "Again", () => Task.CompletedTask));
            Play.WaitFor(() => Play.Shows("second notice"));
            Assert.InRange(watch.ElapsedMilliseconds, 2400, 6000);

            var context = App.Instance.AppContext;
            Play.Main(() => context.StartActivity(new Intent(context, typeof(BlankActivity))));
            Play.Main(() => OneShotSnackbar.Instance.Show("no\nactivity", 1000));
            Play.WaitFor(() => Play.Shows("no activity"));
            Host.Input("back");
            Snackbar.TestTimeOutShown();
        }

        public class BlankActivity : Android.App.Activity { }
    }
}
