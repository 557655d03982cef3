/*
 * Shows one day's sleep detail and a comparison of this week with the week before, as an Android
 * fragment. NewInstance stores the week's data and the chosen date, then runs
 * InitializeComponents, which works out the bar chart scale and loads the per-sample sleep list.
 * OnActivityCreated adds the bar chart, calendar, background fragment and sleep view, binds every
 * view, then calls SetProgress. SetProgress reads goals, alarm and weekly history from the
 * database and fills the labels through SetValuesPersonalUserGroup and SetValuesWeekVsBefore,
 * which need those bound views. The same method builds a band-purchase dialog and shows it when
 * the user has no band device and the stored preference reads "true".
 */
using Android.App;
using Android.OS;
using Android.Views;
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Content.Res;
using Android.Text;
using Android.Widget;
using DalveTia.Fragments;
using GalriVel;

namespace DalveTia
{
    /// <summary>
    /// Fragment for one selected day. Its data fields must be set through NewInstance before the
    /// activity is created, because OnActivityCreated and SetProgress read them.
    /// </summary>
    public class SleepChartFragment : Fragment
    {
        /// <summary>
        /// Day being shown. Used both to find the matching weekly entry and to query goals, alarm
        /// and last week's data.
        /// </summary>
        DateTime SelectedDate;
        WeeklyDisplayData WeekDisplayData;

        ProgressCircleSmall chart_progressBarMain;
        ProgressCircleSmall progressBarWeekAverage;
        ProgressCircleSmall vsWeekBeforeprogressBar;
        
        TextView chart_progressBarMainValue;
        TextView chartGoalValue;
        TextView weekAverageValue;
        TextView weekAveragePercentage;
        TextView vsWeekBeforeValue;
        TextView vsWeekBeforePercentage;
        TextView personalAverageValue;
        TextView highestChartBottomValue;
        TextView highestChartBottomValueOnDate;
        TextView timeToSleepValue;
        TextView chartImageText;
        TextView awakeAtValue;
        TextView deepSleepValue;
        TextView timesWokeUpValue;
        TextView userGroupValue;
        TextView vsWeekBeforeLabel;
        TextView weekAverageLabel;
        TextView personalAverageLabel;
        TextView userGroupLabel;
        TextView textView1;
        TextView textView3;

        Dialog dialog;

        BackgroundChartFragment backgroundChart;

        /// <summary>
        /// Largest daily sleep goal in the week's display data. Together with MaxDaily it sets the
        /// top of the bar chart.
        /// </summary>
        int MaxGoal = 0;
        int MaxDaily = 0;
        int AverageGoal = 0;
        /// <summary>
        /// Per-sample sleep readings for SelectedDate, drawn by SleepChartView and counted in
        /// SetProgress.
        /// </summary>
        List<DbDailyMeasurement> sleepMoves;
        /// <summary>
        /// One entry per day of the current week. Its Value drives the averages and the highest-day
        /// label.
        /// </summary>
        List<DbDailyMeasurement> WeeklyProgress;

        public static SleepChartFragment NewInstance(DateTime date, List<DbDailyMeasurement> weeklyProgress, WeeklyDisplayData weekDispData)
        {
            SleepChartFragment fragment = new SleepChartFragment();
            fragment.WeeklyProgress = weeklyProgress;
            fragment.SelectedDate = date;
            fragment.WeekDisplayData = weekDispData;
            // Runs at creation so the goal maxima and sleepMoves are ready before the view exists.
            fragment.InitializeComponents();
            return fragment;
        }

