/*
 * Lists subscribed podcasts under a header with a recently played playlist card and a "recently
 * updated" heading whose tap refreshes subscriptions. The header is built lazily through
 * GetHeaderViewFunc, and its LastPlayedViewHolder is kept in a field that may be null. While
 * resumed, PropertyChanged on the store's recently played playlist rebinds the card. An immediate
 * call in OnResume catches changes made while paused, and OnPause detaches the handler.
 */
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Music.D
{
    public sealed class PodcastsFragment : ItemListFragmentBase<CollectionPodcastItem>
    {
        /// <summary>
        /// Each call inflates a new header and replaces lastPlayedViewHolder, so property changes
        /// update only the latest header.
        /// </summary>
        public override Func<ViewGroup, View> GetHeaderViewFunc { get => viewGroup =>
            {
                var view = LayoutInflater.From(viewGroup.Context).Inflate(Resource.Layout.header_podcasts, viewGroup, false);

                // Recently played
                var viewRecentlyPlayed = view.FindViewById<View>(Resource.Id.recently_played);
                // Setup wires the card's clicks and performs the first bind from the store's
                // current recently played item.
                lastPlayedViewHolder = new LastPlayedViewHolder(viewRecentlyPlayed, this);
                lastPlayedViewHolder.Setup();

                // Heading
                var headingView = view.FindViewById<View>(Resource.Id.title_layout);
                var headingTitle = headingView.FindViewById<TextView>(Resource.Id.title1);
                headingTitle.Text = AppResource.String.title_recently_updated;
                // A tap on the heading shows a toast and then awaits a refresh of all subscribed
                // podcasts, called with true.
                headingView.Click += async (s, e) =>
                {
                    UIManager.ShowRetailToastShort(AppResource.String.toast_checking_updates, true);
                    await PodcastData.Store.Instance.RefreshSubscribedItems(true);
                };
                return view;
            };
        }

        LastPlayedViewHolder lastPlayedViewHolder;

        public static PodcastsFragment NewInstance()
        {
            return new PodcastsFragment();
        }

        public override void OnResume()
        {
            base.OnResume();

            var recentlyPlayedPlaylist = PodcastData.Store.Instance.RecentlyPlayedPlaylistItem;
            recentlyPlayedPlaylist.PropertyChanged += LastPlayedPlaylistItem_PropertyChanged;
            // The sender is the playlist itself, and the handler ignores the event args, so
            // passing null rebinds immediately.
            LastPlayedPlaylistItem_PropertyChanged(recentlyPlayedPlaylist, null);
        }

        public override void OnPause()
        {
            base.OnPause();

            // Detaches from the item the store returns now; this mirrors the subscription made in
            // OnResume.
            PodcastData.Store.Instance.RecentlyPlayedPlaylistItem.PropertyChanged -= LastPlayedPlaylistItem_PropertyChanged;
        }

        protected override RecyclerView.Adapter GetAdapter(RecyclerView recyclerView)
        {
            return new PodcastItemViewAdapter<CollectionPodcastItem>(this, recyclerView);
        }

        void LastPlayedPlaylistItem_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The cast relies on sender being the recently played PlaylistItem; before the header
            // exists, the null holder makes this a no-op.
            lastPlayedViewHolder?.Bind((PlaylistItem)sender);
        }

        /// <summary>
        /// Both the list and the item action are created once per fragment instance.
        /// </summary>
        public override IList<CollectionPodcastItem> Items { get; } = PodcastData.Store.Instance.SubscribedPodcastsView;

        public override ItemActionBase<CollectionPodcastItem> ItemAction { get; } = new PodcastItemAction<CollectionPodcastItem>();

        #region Private Classes

        /// <summary>
        /// Binds the recently played playlist card inside the podcasts header: Setup wires clicks
        /// once, and Bind refreshes text and cover on each change.
        /// </summary>
        sealed class LastPlayedViewHolder
        {
            public LastPlayedViewHolder(View view, Android.Support.V4.App.Fragment owner)
            {
                ViewBindingAttribute.InitializeView(this, view);
                this.view = view;
                this.owner = owner;
            }

            [ViewBinding(ResourceId = Resource.Id.playlist_cover)]
            public ImageView Image { get; set; }

            [ViewBinding(ResourceId = Resource.Id.playlist_type)]
            public ImageView ImagePlaylistType { get; set; }

            [ViewBinding(ResourceId = Resource.Id.playlist_name)]
            public TextView Name { get; set; }

            [ViewBinding(ResourceId = Resource.Id.playlist_description)]
            public TextView Description { get; set; }

            [ViewBinding(ResourceId = Resource.Id.playlist_songs_example)]
            public TextView SongsExample { get; set; }

            [ViewBinding(ResourceId = Resource.Id.playlist_play)]
            public ViewGroup PlayButton { get; set; }

            [ViewBinding(ResourceId = Resource.Id.playlist_more)]
            public ViewGroup More { get; set; }

            public void Setup()
            {
                var itemAction = new PlaylistItemAction();
                var item = PodcastData.Store.Instance.RecentlyPlayedPlaylistItem;

                // The click handlers capture the item read in Setup; later Bind calls change only
                // what is displayed, not which item the clicks act on.
                view.Click += (s, e) => itemAction.InvokeClickAction(item);
                PlayButton.Click += (s, e) => itemAction.InvokeItemAction(item, (int)PlaylistItemActionType.PlayClick);
                // The card hides its more button and, in Bind, its playlist type icon, unlike
                // regular playlist rows.
                More.Visibility = ViewStates.Gone;

                Bind(item);
            }

            public void Bind(PlaylistItem item)
            {
                Name.Text = item.Name;
                Description.Text = item.Description;
                SongsExample.Text = item.SongExample;

                ImageHelper.LoadAvartarPlaylist(Image, item.CoverArtUri, AppResource.GetCoverArt(item), owner);
                ImagePlaylistType.Visibility = ViewStates.Gone;
            }

            readonly View view;
            readonly Android.Support.V4.App.Fragment owner;
        }

        #endregion
    }
}
