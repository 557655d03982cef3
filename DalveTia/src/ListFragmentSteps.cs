/*
 * Shows one day's step value and percentage in a list fragment, above a small hourly steps chart
 * layered on a background chart in one container. Both child chart fragments are created once and
 * then reused. OnActivityCreated binds the labels and attaches the charts, and resetValues moves
 * both charts to a new day. Tapping the view opens the full steps chart.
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
	public class ListFragmentSteps : Fragment
	{
		TextView stepsListNumber;
		TextView stepsListPercentage;
		DateTime dyOfWeek;
		FlowerProgress progress;
		SmallStepsChartFragment fragment;
		BackgroundChartFragment backgroundChart;

		public static ListFragmentSteps NewInstance(DateTime day, FlowerProgress prog)
		{
			return new ListFragmentSteps{dyOfWeek = day, progress = prog};
		}

		/// <summary>
		/// The background chart is rescaled only when both charts already exist, using
		/// MaxStepsPerHour read after the steps chart has moved to the new day. The labels are not
		/// changed here.
		/// </summary>
		public void resetValues(DateTime day, FlowerProgress prog){
			dyOfWeek = day;
			progress = prog;
			if (fragment != null)
			{
				fragment.UpdateSmallStepsChartFragment(dyOfWeek);
			}
			if (fragment != null && backgroundChart != null)
			{
				backgroundChart.UpdateBackgroundChartFragment(fragment.MaxStepsPerHour);
			}
		}


		public override View OnCreateView(LayoutInflater inflater,ViewGroup container,Bundle savedInstanceState)
		{
			View view = inflater.Inflate(Resource.Layout.ListViewSteps,container,false);
			return view;

		}

		public override void OnActivityCreated (Bundle savedInstanceState)
		{
			base.OnActivityCreated (savedInstanceState);
			stepsListNumber =(TextView)View.FindViewById(Resource.Id.fragStepsListNumber);
			stepsListPercentage = (TextView)View.FindViewById(Resource.Id.fragStepsListPercentage);
			// An unset day has year 1, so it is replaced with the current time before the charts
			// are built.
			if (dyOfWeek.Year == 1) {
				dyOfWeek = DateTime.Now;
			}
			if (fragment == null)
				fragment = SmallStepsChartFragment.NewInstance(dyOfWeek);
			else
			{
				// An existing steps chart is re-initialised for the current day instead of being
				// created again.
				fragment.InitializeComponents(dyOfWeek);
			}
			if (backgroundChart == null)
			{
				backgroundChart = BackgroundChartFragment.NewInstance(fragment.MaxStepsPerHour);
			}
			// Both charts target the same container in one transaction; the background chart replaces
			// its contents and the steps chart is added on top of it.
			Activity.FragmentManager.BeginTransaction ()
				.Replace (Resource.Id.fragStepsListChart, backgroundChart)
				.Add (Resource.Id.fragStepsListChart, fragment).CommitAllowingStateLoss ();
			View.Click += ListFragmentClick;
			SetValues ();
		}

		void ListFragmentClick (object sender, EventArgs e)
		{
			Intent intent = new Intent (Activity, typeof(ChartActivity));
			intent.PutExtra ("dayOfWeek", dyOfWeek.ToString());
			intent.PutExtra ("chartName", "Steps");
			StartActivity (intent);
			GoogleAnalyticsHelper.SendUXClickEvent (Activity, "ListFragmentStepsClick");
		}

		public void SetValues()
		{
			if (!this.IsAdded)
				return;
			if (progress == null) {
				dyOfWeek = DateTime.Now;
				progress = HelperMethods.getProgress (dyOfWeek);
			}
			stepsListNumber.Text = progress.StepsValue;
			stepsListPercentage.Text = progress.StepsPercent.ToString () + "%";
		}

		}
}
