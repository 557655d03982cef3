/*
 * Shows one week's weight dashboard for a selected date. It has a bar chart fragment, progress
 * circles for goal progress and week averages, and body fat, LBM, BMR and BMI figures. It also
 * shows the week's highest and lowest weights. NewInstance stores the date and week data, then
 * works out goal and daily maxima and the average goal before any view exists. OnActivityCreated
 * uses those maxima to size the bar chart, binds every view, sets unit labels and builds a
 * first-time dialog. OnResume then fills in values from the database through SetProgress and
 * SetSinceLastSync. Weights are treated as metric and passed through GetImperialWeightNumber only
 * for display when the stored unit is "Imperial".
 */
using System;
using System.Globalization;
using System.Linq;

using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Net;
using Android.OS;
using Android.Views;
using Android.Widget;
using Android.Text;
using Android.Text.Style;
using Android.Graphics.Drawables;

using SQLite;

using GalriVel;
using DalveTia.Activities;
using DalveTia.Helpers;
using DalveTia.Views;
using DalveTia.Views.ValueObjects;

using DalveTia.Types;


namespace DalveTia
{
	/// <summary>
	/// Every view field below is bound in OnActivityCreated, and SetProgress (run from OnResume)
	/// writes to them, so the binding must have happened before the first resume.
	/// </summary>
	public class WeightChartFragment : Fragment
	{
		/// <summary>
		/// GetArcPercentage multiplies by this, so 100 percent becomes a full 360 arc and 50
		/// percent becomes 180.
		/// </summary>
		private const float CIRCLE_ARC = 3.6f; // 1% = 3.6 degree

		/// <summary>
		/// Day whose weight, fat and goal records SetProgress reads; set only through NewInstance.
		/// </summary>
		private DateTime selectedDate;

		/// <summary>
		/// Source for the bar chart, the calendar row, the per-day values and the week averages.
		/// </summary>
		private WeeklyDisplayData weekDisplayData;

		// First cycle
		private ProgressCircleSmall chartProgressBarMain;
		private ProgressCircleSmall chartBodyFatProgressBar;
		private ProgressCircle chartLbmProgessBar;
		private ProgressCircle chartBmrProgessBar;
		private ProgressCircleSmall progressBarWeekAverage;
		private ProgressCircleSmall vsWeekBeforeprogressBar;

		// First cycle (TextViews)
		private TextView chartProgressBarMainValue;
		private TextView chartGoalValue;
		private TextView weekAverageValue;
		private TextView weekAveragePercentage;
		private TextView vsWeekBeforeValue;
		private TextView vsWeekBeforePercentage;

		// Second cycle (TextViews)
		private TextView lowestWeightBottomValue;
		private TextView highestWeightBottomValue;
		private TextView lowestWeightBottomValue2;
		private TextView highestWeightBottomValue2;
		private TextView daysSinceStartValue;
		private TextView bodyMassIndexValue;
		private TextView startingWeightValue;
		private TextView sinceLastSync;
		private TextView weightLabel;
		private TextView lbmLabel;
		private ImageView helpButton;

		private TextView weekAverageLabel;
		private TextView vsWeekBeforeLabel;
		private TextView personalAverageLabel;
		private TextView userGroupLabel;

		// Third cycle
		private ProgressCircleSmall bmiProgressCircle;
		private TextView bmrValue;
		private TextView lbmValue;
		private TextView bodyFatIndexValue;

		private BMIRuler bmiRuler;
		/// <summary>
		/// Largest goal value in the week, or 0 for an empty week; combined with maxDaily to set
		/// the chart's top value.
		/// </summary>
		private int maxGoal;
		private int maxDaily;
		/// <summary>
		/// Divisor for the week-average percentages; when it is 0 those percentages are skipped
		/// entirely.
		/// </summary>
		private int averageGoal;
		/// <summary>
		/// Built in OnActivityCreated and shown only when no matching device is linked and the
		/// stored flag says so.
		/// </summary>
		private Dialog dialog;
		/// <summary>
		/// Read once in InitializeComponents; compared with "Imperial" in most places.
		/// </summary>
		private string measurementUnit;

