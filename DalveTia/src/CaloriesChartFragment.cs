/*
 * Shows one week of calorie data for a selected day as a bar chart with day labels, progress rings
 * and average figures. NewInstance stores the week and works out the highest goal, highest
 * measured day and average goal. OnActivityCreated then adds the bar chart fragment, fills the day
 * labels, finds the views, calls SetProgress to fill them, and may show a buy-band dialog. The
 * fragment must come from NewInstance, because OnActivityCreated and SetProgress read the fields
 * only that factory sets.
 */
using System;
using System.Linq;
using Android.OS;
using Android.Views;
using Android.Widget;
using Android.App;
using Insights = Xamarin.Insights;
using GalriVel;
using Android.Content;
using Android.Net;

namespace DalveTia
{
	public class CaloriesChartFragment : Android.App.Fragment 
	{
		/// <summary>
		/// Set only by NewInstance. SetProgress uses the date to pick one day out of the week.
		/// </summary>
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

		/// <summary>
		/// These are filled from the week's calorie entries. The larger of MaxGoal and MaxDaily
		/// sets the chart axis, and AverageGoal is the base for the percentage rings.
		/// </summary>
		private int MaxGoal;
		private int MaxDaily;
		private int AverageGoal;

		/// <summary>
		/// Kept as a field because the button handlers below read it to dismiss the prompt.
		/// </summary>
		private Android.App.Dialog dialog;

		/// <summary>
		/// MaxGoal and MaxDaily fall back to 0 for an empty week. The (int) casts truncate
		/// fractional values.
		/// </summary>
		public static CaloriesChartFragment NewInstance(DateTime date, WeeklyDisplayData weekDispData)
		{
			CaloriesChartFragment fragment = new CaloriesChartFragment ();
			fragment.SelectedDate = date;
			fragment.WeekDisplayData = weekDispData;

			// One calorie GoalValue per day, in DisplayData order.
			var goals = weekDispData.DisplayData.Select((dd) => dd.Calories).Select((st) => st.GoalValue).ToList();

			fragment.MaxGoal = goals.Any()? (int) goals.Max() : 0;
			// Average throws on an empty sequence, so DefaultIfEmpty supplies the 0. Goals of 2000
			// and 2001 average 2000.5, which truncates to 2000.
			fragment.AverageGoal = (int)goals.DefaultIfEmpty(0).Average ();

			fragment.MaxDaily = (int)weekDispData.DisplayData.Select ((dd) => dd.Calories.MeasurementValue).DefaultIfEmpty (0).Max ();

			return fragment;
		}

