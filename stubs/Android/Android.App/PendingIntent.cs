// Stands in for Android.App.PendingIntent: an intent kept by the system to start an activity, a service
// or a broadcast later; equal requests (kind, code, action, data, component) give the same PendingIntent.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.OS;

namespace Android.App
{
    [Flags]
    public enum PendingIntentFlags
    {
        OneShot = 0x40000000,
        NoCreate = 0x20000000,
        CancelCurrent = 0x10000000,
        UpdateCurrent = 0x08000000
    }

    public sealed class PendingIntent : Java.Lang.Object, IParcelable
    {
        enum Kind { Activity, Broadcast, Service }

        static readonly List<PendingIntent> all = new List<PendingIntent>();

        readonly Kind kind;
        readonly int requestCode;
        readonly Context context;
        Intent intent;

        PendingIntent(Kind kind, Context context, int requestCode, Intent intent)
        {
            this.kind = kind;
            this.context = context;
            this.requestCode = requestCode;
            this.intent = intent;
        }

        public Intent Intent => intent;

        static PendingIntent Get(Kind kind, Context context, int requestCode, Intent intent, PendingIntentFlags flags)
        {
            lock (all)
            {
                // Matches on kind, request code, action, data and component class only, whereas
                // Android's Intent.filterEquals also compares MIME type, package and categories,
                // so intents that differ only in those share one PendingIntent here.
                var found = all.FirstOrDefault(p => p.kind == kind && p.requestCode == requestCode && p.intent.Action == intent.Action
                    && Equals(p.intent.Data?.ToString(), intent.Data?.ToString()) && p.intent.Component?.ClassType == intent.Component?.ClassType);
                if (found != null && (flags & PendingIntentFlags.CancelCurrent) != 0)
                {
                    all.Remove(found);
                    found = null;
                }
                if (found != null)
                {
                    if ((flags & PendingIntentFlags.UpdateCurrent) != 0)
                        found.intent = new Intent(intent);
                    return found;
                }
                if ((flags & PendingIntentFlags.NoCreate) != 0)
                    return null;
                var p2 = new PendingIntent(kind, context, requestCode, new Intent(intent));
                all.Add(p2);
                return p2;
            }
        }

        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags) =>
            Get(Kind.Activity, context, requestCode, intent, flags);

        public static PendingIntent GetBroadcast(Context context, int requestCode, Intent intent, PendingIntentFlags flags) =>
            Get(Kind.Broadcast, context, requestCode, intent, flags);

        public static PendingIntent GetService(Context context, int requestCode, Intent intent, PendingIntentFlags flags) =>
            Get(Kind.Service, context, requestCode, intent, flags);

        internal static void Reset()
        {
            lock (all)
                all.Clear();
        }

        /// <summary>
        /// OneShot is ignored, so this can be sent any number of times, unlike Android, where a
        /// one-shot PendingIntent can be sent only once.
        /// </summary>
        public void Send()
        {
            var i = new Intent(intent);
            switch (kind)
            {
                case Kind.Activity: context.StartActivity(i); break;
                case Kind.Broadcast: context.SendBroadcast(i); break;
                case Kind.Service: context.StartService(i); break;
            }
        }

        public void Cancel()
        {
            lock (all)
                all.Remove(this);
        }

        public int DescribeContents() => 0;

        public void WriteToParcel(Parcel dest, ParcelableWriteFlags flags) { }

        public override string ToString() => "PendingIntent " + kind + " " + intent;
    }
}
