// Plain stand-in of the Google sign-in service: a fixed test account, given when the user confirms on the host screen or a test says so.
using System.Threading.Tasks;
using Android.App;
using Android.Content;

namespace Android.Gms.Auth.Api.SignIn
{
    public sealed class GoogleSignInAccount
    {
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
            var panel = ServiceOverlays.Panel(ServiceOverlays.Text("Google: sign in as test.user@example.com?"));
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
            panel.AddView(ServiceOverlays.Button("Sign in", () => Answer(true)));
            panel.AddView(ServiceOverlays.Button("Cancel", () => Answer(false)));
            HostScreen.AddOverlay(panel, () => Answer(false));
            return tcs.Task;
        }

        public static void SignOut() => account = null;
    }
}
