/*
 * Lists all playlists under a header offering library shortcuts, play-all buttons, YouTube
 * playlist sync and a manual refresh. The header and its holder are created lazily through
 * GetHeaderViewFunc, so headerViewHolder may be null and every refresh uses a null-conditional
 * call. While resumed, the fragment listens for added or deleted songs and sign-in changes, and
 * re-evaluates the header's song count and sync button. OnPause removes both subscriptions.
 */
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Music.D
{
    /// <summary>
    /// PlaylistsFragment
    /// </summary>
    public sealed class PlaylistsFragment : PlaylistsFragmentBase
    {
        /// <summary>
        /// Each call inflates a fresh header and replaces headerViewHolder, so only the most
        /// recently created header gets refreshed by the event handlers.
        /// </summary>
        public override Func<ViewGroup, View> GetHeaderViewFunc { get => viewGroup =>
            {
                var view = LayoutInflater.From(viewGroup.Context).Inflate(Resource.Layout.header_playlists, viewGroup, false);
                headerViewHolder = new HeaderViewHolder(view, this);
                headerViewHolder.Setup();
                return view;
            };
        }

        HeaderViewHolder headerViewHolder;

        public static PlaylistsFragment NewInstance()
        {
            return new PlaylistsFragment();
        }

        public override void OnResume()
        {
            base.OnResume();

            // Songs added or deleted
            CollectionData.Store.Instance.SongsAddedOrDeleted += CollectionData_SongsAddedOrDeleted;
            // The immediate call brings the header up to date with changes made while the fragment
            // was paused; the handler ignores its arguments, so null songs is fine.
            CollectionData_SongsAddedOrDeleted(this, null);

            // User auth
            AuthManager.RegisterAnySignInOutChanged(AuthManager_AnySignInOutChanged);
            headerViewHolder?.EvaluateHeaderState();
        }

        public override void OnPause()
        {
            base.OnPause();

            // Songs added or deleted
            CollectionData.Store.Instance.SongsAddedOrDeleted -= CollectionData_SongsAddedOrDeleted;

            // User auth
            AuthManager.RegisterAnySignInOutChanged(AuthManager_AnySignInOutChanged, false);
        }

        /// <summary>
        /// Both handlers ignore their arguments and simply recompute the whole header state.
        /// </summary>
        void CollectionData_SongsAddedOrDeleted(object sender, ICollection<CollectionSongItem> songs)
        {
            headerViewHolder?.EvaluateHeaderState();
        }

        void AuthManager_AnySignInOutChanged(object sender, EventArgs e)
        {
            headerViewHolder?.EvaluateHeaderState();
        }

        #region Overrides

        /// <summary>
        /// The store's playlist view is read once at construction.
        /// </summary>
        public override IList<PlaylistItem> Items { get; } = CollectionData.Store.Instance.AllPlaylistsView;

        public override ItemActionBase<PlaylistItem> ItemAction { get; } = new PlaylistItemAction();

        #endregion

        #region Private Classes

        /// <summary>
        /// Wraps the playlists header views. The constructor binds the properties, Setup wires the
        /// click handlers once, and EvaluateHeaderState can run any number of times.
        /// </summary>
        sealed class HeaderViewHolder
        {
            public HeaderViewHolder(View view, Android.Support.V4.App.Fragment owner)
            {
                // Must run before Setup, which dereferences the bound view properties.
                ViewBindingAttribute.InitializeView(this, view);
                this.owner = owner;
            }

            [ViewBinding(ResourceId = Resource.Id.playlists_my_library_text)]
            public TextView MusicLibraryText { get; set; }

            [ViewBinding(ResourceId = Resource.Id.play_music_library)]
            public View MusicLibraryButton { get; set; }

            [ViewBinding(ResourceId = Resource.Id.play_offline_music)]
            public View OfflineMusicButton { get; set; }

            [ViewBinding(ResourceId = Resource.Id.playlists_playall_mylibrary)]
            public View PlayMusicLibraryButton { get; set; }

            [ViewBinding(ResourceId = Resource.Id.playlists_playall_offline)]
            public View PlayOfflineMusicButton { get; set; }

            [ViewBinding(ResourceId = Resource.Id.playlists_yt_sync)]
            public View SyncYouTubePlaylists { get; set; }

            [ViewBinding(ResourceId = Resource.Id.title_layout)]
            public View TitleLayout { get; set; }

            public void Setup()
            {
                // Play songs in collection
                MusicLibraryButton.Click += (s, e) => ActivityMyLibrary.Start(false);
                // The library buttons open the library, with true landing on offline music and
                // false on the full music library.
                OfflineMusicButton.Click += (s, e) => ActivityMyLibrary.Start(true);
                // The play-all buttons refilter the collection and play it, or open the library if
                // that filter is empty.
                PlayMusicLibraryButton.Click += (s, e) => PlayRefineType(false);
                PlayOfflineMusicButton.Click += (s, e) => PlayRefineType(true);

                // Sync youtube playlists
                SyncYouTubePlaylists.Click += async (s, e) => await ContentRefresher.Instance.SyncYouTubePlaylistsFromUser();

                // Manual refresh
                TitleLayout.Click += async (s, e) =>
                {
                    // The refresh steps are awaited one after another: user sync, then cloud,
                    // YouTube and SoundCloud subscribed playlists, each called with true. A
                    // throwing step skips the steps after it.
                    UIManager.ShowRetailToastShort(AppResource.String.toast_checking_updates, true);
                    await ContentRefresher.Instance.SyncFromUser();
                    await CloudPlaylistData.Store.Instance.RefreshSubscribedItems(true);
                    await YouTubePlaylistData.Store.Instance.RefreshSubscribedItems(true);
                    await SoundCloudPlaylistData.Store.Instance.RefreshSubscribedItems(true);
                };

                // Initial header state
                EvaluateHeaderState();
            }

            /// <summary>
            /// SongCount is formatted with "n0" in the current culture; for example, 1234 in en-US
            /// becomes "1,234".
            /// </summary>
            public void EvaluateHeaderState()
            {
                // Songs number
                MusicLibraryText.Text = string.Format(AppResource.String.button_my_library_num_songs, CollectionData.Store.Instance.SongCount.ToString("n0"));

                // Only display youtube sync button when no google account is signed in
                SyncYouTubePlaylists.Visibility = GoogleAuthManager.Instance.Account == null ? ViewStates.Visible : ViewStates.Gone;
            }

            #region Private Methods

            /// <summary>
            /// ChangeRefine changes the shared store's filter before the count check, so the new
            /// filter remains even when the method falls back to opening the library. Example:
            /// offline mode with no offline songs sets the OfflineMusic refine and then opens the
            /// library on offline music.
            /// </summary>
            static async void PlayRefineType(bool landToOfflineMusic)
            {
                // Play songs in collection
                var data = CollectionData.Store.Instance;
                data.ChangeRefine(landToOfflineMusic ? RefineType.OfflineMusic : RefineType.MusicLibrary);

                if (data.SongsView.Count > 0)
                {
                    // ToArray copies the filtered songs, so later changes to SongsView do not
                    // alter what is handed to the now-playing reload.
                    var collectionSongItems = data.SongsView.ToArray<SongItem>();
                    await ItemActionHelper.NowPlaying_Reload_Shuffle_Save(collectionSongItems, data.GetRefineHeader());
                }
                else
                    ActivityMyLibrary.Start(landToOfflineMusic);
            }

            #endregion

            readonly Android.Support.V4.App.Fragment owner;
        }

        #endregion
    }
}
