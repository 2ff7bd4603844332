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

    /// <summary>
    /// The signed-in accounts as a whole: whether any is signed in, and who listens for changes.
    /// </summary>
    public static class AuthManager
    {
        static event EventHandler AnySignInOutChanged;

        public static bool IsAnySignedIn() => GoogleAuthManager.Instance.Account != null;

        public static void RegisterAnySignInOutChanged(EventHandler handler, bool register = true)
        {
            if (register) { AnySignInOutChanged += handler; }
            else { AnySignInOutChanged -= handler; }
        }

        internal static void OnAnySignInOutChanged() => AnySignInOutChanged?.Invoke(null, EventArgs.Empty);

        /// <summary>
        /// A 401 while online means the signed-in account's token no longer holds: it is signed out.
        /// Offline, a 401 proves nothing and changes nothing.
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

    /// <summary>
    /// The Google account, through the Google sign-in service.
    /// </summary>
    public sealed class GoogleAuthManager
    {
        public static GoogleAuthManager Instance { get; } = new GoogleAuthManager();

        public GoogleSignInAccount Account => GoogleSignIn.GetLastSignedInAccount(App.Instance.AppContext);

        /// <summary>
        /// Asks the service when no account is signed in; the access token, or null when declined.
        /// </summary>
        public async Task<string> SignIn()
        {
            if (Account == null && await GoogleSignIn.SignInAsync(App.Instance.AppContext) != null)
            {
                AuthManager.OnAnySignInOutChanged();
            }
            return Account?.AccessToken;
        }

        public void SignOut()
        {
            GoogleSignIn.SignOut();
            AuthManager.OnAnySignInOutChanged();
        }
    }
}
