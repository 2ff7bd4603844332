// Plain stand-in of the resource constants the Android build generates from src/Resources: the names the code uses.
namespace _Microsoft.Android.Resource.Designer
{
    public partial class ResourceConstant
    {
        public static partial class Layout
        {
            /// <summary>
            /// Gives each layout, view id, drawable and color name that the code uses a fixed
            /// integer. The host program finds views by these ids, and the snackbar stub tags its
            /// text view with snackbar_text.
            /// </summary>
            public const int admob_native_ad_click_vertical = 0x7f010001;
            public const int fragment_signin = 0x7f010002;
            public const int fragment_user_input = 0x7f010003;
            public const int header_playlists = 0x7f010004;
            public const int header_podcasts = 0x7f010005;
            public const int activity_main = 0x7f020101;
            public const int fragment_item_list = 0x7f020102;
            public const int item_song = 0x7f020103;
            public const int item_now_playing_song = 0x7f030101;
            public const int activity_my_library = 0x7f050101;
            public const int item_playlist = 0x7f050102;
            public const int fragment_rewarded_ad_ask = 0x7f080101;
            public const int fragment_subscription = 0x7f080102;
        }

        public static partial class Id
        {
            public const int ___my_native_ad__ad_body_text_view = 0x7f010101;
            public const int __my_native_ad__ad_headline_text_view = 0x7f010102;
            public const int __my_native_ad__ad_icon_image_view = 0x7f010103;
            public const int __my_native_ad__ad_main_media_view = 0x7f010104;
            public const int button_cancel = 0x7f010105;
            public const int button_ok = 0x7f010106;
            public const int button_privacy = 0x7f010107;
            public const int native_ad_call_to_action = 0x7f010108;
            public const int play_music_library = 0x7f010109;
            public const int play_offline_music = 0x7f01010a;
            public const int playlist_cover = 0x7f01010b;
            public const int playlist_description = 0x7f01010c;
            public const int playlist_more = 0x7f01010d;
            public const int playlist_name = 0x7f01010e;
            public const int playlist_play = 0x7f01010f;
            public const int playlist_songs_example = 0x7f010110;
            public const int playlist_type = 0x7f010111;
            public const int playlists_my_library_text = 0x7f010112;
            public const int playlists_playall_mylibrary = 0x7f010113;
            public const int playlists_playall_offline = 0x7f010114;
            public const int playlists_yt_sync = 0x7f010115;
            public const int recently_played = 0x7f010116;
            public const int snackbar_text = 0x7f010117;
            public const int textinputlayout = 0x7f010118;
            public const int textview_dropbox = 0x7f010119;
            public const int textview_google = 0x7f01011a;
            public const int textview_msa = 0x7f01011b;
            public const int title_layout = 0x7f01011c;
            public const int title1 = 0x7f01011d;
            public const int tab_now_playing = 0x7f020001;
            public const int tab_playlists = 0x7f020002;
            public const int tab_podcasts = 0x7f020003;
            public const int tab_search = 0x7f020004;
            public const int screen_now_playing = 0x7f020005;
            public const int screen_playlists = 0x7f020006;
            public const int screen_podcasts = 0x7f020007;
            public const int screen_search = 0x7f020008;
            public const int search_box = 0x7f020009;
            public const int search_collection = 0x7f02000a;
            public const int search_online = 0x7f02000b;
            public const int search_youtube = 0x7f02000c;
            public const int bottom_sheet_layout = 0x7f02000d;
            public const int header_container = 0x7f02000e;
            public const int item_list = 0x7f02000f;
            public const int list_now_playing = 0x7f020010;
            public const int list_playlists = 0x7f020011;
            public const int list_podcasts = 0x7f020012;
            public const int list_search_collection = 0x7f020013;
            public const int list_search_online = 0x7f020014;
            public const int list_search_youtube = 0x7f020015;
            public const int title = 0x7f020016;
            public const int subtitle = 0x7f020017;
            public const int playing_indicator = 0x7f030001;
            public const int remove = 0x7f030002;
            public const int my_library_title = 0x7f050001;
            public const int my_library_container = 0x7f050002;
            public const int user_input_text = 0x7f060001;
            public const int search_suggestions = 0x7f070001;
            public const int textview_message = 0x7f080001;
            public const int button_watch = 0x7f080002;
            public const int sku_list = 0x7f080003;
            public const int ad_banner = 0x7f080004;
            public const int ad_native = 0x7f080005;
        }

        public static partial class Drawable
        {
            public const int icon_status_bar_notification = 0x7f01020d;
            public const int icon_subscribe = 0x7f01020e;
            public const int icon_subscribe_filled = 0x7f01020f;
            public const int notification_backword = 0x7f010210;
            public const int notification_favourite_off = 0x7f010211;
            public const int notification_favourite_on = 0x7f010212;
            public const int notification_forward = 0x7f010213;
            public const int notification_next = 0x7f010214;
            public const int notification_pause = 0x7f010215;
            public const int notification_play = 0x7f010216;
            public const int notification_previous = 0x7f010217;
            public const int notification_stop = 0x7f010218;
            public const int cover_art_playlist = 0x7f020201;
        }

        public static partial class Color
        {
            public const int material_snackbar_background_color = 0x7f010301;
            public const int material_text_color_white = 0x7f010302;
        }
    }
}
