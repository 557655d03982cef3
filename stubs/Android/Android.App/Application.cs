// Stands in for Android.App.Application: the app's process-wide context.
using System;
using Android.Content;

namespace Android.App
{
    public class Application : ContextWrapper
    {
        internal static Application Instance;

        public Application() { }

        protected Application(IntPtr handle, Android.Runtime.JniHandleOwnership transfer) : base(handle, transfer) { }

        public static Context Context => Instance;

        public override Context ApplicationContext => this;

        public virtual void OnCreate() { }
    }
}
