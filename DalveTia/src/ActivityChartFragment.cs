/*
 * Shows one day's activity inside a weekly chart screen. NewInstance reads the week's data once
 * and stores the largest goal, the largest daily value, the truncated average goal and the
 * reminder text. OnCreateView inflates the layout, adds a bar chart scaled to the larger of the
 * two maxima, fills the day calendar, finds the circles and labels, then calls SetProgress to fill
 * them. OnActivityCreated builds an info dialog and shows it only when the user has no band device
 * and a stored flag still reads "true". The dialog's learn-more link checks the network before
 * opening a browser.
 */
using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;
using System;
using System.Linq;
using Android.Content;
using GalriVel;

namespace DalveTia
{
	public class ActivityChartFragment : Fragment
	{
		private DateTime SelectedDate;
		private WeeklyDisplayData WeekDisplayData;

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

		private Dialog dialog;

		/// <summary>
		/// Set only in NewInstance, which must run before OnCreateView because the bar chart scale
		/// and SetProgress read these values.
		/// </summary>
		int MaxGoal;
		int MaxDaily;
		int AverageGoal;
		string activityReminderStr;

		public static ActivityChartFragment NewInstance(DateTime date, WeeklyDisplayData weekDispData)
		{
			var _self = new ActivityChartFragment();
			_self.WeekDisplayData = weekDispData;
			_self.SelectedDate = date;
			// Holds one goal per day of the week, so MaxGoal and AverageGoal cover the whole week
			// rather than the selected day.
			var list = weekDispData.DisplayData.Select(dd => dd.Activity).Select(st => st.GoalValue).ToList();
			// An empty week gives 0 instead of letting Max throw.
			_self.MaxGoal = list.Any() ? (int)list.Max() : 0;
			// DefaultIfEmpty adds a single default element when the list is empty, so Average
			// returns 0 instead of throwing; the int cast truncates, so goals of 60, 90 and 80
			// average about 76.7 and give 76.
			_self.AverageGoal = (int) list.DefaultIfEmpty().Average();
			// The reminder text for the selected day is read here once; SetProgress compares it
			// with "Not set".
			_self.activityReminderStr = DatabaseHelper.GetActivityAlarmTimeForDate (date);

            // Largest measured value in the week; DefaultIfEmpty keeps Max from throwing on an
            // empty week.
            _self.MaxDaily = (int)weekDispData.DisplayData.Select(dd => dd.Activity.MeasurementValue).DefaultIfEmpty().Max();
            return _self;
		}

		public override Android.Views.View OnCreateView(
			Android.Views.LayoutInflater inflater, Android.Views.ViewGroup container, Bundle savedInstanceState)
		{
            var view = inflater.Inflate(Resource.Layout.ChartActivityLayout, container, false);

            var frag = ActivityBarFragment.NewInstance(WeekDisplayData);
            // The bar chart scale must fit both goal lines and measured bars: a max goal of 120
            // and a max daily value of 150 give 150.
            var barMaxValue = Math.Max(MaxGoal, MaxDaily);
            // Bars are built from the whole week, not from the selected day.
            ChartHelper.ShowBarChartFragment (Activity, frag, barMaxValue);
			ChartHelper.AddDaysToCalendar (view, WeekDisplayData);

			// Every lookup below must finish before SetProgress, which writes to these views.
			chart_progressBarMain = (ProgressCircleSmall) view.FindViewById (Resource.Id.chart_progressBarMain);
			chart_progressBarMain.SetMainColor (Resources.GetColor (Resource.Color.piwal_blue));

			progressBarWeekAverage = (ProgressCircleSmall) view.FindViewById (Resource.Id.progressBarWeekAverage);
			progressBarWeekAverage.SetMainColor (Resources.GetColor (Resource.Color.piwal_blue));

			vsWeekBeforeprogressBar = (ProgressCircleSmall) view.FindViewById (Resource.Id.vsWeekBeforeprogressBar);
			vsWeekBeforeprogressBar.SetMainColor (Resources.GetColor (Resource.Color.turqouise));

			chart_progressBarMainValue = (TextView) view.FindViewById (Resource.Id.chart_progressBarMainValue);
			chartGoalValue = (TextView) view.FindViewById (Resource.Id.chartGoalValue);
			weekAverageValue = (TextView) view.FindViewById (Resource.Id.weekAverageValue);
			weekAveragePercentage = (TextView) view.FindViewById (Resource.Id.weekAveragePercentage);
			vsWeekBeforeValue = (TextView) view.FindViewById (Resource.Id.vsWeekBeforeValue);
			vsWeekBeforePercentage = (TextView) view.FindViewById (Resource.Id.vsWeekBeforePercentage);
			personalAverageValue = (TextView) view.FindViewById (Resource.Id.personalAverageValue);
			highestChartBottomValue = (TextView) view.FindViewById (Resource.Id.highestChartBottomValue);
			chartImageText = (TextView) view.FindViewById (Resource.Id.chartImageText);

			// Runs once per view creation; the fragment does not refresh the values in OnResume.
			SetProgress ();

			return view;
		}

