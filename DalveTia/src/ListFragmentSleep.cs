/*
 * Shows one day's sleep summary in a list fragment: a value and a percentage, a sleep chart drawn
 * over a background chart, and the first and last sync times of that day's sleep measurements.
 * OnCreateView loads the measurements from the local database and builds the chart. resetValues
 * reloads the measurements for a new day, redraws the existing chart and refreshes the labels.
 * Tapping the view opens the full sleep chart for that day.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Android.App;
using Android.OS;
using Android.Content;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Graphics;
using Android.Views.Animations;
using Android.Support.V4.App;

namespace DalveTia
{
	public class ListFragmentSleep : Android.App.Fragment
	{
		TextView sleepListNumber;
		TextView sleepListPercentage;
		DateTime dyOfWeek;
		FlowerProgress progress;
		FrameLayout daySleepChart;
		TextView textView1;
		TextView textView3;
		Context parent;
		SleepChartView sleepChartView;
		List<DbDailyMeasurement> dailyBasedMeasurements;
		BackgroundChartFragment sleepListBackgroundChart;

		public override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			RetainInstance = true;      
		}

		public static ListFragmentSleep NewInstance(DateTime day, FlowerProgress prog,Context context)
		{
			return new ListFragmentSleep{parent = context,dyOfWeek = day, progress = prog};
		}

		public void resetValues(DateTime day, FlowerProgress prog,Context context){
			parent = context;
			dyOfWeek = day;
			progress = prog;
			dailyBasedMeasurements = DatabaseHelper.GetDailyBasedMeasurements
				((int)DBEnums.MeasurementType.Sleep, dyOfWeek);
			if (sleepChartView != null) {
				sleepChartView.UpdateSleepChart (dailyBasedMeasurements, day);
			}
			UpdateUiValue ();
		}

		public override View OnCreateView (LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			View view = inflater.Inflate(Resource.Layout.ListViewSleep,container,false);
			// A DateTime that was never set has year 1, so a fragment created without a day
			// returns the bare layout with no labels or chart bound.
			if(dyOfWeek.Year == 1)
				return view;
			sleepListNumber =(TextView)view.FindViewById(Resource.Id.fragSleepListNumber);
			sleepListPercentage = (TextView)view.FindViewById(Resource.Id.fragSleepListPercentage);
			textView1 =(TextView) view.FindViewById (Resource.Id.textView1);
			textView3 =(TextView) view.FindViewById (Resource.Id.textView3);

			// The background chart is created once, with 0 passed to NewInstance, and is reused
			// when the view is rebuilt.
			if (sleepListBackgroundChart == null)
				sleepListBackgroundChart = BackgroundChartFragment.NewInstance (0);
			FragmentManager.BeginTransaction ()
				.Replace (Resource.Id.fragSleepListChart, sleepListBackgroundChart).CommitAllowingStateLoss ();

			daySleepChart = view.FindViewById<FrameLayout>(Resource.Id.fragSleepListChart);
			dailyBasedMeasurements = DatabaseHelper.GetDailyBasedMeasurements
				((int)DBEnums.MeasurementType.Sleep, dyOfWeek);
			// The sleep chart view is added to the same FrameLayout that the background chart
			// fragment was placed in.
			sleepChartView = new SleepChartView (parent,dailyBasedMeasurements, dyOfWeek);
			daySleepChart.AddView (sleepChartView);
			view.Click += ListFragmentClick;
			UpdateUiValue ();
			return view;
		}

		void UpdateUiValue ()
		{
			// Example: syncs at 10:05 PM and 6:40 AM show 10:05 PM as the start and 06:40 AM as
			// the end. A lone sync at 10:05 PM shows 10:05 PM to 10:25 PM, because a single entry
			// gets 20 minutes added to its end time.
			if (dailyBasedMeasurements.Count > 0) {
				var time = dailyBasedMeasurements.ElementAt (dailyBasedMeasurements.Count - 1).SyncTime;
				if (dailyBasedMeasurements.Count == 1) {
					time = time.AddMinutes (20);
				}

				textView3.Text = time.ToString ("hh:mm tt");
				textView1.Text = dailyBasedMeasurements.ElementAt (0).SyncTime.ToString ("hh:mm tt");
			} else {
				textView3.Text = "";
				textView1.Text = "";
			}
			SetValues ();
		}

		public override void OnStart ()
		{
			base.OnStart ();
		}

		void ListFragmentClick (object sender, EventArgs e)
		{
			Intent intent = new Intent (Activity, typeof(ChartActivity));
			intent.PutExtra ("dayOfWeek", dyOfWeek.ToString());
			intent.PutExtra ("chartName", "Sleep");
			StartActivity (intent);
			GoogleAnalyticsHelper.SendUXClickEvent (Activity, "ListFragmentSleepClick");
		}
		public void SetValues()
		{
			if (!this.IsAdded)
				return;
			if (progress == null) {
				dyOfWeek = DateTime.Now;
				progress = HelperMethods.getProgress (dyOfWeek);
			}
			sleepListNumber.Text = progress.SleepTimeValue;
			sleepListPercentage.Text = progress.SleepTimePercent.ToString () + "%";
		}
		}
}
