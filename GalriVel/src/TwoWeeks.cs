/*
 * Works out, from a given moment, a fourteen-day window that ends at midnight on the following
 * Sunday.
 */
using System;

namespace GalriVel
{
    public class TwoWeeks
    {
        public DateTime date { get; set; }
        public DateTime startDate { get; set; }
        public DateTime endDate { get; set; }

        public TwoWeeks(DateTime _date)
        {
            date = _date;
            // DayOfWeek runs from Sunday as 0 to Saturday as 6, and this adds 7 minus that number.
            // A Wednesday (3) moves 4 days to Sunday, while a Sunday (0) moves a full 7 days, so
            // endDate always falls after date.
            endDate = _date.AddDays(7 - (int)_date.DayOfWeek);
            // This is taken before the time of day is stripped, but both ends are truncated next.
            // The start therefore lands at midnight on the Sunday two weeks earlier.
            startDate = endDate.AddDays(-14);
            // Rebuilding from year, month and day drops the time of day, and the result has Kind
            // Unspecified whatever the input's kind was.
            endDate = new DateTime(endDate.Year, endDate.Month, endDate.Day, 0, 0, 0);
            startDate = new DateTime(startDate.Year, startDate.Month, startDate.Day, 0, 0, 0);
        }
    }
}
