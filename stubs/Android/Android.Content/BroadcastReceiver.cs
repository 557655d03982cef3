// Stands in for Android.Content.BroadcastReceiver, IntentFilter and the system's broadcast delivery:
// registered receivers and manifest receivers ([BroadcastReceiver] + [IntentFilter], or an explicit
// component) get broadcasts on the UI thread; an ordered broadcast goes to one receiver after another.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Android.App;

namespace Android.Content
{
    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        protected BroadcastReceiver() { }

        protected BroadcastReceiver(IntPtr handle, Android.Runtime.JniHandleOwnership transfer) : base(handle, transfer) { }

        public abstract void OnReceive(Context context, Intent intent);

        public int ResultCode { get; set; }
        public string ResultData { get; set; }
        public bool IsOrderedBroadcast { get; internal set; }
        internal bool Aborted;

        public void AbortBroadcast() => Aborted = true;
        public void ClearAbortBroadcast() => Aborted = false;
    }

    public class IntentFilter : Java.Lang.Object
    {
        readonly List<string> actions = new List<string>();
        readonly List<string> categories = new List<string>();

        public IntentFilter() { }

        public IntentFilter(string action) { actions.Add(action); }

        public int Priority { get; set; }
        public void AddAction(string action) => actions.Add(action);
        public void AddCategory(string category) => categories.Add(category);
        public bool HasAction(string action) => actions.Contains(action);
        public int CountActions() => actions.Count;
        public string GetAction(int index) => actions[index];
    }

    internal static class Broadcasts
    {
        sealed class Registration
        {
            public Context Context;
            public BroadcastReceiver Receiver;
            public IntentFilter Filter;
        }

        static readonly List<Registration> registered = new List<Registration>();

        public static Intent Register(Context context, BroadcastReceiver receiver, IntentFilter filter)
        {
            lock (registered)
                registered.Add(new Registration { Context = context, Receiver = receiver, Filter = filter });
            // Always null: this stub keeps no sticky broadcasts, whereas Android returns the
            // current sticky intent that matches the filter.
            return null;
        }

        public static void Unregister(BroadcastReceiver receiver)
        {
            lock (registered)
                if (registered.RemoveAll(r => r.Receiver == receiver) == 0)
                    throw new ArgumentException("Receiver not registered: " + receiver);
        }

        public static void Reset()
        {
            lock (registered)
                registered.Clear();
            manifest = null;
        }

        // An ending activity or service leaks its receivers: Android drops them.
        public static void UnregisterAll(Context context)
        {
            lock (registered)
                registered.RemoveAll(r => r.Context == context);
        }

        public static void Send(Context sender, Intent intent, bool ordered)
        {
            intent = new Intent(intent);
            AndroidHost.Post(() => Deliver(sender, intent, ordered));
        }

        static void Deliver(Context sender, Intent intent, bool ordered)
        {
            var targets = new List<Tuple<Context, BroadcastReceiver>>();
            if (intent.Component?.ClassType != null)
            {
                var r = Create(intent.Component.ClassType);
                if (r != null)
                    targets.Add(Tuple.Create((Context)Application.Context, r));
            }
            else if (intent.Action != null)
            {
                lock (registered)
                    targets.AddRange(registered.Where(r => r.Filter.HasAction(intent.Action))
                        .OrderByDescending(r => r.Filter.Priority)
                        .Select(r => Tuple.Create(r.Context, r.Receiver)));
                // Manifest receivers come after all registered ones whatever their priority,
                // whereas Android orders an ordered broadcast across both kinds by priority.
                foreach (var type in ManifestReceivers(intent.Action))
                {
                    var r = Create(type);
                    if (r != null)
                        targets.Add(Tuple.Create((Context)Application.Context, r));
                }
            }
            foreach (var t in targets)
            {
                var receiver = t.Item2;
                lock (registered)
                    if (t.Item1 != Application.Context && !registered.Any(r => r.Receiver == receiver))
                        continue;
                // ResultCode and ResultData stay on each receiver and are not handed on to the
                // next one, unlike an ordered broadcast on Android.
                receiver.IsOrderedBroadcast = ordered;
                receiver.Aborted = false;
                AndroidHost.RunSafely(() => receiver.OnReceive(t.Item1, intent));
                if (ordered && receiver.Aborted)
                    break;
            }
        }

        static BroadcastReceiver Create(Type type)
        {
            var ctor = type.GetConstructor(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, Type.EmptyTypes, null);
            return ctor == null ? null : (BroadcastReceiver)ctor.Invoke(null);
        }

        static List<Type> manifest;

        static IEnumerable<Type> ManifestReceivers(string action)
        {
            if (manifest == null)
                manifest = AndroidHost.AppAssembly?.GetTypes()
                    .Where(t => typeof(BroadcastReceiver).IsAssignableFrom(t) && !t.IsAbstract
                        && t.GetCustomAttribute<BroadcastReceiverAttribute>() != null).ToList() ?? new List<Type>();
            return manifest.Where(t => t.GetCustomAttributes<Android.App.IntentFilterAttribute>().Any(f => f.Actions.Contains(action)));
        }
    }
}
