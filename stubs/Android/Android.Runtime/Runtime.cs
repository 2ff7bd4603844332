// Plain stand-in of the Android API (Android.Runtime) for this build.
using System;

namespace Android.Runtime
{
    public interface IJavaObject : IDisposable
    {
    }

    public enum JniHandleOwnership
    {
        DoNotTransfer = 0,
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface | AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Constructor | AttributeTargets.Field)]
    public sealed class RegisterAttribute : Attribute
    {
        public RegisterAttribute(string name, string signature, string connector) { }
    }

    [AttributeUsage(AttributeTargets.ReturnValue | AttributeTargets.Parameter)]
    public sealed class GeneratedEnumAttribute : Attribute
    {
    }

    public static class JNINativeWrapper
    {
        /// <summary>
        /// Returns the delegate unchanged, where Xamarin.Android wraps it to handle exceptions
        /// crossing into Java.
        /// </summary>
        public static Delegate CreateDelegate(Delegate dlg) => dlg;
    }
}
