/*
 * Splits the span from a registration date up to today into seven-day weeks that start on Sunday,
 * for a week-by-week date picker. GetDatePickerWeeks walks forward from the Sunday on or before
 * the registration date and adds one DatePickerWeek per week. GetDayPosition then finds where a
 * given date falls inside a week.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Animation;
using Android.Support.V4.View;
using Android.Views;

namespace DalveTia
{
	
	public class DatePickerWeek
	{

		public List<DateTime> days;

		/// <summary>
		/// Fills days with seven consecutive dates. They keep the time of day of startOfWeek.
		/// </summary>
		public DatePickerWeek(DateTime startOfWeek)	{

			this.days = new List<DateTime> ();

			this.days.Add (startOfWeek);
			this.days.Add (startOfWeek.AddDays (1));
			this.days.Add (startOfWeek.AddDays (2));
			this.days.Add (startOfWeek.AddDays (3));
			this.days.Add (startOfWeek.AddDays (4));
			this.days.Add (startOfWeek.AddDays (5));
			this.days.Add (startOfWeek.AddDays (6));
		}

		public static DateTime StartOfWeek(DateTime inputDate)
		{
			// DayOfWeek counts Sunday as 0, so a Wednesday (3) steps back 3 days to the preceding
			// Sunday. The time of day is kept.
			var diff = -(int)inputDate.DayOfWeek;
			return inputDate.AddDays(diff);
		}

		public static List<DatePickerWeek> GetDatePickerWeeks (DateTime registrationDate) {
			

			var list = new List<DatePickerWeek> ();

			var d = StartOfWeek (registrationDate);

			// The do-while always yields at least one week, even for a future registration date.
			// Weeks keep being added while the next start date is on or before today.
			do {
				list.Add(new DatePickerWeek(d));
				d = d.AddDays (7);
			} while (d.Year < DateTime.Today.Year || (d.Year == DateTime.Today.Year && d.DayOfYear <= DateTime.Today.DayOfYear));

			return list;

		}

		public static int GetDayPosition (DateTime date, DatePickerWeek week) {

			// Compares dates only, ignoring time. Returns the index 0 to 6, or -1 when the date is
			// not in the week.
			return week.days.FindIndex(dt => DateTime.Compare(date.Date, dt.Date) == 0);
		}

	}
}
