/*
 * Holds the app's user-facing text as fixed English strings and picks the drawable shown for a
 * playlist's cover. Strings with a {0} slot are format patterns that callers fill, so each must
 * keep exactly one placeholder.
 */
using Music.D;

namespace Music
{
    public static class AppResource
    {
        /// <summary>
        /// Fields are named after the string resources they stand for; they are readonly statics,
        /// so every caller shares the same text and none can change it at run time.
        /// </summary>
        public static class String
        {
            /// <summary>
            /// Filled by string.Format: with 12 songs it reads "12 songs".
            /// </summary>
            public static readonly string button_my_library_num_songs = "{0} songs";
            public static readonly string button_ok = "OK";
            public static readonly string inapp_subscription_toast = "Subscribe to enjoy music without ads";
            public static readonly string inapp_subscription_turn_off_ads = "Turn off ads";
            public static readonly string menu_search = "Search";
            public static readonly string notification_title_playback = "Playback";
            public static readonly string rewarded_ad_ask = "Watch a short video to start playing";
            public static readonly string snackbar_button_undo = "Undo";
            /// <summary>
            /// The {0} slot takes what was removed: "Rock" gives "Rock removed".
            /// </summary>
            public static readonly string snackbar_title_removed = "{0} removed";
            public static readonly string title_recently_updated = "Recently updated";
            public static readonly string toast_checking_updates = "Checking for updates…";
            public static readonly string toast_error = "Something went wrong";
            public static readonly string toast_no_connectivity = "No internet connection";
            public static readonly string toast_not_found = "The song could not be found";
            public static readonly string toast_unauthorized = "Please sign in again";
            public static readonly string toast_display_over_other_apps = "Allow display over other apps to play videos";
        }

        /// <summary>
        /// The placeholder drawable shown for a playlist until its cover art loads.
        /// </summary>
        public static int GetCoverArt(PlaylistItem item)
        {
            return Resource.Drawable.cover_art_playlist;
        }
    }
}
