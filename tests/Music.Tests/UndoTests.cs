/*
 * Drives queue removals and clears through the undo snackbar: tapping Undo restores the queue as
 * it was, while letting the snackbar time out commits the change, advancing or stopping playback.
 * Each test loads songs, acts through the static helpers, then polls with Until until the UI or
 * player reaches the expected state. The last test checks that one-shot notices wait behind a
 * visible one, show newlines as spaces, and still appear once another activity is in front.
 */
using System.Diagnostics;
using Android.Content;
using AndroidHost;
using Google.Android.Material.Snackbar;
using Music.D;
using Plugin.MediaManager.Abstractions.Enums;
using Xunit;
using static Music.Tests.AppFixture;
using static Music.Tests.Play;

namespace Music.Tests
{
    public class UndoTests
    {
        /// <summary>
        /// xUnit creates a new instance for every fact, so AppFixture.Start runs before each test.
        /// </summary>
        public UndoTests() => AppFixture.Start();

        /// <summary>
        /// Items are matched by name, so every name passed is removed in one call, and several
        /// names give a single count such as "2 removed".
        /// </summary>
        static void Remove(params string[] names) => Main(() => Data.Remove_Save_Undo_Notify(
            Data.PlayQueue.Cast<NowPlayingSongItem>().Where(k => names.Contains(k.Name)).ToArray(), false));

        static void Clear() => Main(() => Data.Clear_Save_Undo_Notify());

        static SongItem[] Songs(params string[] names) => names.Select(n => Song(n)).ToArray();

        [Fact]
        public void RemoveFromQueue_UndoRestoresInPlace_LettingGoCommits()
        {
            Load(false, Songs("undo-a", "undo-b", "undo-c"));
            Tap("tab_now_playing");
            Tap("remove 0");
            Until(() => Shows("1 removed"));
            Assert.Equal(new[] { "undo-b", "undo-c" }, Queue);
            Tap("Undo");
            Assert.Equal(new[] { "undo-a", "undo-b", "undo-c" }, Queue);
            Assert.Equal("undo-a", Main(() => ((SongItem)Data.PlayQueue.Current).Name));

            Tap("remove 0");
            Until(() => Shows("1 removed"));
            // Forcing the timeout commits the removal, and only then does playback move to undo-b
            // and the stored songs drop undo-a.
            Snackbar.TestTimeOutShown();
            Until(() => Current == "undo-b" && State == MediaPlayerStatus.Playing);
            Until(() => Main(() => string.Join(",", NowPlayingSongsData.Store.Instance.Songs.Select(k => k.Name))) == "undo-b,undo-c");

            Remove("undo-b", "undo-c");
            Until(() => Shows("2 removed"));
            Snackbar.TestTimeOutShown();
            Until(() => State == MediaPlayerStatus.Stopped && Current == null);
        }

        [Fact]
        public void BurstOfRemovals_CountedTogether_CommittedWhenNoUndoSnackbarLeft()
        {
            Load(false, Songs("burst-a", "burst-b", "burst-c", "burst-d"));
            Remove("burst-b");
            Remove("burst-c");
            Until(() => Shows("2 removed"));
            Tap("Undo");
            Assert.Equal(new[] { "burst-a", "burst-b", "burst-c", "burst-d" }, Queue);

            Remove("burst-a");
            Until(() => Shows("1 removed"));
            Remove("burst-b");
            Until(() => Shows("2 removed"));
            // This pause shows that the playing burst-a is not yet removed while its snackbar is
            // still up.
            Thread.Sleep(800);
            Assert.Equal("burst-a", Current);
            Snackbar.TestTimeOutShown();
            Until(() => Current == "burst-c");
            Assert.Equal(new[] { "burst-c", "burst-d" }, Queue);

            // The snackbar going while a newer removal still waits out the burst commits nothing.
            Remove("burst-c");
            Until(() => Shows("1 removed"));
            Remove("burst-d");
            // The older snackbar times out while burst-d's removal is still pending, so the two
            // removals stay counted together and can still be undone.
            Snackbar.TestTimeOutShown();
            Until(() => Shows("2 removed"));
            Tap("Undo");
            Assert.Equal(new[] { "burst-c", "burst-d" }, Queue);
            Main(() => Data.Stop());
        }

        [Fact]
        public void ClearQueue_UndoRestoresUnshuffledOrder_LettingGoStops()
        {
            var names = new[] { "clear-a", "clear-b", "clear-c", "clear-d", "clear-e" };
            // The songs are loaded shuffled (true), yet Undo must bring back the order given here
            // and keep the same current song.
            Load(true, Songs(names));
            string current = Current;
            Clear();
            Assert.Empty(Queue);
            Until(() => Shows("5 removed"));
            Tap("Undo");
            Assert.Equal(names, Queue);
            Assert.Equal(current, Current);

            Clear();
            Until(() => Shows("5 removed"));
            Snackbar.TestTimeOutShown();
            Until(() => State == MediaPlayerStatus.Stopped && Current == null);
        }

        [Fact]
        public void OneShotNotice_WaitsAfterPrevious_NoNewlines_ToastWithoutActivity()
        {
            Main(() => OneShotSnackbar.Instance.Show("first\nnotice", 5000));
            Until(() => Shows("first notice"));
            var watch = Stopwatch.StartNew();
            Main(() => UIManager.ShowSnackbar("second\r\nnotice", "Again", () => Task.CompletedTask));
            Until(() => Shows("second notice"));
            // The first notice is shown for 5000 ms, so the second is requested while it is
            // visible and must appear between 2400 and 6000 ms later.
            Assert.InRange(watch.ElapsedMilliseconds, 2400, 6000);

            var context = App.Instance.AppContext;
            // With BlankActivity in front, the next notice must still become visible.
            Main(() => context.StartActivity(new Intent(context, typeof(BlankActivity))));
            Main(() => OneShotSnackbar.Instance.Show("no\nactivity", 1000));
            Until(() => Shows("no activity"));
            // Goes back from BlankActivity before forcing the remaining snackbar to time out.
            Host.Input("back");
            Snackbar.TestTimeOutShown();
        }

        public class BlankActivity : Android.App.Activity { }
    }
}
