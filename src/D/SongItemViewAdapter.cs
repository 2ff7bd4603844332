using System.Collections.Generic;
using System.Collections.Specialized;
using Android.OS;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;

namespace Music.D
{
    /// <summary>
    /// Rows of songs from the fragment's Items (item_song: title, subtitle). Tapping a row runs the
    /// fragment's click action; a change of Items reported through INotifyCollectionChanged
    /// refreshes the list while it is attached.
    /// </summary>
    public class SongItemViewAdapter<T> : RecyclerView.Adapter
    {
        public SongItemViewAdapter(ItemListFragmentBase<T> fragment, RecyclerView recyclerView)
        {
            Fragment = fragment;
        }

        protected ItemListFragmentBase<T> Fragment { get; }

        protected IList<T> Items => Fragment.Items;

        public override int ItemCount => Items.Count;

        public override void OnAttachedToRecyclerView(RecyclerView recyclerView)
        {
            base.OnAttachedToRecyclerView(recyclerView);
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
            holder.ItemView.Click += (s, e) =>
            {
                int position = holder.AdapterPosition;
                if (position >= 0 && position < Items.Count)
                {
                    Fragment.ItemAction.InvokeClickAction(Items[position]);
                }
            };
            return holder;
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            var song = (SongItem)(object)Items[position];
            var songHolder = (SongViewHolder)holder;
            songHolder.Title.Text = song.Name;
            songHolder.Subtitle.Text = song.ArtistAlbumOrUnknown;
        }

        public void NotifyItemChangedInternal(int position, object payload)
        {
            NotifyItemChanged(position);
        }

        void Items_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (Looper.MainLooper.IsCurrentThread) NotifyDataSetChanged();
            else Looper.MainLooper.Post(NotifyDataSetChanged);
        }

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
