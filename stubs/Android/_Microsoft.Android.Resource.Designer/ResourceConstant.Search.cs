// Plain stand-in of the resource constants the Android build generates: the search screen's names.
namespace _Microsoft.Android.Resource.Designer
{
    public partial class ResourceConstant
    {
        public static partial class Id
        {
            public const int search_suggestions = 0x7f070001;
        }
    }
}
