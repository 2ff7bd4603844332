/*
 * Shows feeds as playlist-style rows and plays them. The adapter fills the name, the description
 * and the first song's name. The action class sends both a tap and the play button to PlayClick.
 * PlayClick reloads the now-playing queue with all of the feed's songs, starting at index 0.
 */
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;

namespace Music.D
{
    public class PodcastItemViewAdapter<T> : SongItemViewAdapter<T> where T : FeedItemBase
    {
        public PodcastItemViewAdapter(ItemListFragmentBase<T> fragment, RecyclerView recyclerView) : base(fragment, recyclerView)
        {
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            return CreatePlaylistRow(parent);
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            var item = Items[position];
            holder.ItemView.FindViewById<TextView>(Resource.Id.playlist_name).Text = item.Name;
            holder.ItemView.FindViewById<TextView>(Resource.Id.playlist_description).Text = item.Description;
            // A feed with no songs gets null here, which leaves the example line empty.
            holder.ItemView.FindViewById<TextView>(Resource.Id.playlist_songs_example).Text = item.Songs.FirstOrDefault()?.Name;
        }
    }

    /// <summary>
    /// A tap or the play button plays the feed's episodes from the newest.
    /// </summary>
    public class PodcastItemAction<T> : ItemActionBase<T> where T : FeedItemBase
    {
        public override void InvokeClickAction(T item)
        {
            // A tap reuses the PlayClick path, so tapping a row and pressing its play button
            // behave the same.
            InvokeItemAction(item, (int)PlaylistItemActionType.PlayClick);
        }

        public override async void InvokeItemAction(T item, int actionIndex)
        {
            if ((PlaylistItemActionType)actionIndex == PlaylistItemActionType.PlayClick)
            {
                // The third argument is true only for podcast feeds, and the feed's name is passed
                // as the last argument.
                await NowPlayingData.Store.Instance.Reload_Save_Notify(item.Songs.ToArray(), 0, item.FeedType == FeedType.Podcast, item.Name);
            }
        }
    }
}
