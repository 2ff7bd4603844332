// Plain stand-in of the resource constants the Android build generates: the ads and subscription dialogs' names.
namespace _Microsoft.Android.Resource.Designer
{
    public partial class ResourceConstant
    {
        public static partial class Id
        {
            public const int textview_message = 0x7f080001;
            public const int button_watch = 0x7f080002;
            public const int sku_list = 0x7f080003;
            public const int ad_banner = 0x7f080004;
            public const int ad_native = 0x7f080005;
        }

        public static partial class Layout
        {
            public const int fragment_rewarded_ad_ask = 0x7f080101;
            public const int fragment_subscription = 0x7f080102;
        }
    }
}