        public void InitializeComponents()
        {
            List<DailyDisplayData> DisplayData = WeekDisplayData.DisplayData;

            var StepModels = DisplayData.Select(dd => dd.Sleep);
            var StepGoals = StepModels.Select(st => st.GoalValue).ToList();

            // DefaultIfEmpty(0) keeps Max and Average from throwing when the week has no display
            // data; both then give 0.
            MaxGoal = (int)StepGoals.DefaultIfEmpty(0).Max();
            AverageGoal = (int)StepGoals.DefaultIfEmpty(0).Average();

            // Matching uses exact DateTime equality, so the time part of SyncTime must equal
            // SelectedDate's.
            DbDailyMeasurement dailyMeasurement = WeeklyProgress.Where(i => i.SyncTime == SelectedDate).FirstOrDefault();

            if (dailyMeasurement != null)
            {
                sleepMoves = dailyMeasurement.ListCurrent;
            }
            else
            {
                // With no matching weekly entry, the samples come from the database instead of the
                // in-memory week.
                sleepMoves = DatabaseHelper.GetDailyBasedMeasurements(3, SelectedDate);
            }
            
            // Highest measured sleep value of the week, again 0 for an empty list.
            MaxDaily = (int)DisplayData.Select(dd => dd.Sleep.MeasurementValue).DefaultIfEmpty(0).Max();
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            return inflater.Inflate(Resource.Layout.SunSleepChart, container, false);
        }

