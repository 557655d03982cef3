/*
 * Lays out a bar chart screen: it sizes each bar against a rounded axis maximum, writes short date
 * labels into seven day views, and stacks a background chart fragment under a content fragment in
 * one container. SetCharts relies on GetMaxChartValue, so a bar's height is its value divided by
 * the rounded maximum, times the chart's maximum bar height. The three show methods share one
 * transaction pattern and differ only in how the background fragment is built.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Views;
using Android.App;
using Android.Widget;
using Android.Content;

namespace DalveTia
{
	public class ChartHelper
	{
		private int maxBarHEight;

		public ChartHelper (int maxBarHEight)
		{
			this.maxBarHEight = maxBarHEight;

		}

		/// <summary>
		/// Sets the layout height of each bar's goal part and measured part. The axis maximum comes
		/// from GetMaxChartValue applied to the chart's largest goal or value.
		/// </summary>
		public static void SetCharts(View rootView, BarChart barChart)
		{
			int maxGoal = Convert.ToInt32(barChart.MaxGoalAndValue ());
			int maxVal = GetMaxChartValue (maxGoal);

			float maxBarHeight;
			foreach (var barChartView in barChart.BarCharts) 
			{
				maxBarHeight = barChart.MaxBarHeight;

				// A zero axis maximum would make the division below infinite, and Convert.ToInt32
				// throws on that, so both parts are flattened to zero height instead.
				if (maxVal != 0) {
					// For example, a goal of 50 on an axis maximum of 120 with a maximum bar
					// height of 300 gives 50 / 120 * 300 = 125 pixels. Convert.ToInt32 rounds this
					// value to the nearest integer.
					barChartView.GoalLayout.LayoutParameters.Height = Convert.ToInt32((((float)barChartView.GoalValue / GetMaxChartValue(Convert.ToInt32(barChart.MaxGoalAndValue()))) * maxBarHeight));
					barChartView.PercentageLayout.LayoutParameters.Height = Convert.ToInt32((((float)barChartView.MesurementValue / GetMaxChartValue(Convert.ToInt32(barChart.MaxGoalAndValue()))) * maxBarHeight));
				}
				else{
					barChartView.GoalLayout.LayoutParameters.Height = 0;
					barChartView.PercentageLayout.LayoutParameters.Height = 0;
				}

			}

		}

		/// <summary>
		/// DisplayData must hold at least seven entries. Entry i is written into the view
		/// day_(i+1), whatever weekday it falls on.
		/// </summary>
		public static void AddDaysToCalendar(View rootView, WeeklyDisplayData weekDispData)
		{
			TextView sunday = (TextView)rootView.FindViewById (Resource.Id.day_1);
			TextView monday = (TextView)rootView.FindViewById (Resource.Id.day_2);
			TextView tuesday = (TextView)rootView.FindViewById (Resource.Id.day_3);
			TextView webdesday = (TextView)rootView.FindViewById (Resource.Id.day_4);
			TextView thirsday = (TextView)rootView.FindViewById (Resource.Id.day_5);
			TextView friday = (TextView)rootView.FindViewById (Resource.Id.day_6);
			TextView saturday = (TextView)rootView.FindViewById (Resource.Id.day_7);

			sunday.Text = ChartHelper.GetDateShortStr (weekDispData.DisplayData [0].dayOfWeek);
			monday.Text = ChartHelper.GetDateShortStr (weekDispData.DisplayData [1].dayOfWeek);
			tuesday.Text = ChartHelper.GetDateShortStr (weekDispData.DisplayData [2].dayOfWeek);
			webdesday.Text = ChartHelper.GetDateShortStr (weekDispData.DisplayData [3].dayOfWeek);
			thirsday.Text = ChartHelper.GetDateShortStr (weekDispData.DisplayData [4].dayOfWeek);
			friday.Text = ChartHelper.GetDateShortStr (weekDispData.DisplayData [5].dayOfWeek);
			saturday.Text = ChartHelper.GetDateShortStr (weekDispData.DisplayData [6].dayOfWeek);
		}

		/// <summary>
		/// Builds a label from the first three letters of the current culture's month name and the
		/// day of the month, such as "Jan 5". Substring throws if that month name is shorter than
		/// three characters.
		/// </summary>
		private static string GetDateShortStr(DateTime date)
		{
			string monthPart =  date.ToString ("MMMM").Substring (0, 3);

			string dayPart = date.Day.ToString ();
			return monthPart + " " + dayPart;
		}

		/// <summary>
		/// The background fragment is added before the given fragment, so both share the container
		/// and the given fragment follows it. CommitAllowingStateLoss lets the commit go through
		/// after the activity's state is saved, but then the change may not survive a restore.
		/// </summary>
		public static void ShowBarChartFragment(Activity activity, Fragment fragment)
		{
			BackgroundChartFragment chartFragment = new BackgroundChartFragment ();
			if (activity != null && !activity.IsFinishing && !activity.IsDestroyed) {
				if (activity.FragmentManager != null) {
					activity.FragmentManager.BeginTransaction ().Add (Resource.Id.chart_server_frame, chartFragment).Add (Resource.Id.chart_server_frame, fragment).CommitAllowingStateLoss ();
				}
			}
		}

		public static void ShowBarChartFragment(Activity activity, Fragment fragment, int maxGoal)
		{
			// Unlike the first overload, this one passes maxGoal to the background fragment.
			BackgroundChartFragment chartFragment = BackgroundChartFragment.NewInstance (maxGoal);
			if (activity != null && !activity.IsFinishing && !activity.IsDestroyed) {
				if (activity.FragmentManager != null) {
					activity.FragmentManager.BeginTransaction ().Add (Resource.Id.chart_server_frame, chartFragment).Add (Resource.Id.chart_server_frame, fragment).CommitAllowingStateLoss ();
				}
			}
		}

		public static void ShowHourlyBarChartFragment(Activity activity, Fragment fragment, int maxGoal)
		{
			BackgroundChartFragment chartFragment = BackgroundChartFragment.NewInstance (maxGoal);
			if (activity != null && !activity.IsFinishing && !activity.IsDestroyed) {
				if (activity.FragmentManager != null) {
					activity.FragmentManager.BeginTransaction ().Add (Resource.Id.chart_server_frame, chartFragment).Add (Resource.Id.chart_server_frame, fragment).CommitAllowingStateLoss ();
				}
			}
		}

		/// <summary>
		/// Rounds the largest goal or value up to a tidy axis maximum at or above it.
		/// Uses the first digit, or the first two when the number starts with 1 or has three or
		/// more digits. 1234 -&gt; 12, divisible by 4 and 3, and 5 is checked first but 12 % 5 is
		/// 2, so 4 is taken; 12 rises to 16 so that it is scaled to 1600. 87 -&gt; 8, divisible by 4,
		/// rises to 12 and is scaled to 120. Zero or a negative input makes the substring parse fail or throw.
		/// </summary>
		public static int GetMaxChartValue(int MaxGoalAndValue)
		{
			int length = MaxGoalAndValue.ToString ().Length;
			int firstNumber =  Convert.ToInt32 (MaxGoalAndValue.ToString ().Substring (0, 1));

			// The && is evaluated before the ||, so two digits are kept either for a leading 1
			// with more digits after it, or for any number of three or more digits.
			if (firstNumber == 1 && length > 1 || length > 2)
				firstNumber =  Convert.ToInt32 (MaxGoalAndValue.ToString ().Substring (0, 2));

			var divisibles = new Dictionary<int,int> (); 
			divisibles.Add(5, firstNumber % 5);
			divisibles.Add(4, firstNumber % 4);
			divisibles.Add(3, firstNumber % 3);

			var minDivisible = divisibles.Select (div => div.Value).ToList().DefaultIfEmpty (0).Min();
			var maxDivisible = divisibles.Select (div => div.Value).ToList().DefaultIfEmpty (0).Max();

			// If no remainder is zero, the divisor with the largest remainder wins. For 7, the
			// remainders are 2, 3 and 1, so 4 is taken and the answer rises to 8.
			var divider = 0;
			if (minDivisible == 0) {
				divider = divisibles.FirstOrDefault (div => div.Value == minDivisible).Key;
			} else {
				divider = divisibles.FirstOrDefault (div => div.Value == maxDivisible).Key;
			}

			int scale = 1;
			// The scale is 10 raised to the number of digits dropped, so 87 keeps one digit and
			// gets a scale of 10.
			for (int i = firstNumber.ToString ().Length; i < length; i++)
				scale *= 10;

			int answer = firstNumber;

			// The answer rises until it is a multiple of the divider and, once scaled, not below
			// the input. The long cast keeps that product from overflowing int.
			while (answer % divider != 0 || (long)answer * scale < MaxGoalAndValue)
				answer++;

			// Scales back by the digits dropped from the input. 1234 gives 16 and then 1600, which
			// is not below the input.
			answer = answer * scale;

			return answer;		
		}
	}
}
