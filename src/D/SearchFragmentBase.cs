/*
 * Base for search result lists. The activity's single search box and suggestion list are kept in
 * static fields and wired only once. Submitting raises a static event that every resumed fragment
 * has joined. Each fragment then runs its own PerformSearch, refills its observable Items and
 * writes the outcome to its header title. Typing fetches online suggestions, and tapping a
 * suggestion submits it.
 */
using System.Collections.ObjectModel;
using Android.OS;
using Android.Views;
using Android.Widget;

namespace Music.D
{
    /// <summary>
    /// Search results; every shown search list runs PerformSearch when the search box is submitted.
    /// </summary>
    public abstract class SearchFragmentBase<T> : ItemListFragmentBase<T>
    {
        /// <summary>
        /// Fragments subscribe in OnResume and unsubscribe in OnPause, so only resumed lists search
        /// when a query is submitted.
        /// </summary>
        private static event Action<Query> QuerySubmitted;

        /// <summary>
        /// This holds the box that handlers were last attached to. Comparing against it keeps each
        /// box from getting duplicate handlers, even though many fragments run OnActivityCreated.
        /// </summary>
        private static EditText searchBox;

        private static ViewGroup suggestionList;

        /// <summary>
        /// This is the text last submitted, stored untrimmed. It hides suggestions while the box
        /// still shows that text.
        /// </summary>
        private static string lastQuery;

        private readonly ObservableCollection<T> items = new ObservableCollection<T>();

        private TextView textViewTitle;

        public override IList<T> Items => items;

        /// <summary>
        /// Creating the header stores textViewTitle. Search writes to it, so the header must exist
        /// before a query arrives.
        /// </summary>
        public override Func<ViewGroup, View> GetHeaderViewFunc => parent => textViewTitle = new TextView(parent.Context) { Text = DefaultTextViewTitle };

        protected abstract string DefaultTextViewTitle { get; }

        protected virtual ToggleType? FragmentToggleType { get; }

        protected abstract Task<ICollection<T>> PerformSearch(string query);

        public override void OnActivityCreated(Bundle savedInstanceState)
        {
            base.OnActivityCreated(savedInstanceState);
            var box = Activity.FindViewById<EditText>(Resource.Id.search_box);
            if (box != searchBox)
            {
                searchBox = box;
                suggestionList = Activity.FindViewById<ViewGroup>(Resource.Id.search_suggestions);
                // The raw box text is passed on. Submit ignores blank text and trims the rest.
                box.EditorAction += (s, e) => Submit(box.Text);
                box.TextChanged += (s, e) => ShowSuggestions(box);
            }
        }

        public override void OnResume()
        {
            base.OnResume();
            QuerySubmitted += Search;
        }

        public override void OnPause()
        {
            QuerySubmitted -= Search;
            base.OnPause();
        }

        private static void Submit(string text)
        {
            if (String.IsNullOrWhiteSpace(text)) return;
            lastQuery = text;
            suggestionList.RemoveAllViews();
            QuerySubmitted?.Invoke(new Query(text.Trim(), true));
        }

        /// <summary>
        /// Suggestions for text that has changed since are dropped.
        /// </summary>
        private static async void ShowSuggestions(EditText box)
        {
            string text = box.Text;
            suggestionList.RemoveAllViews();
            // After a submit the box holds lastQuery, so no suggestions are fetched for it.
            if (text == lastQuery) return;

            var operation = await OnlineAutoCompleteProvider.Current.Suggest(text);
            // This re-checks after the await. If the user kept typing or submitted in the
            // meantime, the stale suggestions are dropped.
            if (box.Text != text || text == lastQuery) return;

            foreach (string suggestion in operation.Result)
            {
                var view = new TextView(box.Context) { Text = suggestion };
                view.Click += (s, e) =>
                {
                    // Submit runs before the box text changes. That way lastQuery already equals
                    // the new text when TextChanged fires, and ShowSuggestions shows nothing.
                    Submit(suggestion);
                    box.Text = suggestion;
                };
                suggestionList.AddView(view);
            }
        }

        private async void Search(Query query)
        {
            textViewTitle.Text = "Searching " + query.Value;
            ICollection<T> found;
            try
            {
                found = await PerformSearch(query.Value);
                // For example, 12 hits for jazz give the title 12 results for "jazz".
                textViewTitle.Text = String.Format("{0} results for \"{1}\"", found.Count, query.Value);
            }
            catch (OperationResultException e)
            {
                // Only OperationResultException is handled. It empties the list and shows the
                // code, for example Search failed (NoConnectivity).
                found = Array.Empty<T>();
                textViewTitle.Text = String.Format("Search failed ({0})", e.ResultCode);
            }

            // The same collection is cleared and refilled rather than replaced. Each step raises
            // CollectionChanged, which the adapter turns into a redraw.
            items.Clear();
            foreach (var item in found)
            {
                items.Add(item);
            }
        }
    }
}
