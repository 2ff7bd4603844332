// Plain stand-in of Android namespaces that the app names in a using and takes nothing from.
namespace Android.Systems
{
    public static class NamespacePlaceholder { }
}

namespace Android.Preferences
{
    public static class NamespacePlaceholder { }
}

namespace Android.Support.V4.View
{
    public static class NamespacePlaceholder { }
}
