/*
 * Base recycler adapter that shows a fragment's Items as song rows and turns taps into the
 * fragment's item action. Items is read from the fragment on every access, never copied. While
 * attached, the adapter redraws the whole list when Items reports a collection change. Subclasses
 * reuse CreatePlaylistRow and InvokeAction for other row layouts.
 */
using System.Collections.Specialized;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;

namespace Music.D
{
    /// <summary>
    /// Song rows; a tap runs the click action, and Items' changes refresh the list.
    /// </summary>
    public class SongItemViewAdapter<T> : RecyclerView.Adapter
    {
        public SongItemViewAdapter(ItemListFragmentBase<T> fragment, RecyclerView recyclerView)
        {
            Fragment = fragment;
        }

        protected ItemListFragmentBase<T> Fragment { get; }

        /// <summary>
        /// Reading through the fragment each time means that a fragment which swaps its list is
        /// followed without rebinding.
        /// </summary>
        protected IList<T> Items => Fragment.Items;

        public override int ItemCount => Items.Count;

        public override void OnAttachedToRecyclerView(RecyclerView recyclerView)
        {
            base.OnAttachedToRecyclerView(recyclerView);
            // Only a collection that raises change events gets automatic refreshes. A plain list
            // is redrawn only when something else notifies the adapter.
            if (Items is INotifyCollectionChanged items) { items.CollectionChanged += Items_CollectionChanged; }
        }

        public override void OnDetachedFromRecyclerView(RecyclerView recyclerView)
        {
            base.OnDetachedFromRecyclerView(recyclerView);
            if (Items is INotifyCollectionChanged items) { items.CollectionChanged -= Items_CollectionChanged; }
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var holder = new SongViewHolder(LayoutInflater.From(parent.Context).Inflate(Resource.Layout.item_song, parent, false));
            // The handler captures the holder, not a position. A recycled holder is rebound to
            // other rows, so the position is looked up when the tap happens.
            holder.ItemView.Click += (s, e) => InvokeAction(holder, Fragment.ItemAction.InvokeClickAction);
            return holder;
        }

        /// <summary>
        /// An item_playlist row whose tap and play button run the fragment's actions.
        /// </summary>
        protected RecyclerView.ViewHolder CreatePlaylistRow(ViewGroup parent)
        {
            var holder = new RecyclerView.ViewHolder(LayoutInflater.From(parent.Context).Inflate(Resource.Layout.item_playlist, parent, false));
            holder.ItemView.Click += (s, e) => InvokeAction(holder, Fragment.ItemAction.InvokeClickAction);
            holder.ItemView.FindViewById<View>(Resource.Id.playlist_play).Click += (s, e) =>
                InvokeAction(holder, k => Fragment.ItemAction.InvokeItemAction(k, (int)PlaylistItemActionType.PlayClick));
            return holder;
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            // The double cast requires T to be SongItem or derived from it. Adapters with other
            // item types override this method. The holder must be a SongViewHolder made by
            // OnCreateViewHolder.
            var song = (SongItem)(object)Items[position];
            var songHolder = (SongViewHolder)holder;
            songHolder.Title.Text = song.Name;
            songHolder.Subtitle.Text = song.ArtistAlbumOrUnknown;
        }

        public void NotifyItemChangedInternal(int position, object payload)
        {
            NotifyItemChanged(position);
        }

        /// <summary>
        /// Runs the action on the item of the holder's row while the row is in Items.
        /// </summary>
        protected void InvokeAction(RecyclerView.ViewHolder holder, Action<T> action)
        {
            // AdapterPosition is -1 while a row has no position, for example during removal. The
            // upper bound guards against Items having shrunk since the last layout.
            int position = holder.AdapterPosition;
            if (position >= 0 && position < Items.Count)
            {
                action(Items[position]);
            }
        }

        void Items_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Every kind of change triggers a full redraw, run through UIManager.OnMainThread.
            UIManager.OnMainThread(NotifyDataSetChanged);
        }

        /// <summary>
        /// Looks up the title and subtitle views once per inflated row, so binding does not search
        /// the view tree again.
        /// </summary>
        public class SongViewHolder : RecyclerView.ViewHolder
        {
            public SongViewHolder(View itemView) : base(itemView)
            {
                Title = itemView.FindViewById<TextView>(Resource.Id.title);
                Subtitle = itemView.FindViewById<TextView>(Resource.Id.subtitle);
            }

            public TextView Title { get; }

            public TextView Subtitle { get; }
        }
    }
}