		public override View OnCreateView (LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{	
			// The view is not attached here, because the fragment manager does that.
			// OnActivityCreated finds its children through View.
			return inflater.Inflate (Resource.Layout.WeeklyChartWithCalendar, container, false);
		}

		public override void OnActivityCreated (Bundle savedInstanceState)
		{
			base.OnActivityCreated (savedInstanceState);

			// ShowBarChartFragment puts a background fragment built from maxGoalVal and this bar
			// fragment in the same frame. For example, MaxGoal 2000 and MaxDaily 2600 give an axis
			// input of 2600.
			var fragment = CaloriesBarFragment.NewInstance (WeekDisplayData);
			// The axis must fit both the highest goal and the highest measured day, or the bars
			// would overflow.
			var maxGoalVal = Math.Max (MaxGoal, MaxDaily);
			ChartHelper.ShowBarChartFragment (Activity, fragment, maxGoalVal);

			// Labels day_1 to day_7 from the first seven DisplayData entries.
			ChartHelper.AddDaysToCalendar (View, WeekDisplayData);

			// The casts assume these ids are ProgressCircleSmall in the layout. Every lookup must
			// come before SetProgress, which writes into these fields.
			chart_progressBarMain = (ProgressCircleSmall)View.FindViewById (Resource.Id.chart_progressBarMain);
			chart_progressBarMain.SetMainColor (Resources.GetColor (Resource.Color.signalCaloriesCircleColor));
			progressBarWeekAverage = (ProgressCircleSmall)View.FindViewById (Resource.Id.progressBarWeekAverage);
			progressBarWeekAverage.SetMainColor (Resources.GetColor (Resource.Color.signalCaloriesCircleColor));
			vsWeekBeforeprogressBar = (ProgressCircleSmall)View.FindViewById (Resource.Id.vsWeekBeforeprogressBar);
			vsWeekBeforeprogressBar.SetMainColor (Resources.GetColor (Resource.Color.signalStepsCircleColor));

			chart_progressBarMainValue = (TextView)View.FindViewById (Resource.Id.chart_progressBarMainValue);
			chartGoalValue = (TextView)View.FindViewById (Resource.Id.chartGoalValue);
			weekAverageValue = (TextView)View.FindViewById (Resource.Id.weekAverageValue);
			weekAveragePercentage = (TextView)View.FindViewById (Resource.Id.weekAveragePercentage);
			vsWeekBeforeValue = (TextView)View.FindViewById (Resource.Id.vsWeekBeforeValue);
			vsWeekBeforePercentage = (TextView)View.FindViewById (Resource.Id.vsWeekBeforePercentage);
			personalAverageValue = (TextView)View.FindViewById (Resource.Id.personalAverageValue);
			highestChartBottomValue = (TextView)View.FindViewById (Resource.Id.highestChartBottomValue);

			SetProgress ();

			dialog = new Dialog (Activity);

			// Android requires window features to be requested before the content view is set, so
			// this call has to come first.
			dialog.RequestWindowFeature ((int)WindowFeatures.NoTitle);
			dialog.SetContentView (Resource.Layout.SuccessRegistrationCustomDialog);
			dialog.SetCanceledOnTouchOutside (false);

			TextView tvDialogDescription = (TextView)dialog.FindViewById (Resource.Id.tv_dialog_description);
			// Buy-band prompt. It cannot be dismissed by touching outside, so the user must choose
			// learn more, buy or close.
			tvDialogDescription.TextFormatted = Android.Text.Html.FromHtml(UserDefaultsHelper.BUY_BAND_DESCRIPTION);

			TextView tvLearnMore = (TextView)dialog.FindViewById (Resource.Id.tv_learn_more);
			tvLearnMore.Click += OnLearnMoreLinkClick;
			TextView tvBuyBand = (TextView)dialog.FindViewById (Resource.Id.tv_buy_band);
			// Opens the device manager with a "Calories" title extra, then closes the prompt if it
			// is still showing.
			tvBuyBand.Click += (object sender, EventArgs args) => {
				Intent intent = new Intent(Activity, typeof(DalveTia.Activities.DeviceManagerActivity));
				intent.PutExtra("title", "Calories");
				StartActivity(intent);
				if(dialog != null && dialog.IsShowing){
					dialog.Dismiss();
				}
			};
			TextView tvCloseDialog = (TextView)dialog.FindViewById (Resource.Id.tv_close);
			tvCloseDialog.Click += (object sender, EventArgs args) => {
				if(dialog != null && dialog.IsShowing){
					dialog.Dismiss();
					// Only an explicit close turns the prompt off for later visits. Buying leaves
					// the flag unchanged.
					UserDefaultsHelper.SetStringForKey(UserDefaultsHelper.NeedToShowActivityDialog, "false");
				}
			};


			// A dialog cannot be shown for an activity that is finishing, so the check is made
			// first.
			if(Activity != null && !Activity.IsFinishing){
				// DeviceTypeId 1 is the band type. The dialog shows only when the user has no band
				// and the flag is still "true".
				GalriVel.Device device = GlobalBundle.loginReturn.User.Devices.FirstOrDefault (i => i.DeviceTypeId == (int)DBEnums.DeviceType.Band);
				// The comparison is exact and case-sensitive, so the "false" written by the close
				// button keeps the prompt hidden.
				if(device == null && UserDefaultsHelper.GetStringForKey(UserDefaultsHelper.NeedToShowActivityDialog).Equals("true")){
					dialog.Show();
				}
			}

		}

		/// <summary>
		/// Shows an alert and returns false when offline. The alert is posted through
		/// RunOnUiThread.
		/// </summary>
		private bool CheckInternetConnection()
		{
			if(!HelperMethods.IsNetworkConnectionOn(Activity, false))
			{
				// The alert is posted rather than shown here, so this method returns false before
				// the alert appears. The OK handler is empty and only closes the alert.
				Activity.RunOnUiThread(() =>
				    {
						var dialogAlert = new Android.App.AlertDialog.Builder (Activity);

						dialogAlert.SetTitle("No Internet connection");
						dialogAlert.SetIcon (Android.Resource.Drawable.IcDialogAlert);
						dialogAlert.SetMessage ("Please check your connection and try again");

						dialogAlert.SetPositiveButton ("OK", delegate { 
							
						});

						dialogAlert.Show ();  
					});
				return false;
			}
			return true;
		}

		private void OnLearnMoreLinkClick(object sender, EventArgs eventArgs)
		{
			// When offline, the user sees only the no-connection alert and no browser is started.
			if(!CheckInternetConnection())
			{
				return;
			}
			// StartActivity throws when no app can handle the link, so an alert is shown instead.
			try
			{
				var uri = Android.Net.Uri.Parse (GalriVel.Global.LearnMoreLink);
				var intent = new Intent(Intent.ActionView, uri);
				StartActivity (intent);
			}
			catch(Exception)
			{
				Activity.RunOnUiThread(() =>
					{
						var dialogAlert = new Android.App.AlertDialog.Builder (Activity);

						dialogAlert.SetTitle("Can not open url");
						dialogAlert.SetIcon (Android.Resource.Drawable.IcDialogAlert);
						dialogAlert.SetMessage ("Can not open url " +GalriVel.Global.ObbeTecSupportLink);

						dialogAlert.SetPositiveButton ("OK", delegate { 
						});

						dialogAlert.Show ();  
					});
			}
		}

		private void SetProgress()
		{
			// This is null when the week has no entry for SelectedDate. In that case the main ring
			// and its labels keep their layout defaults.
			DailyDisplayData ddd = WeekDisplayData.GetDisplayDataForDay (SelectedDate);

			if (ddd != null) {
				// FlowerProgress derives the ring angle from the day's data, and the main ring is
				// drawn to that angle.
				FlowerProgress fp = new FlowerProgress (ddd);
				chart_progressBarMain.SetProgress (fp.CaloriesAngle);

				chart_progressBarMainValue.Text = ddd.Calories.MeasurementValue.ToString ();
				chartGoalValue.Text = ddd.Calories.GoalValue.ToString () + " cal";
			}
			// The percentage rings are set only when AverageGoal is positive, so the inner zero
			// checks never fire. The raw averages below are still shown.
			if (WeekDisplayData.UserAverageData != null) {
				if (AverageGoal > 0) {
					// WeekAverage of 1800 against a goal of 2000 gives 90%.
					int weekAveragePercent = AverageGoal  == 0 ? 0 :  (int) Math.Round (WeekDisplayData.UserAverageData.AvgCalories.WeekAverage * 100d / AverageGoal);
					weekAveragePercentage.Text = weekAveragePercent.ToString () + "%";
					progressBarWeekAverage.SetProgress (FlowerProgress.GetArcPercentage (weekAveragePercent));

					// VSweekBefore is divided by the same average goal, so 200 against 2000 gives
					// 10%.
					int vsWeekBefore = AverageGoal == 0 ? 0 : (int) Math.Round (WeekDisplayData.UserAverageData.AvgCalories.VSweekBefore * 100d / AverageGoal);
					vsWeekBeforePercentage.Text = vsWeekBefore.ToString () + "%";
					vsWeekBeforeprogressBar.SetProgress (FlowerProgress.GetArcPercentage (vsWeekBefore));
				}

				// These four figures are shown as plain numbers with no unit, even when the rings
				// above are skipped.
				personalAverageValue.Text = WeekDisplayData.UserAverageData.AvgCalories.PersonalAverage.ToString();
				highestChartBottomValue.Text = WeekDisplayData.UserAverageData.AvgCalories.PersonalBest.ToString();
				weekAverageValue.Text = WeekDisplayData.UserAverageData.AvgCalories.WeekAverage.ToString ();
				vsWeekBeforeValue.Text = WeekDisplayData.UserAverageData.AvgCalories.VSweekBefore.ToString ();
			}
		}

	}
}
