/*
 * Shows short messages to the user from any thread: toasts for failing result codes or for plain
 * text, and a snackbar whose button starts an async action without awaiting it. Every toast is
 * handed to the main looper before it is shown.
 */
using Android.OS;
using Android.Widget;
using Music.D;

namespace Music
{
    public static class UIManager
    {
        /// <summary>
        /// For a failing code, and only when showMessage, a toast says what went wrong.
        /// </summary>
        public static void CheckResultAndShowMessageIfNeeded(ResultCode code, bool showMessage)
        {
            if (code == ResultCode.Success || !showMessage) return;
            // Each failing code maps to one message string, and any code not listed falls back to
            // the generic error toast.
            ShowToast(code switch
            {
                ResultCode.NoConnectivity => AppResource.String.toast_no_connectivity,
                ResultCode.Unauthorized_401 => AppResource.String.toast_unauthorized,
                ResultCode.NotFound_404 or ResultCode.DeviceStorageFileNotFound or ResultCode.YouTubeSongNotFound => AppResource.String.toast_not_found,
                ResultCode.DisplayOverOtherAppsPermissionDenied => AppResource.String.toast_display_over_other_apps,
                _ => AppResource.String.toast_error,
            }, ToastLength.Short);
        }

        public static void ShowSnackbar(string text, string buttonText, Func<Task> action)
        {
            // The snackbar stays 5000 ms; the action's task is created only when the button is
            // pressed, and it is not awaited.
            OneShotSnackbar.Instance.Show(text, 5000, (buttonText, () => CommonUtilities.FireAndForget(action())));
        }

        public static void ShowRetailToastShort(string text, bool fromUser)
        {
            ShowToast(text, ToastLength.Short);
        }

        internal static void ShowToast(string text, ToastLength length)
        {
            OnMainThread(() => Toast.MakeText(Android.App.Application.Context, text, length).Show());
        }

        /// <summary>
        /// Runs the action at once on the main thread, or posts it there.
        /// </summary>
        internal static void OnMainThread(Action action)
        {
            // On the main thread the action runs before this method returns; from any other thread
            // it runs later, after the caller has moved on.
            if (Looper.MainLooper.IsCurrentThread) action();
            else Looper.MainLooper.Post(action);
        }
    }
}
