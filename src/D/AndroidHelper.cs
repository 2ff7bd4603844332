/*
 * Sets a view's text or background colour from a colour resource id, resolved through the given
 * context.
 */
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;

namespace Music.D
{
    public static class AndroidHelper
    {
        public static void SetTextColor(TextView view, int colorResId, Context context)
        {
            view.SetTextColor(new Color(context.GetColor(colorResId)));
        }

        public static void SetBackgroundColor(View view, int colorResId, Context context)
        {
            view.SetBackgroundColor(new Color(context.GetColor(colorResId)));
        }
    }
}
