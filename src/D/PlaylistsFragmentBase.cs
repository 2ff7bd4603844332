/*
 * Base for playlist list fragments that supplies a PlaylistItemViewAdapter for their recycler
 * view.
 */
using Android.Support.V7.Widget;

namespace Music.D
{
    public abstract class PlaylistsFragmentBase : ItemListFragmentBase<PlaylistItem>
    {
        protected override RecyclerView.Adapter GetAdapter(RecyclerView recyclerView)
        {
            return new PlaylistItemViewAdapter(this, recyclerView);
        }
    }
}
