/*
 * A base fragment that lays out a header slot and a RecyclerView, while subclasses supply the
 * items, their actions and the adapter. A host screen sets ListViewId before the fragment's
 * activity is created, so each list ends up with its own id.
 */
using Android.OS;
using Android.Support.V4.App;
using Android.Support.V7.Widget;
using Android.Views;

namespace Music.D
{
    internal interface IListFragment
    {
        int ListViewId { set; }
    }

    /// <summary>
    /// Items in a RecyclerView under the optional header from GetHeaderViewFunc.
    /// </summary>
    public abstract class ItemListFragmentBase<T> : Fragment, IListFragment
    {
        public abstract IList<T> Items { get; }

        public abstract ItemActionBase<T> ItemAction { get; }

        public virtual bool EnableDragdrop { get => false; }

        public virtual Func<ViewGroup, View> GetHeaderViewFunc { get => null; }

        /// <summary>
        /// The id the list view gets, so that each list on a screen has its own.
        /// </summary>
        public int ListViewId { get; set; } = Resource.Id.item_list;

        protected abstract RecyclerView.Adapter GetAdapter(RecyclerView recyclerView);

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            return inflater.Inflate(Resource.Layout.fragment_item_list, container, false);
        }

        public override void OnActivityCreated(Bundle savedInstanceState)
        {
            base.OnActivityCreated(savedInstanceState);

            var header = View.FindViewById<ViewGroup>(Resource.Id.header_container);
            if (GetHeaderViewFunc != null)
            {
                // The function gets the header container as the parent for the view it builds.
                header.AddView(GetHeaderViewFunc(header));
            }

            // Found by the layout's own id before that id is replaced with ListViewId just below.
            var recyclerView = View.FindViewById<RecyclerView>(Resource.Id.item_list);
            recyclerView.Id = ListViewId;
            recyclerView.SetLayoutManager(new LinearLayoutManager(Context));
            // GetAdapter is called once per view creation, after the layout manager is set.
            recyclerView.SetAdapter(GetAdapter(recyclerView));
        }
    }
}
