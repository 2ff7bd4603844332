using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;

namespace Music.D
{
    /// <summary>
    /// Rows of feeds (item_playlist: name, description, newest episode, play button).
    /// </summary>
    public class PodcastItemViewAdapter<T> : SongItemViewAdapter<T> where T : FeedItemBase
    {
        public PodcastItemViewAdapter(ItemListFragmentBase<T> fragment, RecyclerView recyclerView) : base(fragment, recyclerView)
        {
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var holder = new RecyclerView.ViewHolder(LayoutInflater.From(parent.Context).Inflate(Resource.Layout.item_playlist, parent, false));
            holder.ItemView.Click += (s, e) => Fragment.ItemAction.InvokeClickAction(Items[holder.AdapterPosition]);
            holder.ItemView.FindViewById<View>(Resource.Id.playlist_play).Click += (s, e) =>
                Fragment.ItemAction.InvokeItemAction(Items[holder.AdapterPosition], (int)PlaylistItemActionType.PlayClick);
            return holder;
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            var item = Items[position];
            holder.ItemView.FindViewById<TextView>(Resource.Id.playlist_name).Text = item.Name;
            holder.ItemView.FindViewById<TextView>(Resource.Id.playlist_description).Text = item.Description;
            holder.ItemView.FindViewById<TextView>(Resource.Id.playlist_songs_example).Text = item.Songs.FirstOrDefault()?.Name;
        }
    }

    /// <summary>
    /// A tap or the play button plays the feed's episodes from the newest; ToggleSubscribe
    /// subscribes or unsubscribes it.
    /// </summary>
    public class PodcastItemAction<T> : ItemActionBase<T> where T : FeedItemBase
    {
        public override void InvokeClickAction(T item)
        {
            InvokeItemAction(item, (int)PlaylistItemActionType.PlayClick);
        }

        public override async void InvokeItemAction(T item, int actionIndex)
        {
            switch ((PlaylistItemActionType)actionIndex)
            {
                case PlaylistItemActionType.PlayClick:
                    await NowPlayingData.Store.Instance.Reload_Save_Notify(item.Songs.ToArray(), 0, item.FeedType == FeedType.Podcast, item.Name);
                    break;
                case PlaylistItemActionType.ToggleSubscribe:
                    item.ToggleSubscribe_SaveSync(false);
                    break;
            }
        }
    }
}