		/// <summary>
		/// Runs InitializeComponents right away, so maxima, average goal and unit are ready before
		/// the view lifecycle starts.
		/// </summary>
		public static WeightChartFragment NewInstance(DateTime date, WeeklyDisplayData weekDispData)
		{
			var fragment = new WeightChartFragment {selectedDate = date, weekDisplayData = weekDispData};

			fragment.InitializeComponents();

			return fragment;
		}

		public void InitializeComponents()
		{
			var daylyDataWeights = weekDisplayData.DisplayData.Select(dd => dd.Weight);

			// if weight is not set => 0.0
			var allGoalValues = daylyDataWeights.Select(st => st.GoalValue).ToList();
			// Max throws on an empty sequence, so an empty week falls back to 0. Days without a
			// goal count as 0 here and in the average below, so goals [70, 0, 72] give maxGoal 72
			// and averageGoal (int)47.33 = 47.
			maxGoal = allGoalValues.Any() ? (int) allGoalValues.Max() : 0;
			averageGoal = (int)allGoalValues.DefaultIfEmpty(0).Average();

			measurementUnit = UserDefaultsHelper.GetMeasurementUnit();
			// DefaultIfEmpty(0) lets Max return 0 for an empty week instead of throwing.
			maxDaily = (int)weekDisplayData.DisplayData.Select(dd => dd.Weight.MeasurementValue).DefaultIfEmpty(0).Max();
		}

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			var view = inflater.Inflate(Resource.Layout.fragment_weight_chart, container, false);

			return view;
		}

