// Plain stand-in of the Android API (Android.Graphics, Android.Graphics.Drawables) for this build.
using System;

namespace Android.Graphics
{
    public struct Color
    {
        public Color(int argb) { }
    }

    /// <summary>Stands for a decoded PNG or JPEG image.</summary>
    public sealed class Bitmap : Java.Lang.Object
    {
        internal Bitmap() { }
        public static Bitmap CreateScaledBitmap(Bitmap src, int dstWidth, int dstHeight, bool filter) => new Bitmap();
    }

    public static class BitmapFactory
    {
        /// <summary>Null when the bytes are no PNG or JPEG image.</summary>
        public static Bitmap DecodeByteArray(byte[] data, int offset, int length)
        {
            var b = new ReadOnlySpan<byte>(data, offset, length);
            if (b.Length >= 24 && b[0] == 0x89 && b[1] == 'P' && b[2] == 'N' && b[3] == 'G')
                return new Bitmap();
            for (int i = 2; b.Length > 3 && b[0] == 0xFF && b[1] == 0xD8 && i + 9 < b.Length && b[i] == 0xFF; i += 2 + ReadBigEndian(b, i + 2, 2))
            {
                if (b[i + 1] >= 0xC0 && b[i + 1] <= 0xC3)
                    return new Bitmap();
            }
            return null;
        }

        static int ReadBigEndian(ReadOnlySpan<byte> b, int at, int count)
        {
            int value = 0;
            for (int i = 0; i < count; i++)
                value = value << 8 | b[at + i];
            return value;
        }
    }
}

namespace Android.Graphics.Drawables
{
    public abstract class Drawable : Java.Lang.Object { }
}
