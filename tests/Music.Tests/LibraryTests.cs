/*
 * Exercises the device music library through the hosted app. Silent WAV files are written into the
 * fixture's music folder and a scan picks them up. The tests then check the collection store, its
 * saved XML, the play URI provider and the screens showing song counts and lists. Store and UI
 * calls run on the main looper. Helpers build unique names so files left by other tests don't
 * collide, and ShowPlaylists backs out to MainActivity first because all tests share one activity
 * stack.
 */
using Android.App;
using Android.Gms.Auth.Api.SignIn;
using Android.OS;
using Android.Support.V7.Widget;
using Android.Widget;
using AndroidHost;
using Music.D;
using Xunit;

namespace Music.Tests
{
    public class LibraryTests
    {
        /// <summary>
        /// xUnit makes a new instance for every test, so the app fixture is started before each
        /// one.
        /// </summary>
        public LibraryTests() => AppFixture.Start();

        static CollectionData Data => CollectionData.Store.Instance;

        /// <summary>A silent WAV file (0.1 s by default) in the device's music folder; its path is the song's UniqueId.</summary>
        static string Wav(string name, int ms = 100)
        {
            string path = Path.Combine(AppFixture.MusicDir, name + ".wav");
            File.WriteAllBytes(path, Play.Wav(ms));
            return path;
        }

        /// <summary>
        /// Six hex characters from a fresh GUID keep file and song names distinct across tests and
        /// runs.
        /// </summary>
        static string Unique(string prefix) => prefix + "-" + Guid.NewGuid().ToString("N").Substring(0, 6);

        /// <summary>
        /// Runs the user-triggered sync on the main looper, which rescans the music folder.
        /// </summary>
        static void Scan() => Looper.MainLooper.Run(() => ContentRefresher.Instance.SyncFromUser());

        static bool InLibrary(string path) => Data.Songs.Any(k => k.UniqueId == path);

        /// <summary>
        /// Expected text of the library button: the pattern filled with the count in "n0" form,
        /// with group separators and no decimals (1234 gives 1,234).
        /// </summary>
        static string CountText => string.Format(AppResource.String.button_my_library_num_songs, Data.SongCount.ToString("n0"));

        /// <summary>Closes what other tests left open over MainActivity, then shows its playlists screen.</summary>
        static string ShowPlaylists()
        {
            // At most five backs, so a stack that never reaches MainActivity can't loop forever.
            for (int i = 0; i < 5 && ActivityStack.Top is not MainActivity; i++) Host.Input("back");
            return Host.Input("tap tab_playlists");
        }

        [Fact]
        public void DeviceScan_AddsAndRemoves_SavesOnlyOnChange_PlayUriAndDelete()
        {
            // Two files, so removing one still leaves a song to check.
            var a = Wav(Unique("scan")); var b = Wav(Unique("scan"));
            Scan();
            Assert.True(InLibrary(a) && InLibrary(b));
            var song = Data.Songs.Single(k => k.UniqueId == a);
            Assert.Equal(Path.GetFileNameWithoutExtension(a), song.Name);
            Assert.True(song.IsAvailableOffline);
            // The default 100 ms from Wav comes back as the duration.
            Assert.Equal(100, song.DurationMs);

            var file = Path.Combine(AppFixture.FilesDir, "CollectionData.xml");
            // A second scan with nothing changed keeps the file's write time, which shows the
            // store saves only on change; deleting a file changes it and drops the path from the
            // XML.
            var written = File.GetLastWriteTimeUtc(file);
            Scan();
            Assert.Equal(written, File.GetLastWriteTimeUtc(file));

            File.Delete(b);
            Scan();
            Assert.False(InLibrary(b));
            Assert.NotEqual(written, File.GetLastWriteTimeUtc(file));
            Assert.DoesNotContain(b, File.ReadAllText(file));

            // An existing file's play URI is its own path; for a deleted one the code is
            // DeviceStorageFileNotFound and the result is empty.
            var found = Looper.MainLooper.Run(() => DeviceStorageProvider.Instance.GetPlayUri(a, true, false));
            Assert.Equal(ResultCode.Success, found.Code);
            Assert.Equal(a, found.Result);
            var missing = Looper.MainLooper.Run(() => DeviceStorageProvider.Instance.GetPlayUri(b, true, false));
            Assert.Equal(ResultCode.DeviceStorageFileNotFound, missing.Code);
            Assert.Equal("", missing.Result);

            Looper.MainLooper.Run(() => DeviceStorageProvider.Instance.Delete(a, true));
            // Delete also removes the file from disk.
            Assert.False(File.Exists(a));
        }

