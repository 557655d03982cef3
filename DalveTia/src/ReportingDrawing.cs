/*
 * Weekly bar charts, one class per health metric, all built on BarChart. Each constructor runs
 * BarChart's SetValues and then its own. The subclass version copies its metric's goal and
 * measured value from every bar's DailyData onto that bar. Hydration converts both numbers when
 * the user's unit setting is "Imperial". The weight chart also restyles the value view of each bar
 * whose weight subtype is not 4.
 */
using System;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Graphics.Drawables.Shapes;
using Android.Views;
using Android.Widget;
using ObbeTecBusiness.ReportingHelpers;
using DalveTia.Helpers;
using Android.Content;
using Android.Util;
using ObbeTecBusiness.Utilities;

namespace DalveTia
{
	public class ActivityBarChart : BarChart, IChartable
	{		
		public ActivityBarChart (View rootView, WeeklyDisplayData weekProgress) : base (rootView, weekProgress)
		{
			base.SetValues();
			// The subclass version runs last, so its goal and measurement replace anything the
			// base version set in those fields.
			this.SetValues();
		}

		public void SetValues ()
		{
			foreach (var barChart in BarCharts) {
				barChart.GoalValue = barChart.DailyData.Activity.GoalValue;
				barChart.MesurementValue = barChart.DailyData.Activity.MeasurementValue;
			}
		}
	}

	public class CaloriesBarChart : BarChart,IChartable
	{
		public CaloriesBarChart (View rootView, WeeklyDisplayData weekProgress) :  base (rootView, weekProgress)
		{
			base.SetValues();
			this.SetValues();
		}

		public void SetValues ()
		{
			foreach (var barChart in BarCharts) {
				barChart.GoalValue = barChart.DailyData.Calories.GoalValue;
				barChart.MesurementValue = barChart.DailyData.Calories.MeasurementValue;
			}
		}
	}

	public class HydrationBarChart : BarChart ,IChartable
	{
		public HydrationBarChart (View rootView, WeeklyDisplayData weekProgress) : base (rootView, weekProgress)
		{
			base.SetValues();
			this.SetValues();
		}

		public void SetValues()
		{
			foreach (var barChart in BarCharts) {
				// The unit setting is read once for each bar, so a bar's goal and measurement
				// always share the same unit.
				if(UserDefaultsHelper.GetMeasurementUnit() == "Imperial")
				{
					barChart.GoalValue = MeasurementsHelper.GetImperialHydrationNumber(barChart.DailyData.Hydration.GoalValue);
					barChart.MesurementValue = MeasurementsHelper.GetImperialHydrationNumber(barChart.DailyData.Hydration.MeasurementValue);
				}
				else
				{
					barChart.GoalValue = barChart.DailyData.Hydration.GoalValue;
					barChart.MesurementValue = barChart.DailyData.Hydration.MeasurementValue;
				}
			}
		}
	}

	public class SleepBarChart : BarChart ,IChartable
	{
		public SleepBarChart (View rootView, WeeklyDisplayData weekProgress) :base (rootView, weekProgress)
		{
			base.SetValues();
			this.SetValues();
		}

		public void SetValues()
		{
			foreach (var barChart in BarCharts) {
				barChart.GoalValue = barChart.DailyData.Sleep.GoalValue;
				barChart.MesurementValue = barChart.DailyData.Sleep.MeasurementValue;
			}
		}
	}

	public class StepsBarChart : BarChart ,IChartable
	{
		public StepsBarChart (View rootView, WeeklyDisplayData weekProgress) : base (rootView, weekProgress)
		{			
			base.SetValues();
			this.SetValues();
		}

		public void SetValues()
		{
			foreach (var barChart in BarCharts) {
				barChart.GoalValue = barChart.DailyData.Steps.GoalValue;
				barChart.MesurementValue = barChart.DailyData.Steps.MeasurementValue;
			}
		}
	}

	public class WeightBarChart : BarChart ,IChartable
	{
		/// <summary>
		/// Kept so SetValues can look up each bar's value view by name.
		/// </summary>
		private View rootView;

		public WeightBarChart (View rootView, WeeklyDisplayData weekProgress) : base (rootView, weekProgress)
		{
			this.rootView = rootView;
			base.SetValues();
			this.SetValues();
		}

		public void SetValues()
		{
			// Value views are numbered from 1, so the first bar maps to "value1", the second to
			// "value2", and so on.
			int i=1;
			foreach (var barChart in BarCharts) {
				barChart.GoalValue = barChart.DailyData.Weight.GoalValue;
				barChart.MesurementValue = barChart.DailyData.Weight.MeasurementValue;
				Console.WriteLine("subtype ne : " + barChart.DailyData.Weight.MeasurementSubType);
				Console.WriteLine("value ne : " + barChart.DailyData.Weight.MeasurementValue);
				// A DailyWeight built without a subtype holds 0, so such days also get the low
				// wave background.
				if (barChart.DailyData.Weight.MeasurementSubType!=4)
				{

					// The view id is resolved at runtime from its name within this app's package.
					LinearLayout v = (LinearLayout)rootView.FindViewById(rootView.Context.Resources.GetIdentifier("value"+i.ToString(), "id",rootView.Context.PackageName));
					v.SetBackgroundResource(Resource.Drawable.rectangle_wave_low);
				}
				i++;
			}
		}
	}
}
