/*
 * Shows one day's progress as a flower of ring-shaped progress circles for sleep, calories,
 * hydration, weight, activity, steps and nutrition around a central score ring, with text values
 * and icons, and opens a detail screen when a petal is tapped. A host first hands in the day, a
 * FlowerProgress and a picture through NewInstance, then the view is built in OnCreateView; later
 * days are pushed into the live view through resetValues. Both paths recompute the score ring from
 * the database. SetStateForProgressCircle switches a petal's icon and text to white once its angle
 * reaches 360, and clickProcessing blocks a second launch until the fragment resumes.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Support.V13.App;
using Android.Views;
using Android.Widget;
using GalriVel;
using Com.Nostra13.Universalimageloader.Core;
using Android.Graphics.Drawables;
using Android.Graphics;
using Android.Graphics.Drawables.Shapes;
using Android.Content.Res;
using Java.Security;
using DalveTia.Activities;
using Android.Content.PM;
using Android.Util;
using Android.Net;
using Java.Lang;
using AndroidHUD;
using Android.Provider;
using Java.IO;
using Android.Support.V4.App;
using Java.Util.Concurrent;
using Android.Views.Animations;
using Xamarin;
using Newtonsoft.Json;
using DalveTia.Helpers;

namespace DalveTia
{
	/// <summary>
	/// The view fields are filled in OnCreateView and InitializeView and stay null until the view
	/// exists, which is why resetValues checks the circles before touching them.
	/// </summary>
	public class DashboardFlower : Android.App.Fragment
	{
		/// <summary>
		/// Public, so a host can read the angles and values last shown; resetValues and
		/// OnCreateView also write the score percentage and angle into it.
		/// </summary>
		public FlowerProgress progress;

		/// <summary>
		/// Day whose goals and daily progress feed the score ring and whose text form is passed to
		/// each chart screen; it stays default(DateTime) until NewInstance, resetValues or
		/// OnCreateView sets it.
		/// </summary>
		DateTime dyOfWeek;
		View rootView;
		ImageView helpButton;
		TextView activeHours;
		TextView sleepHours;
		TextView caloriesNumber;
		TextView stepsNumber;
		TextView hydrationNumber;
		TextView weightNumber;
		TextView myResultsNumber;
        TextView nutritionNumber;
		TextView weightLabel;
		TextView hydrationLabel;
		ProgressCircle progressBarSleep;
		ProgressCircle progressBarCalories;
		ProgressCircle progressBarHydration;
		ProgressCircleSmall progressBarWeight;
		ProgressCircle progressBarActivity;
        ProgressCircle progressBarSteps;
		ProgressCircle progressBarMyProgress;
        ProgressCircle progressBarNutrition;
		/// <summary>
		/// Set only by NewInstance or resetValues; OnCreateView attaches the petal tap handlers
		/// only when it is true, so a fragment built without either call has no petal taps.
		/// </summary>
		bool clickable = false;
		/// <summary>
		/// True when RenderProgressBar ran while the fragment was not added; OnAttach then runs it
		/// again.
		/// </summary>
		bool isDeferRender = false;
		/// <summary>
		/// Set by each guarded tap handler and cleared in OnResume, so further taps are ignored
		/// until the fragment is resumed again.
		/// </summary>
		bool clickProcessing = false; //ensure we dont start an activity twice
		string userPicture;
		ImageView flowerPicture;

		public override void OnCreate (Bundle savedInstanceState)
		{
			base.OnCreate (savedInstanceState);
			// Keeps this fragment instance, with its fields and cached rootView, across activity
			// re-creation such as a rotation; OnCreateView relies on this to reuse rootView.
			RetainInstance = true;
		}

		/// <summary>
		/// Only stores the inputs before the view exists; nothing is drawn here, because
		/// OnCreateView reads these fields. Calling it also enables petal taps.
		/// </summary>
		public void NewInstance(DateTime day, FlowerProgress inputProgress, string userPicture)
		{
			this.userPicture = userPicture;
			dyOfWeek = day;
			progress = inputProgress;
			clickable = true;
		}

		public override void OnAttach (Activity activity)
		{
			base.OnAttach (activity);
			// isDeferRender can only become true through resetValues after its null check, so the
			// circle fields are already set when this runs.
			if (isDeferRender) {
				RenderProgressBar ();
			}
		}

		public override void OnResume ()
		{
			base.OnResume ();
			// Re-enables the guarded petal taps once the fragment is back in the foreground.
			clickProcessing = false;
		}

		/// <summary>
		/// Resets each ring's main colour. Resources is only usable while the fragment is attached,
		/// so when IsAdded is false the work is postponed through isDeferRender instead.
		/// </summary>
		private void RenderProgressBar(){
			if (IsAdded) {
				progressBarSleep.SetMainColor(Resources.GetColor(Resource.Color.SleepProgressBarEmptyColor));
				progressBarCalories.SetMainColor(Resources.GetColor(Resource.Color.CaloriesBurnedProgressBarEmptyColor));
				progressBarHydration.SetMainColor(Resources.GetColor(Resource.Color.RevViewDivider));
				progressBarWeight.SetMainColor(Resources.GetColor(Resource.Color.WeightProgressBarEmptyColor));
				progressBarActivity.SetMainColor(Resources.GetColor(Resource.Color.ActiveProgressBarEmptyColor));
                progressBarNutrition.SetMainColor(Resources.GetColor(Resource.Color.NutritionProgressBarEmptyColor));
                progressBarSteps.SetMainColor(Resources.GetColor(Resource.Color.StepsProgressBarEmptyColor));
                progressBarMyProgress.SetMainColor(Resources.GetColor(Resource.Color.ActiveProgressBarEmptyColor));
				isDeferRender = false;
			} else {
				isDeferRender = true;
			}
		}

		/// <summary>
		/// Refreshes an already built view for a new day: the same field assignments as
		/// NewInstance, then the picture, the seven petals, the score ring and the texts. Petal
		/// updates run only when all seven circles exist, that is after OnCreateView. Example: a
		/// SleepTimeAngle of 360 is passed to SetProgress and to the animation, and turns the sleep
		/// icon and text white.
		/// </summary>
		public void resetValues(DateTime day, FlowerProgress inputProgress, string userPicture)
		{
			this.userPicture = userPicture;
			dyOfWeek = day;
			progress = inputProgress;
			clickable = true;
			HelperMethods.DisplayImage (userPicture, flowerPicture);

			if (progressBarSleep != null &&
				progressBarCalories != null &&
				progressBarHydration != null &&
				progressBarWeight != null &&
				progressBarActivity != null && 
                progressBarSteps != null &&
                progressBarNutrition != null)
			{
                // Icons and text colours are switched first; RenderProgressBar then resets each
                // ring's main colour before the new progress and animation are applied.
                SetStateForProgressCircle(UserDefaultsHelper.CircleType.Sleep, progress.SleepTimeAngle);
				SetStateForProgressCircle(UserDefaultsHelper.CircleType.Calories, progress.CaloriesAngle);
				SetStateForProgressCircle(UserDefaultsHelper.CircleType.Hydration, progress.HydrationAngle);
				SetStateForProgressCircle(UserDefaultsHelper.CircleType.Weight, progress.WeightAngle);
				SetStateForProgressCircle(UserDefaultsHelper.CircleType.Activity, progress.ActivityAngle);
                SetStateForProgressCircle(UserDefaultsHelper.CircleType.Steps, progress.StepsAngle);
                SetStateForProgressCircle(UserDefaultsHelper.CircleType.Nutrition, progress.NutritionAngle);
				RenderProgressBar ();
				progressBarSleep.SetProgress(progress.SleepTimeAngle);
				progressBarSleep.SetCircleAnimation(progress.SleepTimeAngle, true);
				progressBarCalories.SetProgress(progress.CaloriesAngle);
				progressBarCalories.SetCircleAnimation(progress.CaloriesAngle, true);
				progressBarHydration.SetProgress(progress.HydrationAngle);
				progressBarHydration.SetCircleAnimation(progress.HydrationAngle, true);
				progressBarActivity.SetProgress(progress.ActivityAngle);
				progressBarActivity.SetCircleAnimation(progress.ActivityAngle, true);
				// The weight circle is a ProgressCircleSmall, and only its progress is set here.
				progressBarWeight.SetProgress(progress.WeightAngle);
				progressBarNutrition.SetProgress(progress.NutritionAngle);
				progressBarNutrition.SetCircleAnimation(progress.NutritionAngle, true);
                progressBarSteps.SetProgress(progress.StepsAngle);
                progressBarSteps.SetCircleAnimation(progress.StepsAngle, true);
			}

			//Setting up the my results(doughnut) chart
			DbGoalValues goalValues = DatabaseHelper.GetGoalValuesForDate (dyOfWeek);
			// Goal settings and the day's daily progress, built against that day's goal values,
			// give the average score stored in MyResultPercent.
			DbGoalSettings goalSettings = DatabaseHelper.GetGoalSettings();
			DbDailyProgress dailyProgress = DatabaseHelper.GetDailyProgress(dyOfWeek, goalValues, null);
            if (progress != null) {
				progress.MyResultPercent = DatabaseHelper.GetAverageScoreFromDailyProgress(dailyProgress, goalSettings);
            }

			if (progressBarMyProgress != null) {
				// The angle is derived from the percentage with FlowerProgress.GetArcPercentage,
				// and that one angle drives the ring, its animation and the white-or-coloured
				// switch at 360.
				progress.MyResultAngle = FlowerProgress.GetArcPercentage (progress.MyResultPercent);
				progressBarMyProgress.SetProgress(progress.MyResultAngle);
				progressBarMyProgress.SetCircleAnimation(progress.MyResultAngle, true);
				SetStateForProgressCircle(UserDefaultsHelper.CircleType.MyResult, progress.MyResultAngle);
			}
			// Texts are rewritten last so they show the score just computed; SetComponentsText
			// skips all of it while the fragment is not added.
			SetComponentsText ();
		}
		/*override able functions*/

		public override View OnCreateView (LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
            // rootView is inflated only once and then reused, because the retained fragment keeps
            // it; the lookups and settings below still run on every call.
            if (rootView == null)
			{
                rootView = inflater.Inflate (Resource.Layout.Flower, container, false);
            }

			// With no progress supplied, today's progress is loaded. If no day was supplied,
			// dyOfWeek is set to today so the score below matches the loaded progress.
			if(progress == null){
				if (dyOfWeek == default(DateTime)) {
					dyOfWeek = DateTime.Now;
				}
				progress = HelperMethods.getProgress (DateTime.Now);
			}

			// Each petal follows the same steps: find the circle, set its main colour, set its
			// progress angle, then set its icon and text colours for that angle.
			progressBarSleep = rootView.FindViewById<ProgressCircle> (Resource.Id.progress_bar_sleep);
			progressBarSleep.SetMainColor(Resources.GetColor(Resource.Color.SleepProgressBarEmptyColor));
			progressBarSleep.SetProgress(progress.SleepTimeAngle);
			SetStateForProgressCircle (UserDefaultsHelper.CircleType.Sleep, progress.SleepTimeAngle);

			progressBarCalories = rootView.FindViewById<ProgressCircle> (Resource.Id.progress_bar_calories_burned);
			progressBarCalories.SetMainColor(Resources.GetColor(Resource.Color.CaloriesBurnedProgressBarEmptyColor));
			progressBarCalories.SetProgress(progress.CaloriesAngle);
			SetStateForProgressCircle (UserDefaultsHelper.CircleType.Calories, progress.CaloriesAngle);

			progressBarHydration = rootView.FindViewById<ProgressCircle> (Resource.Id.progress_bar_hydration);
			progressBarHydration.SetMainColor(Resources.GetColor(Resource.Color.RevViewDivider));
			progressBarHydration.SetProgress(progress.HydrationAngle);
			SetStateForProgressCircle (UserDefaultsHelper.CircleType.Hydration, progress.HydrationAngle);

			progressBarWeight = rootView.FindViewById<ProgressCircleSmall> (Resource.Id.progress_bar_weight);
			progressBarWeight.SetMainColor(Resources.GetColor(Resource.Color.WeightProgressBarEmptyColor));
			progressBarWeight.SetProgress(progress.WeightAngle);
			SetStateForProgressCircle (UserDefaultsHelper.CircleType.Weight, progress.WeightAngle);

			progressBarActivity = rootView.FindViewById<ProgressCircle> (Resource.Id.progress_bar_active);
			progressBarActivity.SetMainColor(Resources.GetColor(Resource.Color.ActiveProgressBarEmptyColor));
			progressBarActivity.SetProgress(progress.ActivityAngle);
			SetStateForProgressCircle (UserDefaultsHelper.CircleType.Activity, progress.ActivityAngle);

            progressBarNutrition = rootView.FindViewById<ProgressCircle>(Resource.Id.progress_bar_nutrition);
            progressBarNutrition.SetMainColor(Resources.GetColor(Resource.Color.NutritionProgressBarEmptyColor));
            progressBarNutrition.SetProgress(progress.NutritionAngle);
            SetStateForProgressCircle(UserDefaultsHelper.CircleType.Nutrition, progress.NutritionAngle);

		    progressBarSteps = rootView.FindViewById<ProgressCircle> (Resource.Id.progress_bar_steps);
            progressBarSteps.SetMainColor(Resources.GetColor(Resource.Color.StepsProgressBarEmptyColor));
		    progressBarSteps.SetProgress(progress.StepsAngle);
            SetStateForProgressCircle(UserDefaultsHelper.CircleType.Steps, progress.StepsAngle);

			//Setting up the my results(doughnut) chart
			DbGoalValues goalValues = DatabaseHelper.GetGoalValuesForDate (dyOfWeek);
			// Same score computation as in resetValues.
			DbGoalSettings goalSettings = DatabaseHelper.GetGoalSettings();
			DbDailyProgress dailyProgress = DatabaseHelper.GetDailyProgress(dyOfWeek, goalValues, null);

			progressBarMyProgress = rootView.FindViewById<ProgressCircle> (Resource.Id.progress_bar_myprogress);
            progressBarMyProgress.SetMainColor(Resources.GetColor(Resource.Color.ActiveProgressBarEmptyColor));
			progress.MyResultPercent = DatabaseHelper.GetAverageScoreFromDailyProgress(dailyProgress, goalSettings);
			progress.MyResultAngle = FlowerProgress.GetArcPercentage (progress.MyResultPercent);
			progressBarMyProgress.SetProgress(progress.MyResultAngle);

			// This picture view is also the centre icon that SetStateForProgressCircle replaces
			// only when the local user has no picture.
			flowerPicture = (ImageView) rootView.FindViewById (Resource.Id.ProfilePic);
			HelperMethods.DisplayImage (userPicture, flowerPicture);

			SetStateForProgressCircle (UserDefaultsHelper.CircleType.MyResult, progress.MyResultAngle);

			// Tap handlers are attached only when NewInstance or resetValues ran before the view
			// was built.
			if (clickable) {
				progressBarSleep.Click += SleepFlowerClick;
				progressBarCalories.Click += CaloriesFlowerClick;
				progressBarHydration.Click += HydrationFlowerClick;
				progressBarWeight.Click += WeightFlowerClick;
				progressBarActivity.Click += ActivityFlowerClick;
                progressBarNutrition.Click += NutritionFlowerClick;
                progressBarSteps.Click += StepsFlowerClick;
			}

			// Finds the text views and help button, then fills the texts; the text fields are
			// assigned only here, so SetComponentsText depends on this having run.
			this.SetupComponents ();
	
			return rootView;
		}

		/*public methods*/
		public void SetupComponents()
		{
			InitializeView ();
		
			SetComponentsText();
		}

		/*private methods*/
		private void InitializeView()
		{
			activeHours = (TextView)rootView.FindViewById(Resource.Id.textViewActiveHours);
			sleepHours = (TextView)rootView.FindViewById(Resource.Id.textViewSleepHours);
			caloriesNumber = (TextView)rootView.FindViewById(Resource.Id.textViewCaloriesNumber);
			stepsNumber = (TextView)rootView.FindViewById(Resource.Id.textViewStepsNumber);
			hydrationNumber = (TextView)rootView.FindViewById(Resource.Id.textViewHydrationNumber);
			weightNumber = (TextView)rootView.FindViewById(Resource.Id.textViewWeightNumber);
			myResultsNumber = (TextView)rootView.FindViewById(Resource.Id.textViewMyResultsNumber);
            nutritionNumber = (TextView)rootView.FindViewById(Resource.Id.textViewNutritionNumber);
            helpButton = rootView.FindViewById<ImageView>(Resource.Id.tooltip_button);
            // Subscribed each time the views are initialized. Any earlier subscription is removed
            // first, so a reused rootView keeps a single handler.
            helpButton.Click -= OnHelpButtonClick;
            helpButton.Click += OnHelpButtonClick;

			// These two labels show the measurement unit and are also looked up separately inside
			// SetStateForProgressCircle for colouring.
			weightLabel = rootView.FindViewById<TextView>(Resource.Id.weight_label);
			hydrationLabel = rootView.FindViewById<TextView>(Resource.Id.hydration_label);
		}

		private void OnHelpButtonClick(object sender, EventArgs e)
		{
			// Opens the help overlay screen; this tap does not check or set clickProcessing.
			var overlayIntent = new Intent(Activity, typeof(OverlayMainScreenActivity));
			StartActivity(overlayIntent);
		}

		private void SetComponentsText()
		{
			// Copies the preformatted strings from progress into the text views; the whole update
			// is skipped while the fragment is not added.
			if (IsAdded)
			{
				activeHours.Text = progress.ActivityValue;
				sleepHours.Text = progress.SleepTimeValue;
				caloriesNumber.Text = progress.CaloriesBurnedValue;
				stepsNumber.Text = progress.StepsValue;
                try{
                    hydrationNumber.Text = ((int)System.Math.Round(Convert.ToDouble(progress.HydrationValue))).ToString();
                }catch{}
				weightNumber.Text = progress.WeightValue;
				// Score and nutrition both get a "%" suffix; the nutrition value is appended as it
				// stands.
				myResultsNumber.Text = progress.MyResultPercent.ToString () + "%";
                nutritionNumber.Text = progress.NutritionValue + "%";
				// Any unit setting other than exactly "Imperial" shows the metric labels.
				weightLabel.Text = UserDefaultsHelper.GetMeasurementUnit () == "Imperial" ? "lbs" : "kg";
				hydrationLabel.Text = UserDefaultsHelper.GetMeasurementUnit () == "Imperial" ? "oz" : "ml";
            }
		}
        
        /// <summary>
        /// Each chart tap passes the fragment's day as DateTime.ToString() text in the current
        /// culture's format, plus a chartName naming the chart to show. This tap does not check or
        /// set clickProcessing.
        /// </summary>
        private void ActivityFlowerClick(object sender, EventArgs e)
		{
			var intent = new Intent(Activity, typeof(ChartActivity));
			intent.PutExtra ("dayOfWeek", dyOfWeek.ToString());
			intent.PutExtra ("chartName", "Activity");
			StartActivity (intent);
			GoogleAnalyticsHelper.SendUXClickEvent (Activity, "ActivityFlowerClick");
		}

        /// <summary>
        /// Nutrition opens its own screen and passes no day.
        /// </summary>
        private void NutritionFlowerClick(object sender, EventArgs e)
        {
            if (clickProcessing == true)
            {
                return;
            }
            clickProcessing = true;

            var intent = new Intent(Activity, typeof(NutritionActivity));
            StartActivity(intent);
            GoogleAnalyticsHelper.SendUXClickEvent(Activity, "NutritionFlowerClick");
        }

		private void CaloriesFlowerClick(object sender, EventArgs e)
		{
			// Ignores the tap while an earlier tap has started a screen and the fragment has not
			// resumed since.
			if (clickProcessing == true) {
				return;
			}
			clickProcessing = true;

			var intent = new Intent(Activity, typeof(ChartActivity));
			intent.PutExtra ("dayOfWeek", dyOfWeek.ToString());
			intent.PutExtra ("chartName", "Calories");
			StartActivity (intent);
			// The analytics event is sent after the screen is started, tagged with the handler's
			// name.
			GoogleAnalyticsHelper.SendUXClickEvent (Activity, "CaloriesFlowerClick");
		}

		public void HydrationFlowerClick(object sender, EventArgs e)
		{
            if (clickProcessing == true) {
                return;
            }
            clickProcessing = true;

			var intent = new Intent(Activity, typeof(ChartActivity));
			intent.PutExtra ("dayOfWeek", dyOfWeek.ToString());
			intent.PutExtra ("chartName", "Hydration");
			StartActivity (intent);
			GoogleAnalyticsHelper.SendUXClickEvent (Activity, "HydrationFlowerClick");
		}

		private void SleepFlowerClick(object sender, EventArgs e)
		{
            if (clickProcessing == true) {
                return;
            }
            clickProcessing = true;

			var intent = new Intent(Activity, typeof(ChartActivity));
			intent.PutExtra ("dayOfWeek", dyOfWeek.ToString());
			intent.PutExtra ("chartName", "Sleep");
			StartActivity (intent);
			GoogleAnalyticsHelper.SendUXClickEvent (Activity, "SleepFlowerClick");
		}

		private void StepsFlowerClick(object sender, EventArgs e)
		{
            if (clickProcessing == true) {
                return;
            }
            clickProcessing = true;

			var intent = new Intent(Activity, typeof(ChartActivity));
			intent.PutExtra ("dayOfWeek", dyOfWeek.ToString());
			intent.PutExtra ("chartName", "Steps");
			StartActivity (intent);
			GoogleAnalyticsHelper.SendUXClickEvent (Activity, "StepsFlowerClick");
		}

		public void WeightFlowerClick(object sender, EventArgs e)
		{
			if (clickProcessing == true) {
				return;
			}
			clickProcessing = true;

			var intent = new Intent(Activity, typeof(ChartActivity));
			intent.PutExtra ("dayOfWeek", dyOfWeek.ToString());
			intent.PutExtra ("chartName", "Weight");
			StartActivity (intent);
			GoogleAnalyticsHelper.SendUXClickEvent (Activity, "WeightFlowerClick");
		}

		/// <summary>
		/// Switches one petal's icon and label colours between the completed style (value 360 or
		/// more: white icon and white text) and the in-progress style (coloured icon and colours).
		/// Every popup layout is looked up and brought to the front on every call, whatever the
		/// type, so all these views must exist in rootView before any call. Example: Hydration with
		/// 400 takes the white branch; with 359 it gets the blue icon.
		/// </summary>
		public void SetStateForProgressCircle (UserDefaultsHelper.CircleType type, int value)
		{
			var caloriesBurnedIcon = (ImageView)rootView.FindViewById (Resource.Id.calories_burned_icon);
			var caloriesBurnLabel = (TextView)rootView.FindViewById (Resource.Id.calories_burned_label);
			var caloriesBurnedDataLabel = (TextView)rootView.FindViewById (Resource.Id.textViewCaloriesNumber);
			var caloriesPopup = (RelativeLayout) rootView.FindViewById (Resource.Id.calories_burned_popup_layout);
			caloriesPopup.BringToFront ();

			var hydrationIcon = (ImageView)rootView.FindViewById (Resource.Id.hydration_icon);
			var hydrationLabel = (TextView)rootView.FindViewById (Resource.Id.hydration_label);
			var hydrationDataLabel = (TextView)rootView.FindViewById (Resource.Id.textViewHydrationNumber);
			var hydrationPopup = (RelativeLayout) rootView.FindViewById (Resource.Id.hydration_popup_layout);
			hydrationPopup.BringToFront ();

			var sleepIcon = (ImageView)rootView.FindViewById (Resource.Id.sleep_icon);
			var sleepLabel = (TextView)rootView.FindViewById (Resource.Id.sleep_label);
			var sleepDataLabel = (TextView)rootView.FindViewById (Resource.Id.textViewSleepHours);
			var sleepPopup = (RelativeLayout) rootView.FindViewById (Resource.Id.sleep_popup_layout);
			sleepPopup.BringToFront ();

			var stepsIcon = (ImageView)rootView.FindViewById (Resource.Id.steps_icon);
			var stepsLabel = (TextView)rootView.FindViewById (Resource.Id.steps_label);
			var stepsDataLabel = (TextView)rootView.FindViewById (Resource.Id.textViewStepsNumber);
            var stepsPopup = (RelativeLayout)rootView.FindViewById(Resource.Id.steps_popup_layout);
			stepsPopup.BringToFront ();

			var weightIcon = (ImageView)rootView.FindViewById (Resource.Id.weight_icon);
			var weightLabel = (TextView)rootView.FindViewById (Resource.Id.weight_label);
			var weightDataLabel = (TextView)rootView.FindViewById (Resource.Id.textViewWeightNumber);
			var weightPopup = (RelativeLayout) rootView.FindViewById (Resource.Id.weight_popup_layout);
			weightPopup.BringToFront ();

			var activityIcon = (ImageView)rootView.FindViewById (Resource.Id.active_icon);
			var activityLabel = (TextView)rootView.FindViewById (Resource.Id.active_label);
			var activityDataLabel = (TextView)rootView.FindViewById (Resource.Id.textViewActiveHours);
			var activityPopup = (RelativeLayout) rootView.FindViewById (Resource.Id.active_popup_layout);
			activityPopup.BringToFront ();

			var nutritionIcon = (ImageView)rootView.FindViewById (Resource.Id.nutrition_icon);
			var nutritionLabel = (TextView)rootView.FindViewById (Resource.Id.nutrition_label);
			var nutritionDataLabel = (TextView)rootView.FindViewById (Resource.Id.textViewNutritionNumber);
			var nutritionPopup = (RelativeLayout) rootView.FindViewById (Resource.Id.nutrition_popup_layout);
			nutritionPopup.BringToFront ();

			var flowerIcon = (ImageView)rootView.FindViewById (Resource.Id.ProfilePic);
			var flowerLabel = (TextView)rootView.FindViewById (Resource.Id.MyProgressViewLabel);
			var flowerDataLabel = (TextView)rootView.FindViewById (Resource.Id.textViewMyResultsNumber);
			var flowerPopup = (RelativeLayout) rootView.FindViewById (Resource.Id.my_result_popup_layout);
			flowerPopup.BringToFront ();

			if (value >= 360)
			{
				switch (type)
				{
					case UserDefaultsHelper.CircleType.Calories:
						caloriesBurnedIcon.SetImageResource (Resource.Drawable.CaloriesBurnedFlowerIconWhite);
						caloriesBurnLabel.SetTextColor (Resources.GetColor (Android.Resource.Color.White));
						caloriesBurnedDataLabel.SetTextColor (Resources.GetColor (Android.Resource.Color.White));
						break;

					case UserDefaultsHelper.CircleType.Hydration:
						hydrationIcon.SetImageResource (Resource.Drawable.HydrationFlowerIconWhite);
						hydrationLabel.SetTextColor (Resources.GetColor (Android.Resource.Color.White));
						hydrationDataLabel.SetTextColor (Resources.GetColor (Android.Resource.Color.White));
						break;

					case UserDefaultsHelper.CircleType.Sleep:
						sleepIcon.SetImageResource (Resource.Drawable.SleepFlowerIconWhite);
						sleepLabel.SetTextColor (Resources.GetColor (Android.Resource.Color.White));
						sleepDataLabel.SetTextColor (Resources.GetColor (Android.Resource.Color.White));
						break;

					case UserDefaultsHelper.CircleType.Steps:
						stepsIcon.SetImageResource (Resource.Drawable.StepsFlowerIconWhite);
						stepsLabel.SetTextColor (Resources.GetColor (Android.Resource.Color.White));
						stepsDataLabel.SetTextColor (Resources.GetColor (Android.Resource.Color.White));
						break;

					case UserDefaultsHelper.CircleType.Weight:
						weightIcon.SetImageResource (Resource.Drawable.WeightFlowerIconWhite);
						weightLabel.SetTextColor (Resources.GetColor (Android.Resource.Color.White));
						weightDataLabel.SetTextColor (Resources.GetColor (Android.Resource.Color.White));
						break;

					case UserDefaultsHelper.CircleType.Activity:
						activityIcon.SetImageResource (Resource.Drawable.ActiveFlowerIconWhite);
						activityLabel.SetTextColor (Resources.GetColor (Android.Resource.Color.White));
						activityDataLabel.SetTextColor (Resources.GetColor (Android.Resource.Color.White));
						break;
                    case UserDefaultsHelper.CircleType.Nutrition:
                        nutritionIcon.SetImageResource(Resource.Drawable.NutritionFlowerIconWhite);
                        nutritionLabel.SetTextColor(Resources.GetColor(Android.Resource.Color.White));
                        nutritionDataLabel.SetTextColor(Resources.GetColor(Android.Resource.Color.White));
                        break;

					// The default branch covers MyResult and any other type by restyling the
					// centre; its icon is swapped only when GlobalBundle.localUser.UserPic is
					// null, so a picture shown by DisplayImage stays in place.
					default:
						if (GlobalBundle.localUser.UserPic == null) {
							flowerIcon.SetImageResource (Resource.Drawable.AverageFlowerIconWhite);
						}
						flowerLabel.SetTextColor (Resources.GetColor (Android.Resource.Color.White));
						flowerDataLabel.SetTextColor (Resources.GetColor (Android.Resource.Color.White));
						break;
				}
			}
			else
			{
				switch (type)
				{
					case UserDefaultsHelper.CircleType.Calories:
						caloriesBurnedIcon.SetImageResource (Resource.Drawable.CaloriesBurnedFlowerIconOrange);
						// Below the threshold, labels share RevViewLabelFontColor and the numbers
						// take the petal's ring colour.
						caloriesBurnLabel.SetTextColor (Resources.GetColor (Resource.Color.RevViewLabelFontColor));
						caloriesBurnedDataLabel.SetTextColor (Resources.GetColor (Resource.Color.CaloriesBurnedProgressBarEmptyColor));
						break;

					case UserDefaultsHelper.CircleType.Hydration:
						hydrationIcon.SetImageResource (Resource.Drawable.HydrationFlowerIconBlue);
						hydrationLabel.SetTextColor (Resources.GetColor (Resource.Color.RevViewLabelFontColor));
						hydrationDataLabel.SetTextColor (Resources.GetColor (Resource.Color.RevViewDivider));
						break;

					case UserDefaultsHelper.CircleType.Sleep:
						sleepIcon.SetImageResource (Resource.Drawable.SleepFlowerIconPurple);
						sleepLabel.SetTextColor (Resources.GetColor (Resource.Color.RevViewLabelFontColor));
						sleepDataLabel.SetTextColor (Resources.GetColor (Resource.Color.SleepProgressBarEmptyColor));
						break;

					case UserDefaultsHelper.CircleType.Steps:
						stepsIcon.SetImageResource (Resource.Drawable.StepsFlowerIconPinks);
						stepsLabel.SetTextColor (Resources.GetColor (Resource.Color.RevViewLabelFontColor));
						stepsDataLabel.SetTextColor (Resources.GetColor (Resource.Color.StepsProgressBarEmptyColor));
						break;

					case UserDefaultsHelper.CircleType.Weight:
						weightIcon.SetImageResource (Resource.Drawable.WeightFlowerIconCyan);
						weightLabel.SetTextColor (Resources.GetColor (Resource.Color.RevViewLabelFontColor));
						weightDataLabel.SetTextColor (Resources.GetColor (Resource.Color.WeightProgressBarEmptyColor));
						break;

					case UserDefaultsHelper.CircleType.Activity:
						activityIcon.SetImageResource (Resource.Drawable.ActiveFlowerIconRed);
						activityLabel.SetTextColor (Resources.GetColor (Resource.Color.RevViewLabelFontColor));
						activityDataLabel.SetTextColor (Resources.GetColor (Resource.Color.ActiveProgressBarEmptyColor));
						break;
                    case UserDefaultsHelper.CircleType.Nutrition:
                        nutritionIcon.SetImageResource(Resource.Drawable.NutritionFlowerIconGreen);
                        nutritionLabel.SetTextColor(Resources.GetColor(Resource.Color.RevViewLabelFontColor));
                        nutritionDataLabel.SetTextColor(Resources.GetColor(Resource.Color.NutritionProgressBarEmptyColor));
                        break;

					// In-progress centre style: same picture rule as above, with the score number
					// in the activity ring colour.
					default:
						if (GlobalBundle.localUser.UserPic == null) {
							flowerIcon.SetImageResource (Resource.Drawable.AverageFlowerIconPink);
						}
						flowerLabel.SetTextColor (Resources.GetColor (Resource.Color.RevViewLabelFontColor));
						flowerDataLabel.SetTextColor (Resources.GetColor (Resource.Color.ActiveProgressBarEmptyColor));
						break;
				}
			}
		}
	}
}
