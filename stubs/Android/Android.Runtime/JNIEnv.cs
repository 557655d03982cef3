// Stands in for Android.Runtime.JNIEnv, JValue and JNINativeWrapper: there is no JVM, so every handle is empty
// and calls through JNI reach nothing; the bindings are joined to C# without JNI.
using System;

namespace Android.Runtime
{
    public static class JNIEnv
    {
        public static IntPtr StartCreateInstance(string jniClassName, string jniCtorSignature) => IntPtr.Zero;

        public static void FinishCreateInstance(IntPtr instance, string jniCtorSignature) { }

        public static IntPtr FindClass(string className) => IntPtr.Zero;

        public static bool IsInstanceOf(IntPtr obj, IntPtr clazz) => false;

        public static string GetClassNameFromInstance(IntPtr obj) => null;

        public static IntPtr GetObjectClass(IntPtr obj) => IntPtr.Zero;

        public static IntPtr NewGlobalRef(IntPtr obj) => IntPtr.Zero;

        public static void DeleteGlobalRef(IntPtr obj) { }

        public static void DeleteLocalRef(IntPtr obj) { }

        public static IntPtr GetMethodID(IntPtr clazz, string name, string signature) => IntPtr.Zero;

        public static void CallVoidMethod(IntPtr obj, IntPtr methodId) { }

        public static unsafe void CallVoidMethod(IntPtr obj, IntPtr methodId, JValue* args) { }

        public static unsafe int CallIntMethod(IntPtr obj, IntPtr methodId, JValue* args) => 0;

        public static IntPtr NewArray<T>(T[] array) => IntPtr.Zero;

        public static Array GetArray(IntPtr array, JniHandleOwnership transfer, Type elementType) => null;

        public static void CopyArray(IntPtr src, Array dest) { }

        public static void CopyArray(Array src, IntPtr dest) { }

        public static string GetString(IntPtr value, JniHandleOwnership transfer) => null;

        public static IntPtr NewString(string text) => IntPtr.Zero;
    }

    public struct JValue
    {
        readonly long value;

        public JValue(int value) { this.value = value; }

        public JValue(bool value) { this.value = value ? 1 : 0; }

        public JValue(float value) { this.value = BitConverter.SingleToInt32Bits(value); }

        public JValue(IntPtr value) { this.value = (long)value; }
    }

    public static class JNINativeWrapper
    {
        /// <summary>
        /// This returns the delegate unchanged, while Xamarin.Android wraps it so that exceptions
        /// are passed on to Java.
        /// </summary>
        public static Delegate CreateDelegate(Delegate dlg) => dlg;
    }
}
