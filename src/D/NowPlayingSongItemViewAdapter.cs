using Android.OS;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Plugin.MediaManager.Abstractions;
using System;

namespace Music.D
{
    /// <summary>
    /// Rows of the play queue (item_now_playing_song): the current track is marked, each row has
    /// its remove button, and a drag and drop moves a track in the queue.
    /// </summary>
    public class NowPlayingSongItemViewAdapter : SongItemViewAdapter<IMediaFile>, RecyclerView.IDragDropAdapter
    {
        private readonly RecyclerView recyclerView;

        public NowPlayingSongItemViewAdapter(ItemListFragmentBase<IMediaFile> fragment, RecyclerView recyclerView) : base(fragment, recyclerView)
        {
            this.recyclerView = recyclerView;
        }

        public override void OnAttachedToRecyclerView(RecyclerView recyclerView)
        {
            base.OnAttachedToRecyclerView(recyclerView);
            NowPlayingData.Store.Instance.CurrentTrackChanged += NowPlayingData_CurrentTrackChanged;
        }

        public override void OnDetachedFromRecyclerView(RecyclerView recyclerView)
        {
            base.OnDetachedFromRecyclerView(recyclerView);
            NowPlayingData.Store.Instance.CurrentTrackChanged -= NowPlayingData_CurrentTrackChanged;
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var holder = new SongViewHolder(LayoutInflater.From(parent.Context).Inflate(Resource.Layout.item_now_playing_song, parent, false));
            holder.ItemView.Click += (s, e) => InvokeAction(holder, k => Fragment.ItemAction.InvokeClickAction(k));
            holder.ItemView.FindViewById<Button>(Resource.Id.remove).Click += (s, e) =>
                InvokeAction(holder, k => Fragment.ItemAction.InvokeItemAction(k, NowPlayingSongs_SongItemAction.RemoveActionIndex));
            return holder;
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            base.OnBindViewHolder(holder, position);
            holder.ItemView.FindViewById<TextView>(Resource.Id.playing_indicator).Visibility =
                NowPlayingData.Store.Instance.IsCurrentTrack(Items[position]) ? ViewStates.Visible : ViewStates.Gone;
        }

        public void ScrollToCurrentTrack()
        {
            for (int i = 0; i < Items.Count; i++)
            {
                if (NowPlayingData.Store.Instance.IsCurrentTrack(Items[i]))
                {
                    recyclerView.ScrollToPosition(i);
                    return;
                }
            }
        }

        /// <summary>
        /// Moves the track in the queue, gives it an ordering key between its new neighbours and
        /// saves the queue.
        /// </summary>
        public bool OnItemMove(int from, int to)
        {
            var queue = NowPlayingData.Store.Instance.PlayQueue;
            queue.Move(from, to);
            ((IOrderingAware<IMediaFile>)queue[to]).OnItemMoved(to, queue);
            CommonUtilities.FireAndForget(NowPlayingData.Store.Instance.Save(true));
            return true;
        }

        private void InvokeAction(RecyclerView.ViewHolder holder, Action<IMediaFile> action)
        {
            int position = holder.AdapterPosition;
            if (position >= 0 && position < Items.Count)
            {
                action(Items[position]);
            }
        }

        private void NowPlayingData_CurrentTrackChanged(object sender, (NowPlayingSongItem oldTrack, NowPlayingSongItem newTrack) e)
        {
            if (Looper.MainLooper.IsCurrentThread) NotifyDataSetChanged();
            else Looper.MainLooper.Post(NotifyDataSetChanged);
        }
    }
}
