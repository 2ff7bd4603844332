/*
 * Runs the main screen: each tab shows one screen, whose fragments are created on first show and
 * afterwards hidden and shown rather than rebuilt. Launch intents pick the first screen, both at
 * creation and when the running activity is reopened through OnNewIntent. Banner and native ad
 * views are hidden for users with a purchase, checked on every resume.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Fragment = Android.Support.V4.App.Fragment;

namespace Music.D
{
    /// <summary>
    /// The launcher: tabs switch between the queue, playlists, podcasts and search screens,
    /// whose fragments are made when first shown.
    /// </summary>
    public class MainActivity : ActivityBase
    {
        /// <summary>
        /// The intent extra that holds a MainActivityLaunchType as an int.
        /// </summary>
        public const string LaunchTypeExtra = nameof(MainActivityLaunchType);

        const int NowPlayingScreen = 0;
        const int PlaylistsScreen = 1;

        /// <summary>
        /// Tabs, Screens, Slots and fragments are indexed by the same screen number, so they must
        /// stay in the same order.
        /// </summary>
        static readonly int[] Tabs = { Resource.Id.tab_now_playing, Resource.Id.tab_playlists, Resource.Id.tab_podcasts, Resource.Id.tab_search };
        static readonly int[] Screens = { Resource.Id.screen_now_playing, Resource.Id.screen_playlists, Resource.Id.screen_podcasts, Resource.Id.screen_search };

        /// <summary>
        /// Per screen: the container of each fragment and the id its list gets.
        /// </summary>
        static readonly (int Container, int List)[][] Slots =
        {
            new[] { (Resource.Id.screen_now_playing, Resource.Id.list_now_playing) },
            new[] { (Resource.Id.screen_playlists, Resource.Id.list_playlists) },
            new[] { (Resource.Id.screen_podcasts, Resource.Id.list_podcasts) },
            new[] { (Resource.Id.search_collection, Resource.Id.list_search_collection), (Resource.Id.search_online, Resource.Id.list_search_online), (Resource.Id.search_youtube, Resource.Id.list_search_youtube) },
        };

        /// <summary>
        /// Null for a screen until it is first shown; after that, its fragments are reused.
        /// </summary>
        readonly Fragment[][] fragments = new Fragment[Screens.Length][];
        /// <summary>
        /// -1 means no screen yet, so the first ShowScreen has nothing to hide.
        /// </summary>
        int shownScreen = -1;

        /// <summary>
        /// Opens the app on the now-playing screen.
        /// </summary>
        public static PendingIntent CreateLaunchNowPlayingPendingIntent()
        {
            var context = App.Instance.AppContext;
            var intent = new Intent(context, typeof(MainActivity));
            intent.PutExtra(LaunchTypeExtra, (int)MainActivityLaunchType.NowPlaying);
            // With SingleTop and ClearTop, a running MainActivity at the top is reused and gets
            // the intent in OnNewIntent.
            intent.SetFlags(ActivityFlags.SingleTop | ActivityFlags.ClearTop);
            // UpdateCurrent puts this intent's extras into a matching existing PendingIntent;
            // Immutable keeps other apps from changing it.
            return PendingIntent.GetActivity(context, 0, intent, PendingIntentFlags.UpdateCurrent | PendingIntentFlags.Immutable);
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.activity_main);
            BottomSheetLayout = FindViewById<View>(Resource.Id.bottom_sheet_layout);
            AdManager.Initialize(this, FindViewById<ViewGroup>(Resource.Id.ad_banner), FindViewById<ViewGroup>(Resource.Id.ad_native));
            for (int i = 0; i < Tabs.Length; i++)
            {
                // A copy per pass: the lambda would otherwise capture the loop variable, and every
                // tab would call ShowScreen(4), past the last screen.
                int screen = i;
                FindViewById<View>(Tabs[i]).Click += (s, e) => ShowScreen(screen);
            }

            ShowScreen(GetLaunchScreen(Intent));
        }

        protected override void OnResume()
        {
            base.OnResume();
            // Rechecked on each resume, so a purchase made elsewhere hides the ads on return.
            ShowAdsUnlessSubscribed();
        }

        /// <summary>
        /// A subscriber sees no banner or native ad.
        /// </summary>
        internal void ShowAdsUnlessSubscribed()
        {
            var ads = AppSettingsData.Store.Instance.HasPurchasedSkus() ? ViewStates.Gone : ViewStates.Visible;
            FindViewById<View>(Resource.Id.ad_banner).Visibility = ads;
            FindViewById<View>(Resource.Id.ad_native).Visibility = ads;
        }

        protected override void OnNewIntent(Intent intent)
        {
            base.OnNewIntent(intent);
            ShowScreen(GetLaunchScreen(intent));
        }

        static int GetLaunchScreen(Intent intent)
        {
            // A null intent or a missing extra reads as 0; only Normal opens the playlists screen,
            // and every other type opens the now-playing one.
            var launchType = (MainActivityLaunchType)(intent?.GetIntExtra(LaunchTypeExtra, 0) ?? 0);
            return launchType == MainActivityLaunchType.Normal ? PlaylistsScreen : NowPlayingScreen;
        }

        /// <summary>
        /// Search has three fragments, one per container in Slots[3]; any screen number above 2
        /// gets them.
        /// </summary>
        Fragment[] CreateFragments(int screen) => screen switch
        {
            NowPlayingScreen => new Fragment[] { NowPlayingSongsFragment.NewInstance() },
            PlaylistsScreen => new Fragment[] { PlaylistsFragment.NewInstance() },
            2 => new Fragment[] { PodcastsFragment.NewInstance() },
            _ => new Fragment[] { SearchCollectionSongsFragment.NewInstance(), SearchOnlineMusicFragment.NewInstance(), SearchYouTubeSongsFragment.NewInstance() },
        };

        void ShowScreen(int screen)
        {
            // Reselecting the shown tab does nothing.
            if (screen == shownScreen) return;

            var transaction = SupportFragmentManager.BeginTransaction();
            if (shownScreen >= 0)
            {
                // The old screen's fragments are hidden, not removed, so their state survives
                // until the tab is chosen again.
                foreach (var fragment in fragments[shownScreen]) { transaction.Hide(fragment); }
                FindViewById<View>(Screens[shownScreen]).Visibility = ViewStates.Gone;
            }

            if (fragments[screen] == null)
            {
                fragments[screen] = CreateFragments(screen);
                for (int i = 0; i < fragments[screen].Length; i++)
                {
                    var (container, list) = Slots[screen][i];
                    var fragment = fragments[screen][i];
                    ((IListFragment)fragment).ListViewId = list;
                    // ListViewId is set just before Add, so the id is in place when
                    // OnActivityCreated renames the list view; the list id also serves as the
                    // fragment tag.
                    transaction.Add(container, fragment, list.ToString());
                }
            }
            else
            {
                foreach (var fragment in fragments[screen]) { transaction.Show(fragment); }
            }

            FindViewById<View>(Screens[screen]).Visibility = ViewStates.Visible;
            shownScreen = screen;
            // One commit applies the hiding of the old screen and the adding or showing of the new
            // one together.
            transaction.Commit();
        }
    }
}
