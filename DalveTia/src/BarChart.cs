/*
 * Builds seven OneBarChart entries, Monday to Sunday, each pairing one day's date label, goal
 * layout and percentage layout found in a root view with the matching entry of a
 * WeeklyDisplayData. It also records a bar height limit from the first goal layout.
 * MaxGoalAndValue then returns the largest goal or measured value over all bars, the common top of
 * a scale for them.
 */
using System;
using Android.Views;
using Android.Widget;
using System.Collections.Generic;
using System.Linq;

namespace DalveTia
{
    public class BarChart : IChartable
    {
        /// <summary>
        /// Read from the Monday goal layout's layout parameters, so it is the declared height
        /// before any measuring, and a pixel size only when the layout declares a fixed height.
        /// </summary>
        public float MaxBarHeight;
        public List<OneBarChart> BarCharts;

        public BarChart(View rootView, DatePickerWeek week)
        {
            
        }

        public void SetValues()
        {          
            
        }

        /// <summary>
        /// Needs a DisplayData with at least seven entries: index 0 feeds Monday and index 6 feeds
        /// Sunday. The view ids follow the same order, with no suffix for Monday and suffixes 1 to
        /// 6 for Tuesday to Sunday.
        /// </summary>
        public BarChart(View rootView, WeeklyDisplayData weekProgress)
        {
            // This is the same view as Monday's GoalLayout below.
            var GoalRelativeLayout = rootView.FindViewById<RelativeLayout>(Resource.Id.GoalRelativeLayout);
            MaxBarHeight = GoalRelativeLayout.LayoutParameters.Height;             

            BarCharts = new List<OneBarChart>();
            BarCharts.Add(new OneBarChart
                {
                    DateTextView = rootView.FindViewById<TextView>(Resource.Id.MondayDateView),
                    GoalLayout = rootView.FindViewById<RelativeLayout>(Resource.Id.GoalRelativeLayout),
                    PercentageLayout = rootView.FindViewById<LinearLayout> (Resource.Id.PercentageLinearLayout),
                    DailyData = weekProgress.DisplayData[0],
                });

            BarCharts.Add(new OneBarChart
                {
                    DateTextView = rootView.FindViewById<TextView>(Resource.Id.TuesdayDateView),
                    GoalLayout = rootView.FindViewById<RelativeLayout>(Resource.Id.GoalRelativeLayout1),
                    PercentageLayout = rootView.FindViewById<LinearLayout> (Resource.Id.PercentageLinearLayout1),
                    DailyData = weekProgress.DisplayData[1],
                });

            BarCharts.Add(new OneBarChart
                {
                    DateTextView = rootView.FindViewById<TextView>(Resource.Id.WednesdayDateView),
                    GoalLayout = rootView.FindViewById<RelativeLayout>(Resource.Id.GoalRelativeLayout2),
                    PercentageLayout = rootView.FindViewById<LinearLayout> (Resource.Id.PercentageLinearLayout2),
                    DailyData = weekProgress.DisplayData[2],
                });

            BarCharts.Add(new OneBarChart
                {
                    DateTextView = rootView.FindViewById<TextView>(Resource.Id.ThursdayDateView),
                    GoalLayout = rootView.FindViewById<RelativeLayout>(Resource.Id.GoalRelativeLayout3),
                    PercentageLayout = rootView.FindViewById<LinearLayout> (Resource.Id.PercentageLinearLayout3),
                    DailyData = weekProgress.DisplayData[3],
                });

            BarCharts.Add(new OneBarChart
                {
                    DateTextView = rootView.FindViewById<TextView>(Resource.Id.FridayDateView),
                    GoalLayout = rootView.FindViewById<RelativeLayout>(Resource.Id.GoalRelativeLayout4),
                    PercentageLayout = rootView.FindViewById<LinearLayout> (Resource.Id.PercentageLinearLayout4),
                    DailyData = weekProgress.DisplayData[4],
                });

            BarCharts.Add(new OneBarChart
                {
                    DateTextView = rootView.FindViewById<TextView>(Resource.Id.SaturdayDateView),
                    GoalLayout = rootView.FindViewById<RelativeLayout>(Resource.Id.GoalRelativeLayout5),
                    PercentageLayout = rootView.FindViewById<LinearLayout> (Resource.Id.PercentageLinearLayout5),
                    DailyData = weekProgress.DisplayData[5],
                });

            BarCharts.Add(new OneBarChart
                {
                    DateTextView = rootView.FindViewById<TextView>(Resource.Id.SundayDateView),
                    GoalLayout = rootView.FindViewById<RelativeLayout>(Resource.Id.GoalRelativeLayout6),
                    PercentageLayout = rootView.FindViewById<LinearLayout> (Resource.Id.PercentageLinearLayout6),
                    DailyData = weekProgress.DisplayData[6],
                });
        }        

        /// <summary>
        /// Takes the larger of the highest goal and the highest measured value. For example, goals
        /// all 8000 and values 5000 and 12000 give 12000. The constructor sets neither field, so
        /// the result is 0 until something assigns them.
        /// </summary>
        public float MaxGoalAndValue()
        {
            var maxGoal = BarCharts.Select(bc => bc.GoalValue).ToList();
            // The Any check returns 0 for an empty list, where Max would throw.
            var maxGoalWithoutChange = maxGoal.Any() ? maxGoal.Max() : 0;

            var maxValue = BarCharts.Select(bc => bc.MesurementValue).ToList();
            var maxValueWithoutChange = maxValue.Any() ? maxValue.Max() : 0;

            return Math.Max(maxGoalWithoutChange, maxValueWithoutChange);
        }
    }
}
