// Stands in for Java.Util.Calendar: a local date-time with field Set/Add and TimeInMillis.
using System;

namespace Java.Util
{
    /// <summary>
    /// Has four of the many values of Android's CalendarField; any other value cast in is handled
    /// as seconds.
    /// </summary>
    public enum CalendarField
    {
        DayOfMonth = 5,
        HourOfDay = 11,
        Minute = 12,
        Second = 13
    }

    public class Calendar : Java.Lang.Object
    {
        DateTime time = DateTime.Now;

        public static Calendar Instance => new Calendar();

        public long TimeInMillis
        {
            get => new DateTimeOffset(time).ToUnixTimeMilliseconds();
            set => time = DateTimeOffset.FromUnixTimeMilliseconds(value).LocalDateTime;
        }

        public void Set(CalendarField field, int value)
        {
            int current = field == CalendarField.DayOfMonth ? time.Day : field == CalendarField.HourOfDay ? time.Hour
                : field == CalendarField.Minute ? time.Minute : time.Second;
            Add(field, value - current);
        }

        public void Add(CalendarField field, int amount)
        {
            switch (field)
            {
                case CalendarField.DayOfMonth: time = time.AddDays(amount); break;
                case CalendarField.HourOfDay: time = time.AddHours(amount); break;
                case CalendarField.Minute: time = time.AddMinutes(amount); break;
                default: time = time.AddSeconds(amount); break;
            }
        }
    }
}