        public override void OnActivityCreated(Bundle savedInstanceState)
        {
            base.OnActivityCreated(savedInstanceState);

            var barFragment = SleepBarFragment.NewInstance(WeekDisplayData);

            // The bar chart scale is the larger of goal and measurement, so neither bar is
            // clipped. For example, a goal of 480 and a best day of 510 give a scale of 510.
            var barMaxValue = Math.Max(MaxGoal, MaxDaily);

            ChartHelper.ShowBarChartFragment(Activity, barFragment, barMaxValue);
            ChartHelper.AddDaysToCalendar(View, WeekDisplayData);

            chart_progressBarMain = (ProgressCircleSmall)View.FindViewById(Resource.Id.chart_progressBarMain);
            chart_progressBarMain.SetMainColor(Resources.GetColor(Resource.Color.deepPurple));
            progressBarWeekAverage = (ProgressCircleSmall)View.FindViewById(Resource.Id.progressBarWeekAverage);
            progressBarWeekAverage.SetMainColor(Resources.GetColor(Resource.Color.deepPurple));
            vsWeekBeforeprogressBar = (ProgressCircleSmall)View.FindViewById(Resource.Id.vsWeekBeforeprogressBarWhole);
            vsWeekBeforeprogressBar.SetMainColor(Resources.GetColor(Resource.Color.green));
            
            chart_progressBarMainValue = View.FindViewById<TextView>(Resource.Id.chart_progressBarMainValue);
            chartGoalValue = View.FindViewById<TextView>(Resource.Id.chartGoal);
            weekAverageValue = View.FindViewById<TextView>(Resource.Id.weekAverageValue);
            weekAveragePercentage = View.FindViewById<TextView>(Resource.Id.weekAveragePercentage);
            vsWeekBeforeValue = View.FindViewById<TextView>(Resource.Id.vsWeekBeforeValue);
            vsWeekBeforePercentage = View.FindViewById<TextView>(Resource.Id.vsWeekBeforePercentage);
            personalAverageValue = View.FindViewById<TextView>(Resource.Id.personalAverageValue);
            highestChartBottomValue = View.FindViewById<TextView>(Resource.Id.highestChartBottomValue);
            highestChartBottomValueOnDate = View.FindViewById<TextView>(Resource.Id.highestChartBottomValueOnDate);
            timeToSleepValue = View.FindViewById<TextView>(Resource.Id.TimeToSleepValue);
            chartImageText = View.FindViewById<TextView>(Resource.Id.chartImageText);
            awakeAtValue = View.FindViewById<TextView>(Resource.Id.AwakeAtValue);
            deepSleepValue = View.FindViewById<TextView>(Resource.Id.DeepSleepValue);
            timesWokeUpValue = View.FindViewById<TextView>(Resource.Id.TimesWokeUpValue);
            userGroupValue = View.FindViewById<TextView>(Resource.Id.userGroupValue);
            vsWeekBeforeLabel = View.FindViewById<TextView>(Resource.Id.vsWeekBeforeLabel);
            weekAverageLabel = View.FindViewById<TextView>(Resource.Id.weekAverageLabel);
            personalAverageLabel = View.FindViewById<TextView>(Resource.Id.personalAverageLabel);
            userGroupLabel = View.FindViewById<TextView>(Resource.Id.userGroupLabel);
            textView1 = View.FindViewById<TextView>(Resource.Id.textView1);
            textView3 = View.FindViewById<TextView>(Resource.Id.textView3);

            // Create frament with gradient backgorund
            if (backgroundChart == null)
            {
                // The background fragment is created once and reused if the activity is created
                // again.
                backgroundChart = BackgroundChartFragment.NewInstance(0);
            }
            // CommitAllowingStateLoss does not throw when the activity state is already saved, but
            // this replace may then be lost on restore.
            Activity.FragmentManager.BeginTransaction()
                .Replace(Resource.Id.progressBarFrame, backgroundChart)
                .CommitAllowingStateLoss();

            // Add sleepChartView to fragment
            FrameLayout progressBar = View.FindViewById<FrameLayout>(Resource.Id.progressBarFrame);
            // SleepChartView is built from the samples loaded in InitializeComponents, so
            // NewInstance must have run first.
            progressBar.AddView(new SleepChartView(this.Activity, this.sleepMoves, this.SelectedDate));

            // Must come after the FindViewById calls above, since SetProgress writes into those
            // views.
            SetProgress();



            // Configure Dialog
            dialog = new Dialog(Activity);
            // The dialog uses the BuyBand layout with no title bar, and touching outside does not
            // close it; only the yes and no handlers dismiss it.
            dialog.RequestWindowFeature((int)WindowFeatures.NoTitle);
            dialog.SetContentView(Resource.Layout.BuyBand);
            dialog.SetCanceledOnTouchOutside(false);

            TextView watchDescription = (TextView)dialog.FindViewById(Resource.Id.watchDescription);
            watchDescription.TextFormatted = Html.FromHtml(UserDefaultsHelper.BUY_BAND_DESCRIPTION);

            TextView textView = (TextView)dialog.FindViewById(Resource.Id.learnMoreTextView);
            textView.Click += OnLearnMoreLinkClick;

            TextView yes = (TextView)dialog.FindViewById(Resource.Id.yesTextView);
            // Opens the device manager with the extra "title" = "Sleep". This path does not change
            // the NeedToShowSleepDialog preference, so the dialog can show again next time.
            yes.Click += delegate(object sender, EventArgs args)
            {
                Intent deviceManager = new Intent(Activity, typeof(DalveTia.Activities.DeviceManagerActivity));
                deviceManager.PutExtra("title", "Sleep");
                StartActivity(deviceManager);
                if (dialog != null && dialog.IsShowing)
                {
                    dialog.Dismiss();
                }
            };

            TextView no = (TextView)dialog.FindViewById(Resource.Id.noTextView);
            // Only "no" writes "false" to NeedToShowSleepDialog, and only while the dialog is
            // showing, which stops it appearing on later visits.
            no.Click += delegate(object sender, EventArgs args)
            {
                if (dialog != null && dialog.IsShowing)
                {
                    dialog.Dismiss();
                    UserDefaultsHelper.SetStringForKey(UserDefaultsHelper.NeedToShowSleepDialog, "false");
                }
            };

            // Show dialog
            if (Activity != null && !Activity.IsFinishing)
            {
                // The dialog is shown only when the logged-in user has no device of the Band type
                // and the preference still reads "true".
                var TheDevice = GlobalBundle.loginReturn.User.Devices.Where(i => i.DeviceTypeId == (int)DBEnums.DeviceType.Band).FirstOrDefault();
                if (TheDevice == null && UserDefaultsHelper.GetStringForKey(UserDefaultsHelper.NeedToShowSleepDialog).Equals("true"))
                {
                    dialog.Show();
                }
            }
        }