        [Fact]
        public void PlaylistsScreen_SongCountFollowsScans_WhileShownAndAfterComingBack()
        {
            Wav(Unique("count"));
            Scan();
            var screen = ShowPlaylists();
            // The count shows right after the first scan, updates while the screen is shown, and
            // is right again after returning from the library activity.
            Assert.Contains("playlists_my_library_text TextView \"" + CountText + "\"", screen);
            Assert.Contains("Favorites", screen);

            Wav(Unique("count"));
            Scan();
            Assert.Contains("\"" + CountText + "\"", Host.Input("screen"));

            Assert.Contains("== ActivityMyLibrary ==", Host.Input("tap play_music_library"));
            Wav(Unique("count"));
            Scan();
            screen = Host.Input("back");
            Assert.Contains("== MainActivity ==", screen);
            Assert.Contains("\"" + CountText + "\"", screen);
        }

        [Fact]
        public void LibraryButtons_OpenTheList_TapPlaysFromSong_PlayAllShuffles()
        {
            var name = Unique("lib");
            Wav(name, 10000); // long enough not to end (moving on to the next song) before the check
            Scan();
            ShowPlaylists();
            var screen = Host.Input("tap play_music_library");
            Assert.Contains("my_library_title TextView \"My library\"", screen);
            Assert.Contains(name, screen);
            // The row index is the song's position in Data.Songs, so the list shows songs in store
            // order.
            int row = Data.Songs.FindIndex(k => k.Name == name);
            Host.Input("tap item_list " + row);
            // Tapping a row plays from that song without shuffling.
            Assert.Equal(name, NowPlayingData.Store.Instance.CurrentTrack?.Name);
            Assert.False(NowPlayingData.Store.Instance.IsShuffled);
            Host.Input("back");

            Assert.Contains("my_library_title TextView \"Offline music\"", Host.Input("tap play_offline_music"));
            Host.Input("back");

            var nowPlaying = NowPlayingData.Store.Instance;
            try
            {
                // Play all offline shuffles every offline song and names the list as the reload
                // source; the finally stops playback so later tests start quiet.
                Assert.Contains("== MainActivity ==", Host.Input("tap playlists_playall_offline"));
                Assert.True(nowPlaying.IsShuffled);
                Assert.Equal("Offline music", nowPlaying.ReloadSource);
                Assert.Equal(Data.Songs.Count(k => k.IsAvailableOffline), nowPlaying.PlayQueue.Count);
            }
            finally
            {
                Looper.MainLooper.Invoke(nowPlaying.Stop);
            }
        }

        [Fact]
        public void PlayAll_EmptyOfflineMusic_OpensTheListInstead()
        {
            // Empties the folder and scans, then drops any offline songs still stored without
            // touching files. With nothing offline left, play all opens the Offline music list
            // instead.
            foreach (var file in Directory.GetFiles(AppFixture.MusicDir)) File.Delete(file);
            Scan();
            Looper.MainLooper.Run(() => Data.DeleteFromCollection_Save(Data.Songs.Where(k => k.IsAvailableOffline).ToArray(), DeleteIfStorageProviderOption.DoNotDelete, SaveOption.None));
            ShowPlaylists();
            var screen = Host.Input("tap playlists_playall_offline");
            Assert.Contains("my_library_title TextView \"Offline music\"", screen);
            Host.Input("back");
        }

        [Fact]
        public void TitleTap_ShowsToast_RescansDeviceMusic()
        {
            // The file is written without a scan; tapping the title rescans, so the song and the
            // updated count show on the screen returned.
            var path = Wav(Unique("title"));
            ShowPlaylists();
            var screen = Host.Input("tap title_layout");
            Assert.Contains("toast: " + AppResource.String.toast_checking_updates, screen);
            Assert.True(InLibrary(path));
            Assert.Contains("\"" + CountText + "\"", screen);
        }

        [Fact]
        public void YouTubeSyncButton_ShownOnlyWhileSignedOut()
        {
            Looper.MainLooper.Invoke(() => GoogleAuthManager.Instance.SignOut());
            // The sync button shows only when signed out; it hides after sign-in and returns once
            // the 401 signs the user out.
            Assert.Contains("playlists_yt_sync", ShowPlaylists());
            GoogleSignIn.TestAnswer = true;
            try
            {
                Looper.MainLooper.Run(() => GoogleAuthManager.Instance.SignIn());
                Assert.DoesNotContain("playlists_yt_sync", Host.Input("screen"));

                // The sync signs out on a 401 only, so the user can sign in again.
                var server = LocalServer.Map("www.googleapis.com").Set("/youtube/v3/playlists", 404, "");
                // Sets a key so the sync goes ahead with its request; the finally clears it and
                // the test answer.
                AppSettingsData.Store.Instance.AppConfig.YouTubeApiKey = "yt";
                Looper.MainLooper.Run(() => ContentRefresher.Instance.SyncYouTubePlaylistsFromUser());
                Assert.True(AuthManager.IsAnySignedIn());
                server.Set("/youtube/v3/playlists", 401, "");
                Looper.MainLooper.Run(() => ContentRefresher.Instance.SyncYouTubePlaylistsFromUser());
                Assert.False(AuthManager.IsAnySignedIn());
            }
            finally
            {
                GoogleSignIn.TestAnswer = null;
                AppSettingsData.Store.Instance.AppConfig.YouTubeApiKey = "";
            }
            Assert.Contains("playlists_yt_sync", Host.Input("screen"));
        }

