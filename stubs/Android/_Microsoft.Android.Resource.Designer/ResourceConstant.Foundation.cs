// Plain stand-in of the resource constants the Android build generates: the main screen's, lists' and song rows' names.
namespace _Microsoft.Android.Resource.Designer
{
    public partial class ResourceConstant
    {
        public static partial class Id
        {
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
        }

        public static partial class Layout
        {
            public const int activity_main = 0x7f020101;
            public const int fragment_item_list = 0x7f020102;
            public const int item_song = 0x7f020103;
        }

        public static partial class Drawable
        {
            public const int cover_art_playlist = 0x7f020201;
        }
    }
}
