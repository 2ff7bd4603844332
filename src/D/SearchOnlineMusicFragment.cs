/*
 * Searches online music with the same adapter and item action as the collection search. It also
 * sets FragmentToggleType to Playlists and sends queries to
 * ItemActionHelper.PerformOnlineMusicSearch.
 */
using Android.Support.V7.Widget;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Music.D
{
    public sealed class SearchOnlineMusicFragment : SearchFragmentBase<DiscoveredSongItem>
    {
        public override ItemActionBase<DiscoveredSongItem> ItemAction { get; } = new Search_SongItemAction<DiscoveredSongItem>();

        protected override string DefaultTextViewTitle { get; } = AppResource.String.menu_search;

        /// <summary>
        /// This is the one override that differs from SearchCollectionSongsFragment apart from the
        /// search call.
        /// </summary>
        protected override ToggleType? FragmentToggleType { get; } = ToggleType.Playlists;

        public static SearchOnlineMusicFragment NewInstance()
        {
            return new SearchOnlineMusicFragment();
        }

        protected override RecyclerView.Adapter GetAdapter(RecyclerView recyclerView)
        {
            return new SongItemViewAdapter<DiscoveredSongItem>(this, recyclerView);
        }

        protected override Task<ICollection<DiscoveredSongItem>> PerformSearch(string query)
        {
            return ItemActionHelper.PerformOnlineMusicSearch(query);
        }
    }
}