		public override void OnActivityCreated (Bundle savedInstanceState)
		{
			base.OnActivityCreated (savedInstanceState);

			// The dialog is built on each OnActivityCreated but only shown under the condition at
			// the end of this method.
			dialog = new Dialog (Activity);
			dialog.RequestWindowFeature (1);
			dialog.SetContentView (Resource.Layout.DialogInfoAlert);
			dialog.SetCanceledOnTouchOutside (false);

			var dialogTexView = (TextView) dialog.FindViewById (Resource.Id.dialog_TextView);
			// The description is HTML, so FromHtml renders its markup rather than showing the
			// tags.
			dialogTexView.TextFormatted = global::Android.Text.Html.FromHtml (UserDefaultsHelper.BUY_BAND_DESCRIPTION);

			var learnMoreBtn = (TextView) dialog.FindViewById (Resource.Id.learnMoreBtn);
			learnMoreBtn.Click += OnLearnMoreLinkClick;

			var dialogButtonBuyBand = (TextView) dialog.FindViewById (Resource.Id.dialogButtonBuyBand);
			// Buying a band opens the device manager with the title extra "Activity", then closes
			// the dialog if it is still showing.
			dialogButtonBuyBand.Click += (object sender, EventArgs args) => {

				var intent = new Intent(Activity, typeof(Activities.DeviceManagerActivity));
				intent.PutExtra("title", "Activity");
				StartActivity(intent);

				if (dialog != null && dialog.IsShowing) {
					dialog.Dismiss ();
				}
			};

			var dialogButtonDismiss = (TextView) dialog.FindViewById (Resource.Id.dialogButtonDismiss);
			// The flag is set to "false" only when the dialog was showing, and from then on the
			// check below keeps the dialog hidden.
			dialogButtonDismiss.Click += delegate(object sender, EventArgs e) { 
				if (dialog != null && dialog.IsShowing) {
					dialog.Dismiss ();
					UserDefaultsHelper.SetStringForKey (UserDefaultsHelper.NeedToShowActivityDialog, "false");
				}
			};

			// Skips showing when the fragment is detached or its activity is finishing, because
			// Show needs a live window.
			if (Activity != null && !Activity.IsFinishing) {
				// Looks for any device of the band type among the logged-in user's devices; null
				// means the user has none.
				var hasBond = GlobalBundle.loginReturn.User.Devices.FirstOrDefault (i => i.DeviceTypeId == (int)DBEnums.DeviceType.Band);
				// The dialog appears only for users without a band who have not dismissed it
				// before.
				if (hasBond == null && UserDefaultsHelper.GetStringForKey (UserDefaultsHelper.NeedToShowActivityDialog).Equals ("true")) {
					dialog.Show ();
				}
			}
		}

		public override void OnResume ()
		{
			base.OnResume ();
		}

		/// <summary>
		/// Returns false and posts a "No Internet connection" alert on the UI thread when the
		/// network is off; returns true otherwise, so callers can stop early.
		/// </summary>
		private bool CheckInternetConnection()
		{
			if (!HelperMethods.IsNetworkConnectionOn (Activity, false)) {
				Activity.RunOnUiThread (() => {
					var alert = new AlertDialog.Builder (Activity);
					alert.SetTitle ("No Internet connection");
					alert.SetIcon (Android.Resource.Drawable.IcDialogAlert);
					alert.SetMessage ("Please check your connection and try again");
					alert.SetPositiveButton ("OK", (ss, ee) => {});
					alert.Show ();
				});
				return false;
			}
			return true;
		}

