using Android.Support.V7.Widget;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Music.D
{
    /// <summary>
    /// Searches the user's collection songs. PerformSearch returns
    /// ItemActionHelper.PerformCollectionSearch's task unchanged, and results appear in a
    /// SongItemViewAdapter with search song actions.
    /// </summary>
    public sealed class SearchCollectionSongsFragment : SearchFragmentBase<DiscoveredSongItem>
    {
        public override ItemActionBase<DiscoveredSongItem> ItemAction { get; } = new Search_SongItemAction<DiscoveredSongItem>();

        protected override string DefaultTextViewTitle { get; } = AppResource.String.menu_search;

        public static SearchCollectionSongsFragment NewInstance()
        {
            return new SearchCollectionSongsFragment();
        }

        protected override RecyclerView.Adapter GetAdapter(RecyclerView recyclerView)
        {
            return new SongItemViewAdapter<DiscoveredSongItem>(this, recyclerView);
        }

        /// <summary>
        /// The task is returned without awaiting, so any failure surfaces wherever the caller
        /// awaits it.
        /// </summary>
        protected override Task<ICollection<DiscoveredSongItem>> PerformSearch(string query)
        {
            return ItemActionHelper.PerformCollectionSearch(query);
        }
    }
}
