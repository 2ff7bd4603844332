/*
 * Shows the play queue as a drag-and-drop list backed directly by the now-playing store's queue.
 * The adapter is created in GetAdapter and kept in a field so ScrollToCurrentTrack can reach it.
 * OnActivityCreated scrolls once, after the base setup has run.
 */
using Android.OS;
using Android.Support.V7.Widget;
using Android.Systems;
using Android.Views;
using Android.Widget;
using System.Collections.Generic;
using Plugin.MediaManager.Abstractions;

namespace Music.D
{
    public sealed class NowPlayingSongsFragment : ItemListFragmentBase<IMediaFile>
    {
        /// <summary>
        /// The queue instance is read once when the fragment is constructed.
        /// </summary>
        public override IList<IMediaFile> Items { get; } = NowPlayingData.Store.Instance.PlayQueue;

        public override ItemActionBase<IMediaFile> ItemAction { get; } = new NowPlayingSongs_SongItemAction();

        /// <summary>
        /// Enabled dragdrop
        /// </summary>
        public override bool EnableDragdrop { get => true; }

        public static NowPlayingSongsFragment NewInstance()
        {
            return new NowPlayingSongsFragment();
        }

        public override void OnActivityCreated(Bundle savedInstanceState)
        {
            base.OnActivityCreated(savedInstanceState);

            // Allow scroll to current track at start
            ScrollToCurrentTrack();
        }

        /// <summary>
        /// adapter is assigned only in GetAdapter, so this must not be called before GetAdapter has
        /// run.
        /// </summary>
        public void ScrollToCurrentTrack()
        {
            adapter.ScrollToCurrentTrack();
        }

        protected override RecyclerView.Adapter GetAdapter(RecyclerView recyclerView)
        {
            adapter = new NowPlayingSongItemViewAdapter(this, recyclerView);
            return adapter;
        }

        #region Private Fields

        NowPlayingSongItemViewAdapter adapter;

        #endregion
    }
}
