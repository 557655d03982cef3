// Stands in for Android.App.Service and the system's service management: started and bound services live
// in this process; their lifecycle calls and connection callbacks run on the UI thread.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.OS;

namespace Android.App
{
    public enum StartCommandResult
    {
        StickyCompatibility = 0,
        Sticky = 1,
        NotSticky = 2,
        RedeliverIntent = 3
    }

    [Flags]
    public enum StartCommandFlags
    {
        None = 0,
        Redelivery = 1,
        Retry = 2
    }

    public abstract class Service : ContextWrapper
    {
        protected Service() { }

        protected Service(IntPtr handle, Android.Runtime.JniHandleOwnership transfer) : base(handle, transfer) { }

        public Application Application => Application.Instance;

        public virtual void OnCreate() { }

        public virtual StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId) => StartCommandResult.Sticky;

        public abstract IBinder OnBind(Intent intent);

        public virtual bool OnUnbind(Intent intent) => false;

        public virtual void OnDestroy() { }

        public void StopSelf() => ServiceRegistry.Stop(GetType());

        /// <summary>
        /// The startId is ignored and the service always stops, unlike Android, which stops it only
        /// when startId matches the most recent start request.
        /// </summary>
        public void StopSelf(int startId) => StopSelf();
    }

    internal static class ServiceRegistry
    {
        sealed class Running
        {
            public Service Service;
            public bool Started;
            public int StartId;
            public IBinder Binder;
            public readonly List<IServiceConnection> Connections = new List<IServiceConnection>();
        }

        static readonly Dictionary<Type, Running> running = new Dictionary<Type, Running>();
        static readonly Dictionary<IServiceConnection, Tuple<Type, Context>> bound = new Dictionary<IServiceConnection, Tuple<Type, Context>>();

        static Running Ensure(Type type)
        {
            if (!running.TryGetValue(type, out var r))
            {
                r = new Running { Service = (Service)Activator.CreateInstance(type, true) };
                running[type] = r;
                r.Service.OnCreate();
            }
            return r;
        }

        public static ComponentName StartService(Context context, Intent intent)
        {
            var type = intent.Component?.ClassType;
            if (type == null)
            {
                AndroidHost.Started("service " + intent);
                return null;
            }
            intent = new Intent(intent);
            AndroidHost.Post(() =>
            {
                var r = Ensure(type);
                r.Started = true;
                r.Service.OnStartCommand(intent, StartCommandFlags.None, ++r.StartId);
            });
            return intent.Component;
        }

        public static bool StopService(Intent intent)
        {
            var type = intent.Component?.ClassType;
            if (type == null)
                return false;
            AndroidHost.Post(() => Stop(type));
            return true;
        }

        public static void Stop(Type type)
        {
            if (!running.TryGetValue(type, out var r))
                return;
            r.Started = false;
            DestroyIfUnused(type, r);
        }

        static void DestroyIfUnused(Type type, Running r)
        {
            if (r.Started || r.Connections.Count > 0)
                return;
            running.Remove(type);
            r.Service.OnDestroy();
            Broadcasts.UnregisterAll(r.Service);
        }

        public static bool BindService(Context context, Intent intent, IServiceConnection conn, Bind flags)
        {
            var type = intent.Component?.ClassType;
            if (type == null)
                return false;
            intent = new Intent(intent);
            bound[conn] = Tuple.Create(type, context);
            AndroidHost.Post(() =>
            {
                if (!bound.TryGetValue(conn, out var t) || t.Item1 != type)
                    return;
                if (!running.ContainsKey(type) && (flags & Bind.AutoCreate) == 0)
                    return;
                var r = Ensure(type);
                if (r.Binder == null)
                    r.Binder = r.Service.OnBind(intent);
                r.Connections.Add(conn);
                if (r.Binder != null)
                    conn.OnServiceConnected(intent.Component, r.Binder);
            });
            return true;
        }

        public static void UnbindService(IServiceConnection conn)
        {
            if (!bound.TryGetValue(conn, out var b))
                throw new ArgumentException("Service not registered: " + conn);
            var type = b.Item1;
            bound.Remove(conn);
            if (running.TryGetValue(type, out var r) && r.Connections.Remove(conn))
            {
                if (r.Connections.Count == 0)
                {
                    // OnUnbind gets null here, unlike Android, which passes the Intent that was
                    // used to bind the service.
                    r.Service.OnUnbind(null);
                    r.Binder = null;
                }
                DestroyIfUnused(type, r);
            }
        }

        public static void Reset()
        {
            foreach (var r in running.Values.ToList())
                AndroidHost.RunSafely(r.Service.OnDestroy);
            running.Clear();
            bound.Clear();
        }

        // An ending activity leaks its bindings: Android unbinds them.
        public static void UnbindAll(Context context)
        {
            foreach (var c in bound.Where(kv => kv.Value.Item2 == context).Select(kv => kv.Key).ToList())
                UnbindService(c);
        }
    }
}
