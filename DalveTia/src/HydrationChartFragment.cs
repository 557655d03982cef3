/*
 * Shows one day's hydration inside a weekly chart screen. NewInstance stores the week's largest
 * goal, largest daily value, truncated average goal, the number of days with any intake and the
 * selected day's total in cups. OnCreateView only inflates the layout; OnActivityCreated adds the
 * bar chart, converted to ounces under the "Imperial" unit, finds the views, stacks an hourly
 * chart over a background chart and sets unit labels. OnResume then calls SetProgress, so the
 * views must already be found when it runs. SetProgress fills the circles, the cups drunk or still
 * to drink, the week and personal averages, a tracking rate since registration and a count of
 * entries for the day.
 */
using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;
using System;
using System.Linq;
using Android.Util;
using GalriVel;
using System.Globalization;

namespace DalveTia
{
	public class HydrationChartFragment : Fragment
	{
		private DateTime SelectedDate;
		private WeeklyDisplayData WeekDisplayData;
        /// <summary>
        /// Kept across calls so OnActivityCreated reuses existing child fragments instead of
        /// creating new ones.
        /// </summary>
        private BackgroundChartFragment backgroundChart = null;
        private SmallHydrationChartFragment fragment;

		private ProgressCircleSmall chart_progressBarMain;
		private ProgressCircleSmall progressBarWeekAverage;
		private ProgressCircleSmall vsWeekBeforeprogressBar;

		private TextView chart_progressBarMainValue;
		private TextView chartGoalValue;
		private TextView weekAverageValue;
		private TextView weekAveragePercentage;
		private TextView vsWeekBeforeValue;
		private TextView vsWeekBeforePercentage;
		private TextView personalAverageValue;
		private TextView highestChartBottomValue;
		private TextView chartImageText;

		private TextView cupsInGlass;
		private TextView weekAverageLabel;
		private TextView vsWeekBeforeLabel;
		private TextView personalAverageLabel;
		private TextView userGroupLabel;
		private TextView timesTrackedValue;

		private int MaxGoal;
		private int MaxDaily;
		private int AverageGoal;
		/// <summary>
		/// Number of days in the week with positive intake; NewInstance sets it, SetProgress reads
		/// it for the tracking rate and then recounts it.
		/// </summary>
		private int TrackRate;

		/// <summary>
		/// Cups drunk on the selected day, stored as text; SetProgress converts it back to an int
		/// for comparisons.
		/// </summary>
		private string cups;
		/// <summary>
		/// Ounces per cup; used directly for imperial values and converted through
		/// GetMetricHydrationNumber for metric ones.
		/// </summary>
		private int ozToCup = 8;
		private string measurementUnit;

		public static HydrationChartFragment NewInstance(DateTime date, WeeklyDisplayData weekDispData)
		{
			var _self = new HydrationChartFragment();
			_self.SelectedDate = date;
			_self.WeekDisplayData = weekDispData;
            _self.measurementUnit = UserDefaultsHelper.GetMeasurementUnit();
            var list = weekDispData.DisplayData.Select(dd => dd.Hydration).Select(st => st.GoalValue).ToList();
			// Counts days with any intake, so a day with several entries still counts once.
			_self.TrackRate = weekDispData.DisplayData.Select(dd => dd.Hydration).Where(st => st.MeasurementValue > 0).Count();
			_self.MaxGoal = list.Any() ? (int)list.Max() : 0;
			_self.AverageGoal = (int) list.DefaultIfEmpty().Average();

			// Adds up every entry whose date falls on the selected day, so duplicate entries for
			// that day are combined.
			var day = weekDispData.DisplayData.Where (dd => HelperMethods.isSameDay (dd.dayOfWeek.Date, _self.SelectedDate)).Select (dd => dd.Hydration.MeasurementValue).Sum ();

            _self.MaxDaily = (int)weekDispData.DisplayData.Select(dd => dd.Hydration.MeasurementValue).Max();
			// Turns the day's total into cups by dividing by the metric size of one cup;
			// Convert.ToInt32 then gives a whole number of cups for the label.
			var result = day / MeasurementsHelper.GetMetricHydrationNumber(_self.ozToCup);
            _self.cups = Convert.ToInt32(result).ToString();

			return _self;
		}

