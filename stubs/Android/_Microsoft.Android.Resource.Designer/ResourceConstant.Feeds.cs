// Plain stand-in of the resource constants the Android build generates: the feeds' and dialogs' new names.
namespace _Microsoft.Android.Resource.Designer
{
    public partial class ResourceConstant
    {
        public static partial class Id
        {
            public const int user_input_text = 0x7f060001;
        }
    }
}
