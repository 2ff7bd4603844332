// Plain stand-in of the Android API (Java.Lang, Java.IO, Java.Util) for this build.
using System;
using Android.Runtime;

namespace Java.Lang
{
    /// <summary>Root of the bound peers; no JNI here, so GetObject finds none.</summary>
    public class Object : IJavaObject
    {
        public static T GetObject<T>(IntPtr handle, JniHandleOwnership transfer) where T : class, IJavaObject => null;
        public static T GetObject<T>(IntPtr jnienv, IntPtr handle, JniHandleOwnership transfer) where T : class, IJavaObject => null;
        public void Dispose() { }
    }

    public sealed class Double : Object
    {
        readonly double value;

        public Double(double value)
        {
            this.value = value;
        }

        public static explicit operator double(Double value) => value.value;
        public override string ToString() => value.ToString(System.Globalization.CultureInfo.InvariantCulture);
    }

    public class Throwable : System.Exception
    {
        public Throwable(string message) : base(message) { }
    }

    public class Exception : Throwable
    {
        public Exception(string message) : base(message) { }
    }

    public class RuntimeException : Exception
    {
        public RuntimeException(string message) : base(message) { }
    }

    public class IllegalArgumentException : RuntimeException
    {
        public IllegalArgumentException(string message) : base(message) { }
    }

    public class IllegalStateException : RuntimeException
    {
        public IllegalStateException(string message) : base(message) { }
    }
}

namespace Java.IO
{
    public class File : Java.Lang.Object
    {
        public File(string path)
        {
            Path = path;
        }

        public string Path { get; }
        public string AbsolutePath => System.IO.Path.GetFullPath(Path);
        public override string ToString() => Path;
    }

    public class IOException : Java.Lang.Exception
    {
        public IOException(string message) : base(message) { }
    }

    public class FileNotFoundException : IOException
    {
        public FileNotFoundException(string message) : base(message) { }
    }

    /// <summary>Stand-in extra: Path is the file it reads from (an asset or a device file).</summary>
    public sealed class FileDescriptor : Java.Lang.Object
    {
        public FileDescriptor(string path)
        {
            Path = path;
        }

        public string Path { get; }
    }
}

namespace Java.Util
{
    /// <summary>Placeholder: the namespace exists only for a using directive.</summary>
    public static class NamespacePlaceholder
    {
    }
}
