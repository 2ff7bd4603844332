// Plain stand-in of the resource constants the Android build generates: the play queue row's names.
namespace _Microsoft.Android.Resource.Designer
{
    public partial class ResourceConstant
    {
        public static partial class Id
        {
            public const int playing_indicator = 0x7f030001;
            public const int remove = 0x7f030002;
        }

        public static partial class Layout
        {
            public const int item_now_playing_song = 0x7f030101;
        }
    }
}