        public override Android.Views.View OnCreateView(
            Android.Views.LayoutInflater inflater, Android.Views.ViewGroup container, Bundle savedInstanceState)
        {
            return inflater.Inflate(Resource.Layout.ChartLayout, container, false);
        }

        public override void OnActivityCreated (Bundle savedInstanceState)
        {
            base.OnActivityCreated (savedInstanceState);

            var frag = HydrationBarFragment.NewInstance(WeekDisplayData);
            var barMaxValue = Math.Max(MaxGoal, MaxDaily);
            // Stored values are converted to ounces and rounded to a whole number only for the bar
            // chart scale under the imperial unit.
            if (measurementUnit == "Imperial")
            {
                ChartHelper.ShowBarChartFragment(Activity, frag, (int)Math.Round(MeasurementsHelper.GetImperialHydrationNumber(barMaxValue)));
            }
            else
            {
                ChartHelper.ShowBarChartFragment(Activity, frag, barMaxValue);
            }

			// Uses the fragment's View property, which exists here because OnCreateView has
			// already returned the inflated layout.
			ChartHelper.AddDaysToCalendar (View, WeekDisplayData);

			chart_progressBarMain = (ProgressCircleSmall) View.FindViewById (Resource.Id.chart_progressBarMain);
			chart_progressBarMain.SetMainColor (Resources.GetColor (Resource.Color.piwal_yellow));

			progressBarWeekAverage = (ProgressCircleSmall) View.FindViewById (Resource.Id.progressBarWeekAverage);
			progressBarWeekAverage.SetMainColor (Resources.GetColor (Resource.Color.piwal_yellow));

			vsWeekBeforeprogressBar = (ProgressCircleSmall) View.FindViewById (Resource.Id.vsWeekBeforeprogressBar);
			vsWeekBeforeprogressBar.SetMainColor (Resources.GetColor (Resource.Color.turqouise));

			chart_progressBarMainValue = (TextView) View.FindViewById (Resource.Id.chart_progressBarMainValue);
			chartGoalValue = (TextView) View.FindViewById (Resource.Id.chartGoalValue);
			weekAverageValue = (TextView) View.FindViewById (Resource.Id.weekAverageValue);
			weekAveragePercentage = (TextView) View.FindViewById (Resource.Id.weekAveragePercentage);
			vsWeekBeforeValue = (TextView) View.FindViewById (Resource.Id.vsWeekBeforeValue);
			vsWeekBeforePercentage = (TextView) View.FindViewById (Resource.Id.vsWeekBeforePercentage);
			personalAverageValue = (TextView) View.FindViewById (Resource.Id.personalAverageValue);
			highestChartBottomValue = (TextView) View.FindViewById (Resource.Id.highestChartBottomValue);
			weekAverageLabel = (TextView) View.FindViewById (Resource.Id.weekAverageLabel);
			vsWeekBeforeLabel = (TextView) View.FindViewById (Resource.Id.vsWeekBeforeLabel);
			personalAverageLabel = (TextView) View.FindViewById (Resource.Id.personalAverageLabel);
			userGroupLabel = (TextView) View.FindViewById (Resource.Id.userGroupLabel);
			chartImageText = (TextView) View.FindViewById (Resource.Id.chartImageText);

			cupsInGlass = (TextView) View.FindViewById (Resource.Id.cupsInGlass);
			timesTrackedValue = (TextView) View.FindViewById (Resource.Id.timesTrackedValue);

			// A year below 1000 catches an unset date such as default(DateTime), which falls back
			// to now.
			if (SelectedDate.Year < 1000) {
				SelectedDate = DateTime.Now;
			}

            // The child fragments are created once and kept in fields, so a repeated
            // OnActivityCreated adds the same instances again.
            if (fragment == null)
            {
                fragment = SmallHydrationChartFragment.NewInstance(SelectedDate);
            }
            if (backgroundChart == null)
            {
                // The background chart is sized from the hourly chart's maximum per hour, so the
                // hourly fragment must exist first.
                backgroundChart = BackgroundChartFragment.NewInstance(fragment.MaxHydrationPerHour);
            }

            // Replace clears the container and puts the background in, then Add stacks the hourly
            // chart on top; CommitAllowingStateLoss lets the commit go through even after the
            // activity has saved its state.
            Activity.FragmentManager.BeginTransaction()
                .Replace(Resource.Id.hydrationLevelContainer, backgroundChart)
                .Add (Resource.Id.hydrationLevelContainer, fragment)
                .CommitAllowingStateLoss();

			Setlabels ();
		}

