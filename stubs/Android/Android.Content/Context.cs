// Stands in for Android.Content.Context: the app's handle on the host (resources, activities, services,
// broadcasts, preferences, assets, system services).
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;
using Android.Util;

namespace Android.Content
{
    public enum FileCreationMode
    {
        Private = 0,
        WorldReadable = 1,
        WorldWriteable = 2,
        Append = 32768,
        MultiProcess = 4
    }

    [Flags]
    public enum Bind
    {
        None = 0,
        AutoCreate = 1,
        DebugUnbind = 2,
        NotForeground = 4
    }

    public abstract class Context : Java.Lang.Object
    {
        public const string LayoutInflaterService = "layout_inflater";
        public const string AlarmService = "alarm";
        public const string NotificationService = "notification";
        public const string ConnectivityService = "connectivity";
        public const string BluetoothService = "bluetooth";

        static readonly Dictionary<string, string> serviceTypes = new Dictionary<string, string>
        {
            [AlarmService] = "Android.App.AlarmManager",
            [NotificationService] = "Android.App.NotificationManager",
            [ConnectivityService] = "Android.Net.ConnectivityManager",
            [BluetoothService] = "Android.Bluetooth.BluetoothManager",
        };
        static readonly Dictionary<string, object> services = new Dictionary<string, object>();

        internal static void Reset()
        {
            lock (services)
                services.Clear();
        }

        protected Context() { }

        protected Context(IntPtr handle, Android.Runtime.JniHandleOwnership transfer) : base(handle, transfer) { }

        public virtual Resources Resources => Resources.System;

        public virtual Context ApplicationContext => Application.Context;

        public virtual string PackageName => AndroidHost.PackageName;

        public virtual PackageManager PackageManager => PackageManager.Instance;

        public virtual AssetManager Assets => AssetManager.Instance;

        public virtual ContentResolver ContentResolver => ContentResolver.Instance;

        public string GetString(int resId) => Resources.GetString(resId);

        public virtual object GetSystemService(string name)
        {
            if (name == LayoutInflaterService)
                return Android.Views.LayoutInflater.From(this);
            lock (services)
            {
                if (!services.TryGetValue(name, out var service))
                {
                    // Only the four names in serviceTypes, and the layout inflater above, give a
                    // service; any other name returns null here even where Android supplies one.
                    var type = serviceTypes.TryGetValue(name, out var typeName) ? AndroidHost.FindType(typeName) : null;
                    service = type == null ? null : Activator.CreateInstance(type, true);
                    services[name] = service;
                }
                return service;
            }
        }

        public TypedArray ObtainStyledAttributes(IAttributeSet set, int[] attrs) => TypedArray.Obtain(this, set, attrs);

        public virtual void StartActivity(Intent intent) => ActivityStack.Start(this, intent, -1);

        public virtual void StartActivity(Type type) => StartActivity(new Intent(this, type));

        public virtual ComponentName StartService(Intent service) => ServiceRegistry.StartService(this, service);

        public virtual bool StopService(Intent service) => ServiceRegistry.StopService(service);

        public virtual bool BindService(Intent service, IServiceConnection conn, Bind flags) => ServiceRegistry.BindService(this, service, conn, flags);

        public virtual void UnbindService(IServiceConnection conn) => ServiceRegistry.UnbindService(conn);

        public virtual void SendBroadcast(Intent intent) => Broadcasts.Send(this, intent, false);

        /// <summary>
        /// receiverPermission is ignored, so every matching receiver gets the broadcast.
        /// </summary>
        public virtual void SendOrderedBroadcast(Intent intent, string receiverPermission) => Broadcasts.Send(this, intent, true);

        public virtual Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter) => Broadcasts.Register(this, receiver, filter);

        public virtual void UnregisterReceiver(BroadcastReceiver receiver) => Broadcasts.Unregister(receiver);

        /// <summary>
        /// mode is ignored, and the same store comes back whatever mode is asked for.
        /// </summary>
        public virtual ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode) => SharedPreferences.Get(name);
    }

    public class ContextWrapper : Context
    {
        public ContextWrapper() { }

        public ContextWrapper(Context baseContext) { BaseContext = baseContext; }

        protected ContextWrapper(IntPtr handle, Android.Runtime.JniHandleOwnership transfer) : base(handle, transfer) { }

        public Context BaseContext { get; private set; }
    }
}