		/// <summary>
		/// Opens the learn-more link in an external viewer, but only after the network check
		/// passes.
		/// </summary>
		private void OnLearnMoreLinkClick (object sender, EventArgs eventArgs)
		{
			if (!CheckInternetConnection()) {
				return;
			}

			try {
				var uri = Android.Net.Uri.Parse (GalriVel.Global.LearnMoreLink);
				var intent = new Intent (Intent.ActionView, uri);
				StartActivity (intent);
			} catch (Exception) {
				Activity.RunOnUiThread (() => {
					var alert = new AlertDialog.Builder (Activity);
					alert.SetTitle ("Can not open url");
					alert.SetIcon (Android.Resource.Drawable.IcDialogAlert);
					alert.SetMessage ("Can not open url " + GalriVel.Global.ObbeTecSupportLink);
					alert.SetPositiveButton ("OK", (ss, ee) => {});
					alert.Show ();
				});
			}
		}
			
		void SetProgress() 
		{
			// Null when the week holds no entry for the selected day; then the main circle and its
			// two labels keep their layout defaults.
			var displayData = WeekDisplayData.GetDisplayDataForDay (SelectedDate);

			if (displayData != null) {
				var flowerProgress = new FlowerProgress (displayData);
				chart_progressBarMain.SetProgress (flowerProgress.ActivityAngle);
				// Measured value and goal are both formatted as hours, so the label and the goal
				// read in the same unit.
				chart_progressBarMainValue.Text = FlowerProgress.GetHoursFromFloat (displayData.Activity.MeasurementValue);
				chartGoalValue.Text = FlowerProgress.GetHoursFromFloat (displayData.Activity.GoalValue);
			}

			// "Not set" means no reminder exists; the label then keeps its layout text.
			if (activityReminderStr != "Not set")
                chartImageText.Text = activityReminderStr;

            if (WeekDisplayData.UserAverageData != null) {

				// Week percentages are shown only when the average goal is positive, which also
				// rules out dividing by zero; otherwise those circles and percentage labels stay
				// untouched.
				if (AverageGoal > 0) {
					// Week average as a percent of the average goal: a week average of 45 against
					// an average goal of 60 gives 4500 / 60 = 75, shown as "75%".
					var percentWeekAverage = AverageGoal == 0 ? 0 : ((WeekDisplayData.UserAverageData.AvgActivity.WeekAverage * 100) / AverageGoal);
					weekAveragePercentage.Text = percentWeekAverage.ToString () + "%";
					progressBarWeekAverage.SetProgress (FlowerProgress.GetArcPercentage (percentWeekAverage));

					// Same percent formula applied to the previous week's average.
					var weekBeforePercentage = AverageGoal == 0 ? 0 : ((WeekDisplayData.UserAverageData.AvgActivity.VSweekBefore * 100) / AverageGoal);
					vsWeekBeforePercentage.Text = weekBeforePercentage.ToString () + "%"; 
					vsWeekBeforeprogressBar.SetProgress (FlowerProgress.GetArcPercentage (weekBeforePercentage));
				}

				// The hour values are set whenever user averages exist, even when the percentages
				// above are skipped.
				personalAverageValue.Text = FlowerProgress.GetHoursFromFloat (WeekDisplayData.UserAverageData.AvgActivity.PersonalAverage);
				highestChartBottomValue.Text = FlowerProgress.GetHoursFromFloat (WeekDisplayData.UserAverageData.AvgActivity.PersonalBest);
				weekAverageValue.Text = FlowerProgress.GetHoursFromFloat (WeekDisplayData.UserAverageData.AvgActivity.WeekAverage);
				vsWeekBeforeValue.Text = FlowerProgress.GetHoursFromFloat (WeekDisplayData.UserAverageData.AvgActivity.VSweekBefore);
			}
		}
	}
}
