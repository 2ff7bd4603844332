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
        public static void Start(bool landToOfflineMusic)
        {
            CollectionData.Store.Instance.ChangeRefine(landToOfflineMusic ? RefineType.OfflineMusic : RefineType.MusicLibrary);
            var context = App.Instance.AppContext;
            context.StartActivity(new Intent(context, typeof(ActivityMyLibrary)));
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.activity_my_library);
            var fragment = new SongsFragment();
            FindViewById<TextView>(Resource.Id.my_library_title).Text = fragment.Header;
            SupportFragmentManager.BeginTransaction().Add(Resource.Id.my_library_container, fragment, null).Commit();
        }

        /// <summary>
        /// The refined songs as they were when the screen opened.
        /// </summary>
        sealed class SongsFragment : ItemListFragmentBase<CollectionSongItem>
        {
            public SongsFragment()
            {
                ItemAction = new SongItemAction(this);
            }

            public string Header { get; } = CollectionData.Store.Instance.GetRefineHeader();

            public override IList<CollectionSongItem> Items { get; } = CollectionData.Store.Instance.SongsView;

            public override ItemActionBase<CollectionSongItem> ItemAction { get; }

            protected override RecyclerView.Adapter GetAdapter(RecyclerView recyclerView)
            {
                return new OutsideCollectionSongItemViewAdapter<CollectionSongItem>(this, recyclerView);
            }
        }

        sealed class SongItemAction : ItemActionBase<CollectionSongItem>
        {
            readonly SongsFragment fragment;

            public SongItemAction(SongsFragment fragment)
            {
                this.fragment = fragment;
            }

            public override void InvokeClickAction(CollectionSongItem item)
            {
                var songs = fragment.Items.ToArray<SongItem>();
                CommonUtilities.FireAndForget(NowPlayingData.Store.Instance.Reload_Save_Notify(songs, fragment.Items.IndexOf(item), false, fragment.Header));
            }
        }
    }
}
