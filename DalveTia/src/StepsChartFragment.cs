/*
 * Shows one day's step results and the week's averages on a steps chart screen. NewInstance stores
 * the date and week data and works out goal and daily maxima before the fragment is attached.
 * OnActivityCreated then shows a bar chart scaled by those maxima, finds the views, and stacks an
 * hourly chart over a background scale. It fills the circles and texts through SetProgress, then
 * builds a dialog that appears only when the user has no band device and a stored flag reads
 * "true". The dialog's buttons open a link after a network check, open the device manager, or
 * dismiss the dialog and clear the flag.
 */
using Android.App;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Widget;
using System;
using System.Linq;
using GalriVel;
using DalveTia.Activities;
using Math = System.Math;

namespace DalveTia
{
    public class StepsChartFragment : Fragment
    {
        /// <summary>
        /// Use this rather than the constructor, because InitializeComponents needs WeekDisplayData
        /// already set; a null weekDispData makes it throw a NullReferenceException.
        /// </summary>
        public static StepsChartFragment NewInstance(DateTime date, WeeklyDisplayData weekDispData)
        {
            var fragment = new StepsChartFragment { SelectedDate = date, WeekDisplayData = weekDispData };
            fragment.InitializeComponents();

            return fragment;
        }

        public void InitializeComponents()
        {
            // stepsGoalsData
            var stepsGoalsForWeek = WeekDisplayData.DisplayData.Select(dd => dd.Steps).Select(steps => steps.GoalValue);
            var stepsGoalsList = stepsGoalsForWeek.ToList();
            // Max throws on an empty sequence, so an empty week falls back to 0. For goals 8000,
            // 10000 and 6000, MaxGoal is 10000 and AverageGoal is 8000; the int cast drops any
            // fraction of the average.
            MaxGoal = stepsGoalsList.Any() ? (int)stepsGoalsList.Max() : 0;
            AverageGoal = (int)stepsGoalsList.DefaultIfEmpty(0).Average();

            // DefaultIfEmpty(0) makes MaxDaily 0 when the week has no days instead of throwing.
            MaxDaily = (int)WeekDisplayData.DisplayData.Select(dd => dd.Steps.MeasurementValue).DefaultIfEmpty(0).Max();
        }

        public SmallStepsChartFragment smallStepsFragment;
        BackgroundChartFragment backgroundChart;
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
        TextView chartImageText;

        Dialog dialog;

