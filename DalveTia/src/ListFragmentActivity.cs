/*
 * Shows the activity value and percentage for one day in a small list fragment, and opens the full
 * chart screen for that day when tapped. The day and progress are set through NewInstance or
 * resetValues and read by SetValues, which falls back to today's progress when none was given.
 */
using System;

using Android.App;
using Android.OS;
using Android.Content;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Graphics;
using Android.Views.Animations;

namespace DalveTia
{
	public class ListFragmentActivity : Fragment
	{
		TextView activityListNumber;
		TextView activityListPercentage;
		DateTime dyOfWeek;
		FlowerProgress progress;


		public override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			// Keeps the same fragment instance across configuration changes, so the day and
			// progress fields set by NewInstance survive them.
			RetainInstance = true;      
		}

		public static ListFragmentActivity NewInstance(DateTime day, FlowerProgress prog)
		{
			return new ListFragmentActivity{dyOfWeek = day, progress = prog};
		}

		/// <summary>
		/// Only stores the new values; the labels change the next time SetValues is called.
		/// </summary>
		public void resetValues(DateTime day, FlowerProgress prog){
			dyOfWeek = day;
			progress = prog;

		}
		public override View OnCreateView (LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			View view = inflater.Inflate(Resource.Layout.ListViewActivities,container,false);
			activityListNumber =(TextView)view.FindViewById(Resource.Id.fragActivityListNumber);
			activityListPercentage = (TextView)view.FindViewById(Resource.Id.fragActivityListPercentage);
			view.Click += ListFragmentClick;
			SetValues ();
			return view;
		}

		void ListFragmentClick (object sender, EventArgs e)
		{
			Intent intent = new Intent (Activity, typeof(ChartActivity));
			intent.PutExtra ("dayOfWeek", dyOfWeek.ToString());
			intent.PutExtra ("chartName", "Activity");
			StartActivity (intent);
			GoogleAnalyticsHelper.SendUXClickEvent (Activity, "ListFragmentActivityClick");
		}

		public void SetValues()
		{
			// Returns before touching the labels when the fragment is not attached to an activity.
			if (!this.IsAdded)
				return;
			if (progress == null) {
				dyOfWeek = DateTime.Now;
				progress = HelperMethods.getProgress (dyOfWeek);
			}
			activityListNumber.Text = progress.ActivityValue;
			activityListPercentage.Text = progress.ActivityPercent.ToString () + "%";
		}
		}
}