		public override void OnActivityCreated(Bundle savedInstanceState)
		{
			base.OnActivityCreated(savedInstanceState);

			var weightBarChartFragment = WeightBarFragment.NewInstance(weekDisplayData);
			// The chart's top value is whichever is larger, goal or measured weight. With maxGoal
			// 80 and maxDaily 85 it is 85, which is first converted to pounds and rounded when the
			// unit is "Imperial".
			var maxRightValue = Math.Max(maxGoal, maxDaily);

			if (measurementUnit == "Imperial")
			{
				ChartHelper.ShowBarChartFragment(Activity, weightBarChartFragment, (int)Math.Round(MeasurementsHelper.GetImperialWeightNumber(maxRightValue)));
			}
			else
			{
				ChartHelper.ShowBarChartFragment(Activity, weightBarChartFragment, maxRightValue);
			}

			ChartHelper.AddDaysToCalendar(View, weekDisplayData);

			// Progress bars above bar chart
			chartProgressBarMain = (ProgressCircleSmall) View.FindViewById(Resource.Id.chartProgressBarMain);
			chartBodyFatProgressBar = (ProgressCircleSmall) View.FindViewById(Resource.Id.chartBodyFatProgressBar);
			chartLbmProgessBar = (ProgressCircle) View.FindViewById(Resource.Id.chartLbmProgessBar);
			chartBmrProgessBar = (ProgressCircle) View.FindViewById(Resource.Id.chartBmrProgessBar);

			// Set progress bars color
			chartProgressBarMain.SetMainColor(Resources.GetColor(Resource.Color.ORANGE_COLOR));
			chartLbmProgessBar.SetMainColor(Color.White);
			chartBmrProgessBar.SetMainColor(Color.White);
			chartBodyFatProgressBar.SetMainColor(Resources.GetColor(Resource.Color.ORANGE_COLOR));

			// Average num row
			progressBarWeekAverage = (ProgressCircleSmall) View.FindViewById(Resource.Id.progressBarWeekAverage);
			progressBarWeekAverage.SetMainColor(Resources.GetColor(Resource.Color.ORANGE_COLOR));

			// vs previous week
			vsWeekBeforeprogressBar = (ProgressCircleSmall) View.FindViewById(Resource.Id.vsWeekBeforeprogressBar);
			vsWeekBeforeprogressBar.SetMainColor(Resources.GetColor(Resource.Color.RED_GREEN_COLOR));

			// value and percentage texts
			chartProgressBarMainValue = (TextView) View.FindViewById(Resource.Id.chartProgressBarMainValue);
			chartGoalValue = (TextView) View.FindViewById(Resource.Id.chartGoalValue);
			weekAverageValue = (TextView) View.FindViewById(Resource.Id.weekAverageValue);
			weekAveragePercentage = (TextView) View.FindViewById(Resource.Id.weekAveragePercentage);
			vsWeekBeforeValue = (TextView) View.FindViewById(Resource.Id.vsWeekBeforeValue);
			vsWeekBeforePercentage = (TextView) View.FindViewById(Resource.Id.vsWeekBeforePercentage);

			// Second cycle
			highestWeightBottomValue = (TextView) View.FindViewById(Resource.Id.highestWeightBottomValue);
			lowestWeightBottomValue = (TextView) View.FindViewById(Resource.Id.lowestWeightBottomValue);
			daysSinceStartValue = (TextView)View.FindViewById(Resource.Id.daysSinceStartValue);
			bodyMassIndexValue = (TextView)View.FindViewById(Resource.Id.bodyMassIndexValue);
			lowestWeightBottomValue2 = (TextView) View.FindViewById(Resource.Id.lowestWeightBottomValue2);
			highestWeightBottomValue2 = (TextView) View.FindViewById(Resource.Id.highestWeightBottomValue2);
			startingWeightValue = (TextView)View.FindViewById(Resource.Id.startingWeightValue);
			lbmLabel = (TextView)View.FindViewById(Resource.Id.lbmLabel);
			sinceLastSync = View.FindViewById<TextView>(Resource.Id.sinceLastSync);
			weightLabel = View.FindViewById<TextView>(Resource.Id.weight_label);

			weekAverageLabel = (TextView) View.FindViewById(Resource.Id.weekAverageLabel);
			vsWeekBeforeLabel = (TextView) View.FindViewById(Resource.Id.vsWeekBeforeLabel);
			personalAverageLabel = (TextView) View.FindViewById(Resource.Id.personalAverageLabel);
			userGroupLabel = (TextView) View.FindViewById(Resource.Id.userGroupLabel);
			helpButton = View.FindViewById<ImageView> (Resource.Id.removeButton);
			helpButton.Click += OnOverlayHelpClick;

			// Third cycle
			bmrValue = View.FindViewById<TextView>(Resource.Id.bmrValue);
			lbmValue = View.FindViewById<TextView>(Resource.Id.lbmValue);
			bodyFatIndexValue = View.FindViewById<TextView>(Resource.Id.bodyFatIndexValue);

			bmiRuler = View.FindViewById<BMIRuler>(Resource.Id.bmiRuler);
			bmiProgressCircle = View.FindViewById<ProgressCircleSmall>(Resource.Id.bmiProgressCircle);
			bmiProgressCircle.SetMainColor(Resources.GetColor(Resource.Color.ORANGE_COLOR));

			// Needs weekAverageLabel, vsWeekBeforeLabel, weightLabel and lbmLabel bound, so it
			// must come after the lookups above.
			Setlabels();

			var firstSmartScale = View.FindViewById<RelativeLayout>(Resource.Id.firstSmartScale);
			var secondSmartScale = View.FindViewById<LinearLayout>(Resource.Id.secondSmartScale);

			// The dialog is fully wired here but shown only by the device check at the end of this
			// method.
			dialog = new Dialog(Activity);
			dialog.RequestWindowFeature((int) WindowFeatures.NoTitle);
			dialog.SetContentView(Resource.Layout.first_time_weight_dialog);
			dialog.SetCanceledOnTouchOutside(false);

			var descriptionText = (TextView)dialog.FindViewById(Resource.Id.FirstLoginDescription);
			descriptionText.TextFormatted = Html.FromHtml(UserDefaultsHelper.BUY_SCALE_DESCRIPTION);

			var learnMore = (TextView) dialog.FindViewById(Resource.Id.FirstLoginLearnMore);
			learnMore.Click += OnLearnMoreLinkClick;

			var gotIt = (TextView) dialog.FindViewById(Resource.Id.FirstLoginGotIt);
			// Opens the device manager with the "Weight" title extra, then closes the dialog.
			// Unlike "No thanks", it does not store the flag, so the dialog can appear again on a
			// later creation.
			gotIt.Click += (sender, args) =>
			{
				var deviceManagerClass = new Intent(Activity, typeof (DeviceManagerActivity));
				deviceManagerClass.PutExtra("title", "Weight");
				StartActivity(deviceManagerClass);
				if (dialog != null && dialog.IsShowing)
				{
					dialog.Dismiss();
				}
			};

			var noThanks = (TextView) dialog.FindViewById(Resource.Id.FirstLoginNoThanks);
			// Writing "false" under NeedToShowWeightDialog is what stops the device check below
			// from showing the dialog again.
			noThanks.Click += (sender, args) =>
			{
				if (dialog != null && dialog.IsShowing)
				{
					dialog.Dismiss();
					UserDefaultsHelper.SetStringForKey(UserDefaultsHelper.NeedToShowWeightDialog, "false");
				}
			};

			// Showing a dialog on a missing or finishing activity is avoided by this guard.
			if (Activity != null && !Activity.IsFinishing)
			{
				// Looks for a linked device with DeviceTypeId 2. If none is found, both scale
				// sections are dimmed to 30% opacity, and the dialog opens only when the stored
				// flag is exactly "true".
				var device = GlobalBundle.loginReturn.User.Devices.FirstOrDefault(i => i.DeviceTypeId.Equals(2));
				if (device == null)
				{
					firstSmartScale.Alpha = 0.3f;
					secondSmartScale.Alpha = 0.3f;
					if (UserDefaultsHelper.GetStringForKey(UserDefaultsHelper.NeedToShowWeightDialog).Equals("true"))
					{
						dialog.Show();
					}
				}
			}
		}