        /// <summary>
        /// These three are set once in InitializeComponents and are not refreshed if
        /// WeekDisplayData changes later.
        /// </summary>
        private int MaxGoal;
        private int MaxDaily;
        private int AverageGoal;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // attachToRoot is false because the fragment manager adds the returned view to the
            // container itself.
            View view = inflater.Inflate(Resource.Layout.fragment_steps_chart, container, false);
            return view;
        }
        public override void OnActivityCreated(Bundle savedInstanceState)
        {
            base.OnActivityCreated(savedInstanceState);

            var barchartFragment = StepsBarFragment.NewInstance(WeekDisplayData);
            // The bar chart scale must fit both the tallest bar and the goal line; with MaxGoal
            // 10000 and MaxDaily 12500 the scale top is 12500.
            int maxvalue = Math.Max(MaxGoal, MaxDaily);
            ChartHelper.ShowBarChartFragment(Activity, barchartFragment, maxvalue);
            ChartHelper.AddDaysToCalendar(View, WeekDisplayData);

            // find UI elements
            chart_progressBarMain = (ProgressCircleSmall)View.FindViewById(Resource.Id.chart_progressBarMain);
            chart_progressBarMain.SetMainColor(Resources.GetColor(Resource.Color.steps_color));

            progressBarWeekAverage = (ProgressCircleSmall)View.FindViewById(Resource.Id.progressBarWeekAverage);
            progressBarWeekAverage.SetMainColor(Resources.GetColor(Resource.Color.steps_color));

            vsWeekBeforeprogressBar = (ProgressCircleSmall)View.FindViewById(Resource.Id.vsWeekBeforeprogressBar);
            // The comparison with the previous week uses the body status color, while the other
            // two circles use the steps color.
            vsWeekBeforeprogressBar.SetMainColor(Resources.GetColor(Resource.Color.body_status_color));

            //Value field
            chart_progressBarMainValue = (TextView)View.FindViewById(Resource.Id.chart_progressBarMainValue);
            chartGoalValue = (TextView)View.FindViewById(Resource.Id.chartGoalValue);
            weekAverageValue = (TextView)View.FindViewById(Resource.Id.weekAverageValue);
            weekAveragePercentage = (TextView)View.FindViewById(Resource.Id.weekAveragePercentage);
            vsWeekBeforeValue = (TextView)View.FindViewById(Resource.Id.vsWeekBeforeValue);
            vsWeekBeforePercentage = (TextView)View.FindViewById(Resource.Id.vsWeekBeforePercentage);
            personalAverageValue = (TextView)View.FindViewById(Resource.Id.personalAverageValue);
            highestChartBottomValue = (TextView)View.FindViewById(Resource.Id.highestChartBottomValue);
            chartImageText = (TextView)View.FindViewById(Resource.Id.chartImageText);

            // Existing child fragments are kept if OnActivityCreated runs again on the same
            // instance, so the hourly chart is not rebuilt.
            if (smallStepsFragment == null)
            {
                smallStepsFragment = SmallStepsChartFragment.NewInstance(SelectedDate);
            }

            if (backgroundChart == null)
            {
                // This must come after the hourly fragment exists, because the background scale is
                // sized from its MaxStepsPerHour.
                backgroundChart = BackgroundChartFragment.NewInstance(smallStepsFragment.MaxStepsPerHour);
            }

            if (!Activity.IsFinishing)
            {
                // The hourly bars are added over the background scale. CommitAllowingStateLoss lets
                // the commit run after the activity has saved its state.
                Activity
                   .FragmentManager
                   .BeginTransaction()
                   .Replace(Resource.Id.fragment_containerConcreteChart, backgroundChart)
                   .Add(Resource.Id.fragment_containerConcreteChart, smallStepsFragment)
                   .CommitAllowingStateLoss();
            }
            else
            {
                Log.Debug("Finished", "Activity finish");
            }

            // SetProgress writes to the views looked up above, so it must run after them.
            SetProgress();

            dialog = new Dialog(Activity);
            dialog.RequestWindowFeature(1);
            dialog.SetContentView(Resource.Layout.growler_layout);
            // With outside touches ignored, the dialog closes only through its buttons.
            dialog.SetCanceledOnTouchOutside(false);

            TextView buyBandDescription = (TextView)dialog.FindViewById(Resource.Id.buyBandDescription);
            buyBandDescription.TextFormatted = Android.Text.Html.FromHtml(UserDefaultsHelper.BUY_BAND_DESCRIPTION);
            TextView learnMoreLink = (TextView)dialog.FindViewById(Resource.Id.learnMoreLink);
            learnMoreLink.Click += OnLearnMoreLinkClick;
            TextView detailsButton = (TextView)dialog.FindViewById(Resource.Id.detailsButton);
            detailsButton.Click += DetailsButton_Click;
            TextView dismissButton = (TextView)dialog.FindViewById(Resource.Id.dismissButton);
            dismissButton.Click += DismissButton_Click;

            if (Activity != null && !Activity.IsFinishing)
            {
                // The dialog is shown only when none of the logged-in user's devices has the Band
                // type and the stored flag is exactly "true".
                var device = GlobalBundle.loginReturn.User.Devices.FirstOrDefault(i => (i.DeviceTypeId == (int)DBEnums.DeviceType.Band));
                if (device == null && UserDefaultsHelper.GetStringForKey(UserDefaultsHelper.NeedToShowActivityDialog).Equals("true"))
                {
                    dialog.Show();
                }
            }
        }

