// Stands in for Android.App.AlarmManager: alarms are recorded; the Phone's `alarm` command fires the due
// ones by sending their PendingIntent (repeating alarms move on by their interval).
using System;
using System.Collections.Generic;
using System.Linq;

namespace Android.App
{
    public enum AlarmType
    {
        RtcWakeup = 0,
        Rtc = 1,
        ElapsedRealtimeWakeup = 2,
        ElapsedRealtime = 3
    }

    public class AlarmManager : Java.Lang.Object
    {
        public const long IntervalFifteenMinutes = 900000;
        public const long IntervalHalfHour = 1800000;
        public const long IntervalHour = 3600000;
        public const long IntervalHalfDay = 43200000;
        public const long IntervalDay = 86400000;

        public sealed class Alarm
        {
            public AlarmType Type;
            public long TriggerAtMillis;
            public long IntervalMillis;
            public PendingIntent Operation;

            // When the alarm is due, in milliseconds since the epoch.
            public long DueAt => Type == AlarmType.Rtc || Type == AlarmType.RtcWakeup
                ? TriggerAtMillis
                : DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() - AndroidHost.UptimeMillis + TriggerAtMillis;

            public override string ToString() =>
                DateTimeOffset.FromUnixTimeMilliseconds(DueAt).LocalDateTime.ToString("yyyy-MM-dd HH:mm")
                + (IntervalMillis > 0 ? " every " + TimeSpan.FromMilliseconds(IntervalMillis) : "") + " " + Operation.Intent;
        }

        public static readonly List<Alarm> Alarms = new List<Alarm>();

        internal AlarmManager() { }

        void Add(AlarmType type, long triggerAt, long interval, PendingIntent operation)
        {
            lock (Alarms)
            {
                Alarms.RemoveAll(a => a.Operation == operation);
                Alarms.Add(new Alarm { Type = type, TriggerAtMillis = triggerAt, IntervalMillis = interval, Operation = operation });
            }
        }

        public void Set(AlarmType type, long triggerAtMillis, PendingIntent operation) => Add(type, triggerAtMillis, 0, operation);

        public void SetExact(AlarmType type, long triggerAtMillis, PendingIntent operation) => Add(type, triggerAtMillis, 0, operation);

        public void SetRepeating(AlarmType type, long triggerAtMillis, long intervalMillis, PendingIntent operation) =>
            Add(type, triggerAtMillis, intervalMillis, operation);

        public void SetInexactRepeating(AlarmType type, long triggerAtMillis, long intervalMillis, PendingIntent operation) =>
            Add(type, triggerAtMillis, intervalMillis, operation);

        public void Cancel(PendingIntent operation)
        {
            lock (Alarms)
                Alarms.RemoveAll(a => a.Operation == operation);
        }

        // Fires the alarms due by now (or all of them): sends each one's PendingIntent. Returns how many fired.
        public static int FireDue(bool all)
        {
            List<Alarm> due;
            long now = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
            lock (Alarms)
            {
                due = Alarms.Where(a => all || a.DueAt <= now).ToList();
                foreach (var a in due)
                {
                    if (a.IntervalMillis <= 0)
                        Alarms.Remove(a);
                    else
                        do
                            a.TriggerAtMillis += a.IntervalMillis;
                        while (a.DueAt <= now);
                }
            }
            foreach (var a in due)
                a.Operation.Send();
            return due.Count;
        }
    }
}