        /// <summary>
        /// Returns false and queues an alert on the UI thread when there is no network; returns
        /// true otherwise. The OK button only closes the alert.
        /// </summary>
        private bool CheckInternetConnection()
        {
            if (!HelperMethods.IsNetworkConnectionOn(Activity, false))
            {
                Activity.RunOnUiThread(() =>
                {
                    Android.App.AlertDialog.Builder alert = new Android.App.AlertDialog.Builder(Activity);
                    alert.SetTitle("No Internet connection");
                    alert.SetIcon(Android.Resource.Drawable.IcDialogAlert);
                    alert.SetMessage("Please check your connection and try again");
                    alert.SetPositiveButton("OK", (ss, ee) =>
                    {
                    });
                    alert.Show();
                });

                return false;
            }
            return true;
        }

        /// <summary>
        /// The link is opened only when CheckInternetConnection passes.
        /// </summary>
        private void OnLearnMoreLinkClick(object sender, EventArgs eventArgs)
        {
            if (!CheckInternetConnection())
                return;

            // StartActivity throws when no app can handle the view intent. The catch then shows an
            // alert that cites the support link from Global, not LearnMoreLink.
            try
            {
                var uri = Android.Net.Uri.Parse(Global.LearnMoreLink);
                var intent = new Intent(Intent.ActionView, uri);
                StartActivity(intent);
            }
            catch (Exception)
            {
                Activity.RunOnUiThread(() =>
                {
                    Android.App.AlertDialog.Builder alert = new Android.App.AlertDialog.Builder(Activity);
                    alert.SetTitle("Can not open url");
                    alert.SetIcon(Android.Resource.Drawable.IcDialogAlert);
                    alert.SetMessage("Can not open url " + Global.ObbeTecSupportLink);
                    alert.SetPositiveButton("OK", (ss, ee) =>
                    {
                    });
                    alert.Show();
                });
            }
        }