        /// <summary>
        /// Returns false and posts an alert when there is no network connection; the alert's OK
        /// button only closes it. Callers stop when the result is false.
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
                        // do nothing
                    });
                    alert.Show();
                });
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Checks the network first, then asks the system to view the link. Any exception from
        /// starting the activity, such as no app handling the link, is caught and reported in an
        /// alert.
        /// </summary>
        private void OnLearnMoreLinkClick(object sender, EventArgs eventArgs)
        {
            if (!CheckInternetConnection())
                return;

            try
            {
                var uri = Android.Net.Uri.Parse(GalriVel.Global.LearnMoreLink);
                var intent = new Android.Content.Intent(Android.Content.Intent.ActionView, uri);
                StartActivity(intent);
            }
            catch (Exception)
            {
                Activity.RunOnUiThread(() =>
                {
                    Android.App.AlertDialog.Builder alert = new Android.App.AlertDialog.Builder(Activity);
                    alert.SetTitle("Can not open url");
                    alert.SetIcon(Android.Resource.Drawable.IcDialogAlert);
                    alert.SetMessage("Can not open url " + GalriVel.Global.ObbeTecSupportLink);
                    alert.SetPositiveButton("OK", (ss, ee) =>
                    {
                        // do nothing
                    });
                    alert.Show();
                });
            }
        }

        /// <summary>
        /// Fills the day's circle and texts and the weekly figures. Nothing is changed when the
        /// week holds no data for SelectedDate.
        /// </summary>
        void SetProgress()
        {
            DailyDisplayData ddata = WeekDisplayData.GetDisplayDataForDay(SelectedDate);
            if (ddata != null)
            {
                FlowerProgress fp = new FlowerProgress(ddata);
                chart_progressBarMain.SetProgress(fp.StepsAngle);
                chart_progressBarMainValue.Text = ddata.Steps.MeasurementValue.ToString();
                chartGoalValue.Text = ddata.Steps.GoalValue.ToString() + " steps";

                // Height falls back to 0 when there is no current user, and it is passed to the
                // distance calculation as an int.
                decimal height = DatabaseHelper.GetCurrentUser() != null ? DatabaseHelper.GetCurrentUser().Height : 0;
                float totalDistance = MeasurementsHelper.GetTotalDistance(Convert.ToInt32(fp.StepsValue), (int)height);

                string measurementUnit = UserDefaultsHelper.GetMeasurementUnit();
                if (measurementUnit == "Imperial")
                {
                    string distance = MeasurementsHelper.GetImperialDistance(totalDistance);
                    chartImageText.Text = "Crossed " + distance + "\n for the day";
                }
                else
                {
                    // "0.#" keeps at most one decimal: 3.46 shows as "3.5" and 4.0 shows as "4".
                    string distance = totalDistance.ToString("0.#");
                    chartImageText.Text = "Crossed " + distance + " km\n for the day";
                }

                if (WeekDisplayData.UserAverageData != null)
                {
                    // The percentages are skipped when AverageGoal is 0, which happens when no
                    // week goals exist or they average below 1.
                    if (AverageGoal > 0)
                    {
                        // The week average is taken as a share of the average goal; a week average
                        // of 6000 against an AverageGoal of 8000 gives 75. The value can pass 100
                        // when the goal is exceeded.
                        var weekAveragePercent = AverageGoal == 0 ? 0 : WeekDisplayData.UserAverageData.AvgSteps.WeekAverage * 100 / AverageGoal;
                        weekAveragePercentage.Text = weekAveragePercent.ToString() + "%";
                        progressBarWeekAverage.SetProgress(FlowerProgress.GetArcPercentage(weekAveragePercent));

                        var vsWeekBeforePercent = AverageGoal == 0 ? 0 : WeekDisplayData.UserAverageData.AvgSteps.VSweekBefore * 100 / AverageGoal;
                        vsWeekBeforePercentage.Text = vsWeekBeforePercent.ToString() + "%";
                        vsWeekBeforeprogressBar.SetProgress(FlowerProgress.GetArcPercentage(vsWeekBeforePercent));
                    }

                    personalAverageValue.Text = WeekDisplayData.UserAverageData.AvgSteps.PersonalAverage.ToString();
                    // The personal best is turned into a distance with the same height as the
                    // day's distance and uses the same unit choice.
                    var maxTotalDistance = MeasurementsHelper.GetTotalDistance(WeekDisplayData.UserAverageData.AvgSteps.PersonalBest, (int)height);
                    if (measurementUnit == "Imperial")
                    {
                        string maxTotalDistanceText = MeasurementsHelper.GetImperialDistance(maxTotalDistance);
                        highestChartBottomValue.Text = maxTotalDistanceText;
                    }
                    else
                    {
                        string maxTotalDistanceText = maxTotalDistance.ToString("0.#");
                        highestChartBottomValue.Text = maxTotalDistanceText + " km";
                    }

                    // These two counts are set even when AverageGoal is 0, though their
                    // percentages above are not.
                    weekAverageValue.Text = WeekDisplayData.UserAverageData.AvgSteps.WeekAverage.ToString();
                    vsWeekBeforeValue.Text = WeekDisplayData.UserAverageData.AvgSteps.VSweekBefore.ToString();
                }
            }
        }

        /// <summary>
        /// Opens the device manager with the title "Steps", then closes the dialog if it is open.
        /// The stored flag is left unchanged, so the dialog can appear again the next time the
        /// fragment is created.
        /// </summary>
        void DetailsButton_Click(object sender, EventArgs args)
        {
            var deviceManagerACtivity = new Android.Content.Intent(Activity, typeof(DeviceManagerActivity));
            deviceManagerACtivity.PutExtra("title", "Steps");
            StartActivity(deviceManagerACtivity);
            if (dialog != null && dialog.IsShowing)
            {
                dialog.Dismiss();
            }
        }

        /// <summary>
        /// The flag is set to "false" only when the dialog was showing, which keeps it from being
        /// shown again when this fragment is created later.
        /// </summary>
        void DismissButton_Click(object sender, EventArgs args)
		{
			if(dialog != null && dialog.IsShowing)
            {
                dialog.Dismiss();
				UserDefaultsHelper.SetStringForKey(UserDefaultsHelper.NeedToShowActivityDialog, "false");
			}
		}
    }
}
