// Plain stand-in of the resource constants the Android build generates: the library screen's and playlist rows' names.
namespace _Microsoft.Android.Resource.Designer
{
    public partial class ResourceConstant
    {
        public static partial class Id
        {
            public const int my_library_title = 0x7f050001;
            public const int my_library_container = 0x7f050002;
        }

        public static partial class Layout
        {
            public const int activity_my_library = 0x7f050101;
            public const int item_playlist = 0x7f050102;
        }
    }
}