		/// <summary>
		/// Returns true when a connection is reported. Otherwise it posts an alert on the UI thread
		/// and returns false, so the caller can stop early.
		/// </summary>
		private bool CheckInternetConnection()
		{
			if (HelperMethods.IsNetworkConnectionOn((Context) Activity, false))
			{
				return true;
			}
			Activity.RunOnUiThread(delegate {
				var alert5 = new AlertDialog.Builder(Activity);
					
				alert5.SetTitle("No Internet connection");
				alert5.SetIcon(Android.Resource.Drawable.IcDialogAlert);
				alert5.SetMessage("Please check your connection and try again");

				alert5.SetPositiveButton("OK", (ss, ee) => { });
				alert5.Show();			
			});
			return false;
		}

		/// <summary>
		/// Opens Global.LearnMoreScale in a viewing activity. Any exception from parsing or
		/// starting it is caught and shown as an alert that cites Global.ObbeTecSupportLink.
		/// </summary>
		private void OnLearnMoreLinkClick(object sender, EventArgs eventArgs)
		{
			if (!CheckInternetConnection()) return;

			try
			{
				var uri = Android.Net.Uri.Parse(Global.LearnMoreScale);
				var intent = new Intent(Intent.ActionView, uri);
				StartActivity(intent);
			}
			catch (Exception)
			{
				Activity.RunOnUiThread(delegate {
					var alert5 = new AlertDialog.Builder(Activity);
						
					alert5.SetTitle("Can not open url");
					alert5.SetIcon(Android.Resource.Drawable.IcDialogAlert);
					alert5.SetMessage("Can not open url " + Global.ObbeTecSupportLink);

					alert5.SetPositiveButton("OK", (ss, ee) => { });
					alert5.Show();			
				});
			}
		}

		private void OnOverlayHelpClick(object sender, EventArgs e)
		{
			var intent = new Intent(Activity, typeof(OverlayWeightDetailActivity));
			StartActivity(intent);
		}

