/*
 * Shows and dismisses a dialog fragment, logging any exception instead of throwing. Show goes
 * through the current activity's support fragment manager, with the class name as the tag.
 */
using Android.Support.V4.App;

namespace Music.D
{
    /// <summary>
    /// Showing and dismissing never throw.
    /// </summary>
    public class AppCompatDialogBase : Android.Support.V7.App.AppCompatDialogFragment
    {
        /// <summary>
        /// False when there is no running activity to show it on.
        /// </summary>
        public bool SafeShow()
        {
            try
            {
                // A finishing or destroyed activity cannot host the dialog, so it is skipped.
                if (App.Instance.CurrentActivity is FragmentActivity activity && !activity.IsFinishing && !activity.IsDestroyed)
                {
                    Show(activity.SupportFragmentManager, GetType().Name);
                    return true;
                }
            }
            catch (Exception e)
            {
                Logger.LogException(e);
            }
            return false;
        }

        public void SafeDismiss()
        {
            try
            {
                // A dialog that is not added is not dismissed.
                if (IsAdded)
                {
                    Dismiss();
                }
            }
            catch (Exception e)
            {
                Logger.LogException(e);
            }
        }
    }
}
