/*
 * Shows playlists as rows in a recycler list and keeps each shown row current. While attached to
 * the list, the adapter listens to each playlist's property changes and redraws only the row of
 * the playlist that changed. Rows use the base adapter's playlist layout. A tap or the play button
 * on that layout goes to the fragment's item action.
 */
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using System.ComponentModel;

namespace Music.D
{
    /// <summary>
    /// Playlist rows; a row refreshes when its playlist changes.
    /// </summary>
    public class PlaylistItemViewAdapter : SongItemViewAdapter<PlaylistItem>
    {
        public PlaylistItemViewAdapter(ItemListFragmentBase<PlaylistItem> fragment, RecyclerView recyclerView) : base(fragment, recyclerView)
        {
        }

        public override void OnAttachedToRecyclerView(RecyclerView recyclerView)
        {
            base.OnAttachedToRecyclerView(recyclerView);
            // Only playlists in Items at attach time get the handler. Detaching removes the same
            // handler from the playlists then in Items.
            foreach (var item in Items)
                item.PropertyChanged += Item_PropertyChanged;
        }

        public override void OnDetachedFromRecyclerView(RecyclerView recyclerView)
        {
            base.OnDetachedFromRecyclerView(recyclerView);
            foreach (var item in Items)
                item.PropertyChanged -= Item_PropertyChanged;
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            return CreatePlaylistRow(parent);
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            var item = Items[position];
            var view = holder.ItemView;
            // All three text fields are rebound on every bind, so a recycled row never keeps
            // another playlist's text.
            view.FindViewById<TextView>(Resource.Id.playlist_name).Text = item.Name;
            view.FindViewById<TextView>(Resource.Id.playlist_description).Text = item.Description;
            view.FindViewById<TextView>(Resource.Id.playlist_songs_example).Text = item.SongExample;
            // The cover is loaded from CoverArtUri. The fragment and AppResource.GetCoverArt(item)
            // are passed along as well.
            ImageHelper.LoadAvartarPlaylist(view.FindViewById<ImageView>(Resource.Id.playlist_cover), item.CoverArtUri, AppResource.GetCoverArt(item), Fragment);
        }

        void Item_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // IndexOf returns -1 once the playlist has left Items. In that case no row is redrawn.
            int position = Items.IndexOf((PlaylistItem)sender);
            if (position >= 0)
                NotifyItemChanged(position);
        }
    }
}
