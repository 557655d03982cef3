using System;
using System.Linq;
using System.Collections.Generic;
using Android.App;
using Android.OS;
using Android.Views;

namespace DalveTia
{
	public class SmallStepsChartFragment : Android.App.Fragment
	{
		/// <summary>
		/// Total number of steps needed to fill whole screen for graph
		/// </summary>
		public int MaxStepsPerHour;

		/// <summary>
		/// Stores date for which stepsLevels exists
		/// </summary>
		DateTime date;


		/// <summary>
		/// Bar Graph's Height Dimensions Array
		/// </summary>
		List<float> stepsLevels;
		List<float> phoneStepsLevels;

		/// <summary>
		/// Steps Bar graph class object
		/// </summary>
		SmallBarChart smallBarChart;

		/// <summary>
		/// Instantiates a new instance of this fragment
		/// </summary>
		/// <returns>New instance of SmallStepsChartFragment</returns>
		public static SmallStepsChartFragment NewInstance(DateTime dt)
		{
			var fragment = new SmallStepsChartFragment ();
			// InitializeComponents reads the date field, not its parameter, so the date must be
			// set first.
			fragment.date = dt;
			fragment.InitializeComponents (dt);
			return fragment;
		}

		/// <summary>
		/// On create event handler
		/// </summary>
		/// <param name="savedInstanceState">Saved instance state</param>
		public override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			// The data is kept in fields rather than arguments, so retaining the instance
			// preserves it across configuration changes.
			RetainInstance = true;
		}

		/// <summary>
		/// Initialize remaining components
		/// </summary>
		public void InitializeComponents(DateTime dt){
			var filteredMeasurements = DatabaseHelper.GetDailyBasedMeasurements ((int)DBEnums.MeasurementType.Steps, date);
			stepsLevels = new List<float> ();
			foreach (var m in filteredMeasurements) {
				stepsLevels.Add (m.Value);
			}
			// Truncated maximum of the levels, or 0 when there are none.
			MaxStepsPerHour = stepsLevels.Count > 0 ? (int)stepsLevels.Max () : 0;


			//Phone Steps Level 
			phoneStepsLevels = Enumerable.Repeat (0.0f, 24).ToList ();
			var measurements = DatabaseHelper.GetAllStepEntriesForDate (date);

			if (measurements != null && measurements.Count > 0){

				foreach (var m in measurements) 
					phoneStepsLevels [m.Date.Hour] = m.Steps;
			}
			// For today, the current hour shows the live step count instead of any stored value.
			if (date.Date == DateTime.Today)
				phoneStepsLevels [DateTime.Now.Hour] = StepCounterSettingsHelper.CurrentDaySteps;
		}

		/// <summary>
		/// On create event handler
		/// </summary>
		/// <param name="inflater">Inflater</param>
		/// <param name="container">Container</param>
		/// <param name="savedInstanceState">Saved instance state</param>
		/// <returns>View</returns>
		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) 
		{
			return inflater.Inflate(Resource.Layout.SmallLineChartFragment, container, false);
		}

		public override void OnActivityCreated (Bundle savedInstanceState)
		{
			base.OnActivityCreated (savedInstanceState);
			// The chart is built only once data is loaded; NewInstance guarantees this.
			if (stepsLevels != null) {
				smallBarChart = new SmallBarChart (View, stepsLevels,phoneStepsLevels);
				AnimationHelper.AnimateSmallBarCharts (Activity, smallBarChart);
				smallBarChart.Show ();
			}
		}

		/// <summary>
		/// Method used for updating current fragment view according to new selected date
		/// </summary>
		/// <param name="dt">represents newly selected date</param>
		public void UpdateSmallStepsChartFragment(DateTime dt)
		{
			date = dt;
			var filteredMeasurements =  DatabaseHelper.GetDailyBasedMeasurements((int)DBEnums.MeasurementType.Steps, date);
			stepsLevels = new List<float> ();
			foreach (var m in filteredMeasurements) {
				stepsLevels.Add (m.Value);
			}
			MaxStepsPerHour = stepsLevels.Count > 0 ? (int)stepsLevels.Max () : 0;


			//Phone Steps Level 
			phoneStepsLevels = Enumerable.Repeat (0.0f, 24).ToList ();
			var measurements = DatabaseHelper.GetAllStepEntriesForDate (date);
			if (measurements != null && measurements.Count > 0){

				foreach (var m in measurements) 
					phoneStepsLevels [m.Date.Hour] = m.Steps;
			}
			if (date.Date == DateTime.Today)
				phoneStepsLevels [DateTime.Now.Hour] = StepCounterSettingsHelper.CurrentDaySteps;
			// Creates the chart if the update comes before OnActivityCreated; this needs View to
			// exist.
			if (smallBarChart == null) {
				smallBarChart = new SmallBarChart (View, stepsLevels,phoneStepsLevels);
			}
			smallBarChart.UpdateSmallBarChart(stepsLevels,phoneStepsLevels);
		}
	}
}