        /// <summary>
        /// SetProgress passes raw averages as the Value arguments and percent-of-goal figures as
        /// the Goal arguments. Each Goal argument therefore drives an arc and a "%" label, while
        /// each Value argument drives a number label.
        /// </summary>
        public void SetValuesWeekVsBefore(float thisWeekValueAverage, float thisWeekGoalAverage, float lastWeekValueAverage, float lastWeekGoalAverage, string unit, bool goalNotSet = false, bool valuesAreHours = false)
        {
            String value;

            // With valuesAreHours the value is truncated to int and formatted by
            // GetHoursValueString; otherwise it is rounded to a whole number by the "0" format.
            if (valuesAreHours)
                value = MeasurementsHelper.GetHoursValueString((int)thisWeekValueAverage);
            else
                value = thisWeekValueAverage.ToString("0");

            weekAverageValue.Text = value;
            weekAverageLabel.Text = unit;

            var temp = (int)thisWeekGoalAverage;
            // The arc takes the truncated percent, but the label shows the rounded one. For
            // example, 87.5 gives an arc of 87 and the text "88%", since Math.Round rounds to
            // even.
            progressBarWeekAverage.SetProgress(FlowerProgress.GetArcPercentage(temp));
            weekAveragePercentage.Text = Math.Round(thisWeekGoalAverage) + "%";

            // The sign of the rounded value difference picks red or green and whether a "- "
            // prefix is added. The number itself is always shown as an absolute value.
            double differenceWeekVsBefore = Math.Round(thisWeekValueAverage - lastWeekValueAverage);
            // Percentage-point change. For example, 87.5 this week against 93.75 last week gives
            // -6.25; the arc gets 6 and the label reads "-6%".
            float differenceWeekVsBeforePercent = thisWeekGoalAverage - lastWeekGoalAverage;

            Android.Content.Res.Resources res = Resources;
            if (differenceWeekVsBefore < 0)
            {
                if (valuesAreHours)
                    value = "- " + MeasurementsHelper.GetHoursValueString((int)Math.Abs(differenceWeekVsBefore));
                else
                    value = "- " + ((int)Math.Abs(differenceWeekVsBefore)).ToString("0");

                vsWeekBeforeValue.Text = value;
                vsWeekBeforeValue.SetTextColor(res.GetColor(Resource.Color.redProgress));
                vsWeekBeforePercentage.SetTextColor(res.GetColor(Resource.Color.redProgress));
                vsWeekBeforeLabel.SetTextColor(res.GetColor(Resource.Color.redProgress));
            }
            else
            {
                if (valuesAreHours)
                    value = MeasurementsHelper.GetHoursValueString((int)Math.Abs(differenceWeekVsBefore));
                else
                    value = ((int)Math.Abs(differenceWeekVsBefore)).ToString("0");

                vsWeekBeforeValue.Text = value;
                vsWeekBeforeValue.SetTextColor(res.GetColor(Resource.Color.green));
                vsWeekBeforePercentage.SetTextColor(res.GetColor(Resource.Color.green));
                vsWeekBeforeLabel.SetTextColor(res.GetColor(Resource.Color.green));
            }

            vsWeekBeforeLabel.Text = unit;

            // A negative change turns the arc red. A zero or positive change leaves the arc color
            // that was set before, which is green from OnActivityCreated on first use.
            if (differenceWeekVsBeforePercent < 0)
            {
                vsWeekBeforeprogressBar.SetProgress(FlowerProgress.GetArcPercentage((int)Math.Abs(differenceWeekVsBeforePercent)));
                vsWeekBeforeprogressBar.SetMainColor(res.GetColor(Resource.Color.redProgress));
                vsWeekBeforePercentage.Text = Math.Round(differenceWeekVsBeforePercent) + "%";
            }
            else
            {
                vsWeekBeforeprogressBar.SetProgress(FlowerProgress.GetArcPercentage((int)differenceWeekVsBeforePercent));
                vsWeekBeforePercentage.Text = Math.Round(differenceWeekVsBeforePercent) + "%";
            }

            // With the goal off, the arcs and percent label are set again from the same inputs
            // used above.
            if (goalNotSet)
            {
                progressBarWeekAverage.SetProgress(FlowerProgress.GetArcPercentage((int)thisWeekGoalAverage));
                vsWeekBeforeprogressBar.SetProgress(FlowerProgress.GetArcPercentage((int)Math.Abs(differenceWeekVsBeforePercent)));
                vsWeekBeforePercentage.Text = Math.Round(differenceWeekVsBeforePercent) + "%";
            }
        }

        /// <summary>
        /// Values are truncated to int before formatting, so 437.9 shows as 437 or its hours form.
        /// </summary>
        public void SetValuesPersonalUserGroup(float firstValue, string firstUnitLabel, float secondValue, string secondUnitLabel, bool valuesAreHours = false)
        {
            string stepValue;
            if (valuesAreHours)
                stepValue = MeasurementsHelper.GetHoursValueString((int)firstValue);
            else
                stepValue = ((int)firstValue).ToString();

            personalAverageValue.Text = stepValue;
            personalAverageLabel.Text = firstUnitLabel;

            if (valuesAreHours)
                stepValue = MeasurementsHelper.GetHoursValueString((int)secondValue);
            else
                stepValue = ((int)secondValue).ToString();
                
            userGroupValue.Text = stepValue;
            userGroupLabel.Text = secondUnitLabel;
        }