		/// <summary>
		/// Values are recalculated on every resume, so returning from the device manager or the
		/// help overlay shows fresh database data.
		/// </summary>
		public override void OnResume()
		{
			base.OnResume();

			SetProgress();
			SetSinceLastSync();
		}

		/// <summary>
		/// Shows the first returned weight minus the second in the user's unit, or "0" when fewer
		/// than two entries exist. For example, 81.0 and 80.4 give "+0.6", while 80.4 and 81.0 give
		/// "-0.6".
		/// </summary>
		private void SetSinceLastSync()
		{
			var lastWeigthts = DatabaseHelper.GetLastWeightOnDateTimeForSinceLastSync(DateTime.Now);

			if (lastWeigthts.Count < 2)
			{
				sinceLastSync.Text = "0";
			}
			else
			{
				var difference = lastWeigthts[0].Value - lastWeigthts[1].Value;
				var differenceInUserMetric = measurementUnit == "Imperial" ? MeasurementsHelper.GetImperialWeightNumber((float)difference) : (float)difference;

				// Only positive differences get an explicit plus sign; negatives carry their own
				// minus and zero prints as "0.0".
				sinceLastSync.Text = string.Format(differenceInUserMetric > 0 ? "+{0:0.0}" : "{0:0.0}", differenceInUserMetric);
			}
		}

		/// <summary>
		/// Percentage to degrees, truncated toward zero: 75 gives 270 and 33 gives (int)118.8 =
		/// 118. Values above 100 are not capped, so they give arcs past 360.
		/// </summary>
		public static int GetArcPercentage(int mesurementValue)
		{
			var arc = (int) (CIRCLE_ARC*mesurementValue);
			return arc;
		}

