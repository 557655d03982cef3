using System;
using System.Collections.Generic;
using System.Linq;

using Android.App;
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;
using Android.OS;
using Android.Support.V4.View;
using Com.Viewpagerindicator;
using DalveTia.Contracts;
using Com.Androidplot.Xy;
using System.Globalization;
using GalriVel;
using Android.Support.V13.App;

namespace DalveTia
{
	/// <summary>
	/// Pages are one week each, from the registration week; fragments are kept in fragmentsDict so
	/// they can be reached again after creation.
	/// </summary>
	public class DatePickerChartAdapter : FragmentStatePagerAdapter
	{
		// Some instance variable

		DateTime registrationDate;
		// the last date of when a user is registered
		public List<DatePickerWeek> datePickerWeeks;
		// the list of all weeks that date entry is available for view or edit
		Dictionary<int, DatePickerChartFragment> fragmentsDict;
		public int numberOfWeeks;
		// the total number of weeks in the list above
		Context parent;

		public DatePickerChartAdapter (FragmentManager fm, Context context) : base (fm)
		{
			parent = context;
			// Tries the server date format first, then falls back to the general parser; both
			// results are converted to local time.
			if (DateTime.TryParseExact (GlobalBundle.localUser.RegistrationDate, UserDefaultsHelper.DATE_FORMAT_FROM_SERVER, CultureInfo.InvariantCulture, DateTimeStyles.None, out registrationDate)) {
				registrationDate = registrationDate.ToLocalTime ();
			} else {
				registrationDate = Converter.parseDateTimeFromString (GlobalBundle.localUser.RegistrationDate);
				registrationDate = registrationDate.ToLocalTime ();
			}

			
			// registrationDate is read only here, so Refresh rebuilds the weeks from this same
			// date.
			datePickerWeeks = DatePickerWeek.GetDatePickerWeeks (registrationDate);
			// initialize the number of weeks and the list 
			numberOfWeeks = datePickerWeeks.Count (); 
			fragmentsDict = new Dictionary<int, DatePickerChartFragment> ();
		}

		// The ViewPager uses this method as the number of pages
		public override int Count {
			get {
				return datePickerWeeks.Count ();
			}
		}

		// The ViewPager callst this method to get the fragment that is for each page.
		public override Fragment GetItem (int position)
		{

			DatePickerChartFragment fragment = getFragment (position);
			if (fragment != null)
				return fragment;
			

			fragment = new DatePickerChartFragment (datePickerWeeks [position], parent);
			// forceRender is set only while the registration date, after local conversion, is
			// still later than today.
			if (DateTime.Today < registrationDate.Date) {
				fragment.forceRender = true;
			} else {
				fragment.forceRender = false;
			}
			// Pages are cached by position and returned again on later calls, so a position never
			// gets a second fragment and Add never sees a duplicate key.
			fragmentsDict.Add (position, fragment);

			return fragment;
		}

		// when the user's info is updated then this method is called to refresh the datasource of viewpager
		public void Refresh ()
		{
			// Cached fragments are not cleared, so a position keeps its old fragment even if its
			// week changed.
			datePickerWeeks = DatePickerWeek.GetDatePickerWeeks (registrationDate);
			// refresh the list and the number of week
			numberOfWeeks = datePickerWeeks.Count ();
			NotifyDataSetChanged ();
		}

		public DatePickerChartFragment getFragment (int key)
		{
			// Used to get the fragment of the viewpager so that the value can be refreshed.
			foreach (var item in fragmentsDict) {
				if (item.Key == key) {
					return item.Value;
				}
			}
			return null;
		}

		public void refreshClickDay ()
		{

			foreach (var item in fragmentsDict) {
				DatePickerChartFragment fragment = item.Value;
				// Only fragments still attached to the activity are refreshed; cached ones that
				// were detached are skipped.
				if (fragment != null && fragment.IsAdded) {
					fragment.refreshClickDay ();

				}
			}
		}
	}// end of DatePickerChartAdapter
}// end of namespace
