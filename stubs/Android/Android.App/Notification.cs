// Stands in for Android.App.Notification, Notification.Builder and NotificationManager: posted
// notifications are recorded for the Phone's screen and kept until tapped or cancelled.
using System.Collections.Generic;
using Android.Content;

namespace Android.App
{
    public class Notification : Java.Lang.Object
    {
        public string Title { get; internal set; }
        public string Text { get; internal set; }
        public PendingIntent ContentIntent { get; internal set; }
        public bool AutoCancel { get; internal set; }

        public override string ToString() => Title + ": " + Text;

        public class Builder : Java.Lang.Object
        {
            readonly Notification n = new Notification();

            public Builder(Context context) { }

            public Builder SetContentTitle(string title) { n.Title = title; return this; }
            public Builder SetContentText(string text) { n.Text = text; return this; }
            public Builder SetContentIntent(PendingIntent intent) { n.ContentIntent = intent; return this; }
            public Builder SetAutoCancel(bool autoCancel) { n.AutoCancel = autoCancel; return this; }
            public Builder SetSmallIcon(int icon) => this;
            public Notification Build() => n;
        }
    }

    public class NotificationManager : Java.Lang.Object
    {
        // The posted notifications by id, as the status bar holds them.
        static readonly Dictionary<int, Notification> posted = new Dictionary<int, Notification>();

        internal NotificationManager() { }

        public void Notify(int id, Notification notification)
        {
            lock (posted)
                posted[id] = notification;
            AndroidHost.Notify("#" + id + " " + notification);
        }

        public void Cancel(int id)
        {
            lock (posted)
                posted.Remove(id);
        }

        public void CancelAll() => Reset();

        // A tap on posted notification `id` (Phone): sends its content intent; an auto-cancel one goes away.
        public static bool Open(int id)
        {
            Notification n;
            lock (posted)
            {
                if (!posted.TryGetValue(id, out n))
                    return false;
                if (n.AutoCancel)
                    posted.Remove(id);
            }
            n.ContentIntent?.Send();
            return true;
        }

        internal static void Reset()
        {
            lock (posted)
                posted.Clear();
        }
    }
}
