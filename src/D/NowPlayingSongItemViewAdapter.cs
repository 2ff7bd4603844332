/*
 * Binds the play queue to a RecyclerView that supports drag and drop, and redraws when the current
 * track changes. Moving a row reorders the store's queue, updates the moved item's ordering and
 * saves. Tapping a row or its remove button goes to the fragment's item action.
 */
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Plugin.MediaManager.Abstractions;

namespace Music.D
{
    /// <summary>
    /// Queue rows: the current track is marked; each row has its remove button.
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
            // Subscribed only while attached and removed on detach, so the static store does not
            // keep a detached adapter alive.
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
            // Handlers are attached once per holder and pass the holder itself, since a holder is
            // rebound to other positions as rows are recycled.
            holder.ItemView.Click += (s, e) => InvokeAction(holder, Fragment.ItemAction.InvokeClickAction);
            holder.ItemView.FindViewById<Button>(Resource.Id.remove).Click += (s, e) =>
                InvokeAction(holder, k => Fragment.ItemAction.InvokeItemAction(k, NowPlayingSongs_SongItemAction.RemoveActionIndex));
            return holder;
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            base.OnBindViewHolder(holder, position);
            // Set on every bind, since a recycled row may still show the indicator from its
            // previous track.
            holder.ItemView.FindViewById<TextView>(Resource.Id.playing_indicator).Visibility =
                NowPlayingData.Store.Instance.IsCurrentTrack(Items[position]) ? ViewStates.Visible : ViewStates.Gone;
        }

        public void ScrollToCurrentTrack()
        {
            // Scrolls to the first matching row; when the current track is not in the queue,
            // nothing moves.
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
        /// Moves the track, re-keys it between its neighbours and saves.
        /// </summary>
        public bool OnItemMove(int from, int to)
        {
            var queue = NowPlayingData.Store.Instance.PlayQueue;
            // The store's order changes first, so queue[to] is the moved item: dragging from 4 to
            // 1 shifts the old rows 1 to 3 down to 2 to 4.
            queue.Move(from, to);
            ((IOrderingAware<IMediaFile>)queue[to]).OnItemMoved(to, queue);
            // Saved in the background after each move step.
            CommonUtilities.FireAndForget(NowPlayingData.Store.Instance.Save(true));
            return true;
        }

        private void NowPlayingData_CurrentTrackChanged(object sender, (NowPlayingSongItem oldTrack, NowPlayingSongItem newTrack) e)
        {
            // Every row is redrawn, since both the old and the new current track change their
            // indicator.
            UIManager.OnMainThread(NotifyDataSetChanged);
        }
    }
}
