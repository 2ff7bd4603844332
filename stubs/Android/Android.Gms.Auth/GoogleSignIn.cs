// Plain stand-in of the Google sign-in service: signing in gives a fixed test account with an access
// token only when the user confirms on the host screen, or when a test's own call says so.
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Widget;

namespace Android.Gms.Auth.Api.SignIn
{
    public sealed class GoogleSignInAccount
    {
        public string Email => "test.user@example.com";

        /// <summary>Stand-in extra: the OAuth access token of the account.</summary>
        public string AccessToken => "test-access-token";
    }

    public static class GoogleSignIn
    {
        static GoogleSignInAccount account;

        /// <summary>Stand-in extra for tests: a non-null answer is given instead of asking on the host screen.</summary>
        public static bool? TestAnswer { get; set; }

        public static GoogleSignInAccount GetLastSignedInAccount(Context context) => account;

        /// <summary>Asks on the host screen ("Sign in" / "Cancel", back cancels); null when declined.</summary>
        public static Task<GoogleSignInAccount> SignInAsync(Context context)
        {
            var tcs = new TaskCompletionSource<GoogleSignInAccount>();
            var panel = new LinearLayout(context);
            void Answer(bool ok)
            {
                HostScreen.RemoveOverlay(panel);
                if (ok) { account = new GoogleSignInAccount(); }
                tcs.TrySetResult(ok ? account : null);
            }
            if (TestAnswer.HasValue)
            {
                Answer(TestAnswer.Value);
                return tcs.Task;
            }
            var signIn = new Button(context) { Text = "Sign in" };
            var cancel = new Button(context) { Text = "Cancel" };
            signIn.Click += (s, e) => Answer(true);
            cancel.Click += (s, e) => Answer(false);
            panel.AddView(new TextView(context) { Text = "Google: sign in as test.user@example.com?" });
            panel.AddView(signIn);
            panel.AddView(cancel);
            HostScreen.AddOverlay(panel, () => Answer(false));
            return tcs.Task;
        }

        public static void SignOut() => account = null;
    }
}
