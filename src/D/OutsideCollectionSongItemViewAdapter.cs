/*
 * A song list adapter that redraws rows when songs in the collection are added or deleted. It
 * subscribes to the collection store's event only while attached to a RecyclerView and
 * unsubscribes on detach, so a detached adapter is not kept referenced by the store or notified.
 * On each event it builds a case-insensitive set of the changed UniqueIds and redraws every row
 * whose song matches.
 */
using Android.Support.Design.Widget;
using Android.Support.V7.Widget;
using Android.Views;
using Music.D;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Music.D
{
    /* 
       * ITEM WITH OPTION TO DOWNLOAD/DELETE
     */
    public class OutsideCollectionSongItemViewAdapter<T> : SongItemViewAdapter<T>
    {
        public OutsideCollectionSongItemViewAdapter(ItemListFragmentBase<T> fragment, RecyclerView recyclerView) : base(fragment, recyclerView)
        {
        }

        public override void OnAttachedToRecyclerView(RecyclerView recyclerView)
        {
            base.OnAttachedToRecyclerView(recyclerView);
            CollectionData.Store.Instance.SongsAddedOrDeleted += CollectionData_SongsAddedOrDeleted;
        }

        public override void OnDetachedFromRecyclerView(RecyclerView recyclerView)
        {
            base.OnDetachedFromRecyclerView(recyclerView);
            CollectionData.Store.Instance.SongsAddedOrDeleted -= CollectionData_SongsAddedOrDeleted;
        }

        void CollectionData_SongsAddedOrDeleted(object sender, System.Collections.Generic.ICollection<CollectionSongItem> songs)
        {
            // monitor any UniqueId's for songs changes so that we can react to song downloading/deleted
            OrdinalIgnoreCaseStringSet set = new OrdinalIgnoreCaseStringSet(songs.Select(key => key.UniqueId));
            // Items is walked with foreach, so index is kept by hand to give
            // NotifyItemChangedInternal the row position.
            int index = 0;
            foreach (var item in Items)
            {
                // The double cast assumes every item is a SongItem; any other T throws
                // InvalidCastException here.
                var song = (SongItem)(object)item;
                if (set.Contains(song.UniqueId))
                {
                    NotifyItemChangedInternal(index, null);
                }

                index++;
            }
        }
    }
}