        private void SetProgress()
        {
            // Goals are loaded for SelectedDate and passed with sleepMoves to build the day's
            // progress, which fills the main arc and its hours label.
            DbGoalValues goals = DatabaseHelper.GetGoalValuesForDate(SelectedDate);
            DbDailyProgress dailyProgress = DatabaseHelper.GetDailyProgress(SelectedDate, goals, sleepMoves);

            chart_progressBarMain.SetProgress(FlowerProgress.GetArcPercentage(dailyProgress.SleepTimePercent));
            chart_progressBarMainValue.Text = MeasurementsHelper.GetHoursValueString(dailyProgress.SleepTimeValue);

            string alarm = DatabaseHelper.GetAlarmTimeForDate(SelectedDate);

            // GetAlarmTimeForDate returns the literal "Not set" when there is no alarm; any other
            // string is shown as the alarm time.
            if (alarm != "Not set")
            {
                chartImageText.Text = "There is an alarm\nset for " + alarm;
            }
            else
            {
                chartImageText.Text = "Wake up alarm\nhas not been set.";
            }

            // Samples from 0 up to but not including 10 count as deep sleep. Samples from 10 to 49
            // count as neither deep sleep nor waking.
            var deepSleepMoves = sleepMoves.Where(item => item.Value < 10 && item.Value >= 0).ToList();

            // Samples of 50 or more count as wake-ups, except those exactly equal to 255.
            var timesWokeUpMoves = sleepMoves.Where(item => item.Value >= 50 && item.Value != 255).ToList();

            if (deepSleepMoves.Count > 0)
            {
                // Each deep sample counts as 20 before hour formatting. For example, 9 deep
                // samples give 180. With none, the label keeps its layout text.
                var deepSleepTime = MeasurementsHelper.GetHoursValueString(deepSleepMoves.Count * 20);

                deepSleepValue.Text = deepSleepTime;
            }

            // The count is always written, so a night with no wake-ups shows "0".
            timesWokeUpValue.Text = timesWokeUpMoves.Count.ToString();

            if (timesWokeUpMoves.Count > 0)
            {
                timesWokeUpValue.Text = timesWokeUpMoves.Count.ToString();
            }

            awakeAtValue.Text = "N/A";

            if (sleepMoves.Count > 0)
            {
                // The wake time is the last sample's time. A single sample gets 20 minutes added
                // so the end differs from the start.
                DateTime awakeAtValueDate = sleepMoves.ElementAt(sleepMoves.Count - 1).SyncTime;
                if (sleepMoves.Count == 1)
                {
                    awakeAtValueDate = awakeAtValueDate.AddMinutes(20);
                }
                // "hh" is a 12-hour clock; this label has no AM/PM marker, while textView3 and
                // textView1 add it with "tt".
                awakeAtValue.Text = awakeAtValueDate.ToString("hh:mm");
                textView3.Text = awakeAtValueDate.ToString("hh:mm tt");

                textView1.Text = sleepMoves.ElementAt(0).SyncTime.ToString("hh:mm tt");

                // Counts the leading samples above 10 until the first sample at 10 or below,
                // capped at the second-to-last index, then adds one. For example, values 40, 30, 5
                // stop at index 2, become 3, and show 60. A single sample above 10 gives 2, which
                // shows 40.
                int Index = 0;
                while (sleepMoves[Index].Value > 10)
                {
                    Index++;
                    if (Index >= sleepMoves.Count - 1)
                        break;
                        
                }
                Index++;
                
                timeToSleepValue.Text = MeasurementsHelper.GetHoursValueString(Index * 20);
            }
            else
            {
                textView3.Text = "";
                textView1.Text = "";
            }

            var sleepValues = this.WeeklyProgress.Select(item => item.Value).ToList();

            var goalSettings = DatabaseHelper.GetGoals(DBEnums.GoalType.Sleep);

            var goalTimes = new List<float>()
            {
                goalSettings.SundayValue,
                goalSettings.MondayValue,
                goalSettings.TuesdayValue,
                goalSettings.WednesdayValue,
                goalSettings.ThursdayValue,
                goalSettings.FridayValue,
                goalSettings.SaturdayValue
            };

            // Mean of the seven weekday goals. For example, seven goals of 480 give 480.
            var averageGoal = goalTimes.Sum(item => item) / 7;

            // Last week's values come from the week that contains the date seven days before
            // SelectedDate.
            var lastWeekData = DatabaseHelper.GetWeeklyProgress(SelectedDate.AddDays(-7), DBEnums.MeasurementType.Sleep).Select(item => item.Value).ToList();

            // sleepValues holds this week's values, taken from WeeklyProgress, and lastWeekData the week
            // before SelectedDate.
            var sleepValuesThisWeek = sleepValues.Where(item => item != 0);
            // Zero days are left out, so days without data do not lower the averages. For example,
            // 420, 0, 450 average to 435.
            var sleepValuesLastWeek = lastWeekData.Where(item => item != 0);

            float averageThisWeek = 0;

            if (sleepValuesThisWeek.Count() != 0)
            {
                averageThisWeek = sleepValuesThisWeek.Sum(item => item) / sleepValuesThisWeek.Count();
            }

            float averageLastWeek = 0;

            if (sleepValuesLastWeek.Count() != 0)
            {
                averageLastWeek = sleepValuesLastWeek.Sum(item => item) / sleepValuesLastWeek.Count();
            }

            float thisWeekValueAverage = 0;
            float lastWeekValueAverage = 0;
            // When every weekday goal is 0, both percentages stay 0 instead of dividing by zero.
            if (averageGoal != 0)
            {
                // Percent of the average goal. For example, 420 against 480 gives 87.5.
                thisWeekValueAverage = (averageThisWeek * 100) / (averageGoal);
                lastWeekValueAverage = (averageLastWeek * 100) / (averageGoal);
            }

            // Unlike the averages above, this one includes zero days. For example, 420, 0, 450
            // gives 290.
            float average = WeeklyProgress.Average(item => item.Value);

            // The user-group figure is passed as 0, so that label shows the hours form of 0.
            SetValuesPersonalUserGroup(average, "sleep / day", 0, "sleep / day", valuesAreHours: true);

            DbGoalSettings userGoalSettings = DatabaseHelper.GetGoalSettings();
            bool goalNotSet = !userGoalSettings.IsSleepGoalOn;

            String goalValue = "Not set";
            if (userGoalSettings.IsSleepGoalOn)
            {
                goalValue = MeasurementsHelper.GetHoursValueString(goals.SleepTimeGoal);
            }
            chartGoalValue.Text = goalValue;

            // Raw averages and percent-of-goal figures are passed in the order
            // SetValuesWeekVsBefore expects; goalNotSet follows the sleep goal switch.
            SetValuesWeekVsBefore(averageThisWeek, thisWeekValueAverage, averageLastWeek, lastWeekValueAverage, "sleep time", goalNotSet: goalNotSet, valuesAreHours: true);

            if (WeeklyProgress.Any())
            {
                // Takes the first day that holds the week's maximum value; later ties are ignored.
                var highestChartBottomMeasurement = WeeklyProgress.Where(item => item.Value == WeeklyProgress.Max(max => max.Value)).FirstOrDefault();

                // A highest value of 0 or less after truncation means no real data, so "N/A" is
                // shown.
                if ((int)highestChartBottomMeasurement.Value > 0)
                {
                    highestChartBottomValue.Text = MeasurementsHelper.GetHoursValueString((int)highestChartBottomMeasurement.Value);
                    // The date is shown as, for example, "on Mar 4 2024" via the "MMM d yyyy"
                    // format.
                    highestChartBottomValueOnDate.Text = "on " + highestChartBottomMeasurement.SyncTime.ToString("MMM d yyyy");
                }
                else
                {
                    highestChartBottomValue.Text = "N/A";
                    highestChartBottomValueOnDate.Text = "Not available yet";
                }                
            }
            else
            {
                highestChartBottomValue.Text = "N/A";
                highestChartBottomValueOnDate.Text = "Not available yet";
            }
        }
    }
}
