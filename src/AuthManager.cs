/*
 * Tracks whether the user is signed in through Google and tells listeners whenever a sign-in or
 * sign-out happens. GoogleAuthManager does the sign-in and sign-out and raises the shared
 * AuthManager event after each. A failed request that reports 401 while the device is online leads
 * to a sign-out, which raises the event too.
 */
using Android.Gms.Auth.Api.SignIn;
using Music.D;

namespace Music
{
    public enum SignInType
    {
        None,
        Google,
        Microsoft,
        Dropbox,
    }

    public static class AuthManager
    {
        /// <summary>
        /// Static, so a handler stays registered until it is removed with the same delegate.
        /// </summary>
        static event EventHandler AnySignInOutChanged;

        /// <summary>
        /// Only a Google account counts, whatever other sign-in types the enum lists.
        /// </summary>
        public static bool IsAnySignedIn() => GoogleAuthManager.Instance.Account != null;

        public static void RegisterAnySignInOutChanged(EventHandler handler, bool register = true)
        {
            if (register) { AnySignInOutChanged += handler; }
            else { AnySignInOutChanged -= handler; }
        }

        /// <summary>
        /// Raised with a null sender and empty arguments; nothing happens when no handler is
        /// registered.
        /// </summary>
        internal static void OnAnySignInOutChanged() => AnySignInOutChanged?.Invoke(null, EventArgs.Empty);

        /// <summary>
        /// A 401 while online signs the account out; offline it changes nothing.
        /// </summary>
        public static async Task InvalidateIfUnauthorized_401WithConnectivity_NonUI_Save(NowPlayingSongItem song, ResultCode code, string caller)
        {
            if (code == ResultCode.Unauthorized_401 && IsAnySignedIn() &&
                await ConnectivityHelper.Instance.GetConnectivityState() == ConnectivityState.Online)
            {
                Logger.LogEvent("SignOutUnauthorized", ("Caller", caller));
                GoogleAuthManager.Instance.SignOut();
            }
        }
    }

    public sealed class GoogleAuthManager
    {
        public static GoogleAuthManager Instance { get; } = new GoogleAuthManager();

        public GoogleSignInAccount Account => GoogleSignIn.GetLastSignedInAccount(App.Instance.AppContext);

        /// <summary>
        /// Asks the service when no account is signed in; the access token, or null when declined.
        /// </summary>
        public async Task<string> SignIn()
        {
            // When an account is already signed in, the right side is skipped, so no prompt is
            // shown and no event is raised.
            if (Account == null && await GoogleSignIn.SignInAsync(App.Instance.AppContext) != null)
            {
                AuthManager.OnAnySignInOutChanged();
            }
            // Read again after the prompt, so a successful sign-in returns the new account's token
            // and an existing account returns its current one.
            return Account?.AccessToken;
        }

        public void SignOut()
        {
            GoogleSignIn.SignOut();
            AuthManager.OnAnySignInOutChanged();
        }
    }
}
