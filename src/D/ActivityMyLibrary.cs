/*
 * Shows a song list screen, either for one playlist or for the library under its current refine.
 * Start stores the playlist in a static field before launching, and the fragment made in OnCreate
 * reads it once, so the title and songs are fixed at that moment. Tapping a song hands the whole
 * list, the tapped index and the header to the now-playing store.
 */
using Android.Content;
using Android.OS;
using Android.Support.V7.Widget;
using Android.Widget;

namespace Music.D
{
    /// <summary>
    /// The library's songs, or its offline ones, as a list; tapping a song plays the list from it.
    /// </summary>
    public class ActivityMyLibrary : ActivityBase
    {
        /// <summary>
        /// Read when a SongsFragment is built, not when Start is called.
        /// </summary>
        static PlaylistItem shownPlaylist;

        public static void Start(bool landToOfflineMusic)
        {
            // The refine must be set before Start(null), since the fragment reads the refined
            // header and songs when it is built.
            CollectionData.Store.Instance.ChangeRefine(landToOfflineMusic ? RefineType.OfflineMusic : RefineType.MusicLibrary);
            Start(null);
        }

        /// <summary>
        /// Opens the songs of a playlist; null opens the refined library.
        /// </summary>
        public static void Start(PlaylistItem playlist)
        {
            shownPlaylist = playlist;
            var context = App.Instance.AppContext;
            context.StartActivity(new Intent(context, typeof(ActivityMyLibrary)));
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.activity_my_library);
            var fragment = new SongsFragment();
            // The fragment's Header is ready at construction, so the title can be set before the
            // fragment is added.
            FindViewById<TextView>(Resource.Id.my_library_title).Text = fragment.Header;
            SupportFragmentManager.BeginTransaction().Add(Resource.Id.my_library_container, fragment, null).Commit();
        }

        /// <summary>
        /// The playlist's or the refined library's songs as they were when the screen opened.
        /// </summary>
        sealed class SongsFragment : ItemListFragmentBase<SongItem>
        {
            public SongsFragment()
            {
                ItemAction = new SongItemAction(this);
            }

            public string Header { get; } = shownPlaylist?.Name ?? CollectionData.Store.Instance.GetRefineHeader();

            /// <summary>
            /// Copied into a list, so later library changes do not reach this screen.
            /// </summary>
            public override IList<SongItem> Items { get; } = shownPlaylist?.Songs.ToList() ?? CollectionData.Store.Instance.SongsView.ToList<SongItem>();

            public override ItemActionBase<SongItem> ItemAction { get; }

            protected override RecyclerView.Adapter GetAdapter(RecyclerView recyclerView)
            {
                return new OutsideCollectionSongItemViewAdapter<SongItem>(this, recyclerView);
            }
        }

        sealed class SongItemAction : ItemActionBase<SongItem>
        {
            readonly SongsFragment fragment;

            public SongItemAction(SongsFragment fragment)
            {
                this.fragment = fragment;
            }

            public override void InvokeClickAction(SongItem item)
            {
                // The index comes from IndexOf, so with the same song listed twice, playback
                // starts at its first occurrence.
                var songs = fragment.Items.ToArray();
                CommonUtilities.FireAndForget(NowPlayingData.Store.Instance.Reload_Save_Notify(songs, fragment.Items.IndexOf(item), item.IsPodcast, fragment.Header));
            }
        }
    }
}