        [Fact]
        public void Start_ScansDeviceMusic_LapsedSubscriptionShowsAdsAgain()
        {
            string path = Wav(Unique("start"));
            var settings = AppSettingsData.Store.Instance;
            // A subscription SKU hides the banner. Running OnCreate again scans the folder and
            // rechecks purchases, so the wait ends when the new file is in and HasPurchasedSkus is
            // false, and then the banner returns.
            Looper.MainLooper.Invoke(() => settings.PurchasedSubscriptionSkus.Add("subscription_monthly"));
            ShowPlaylists();
            Host.Input("tap play_music_library");
            Assert.DoesNotContain("Test ad: banner", Host.Input("back"));
            Looper.MainLooper.Invoke(() => App.Instance.OnCreate());
            AppFixture.Until(() => InLibrary(path) && !settings.HasPurchasedSkus());
            Assert.Contains("Test ad: banner", Host.Input("screen"));
        }

        [Fact]
        public void SongRows_RefreshWhenTheirSongIsDeletedOrAdded()
        {
            var name = Unique("row");
            Wav(name); Wav(Unique("row")); // a second row, for a test run alone
            Scan();
            ShowPlaylists();
            Host.Input("tap play_music_library");
            int row = Data.Songs.FindIndex(k => k.Name == name);
            // Holds the title views of the target row and of one other row. Both are set to
            // "stale" so that a rebind shows.
            var title = Looper.MainLooper.Invoke(() => ActivityStack.Top.FindViewById<RecyclerView>(Resource.Id.item_list).Rows[row].ItemView.FindViewById<TextView>(Resource.Id.title));
            var other = Looper.MainLooper.Invoke(() => ActivityStack.Top.FindViewById<RecyclerView>(Resource.Id.item_list).Rows[row == 0 ? 1 : 0].ItemView.FindViewById<TextView>(Resource.Id.title));
            try
            {
                Looper.MainLooper.Invoke(() => { title.Text = "stale"; other.Text = "stale"; });
                // Deleting the song rebinds only its row, which shows the name again while the
                // other row stays stale; the file is kept, so the next scan adds it back and
                // rebinds that row.
                Looper.MainLooper.Run(() => Data.DeleteFromCollection_Save(Data.Songs.Where(k => k.Name == name).ToArray(), DeleteIfStorageProviderOption.DoNotDelete, SaveOption.None));
                Host.Input("screen");
                Assert.Equal(name, title.Text);
                Assert.Equal("stale", other.Text);

                Looper.MainLooper.Invoke(() => title.Text = "stale");
                Scan();
                Host.Input("screen");
                Assert.Equal(name, title.Text);
            }
            finally
            {
                // Closes the library activity even when an assertion fails.
                Host.Input("back");
            }
        }

        [Fact]
        public void LaterFindsGoOnTop_FirstScanKeepsOrder_DeleteFromUserRemovesFile()
        {
            SongItem Song(string id) => new SongItem { UniqueId = id, Name = id };
            var first = Unique("order"); var later = Unique("order");
            // With false the song goes to the end. With true, later finds go on top, and the
            // upper-case copy of the first id is dropped because ids compare ignoring case.
            Looper.MainLooper.Run(() => Data.AddToCollection_Notify_NotSave_NotSync(new[] { Song(first) }, false));
            Assert.Equal(first, Data.Songs.Last().UniqueId);
            Looper.MainLooper.Run(() => Data.AddToCollection_Notify_NotSave_NotSync(new[] { Song(later), Song(first.ToUpperInvariant()) }, true));
            Assert.Equal(later, Data.Songs[0].UniqueId);
            Assert.Single(Data.Songs, k => k.UniqueId.Equals(first, StringComparison.OrdinalIgnoreCase));

            var path = Wav(Unique("delete"));
            Scan();
            // FromUser deletes the song's file from disk as well as removing it from the store.
            Looper.MainLooper.Run(() => Data.DeleteFromCollection_Save(Data.Songs.Where(k => k.UniqueId == path).ToArray(), DeleteIfStorageProviderOption.FromUser, SaveOption.None));
            Assert.False(InLibrary(path));
            Assert.False(File.Exists(path));
        }
    }
}