		public override void OnResume ()
		{
			base.OnResume ();

			// Clears cached culture data so a change to the system culture made since the last
			// resume applies to number formatting here.
			System.Globalization.CultureInfo.CurrentCulture.ClearCachedData();
			SetProgress ();
		}

		void SetProgress()
		{
            // Nothing is filled until NewInstance has supplied week data.
            if (WeekDisplayData == null) return;

            var displayData = WeekDisplayData.GetDisplayDataForDay(SelectedDate);

			if (displayData != null) {
				var flowerProgress = new FlowerProgress (displayData);
				chart_progressBarMain.SetProgress (flowerProgress.HydrationAngle);
                // Under the imperial unit the stored value is converted and rounded to ounces;
                // otherwise it is shown as stored, in millilitres.
                var measurementValue = measurementUnit == "Imperial" ? MeasurementsHelper.GetImperialHydrationRound(displayData.Hydration.MeasurementValue) : displayData.Hydration.MeasurementValue;
                chart_progressBarMainValue.Text = measurementValue.ToString();
                if (measurementUnit == "Imperial")
                {
                    chart_progressBarMainValue.Text = measurementValue.ToString() + " oz";
                }
                else 
                {
                    chart_progressBarMainValue.Text = measurementValue.ToString() + " ml";
                }
			}

			var goalValue = measurementUnit == "Imperial" ? MeasurementsHelper.GetImperialHydrationRound(displayData.Hydration.GoalValue, 1) : displayData.Hydration.GoalValue;
			if (measurementUnit == "Imperial")
			{
				chartGoalValue.Text = goalValue.ToString() + " oz";
			}
            else
            {
                chartGoalValue.Text = goalValue.ToString() + " ml";
            }

            var glassesGoal = 0;
            // For today the label counts down the cups still to drink; for other days it reports
            // cups drunk.
            if (HelperMethods.isSameDay(SelectedDate, DateTime.Now))
            {
                if (measurementUnit == "Imperial") 
                {
                    // Integer division: a goal of 64 oz gives 64 / 8 = 8 cups, and with 3 cups
                    // drunk 5 are left.
                    glassesGoal = Convert.ToInt32((int)Math.Round(goalValue) / ozToCup);
                }
                else 
                {
                    glassesGoal = Convert.ToInt32((int)Math.Round(goalValue) / MeasurementsHelper.GetMetricHydrationNumber(ozToCup));
                }
                var glassesLeft = (glassesGoal - Convert.ToInt32(cups));

                // More cups drunk than the goal would give a negative count, so it is held at 0.
                if (glassesLeft < 0)
                    glassesLeft = 0;   

                chartImageText.Text = "Drink " + glassesLeft + " more cups of\n water.";
                cupsInGlass.Text = glassesLeft.ToString();

                // Counts of three digits or more get a smaller text size so they still fit inside
                // the glass.
                if (glassesLeft < 100)
                {
                    cupsInGlass.SetTextSize(ComplexUnitType.Sp, 22);
                }
                else
                {
                    cupsInGlass.SetTextSize(ComplexUnitType.Sp, 14);
                }
            }
            else
            {
                chartImageText.Text = "You had " + cups + " cups of\n water.";
                cupsInGlass.Text = cups;

                if(Convert.ToInt32(cups) < 100) {
					cupsInGlass.SetTextSize (ComplexUnitType.Sp, 22);
				} else {
					cupsInGlass.SetTextSize (ComplexUnitType.Sp, 14);
				}
            }

            if (WeekDisplayData.UserAverageData != null)
            {

				// Percentages are filled only for a positive average goal, which also prevents
				// division by zero; the formula matches the activity screen, e.g. 1500 against
				// 2000 gives 75%.
				if (AverageGoal > 0) {
					var percentWeekAverage = AverageGoal == 0 ? 0 : ((WeekDisplayData.UserAverageData.AvgHydration.WeekAverage * 100) / AverageGoal);
					weekAveragePercentage.Text = percentWeekAverage.ToString () + "%";
					progressBarWeekAverage.SetProgress (FlowerProgress.GetArcPercentage (percentWeekAverage));

					var weekBeforePercentage = AverageGoal == 0 ? 0 : ((WeekDisplayData.UserAverageData.AvgHydration.VSweekBefore * 100) / AverageGoal);
					vsWeekBeforePercentage.Text = weekBeforePercentage.ToString () + "%"; 
					vsWeekBeforeprogressBar.SetProgress (FlowerProgress.GetArcPercentage (weekBeforePercentage));
				}


                // The personal average is converted and rounded only under the imperial unit; the
                // unit suffix comes from Setlabels.
                var personalAverage = measurementUnit == "Imperial" ? MeasurementsHelper.GetImperialHydrationRound((float)WeekDisplayData.UserAverageData.AvgHydration.PersonalAverage) : WeekDisplayData.UserAverageData.AvgHydration.PersonalAverage;
                personalAverageValue.Text = personalAverage.ToString();
                var user = DatabaseHelper.GetCurrentUser();

                // Without a current user the registration date falls back to now, so the span
                // below becomes one day.
                var registrationDate = DateTime.Now;
                if (user != null)
                {
                    registrationDate = DatabaseHelper.GetCurrentUser().RegistrationDate;
                }
                var today = new DateTime (DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 0, 0, 0);
                // Both dates are cut to their day; the span below uses only the date parts.
                var regDay = new DateTime (registrationDate.Year, registrationDate.Month, registrationDate.Day, 0, 0, 1);

                // A registration date after today skips the rate, so span is never zero or
                // negative.
                if (today.Date >= regDay.Date) {
                    // The rounded span is replaced by the difference in whole calendar days, and
                    // the increment counts the registration day itself: registering 3 days ago
                    // gives 4.
                    var span = (int)Math.Round((today - regDay).TotalDays);
                                span = (today.Date - regDay.Date).Days;
                                span++;
                    // Days tracked this week as a percent of days since registration: 2 tracked
                    // days over a span of 4 give 200 / 4 = 50%.
                    var rate = (int) (this.TrackRate * 100f) / span;

                    highestChartBottomValue.Text = rate.ToString() + "%";
                }

                var avgWeek = measurementUnit == "Imperial" ? MeasurementsHelper.GetImperialHydrationRound((float)WeekDisplayData.UserAverageData.AvgHydration.WeekAverage): WeekDisplayData.UserAverageData.AvgHydration.WeekAverage;
                var avgBefore = measurementUnit == "Imperial" ? MeasurementsHelper.GetImperialHydrationRound((float)WeekDisplayData.UserAverageData.AvgHydration.VSweekBefore) : WeekDisplayData.UserAverageData.AvgHydration.VSweekBefore;
                weekAverageValue.Text = avgWeek.ToString();
                vsWeekBeforeValue.Text = avgBefore.ToString();
			}

            // Recounts the days with intake so the next SetProgress call uses the current week
            // data, or 0 when there is none.
            if (WeekDisplayData.DisplayData != null)
    			TrackRate = WeekDisplayData.DisplayData.Select(dd => dd.Hydration).Where (st => st.MeasurementValue > 0).Count();
    		else TrackRate = 0;
    
    		// Counts the selected day's stored entries with a positive value; a null result leaves
    		// the count at 0.
    		var userMeasurements = DatabaseHelper.GetDailyHydration(SelectedDate);
            int times = 0;
            if (userMeasurements != null)
                times = userMeasurements.Where(dd => dd.Value > 0).Count();

            timesTrackedValue.Text = times.ToString();
		}

		/// <summary>
		/// Unit suffixes follow the stored measurement unit; only "Imperial" gives ounces, any
		/// other value gives millilitres.
		/// </summary>
		void Setlabels() {
            var unit = measurementUnit == "Imperial" ? " oz" : " ml";
			weekAverageLabel.Text = unit;
			vsWeekBeforeLabel.Text = unit;
			personalAverageLabel.Text = unit + " / day";
			userGroupLabel.Text = unit + " / day";
		}

	}
}
