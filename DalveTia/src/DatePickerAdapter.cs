/*
 * Builds the pages of a week-by-week date pager that begins at the user's registration date. The
 * constructor picks that date from the in-memory user, or from the database when there is none,
 * and builds the week list from it. GetItem creates one DatePickerFragment per page position and
 * caches it in a dictionary. Refresh and refreshClickDay send updates to every cached fragment
 * that is currently added.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.View;
using Android.Views;
using Android.Widget;
using Android.Support.V13.App;
using GalriVel;
using System.Globalization;

namespace DalveTia
{
	public class DatePickerAdapter : FragmentStatePagerAdapter
	{
		/// <summary>
		/// Defaults to the current time and keeps it when there is no in-memory user and the
		/// database returns no user.
		/// </summary>
		private DateTime registrationDate;
		/// <summary>
		/// Rebuilt by Refresh; Count reads it on every call, so the pager follows the new list
		/// after NotifyDataSetChanged.
		/// </summary>
		public List<DatePickerWeek> datePickerWeeks;
		/// <summary>
		/// Cache of created fragments keyed by page position, so a position is never built twice.
		/// </summary>
		private Dictionary<int, DatePickerFragment> fragmentsDict;
		/// <summary>
		/// Holds whichever fragment GetItem returned most recently, cached or new.
		/// </summary>
		public DatePickerFragment fragment;
		public int numberOfWeeks;
		private Context parent;
				
		public DatePickerAdapter(FragmentManager fm, Context context) 
			:base(fm)
		{
			parent = context;
			User currentUser = GlobalBundle.localUser;
			registrationDate = DateTime.Now;
			if (currentUser == null) {
				DBUser user = DatabaseHelper.GetCurrentUser();
				if (user != null) {
					registrationDate = user.RegistrationDate;
				}
			} else {
				// The server string is parsed exactly with the invariant culture. If that fails,
				// the looser Converter parse is used instead. Both paths convert to local time.
				if (DateTime.TryParseExact (currentUser.RegistrationDate, UserDefaultsHelper.DATE_FORMAT_FROM_SERVER, CultureInfo.InvariantCulture, DateTimeStyles.None, out registrationDate)) {
					registrationDate = registrationDate.ToLocalTime ();
					//User registration date is created from an UTC date and needs to be converted.
				} else {
					registrationDate = Converter.parseDateTimeFromString (currentUser.RegistrationDate);
					registrationDate = registrationDate.ToLocalTime ();
				}
			}
						
			datePickerWeeks = DatePickerWeek.GetDatePickerWeeks(registrationDate);
			numberOfWeeks = datePickerWeeks.Count();
			fragmentsDict = new Dictionary<int, DatePickerFragment>();
		}
		
		public override int Count {
			get {
				return datePickerWeeks.Count();
			}
		}
		
		public override Android.App.Fragment GetItem(int position) {
			//Has to check if one fragment exists on dictionary
			fragment = this.getFragment(position);
			// Returning the cached instance keeps Add below from getting a duplicate key, which
			// would throw.
			if (fragment != null) {
				return fragment;
			}
			
			fragment = DatePickerFragment.NewInstance(datePickerWeeks[position], parent);
			// Example: registration tomorrow and today's date is earlier, so forceRender is true.
			if (DateTime.Today < registrationDate.Date) {
				fragment.forceRender = true;
			} else {
				// Setting this to false is good enough,as the weeks in the future will be created with today as selected.
				fragment.forceRender = false;
			}
			fragmentsDict.Add(position, fragment);
			
			return fragment;
		}   
		
		public void Refresh() {
			// Rebuilt from the same registration date, so the week list can grow as time passes.
			// Fragments that are not attached are skipped.
			datePickerWeeks = DatePickerWeek.GetDatePickerWeeks(registrationDate);
			numberOfWeeks = datePickerWeeks.Count();
			foreach (KeyValuePair<int, DatePickerFragment> entry in fragmentsDict) {
				DatePickerFragment fragment = entry.Value;
				if (fragment != null && fragment.IsAdded) {
					fragment.refreshEnableButton();
				}
			}
			this.NotifyDataSetChanged();
		}
		
		/// <summary>
		/// Linear scan of the cache. Returns null when the position has not been created yet.
		/// </summary>
		public DatePickerFragment getFragment(int key) {
			foreach (KeyValuePair<int, DatePickerFragment> entry in this.fragmentsDict) {
				if (entry.Key == key) {
					return entry.Value;	
				}
			}
			return null;
		}
		
		public void refreshClickDay() { 
			foreach (KeyValuePair<int, DatePickerFragment> entry in fragmentsDict) {
				DatePickerFragment fragment = entry.Value;
				if (fragment != null && fragment.IsAdded) {
					fragment.refreshClickDay();
				}
			}
		}
		
	}


	
}
