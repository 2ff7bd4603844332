// Plain stand-in of the Android API (Android.Net.Uri) for this build.
namespace Android.Net
{
    public class Uri : Java.Lang.Object
    {
        readonly string value;

        Uri(string value)
        {
            this.value = value;
        }

        public static Uri Parse(string uriString) => new Uri(uriString);
        public override string ToString() => value;
    }
}