		/// <summary>
		/// Has two independent blocks. The selected-day block runs only when the week holds data
		/// for selectedDate. The averages and body-metrics block runs only when UserAverageData
		/// exists, and it returns early if there is no current user.
		/// </summary>
		private void SetProgress()
		{
			var currentDayDisplayData = weekDisplayData.GetDisplayDataForDay(selectedDate);
			if (currentDayDisplayData != null)
			{
				//Calculate current weight progress
				var goal = DatabaseHelper.GetGoalsFromMemory(DBEnums.GoalType.Weight);

				var lastWeight = DatabaseHelper.GetLastWeightForDate(selectedDate).Value;

				var startingWeight = DatabaseHelper.GetLastWeightBeforeDate(goal.GoalTrackingStart).Value;

				var goalC = goal.MondayValue;
				// Setting a goal below the starting weight makes this a loss goal; one above it
				// makes a gain goal.
				var isWeightLossGoal = goalC < (float) startingWeight;
				var differ = Math.Abs(goalC - (float)startingWeight);

				var goalSettings = GlobalBundle.dbAllGoalSettings;

				int percentageLevel = 0;
				if (goalSettings.IsWeightGoalOn)
				{
				    // Progress is the distance moved from the starting weight divided by the total
				    // distance to the goal. For start 90, goal 80 and last 85: |85-90|/10*100 =
				    // 50, which becomes an arc of 180. Overshooting to 78 gives 120, which is not
				    // capped here. Moving away from the goal resets the value to 0 below.
				    percentageLevel = differ == 0 ? 0 : (int)Math.Round((float)Math.Abs(lastWeight - startingWeight) / differ * 100);
				    if (isWeightLossGoal)
				    {
				        if (lastWeight > startingWeight)
				        {
				            percentageLevel = 0;
				        }
				    }
				    else
				    {
				        if (lastWeight < startingWeight)
				        {
				            percentageLevel = 0;
				        }
				    }
				}

				chartProgressBarMain.SetProgress(GetArcPercentage(percentageLevel));
				
				// Check if weight was manual or not
				var isManual = DatabaseHelper.GetLastWeightForDate(selectedDate).MeasurementSubtypeId;
				// Any subtype other than Scale counts as manual, recolours the bar orange and
				// passes false to the width setter; scale readings pass true.
				if (isManual != (int)DBEnums.MeasureSubtype.Scale)
				{
					chartProgressBarMain.SetMainColor(Resources.GetColor(Resource.Color.ORANGE_COLOR));
					chartProgressBarMain.SetBarPaintWidthForManualWeight(false);
				}
				else
				{
					chartProgressBarMain.SetBarPaintWidthForManualWeight(true);
				}

				// Second cycle circles full progress		
				chartLbmProgessBar.SetProgress(360);
				chartLbmProgessBar.SetCircleAnimation(360, true);
				chartBmrProgessBar.SetProgress(360);
				chartBmrProgessBar.SetCircleAnimation(360, true);

				// 1% is  3.6 of circle, Set All weight changes from Chart(to have that changes and in other method like for spiner)
				var lastWeightForSelectedDayInUserMetric = measurementUnit == "Imperial"
					? MeasurementsHelper.GetImperialWeightNumber((float)lastWeight)
					: (float)lastWeight;

				chartProgressBarMainValue.Text = string.Format("{0:0.0}", lastWeightForSelectedDayInUserMetric);

				var goalValuesForCurrentDay = DatabaseHelper.GetGoalValuesForDate(selectedDate);

				var goalValueInUserMetric = measurementUnit == "Imperial"
					? MeasurementsHelper.GetImperialWeightNumber(goalValuesForCurrentDay.WeightGoal)
					: goalValuesForCurrentDay.WeightGoal;

				// Convert.ToInt32 rounds halves to the nearest even number, so a goal of 72.5
				// shows "72".
				chartGoalValue.Text = Convert.ToInt32(goalValueInUserMetric).ToString();

				DateTime regData;

				// Tries the server date format first and falls back to Converter. Either result is
				// moved to local time before the day count, which rounds TotalDays to a whole
				// number.
				if (DateTime.TryParseExact(GlobalBundle.localUser.RegistrationDate, UserDefaultsHelper.DATE_FORMAT_FROM_SERVER, CultureInfo.InvariantCulture, DateTimeStyles.None, out regData))
				{
					regData = regData.ToLocalTime();
				}
				else
				{
					regData = Converter.parseDateTimeFromString(GlobalBundle.localUser.RegistrationDate);
					regData = regData.ToLocalTime();
				}

				var days = Convert.ToInt32((DateTime.Today.Date - regData.Date).TotalDays);
				daysSinceStartValue.Text = Convert.ToString(days);
			}

			if (weekDisplayData.UserAverageData != null)
			{
				// This check keeps averageGoal from being 0, so the zero guards in the ternaries
				// inside never trigger. Both percentages are relative to the week's average goal.
				if (averageGoal > 0)
				{
					var perVal = averageGoal == 0 ? 0 : weekDisplayData.UserAverageData.AvgWeight.WeekAverage*100/averageGoal;
					weekAveragePercentage.Text = Convert.ToString(perVal) + "%";
					progressBarWeekAverage.SetProgress(FlowerProgress.GetArcPercentage(perVal));

					var perValLast = averageGoal == 0 ? 0 : weekDisplayData.UserAverageData.AvgWeight.VSweekBefore*100/averageGoal;
					vsWeekBeforePercentage.Text = Convert.ToString(perValLast) + "%";
					vsWeekBeforeprogressBar.SetProgress(FlowerProgress.GetArcPercentage(perValLast));
				}

				var weekAverageInUserMetric = measurementUnit == "Imperial"
					? MeasurementsHelper.GetImperialWeightNumber(weekDisplayData.UserAverageData.AvgWeight.WeekAverage)
					: weekDisplayData.UserAverageData.AvgWeight.WeekAverage;

				var weekBeforeAverageInUserMetric = measurementUnit == "Imperial"
					? MeasurementsHelper.GetImperialWeightNumber(weekDisplayData.UserAverageData.AvgWeight.VSweekBefore)
					: weekDisplayData.UserAverageData.AvgWeight.VSweekBefore;

				weekAverageValue.Text = Convert.ToInt32(weekAverageInUserMetric).ToString();
				vsWeekBeforeValue.Text = Convert.ToInt32(weekBeforeAverageInUserMetric).ToString();

				// Second cycle BMI, LBM, BMI

				var user = DatabaseHelper.GetCurrentUser();
				// Without a current user the BMI, LBM, fat, BMR and highest/lowest fields are left
				// as they were.
				if (user == null)
				{
					return;
				}

				var fatEntry = DatabaseHelper.GetLastFatForDate(selectedDate);

				float weight;

				// Prefers the selected day's weight and falls back to the profile weight when the
				// week has no entry for that day.
				if (currentDayDisplayData != null)
				{
					weight = currentDayDisplayData.Weight.MeasurementValue;
				}
				else
				{
					weight = (float)user.Weight;
				}

				var height = user.Height;
				var gender = user.Gender == (int)DBEnums.Gender.Male ? true : false;
				var age = user.Age;

				// A fat value of 0 or above 100 counts as missing. It shows "--" in the disabled
				// colour and is reset to 0, which also makes the body-fat arc further down 0.
				if (fatEntry.Value == 0 || fatEntry.Value > 100)
				{
					lbmValue.SetTextColor(Resources.GetColor(Resource.Color.DISABLED_TEXT_COLOR));
					bodyFatIndexValue.SetTextColor(Resources.GetColor(Resource.Color.DISABLED_TEXT_COLOR));

					lbmValue.Text = "--";
					bodyFatIndexValue.Text = "--";
					fatEntry.Value = 0;
				}
				else
				{
					lbmValue.SetTextColor(Resources.GetColor(Resource.Color.ORANGE_COLOR));
					bodyFatIndexValue.SetTextColor(Resources.GetColor(Resource.Color.ORANGE_COLOR));

					//Calculate LBM
					var weightForLbm = Convert.ToDouble(weight);
					// When the unit is "Imperial", LBM is computed from the weight in pounds so
					// the result matches lbmLabel's unit.
					if (measurementUnit == "Imperial")
					{
						weightForLbm = MeasurementsHelper.GetImperialWeightNumber(weight);
					}
					var lbmForLbm = CommonBusiness.CalculateLBMValue(weightForLbm, Convert.ToDouble(fatEntry.Value));
					lbmValue.Text = Convert.ToString(Math.Round(lbmForLbm));

					// Calculate BodyFat
					bodyFatIndexValue.Text = string.Format("{0:0.0}%", fatEntry.Value);
				}


				// calculate Bmi
				var bmi = CommonBusiness.CalculateBMIValue(Convert.ToDouble(weight), Convert.ToDouble(height)*0.01, false);

				//Calculate Bmr
				var bmrResult = CommonBusiness.CalculateBMRValue(Convert.ToDouble(weight), Convert.ToDouble(height), age, gender);

				// BMI gets the height scaled by 0.01, while BMR gets it unscaled. The arc maps BMI
				// to 360 at a value of 50 and is capped there, so BMI 25 gives 180. A missing
				// ruler also skips the circle.
				if (bmiRuler != null)
				{
					bmiRuler.SetBmiValue((float) bmi);
					var arcProgress = (int) ((bmi/50)*(360));
					if (arcProgress > 360)
					{
						arcProgress = 360;
					}
					bmiProgressCircle.SetProgress(arcProgress);
				}

				//HighestWeight
			    var listOfWeightMoreThanZero = weekDisplayData.DisplayData.Where(i => i.Weight.MeasurementValue != 0).ToList();

			    // Zero weights mean no entry, so min and max come only from nonzero days. Each is
			    // then matched to the first day in the full week with that exact value. For
			    // weights [0, 82, 80, 82], the lowest is 80 and the highest is the first 82.
			    DailyDisplayData minWeightDD = null;
                DailyDisplayData maxWeightDD = null;

                if (listOfWeightMoreThanZero.Count > 0)
			    {
                    minWeightDD = weekDisplayData.DisplayData.FirstOrDefault(item => item.Weight.MeasurementValue.Equals(listOfWeightMoreThanZero.Min(min => min.Weight.MeasurementValue)));
                    maxWeightDD = weekDisplayData.DisplayData.FirstOrDefault(item => item.Weight.MeasurementValue.Equals(listOfWeightMoreThanZero.Max(max => max.Weight.MeasurementValue)));
                }

                //Highest weight
                float highestWeight = maxWeightDD != null ? maxWeightDD.Weight.MeasurementValue : 0f;
				// With no nonzero weight both dates read "Not available yet" and both weights are
				// 0.
				string highestWeightDate = maxWeightDD != null ? maxWeightDD.dayOfWeek.ToString("MMM d yyyy") : "Not available yet";
				// This test is against "Metric", so any stored unit other than "Metric" shows
				// pounds here.
				string highestWeightCorrectForUnits = UserDefaultsHelper.GetMeasurementUnit() == "Metric" ? highestWeight.ToString("0") + " kg" : MeasurementsHelper.GetImperialWeightNumber(highestWeight).ToString("0") + " lbs";

				//Lowest weight
				float lowestWeight = minWeightDD != null ? minWeightDD.Weight.MeasurementValue : 0f;
				string lowestWeightDate = minWeightDD != null ? minWeightDD.dayOfWeek.ToString("MMM d yyyy") : "Not available yet";
				string lowestWeightCorrectForUnits = UserDefaultsHelper.GetMeasurementUnit() == "Metric" ? lowestWeight.ToString("0") + " kg" : MeasurementsHelper.GetImperialWeightNumber(lowestWeight).ToString("0") + " lbs";

				//Set Values
				highestWeightBottomValue.Text = (highestWeightCorrectForUnits == "0 kg" || highestWeightCorrectForUnits == "0 lbs") ? "N/A" : highestWeightCorrectForUnits;
				highestWeightBottomValue2.Text = highestWeightDate;
				lowestWeightBottomValue.Text = (lowestWeightCorrectForUnits == "0 kg" || lowestWeightCorrectForUnits == "0 lbs") ? "N/A" : lowestWeightCorrectForUnits;
				lowestWeightBottomValue2.Text = lowestWeightDate;

				bodyMassIndexValue.Text = string.Format("{0:0.0}", bmi);

				bmrValue.Text = string.Format("{0:0}", Math.Round(bmrResult));

				// Fat percent becomes degrees, so 25% gives 90, capped at a full circle.
				var arc = (int)Math.Round(fatEntry.Value * 360 / 100);
				if (arc > 360)
				{
					arc = 360;
				}

				chartBodyFatProgressBar.SetProgress(arc);

				var initial = "Not set";
				// The stored initial weight is read as pounds. For metric it is converted and
				// truncated to whole kilograms; otherwise it is rounded and shown as pounds, in
				// both cases with no space before the unit.
				if (UserDefaultsHelper.GetInitialWeight() != null && UserDefaultsHelper.GetInitialWeight() != string.Empty)
				{
					var intialInMetric = Convert.ToInt32(MeasurementsHelper.GetMetricWeightNumber((float)Convert.ToDouble(UserDefaultsHelper.GetInitialWeight()))).ToString();
					initial = UserDefaultsHelper.GetMeasurementUnit() == "Metric" ? intialInMetric + "kg" : Math.Round(Convert.ToDouble(UserDefaultsHelper.GetInitialWeight())).ToString() + "lbs";
				}

				startingWeightValue.Text = initial;
			}
		}

		/// <summary>
		/// Puts a leading-space unit suffix on four labels. It runs only from OnActivityCreated, so
		/// a unit change shows up only after the fragment is created again.
		/// </summary>
		private void Setlabels()
		{
			var unit = measurementUnit == "Imperial" ? " lbs" : " kg";
			weekAverageLabel.Text = unit;
			vsWeekBeforeLabel.Text = unit;
			weightLabel.Text = unit;
			lbmLabel.Text = unit;
		}
	}
}
