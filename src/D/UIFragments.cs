/*
 * Three fragments: a YouTube song search built on SearchFragmentBase, and two dialogs that each
 * turn a user choice into an awaitable Task. Each dialog's static entry method creates an
 * instance, shows it and returns its TaskCompletionSource's task, or an already finished default
 * when the dialog couldn't be shown. Button handlers set the result and then dismiss; OnDismiss
 * also tries to set a default, but TrySetResult keeps only the first value, so the default wins
 * only when the dialog closes without a choice.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Preferences;
using Android.Runtime;
using Android.Support.V4.View;
using Android.Support.V7.App;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;

using Java.Lang;

using Music.D;
using Plugin.MediaManager;

namespace Music.D
{
    /// <summary>
    /// Fills the base search fragment's hooks: a song adapter for the list, a YouTube search for
    /// queries, the item action, title and toggle type.
    /// </summary>
    public sealed class SearchYouTubeSongsFragment : SearchFragmentBase<DiscoveredSongItem>
    {
        public static SearchYouTubeSongsFragment NewInstance()
        {
            return new SearchYouTubeSongsFragment();
        }

        protected override Android.Support.V7.Widget.RecyclerView.Adapter GetAdapter(
            Android.Support.V7.Widget.RecyclerView recyclerView)
        {
            return new SongItemViewAdapter<DiscoveredSongItem>(this, recyclerView);
        }

        protected override Task<ICollection<DiscoveredSongItem>> PerformSearch(string query)
        {
            return ItemActionHelper.PerformYouTubeSearch(query);
        }

        public override ItemActionBase<DiscoveredSongItem> ItemAction { get; } = new Search_SongItemAction<DiscoveredSongItem>();

        protected override string DefaultTextViewTitle { get; } = AppResource.String.menu_search;

        protected override ToggleType? FragmentToggleType { get; } = ToggleType.Playlists;
    }

    public class SignInFragment : AppCompatDialogBase
    {
        /// <summary>
        /// Completed exactly once; any later TrySetResult call is ignored.
        /// </summary>
        private readonly TaskCompletionSource<SignInType> tcs =
            new TaskCompletionSource<SignInType>();

        /// <summary>
        /// The task yields the tapped provider, or SignInType.None when the dialog closes any other
        /// way.
        /// </summary>
        public static Task<SignInType> ShowDialog()
        {
            var fragment = new SignInFragment();

            bool isOpened = fragment.SafeShow();

            if (isOpened)
            {
                return fragment.tcs.Task;
            }

            // Fallback
            return Task.FromResult(SignInType.None);
        }

        public override void OnDismiss(IDialogInterface dialog)
        {
            base.OnDismiss(dialog);

            // Also runs after a provider tap, but the task already holds that provider by then, so
            // None is dropped.
            this.tcs.TrySetResult(SignInType.None);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);

            View layout = inflater.Inflate(Resource.Layout.fragment_signin, container, attachToRoot: false);

            layout.FindViewById<View>(Resource.Id.textview_google).Click += (s, e) =>
            {
                // The result is set before dismissing so that OnDismiss's None cannot take its
                // place; the Microsoft and Dropbox handlers follow the same order.
                this.tcs.TrySetResult(SignInType.Google);
                this.SafeDismiss();
            };

            layout.FindViewById<View>(Resource.Id.textview_msa).Click += (s, e) =>
            {
                this.tcs.TrySetResult(SignInType.Microsoft);
                this.SafeDismiss();
            };

            layout.FindViewById<View>(Resource.Id.textview_dropbox).Click += (s, e) =>
            {
                this.tcs.TrySetResult(SignInType.Dropbox);
                this.SafeDismiss();
            };

            // Cancel only dismisses; OnDismiss then supplies None.
            layout.FindViewById<View>(Resource.Id.button_cancel).Click += (s, e) =>
            {
                this.SafeDismiss();
            };

            string privacy = "https://privacy.example/privacy.html";
            if (string.IsNullOrEmpty(privacy))
            {
                privacy = AppSettingsData.Store.Instance.AppConfig.StoreUrl;
            }
            layout.FindViewById<View>(Resource.Id.button_privacy).Click += (s, e) =>
            {
                PlatformUtilities.LaunchUrl(privacy);
            };

            return layout;
        }
    }

    public class UserInputFragment : AppCompatDialogBase
    {
        private readonly TaskCompletionSource<string> tcs =
            new TaskCompletionSource<string>();

        private string header;

        /// <summary>
        /// The header goes through the Arguments bundle so OnCreate can read it back. Resolves to
        /// the typed text on OK, or an empty string on any other close or when the dialog can't be
        /// shown, so callers can't tell cancelling from an empty entry.
        /// </summary>
        public static Task<string> GetUserInput(string header)
        {
            var fragment = new UserInputFragment { Arguments = new Bundle() };

            fragment.Arguments.PutString("header", header);

            bool isOpened = fragment.SafeShow();

            if (isOpened)
            {
                return fragment.tcs.Task;
            }

            // Fallback
            return Task.FromResult(string.Empty);
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // Without the key, header stays null and the input shows no hint.
            if (this.Arguments.ContainsKey("header"))
            {
                this.header = this.Arguments.GetString("header");
            }
        }

        public override void OnDismiss(IDialogInterface dialog)
        {
            base.OnDismiss(dialog);

            this.tcs.TrySetResult(string.Empty);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);

            View layout = inflater.Inflate(Resource.Layout.fragment_user_input, container, attachToRoot: false);

            var editTextLayout = layout.FindViewById<Android.Support.Design.Widget.TextInputLayout>(Resource.Id.textinputlayout);
            // The header is shown as the input's floating hint rather than as a separate title.
            editTextLayout.Hint = this.header;

            Button view = layout.FindViewById<Button>(Resource.Id.button_ok);
            view.Text = AppResource.String.button_ok;
            view.Click += (s, e) =>
            {
                // Captures the text as it is at the moment OK is tapped, before dismissal.
                this.tcs.TrySetResult(editTextLayout.EditText.Text);

                this.SafeDismiss();
            };

            return layout;
        }
    }
}
