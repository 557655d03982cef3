/*
 * Shows six small circular progress indicators and their matching figures on the home layout, all
 * drawn from one FlowerProgress object. NewInstance stores that object and OnCreateView reads it.
 * OnCreateView inflates the layout, colours and fills each ring, and attaches click handlers only
 * if clickable is set. It then calls SetupComponents to fill in the text values. OnResume
 * reapplies the ring colours and angles from the same object, so changes made to it later show up
 * when the fragment resumes. Each click handler opens ChartActivity for one metric and logs an
 * analytics event.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Support.V4.App;

namespace DalveTia
{
	public class FlowerFragment : Android.App.Fragment
	{
		/// <summary>
		/// Must be non-null before OnCreateView runs, because every ring and text value reads it
		/// without a null check.
		/// </summary>
		public FlowerProgress progress;
		View rootView;

		//Home
		TextView activeHours;
		TextView sleepHours;
		TextView caloriesNumber;
		TextView stepsNumber;
		TextView hydrationNumber;
		TextView weightNumber;

		TextView myResultsNumber;

		TextView weightLabel;
		TextView hydrationLabel;
		ProgressCircleSmall progressBarSleep;
		ProgressCircleSmall progressBarCalories;
		ProgressCircleSmall progressBarHydration;
		ProgressCircleSmall progressBarWeight;
		ProgressCircleSmall progressBarActivity;
		ProgressCircleSmall progressBarSteps;


		DateTime dyOfWeek;

		/// <summary>
		/// Read only once, inside OnCreateView. Changing it after the view exists does not attach
		/// or remove the handlers.
		/// </summary>
		bool clickable = false;

		/// <summary>
		/// Sets progress directly on the field rather than through the fragment's arguments bundle.
		/// </summary>
		public static FlowerFragment NewInstance(FlowerProgress inputProgress)
		{
			FlowerFragment fragment = new FlowerFragment ();
			fragment.progress = inputProgress;
			return fragment;
		}

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{

			// attachToRoot is false because the fragment manager adds the returned view to the
			// container itself.
			rootView = inflater.Inflate(Resource.Layout.Home, container, false);

			progressBarSleep = (ProgressCircleSmall)rootView.FindViewById(Resource.Id.customSleep);
			progressBarSleep.SetMainColor(Resources.GetColor (Resource.Color.line_sleep));
			progressBarSleep.SetProgress(progress.SleepTimeAngle);

			progressBarCalories = (ProgressCircleSmall)rootView.FindViewById(Resource.Id.customCalories);
			progressBarCalories.SetMainColor(Resources.GetColor (Resource.Color.line_calories));
			progressBarCalories.SetProgress(progress.CaloriesAngle);

			progressBarHydration = (ProgressCircleSmall)rootView.FindViewById(Resource.Id.customHydration);
			progressBarHydration.SetMainColor(Resources.GetColor (Resource.Color.line_hydration));
			progressBarHydration.SetProgress(progress.HydrationAngle);

			progressBarWeight = (ProgressCircleSmall)rootView.FindViewById(Resource.Id.customWeight);
			progressBarWeight.SetMainColor(Resources.GetColor (Resource.Color.line_weight));
			progressBarWeight.SetProgress(progress.WeightAngle);

			progressBarActivity = (ProgressCircleSmall)rootView.FindViewById(Resource.Id.customActivity);
			progressBarActivity.SetMainColor(Resources.GetColor (Resource.Color.line_activity));
			progressBarActivity.SetProgress(progress.ActivityAngle);

			progressBarSteps = (ProgressCircleSmall)rootView.FindViewById(Resource.Id.customRunning);
			progressBarSteps.SetMainColor(Resources.GetColor (Resource.Color.line_steps));
			progressBarSteps.SetProgress(progress.StepsAngle);

			// Handlers are attached only here. With clickable false the rings draw but clicks open
			// nothing.
			if (clickable) 
			{
				progressBarSleep.Click += SleepFlowerClick;
				progressBarCalories.Click += CaloriesFlowerClick;
				progressBarHydration.Click += HydrationFlowerClick;
				progressBarWeight.Click += WeightFlowerClick;
				progressBarActivity.Click += ActivityFlowerClick;
				progressBarSteps.Click += StepsFlowerClick;
			}

			// Needs rootView to be assigned first, because it looks its views up under that root.
			SetupComponents ();

			return rootView;
		}

		/// <summary>
		/// Android calls OnResume after OnCreateView, so the ring fields are already assigned when
		/// this runs.
		/// </summary>
		public override void OnResume()
		{
			base.OnResume ();
			//Update the progress
			progressBarSleep.SetMainColor(Resources.GetColor (Resource.Color.line_sleep));
			progressBarSleep.SetProgress(progress.SleepTimeAngle);

			progressBarCalories.SetMainColor(Resources.GetColor (Resource.Color.line_calories));
			progressBarCalories.SetProgress(progress.CaloriesAngle);

			progressBarHydration.SetMainColor(Resources.GetColor (Resource.Color.line_hydration));
			progressBarHydration.SetProgress(progress.HydrationAngle);

			progressBarWeight.SetMainColor(Resources.GetColor (Resource.Color.line_weight));
			progressBarWeight.SetProgress(progress.WeightAngle);

			progressBarActivity.SetMainColor(Resources.GetColor (Resource.Color.line_activity));
			progressBarActivity.SetProgress(progress.ActivityAngle);

			progressBarSteps.SetMainColor(Resources.GetColor (Resource.Color.line_steps));
			progressBarSteps.SetProgress(progress.StepsAngle);
		}

		/// <summary>
		/// InitializeView has to run before SetComponentsText, because the text setter writes to
		/// the fields the first one assigns.
		/// </summary>
		public void SetupComponents()
		{
			InitializeView ();
			SetComponentsText ();
		}

		void InitializeView()
		{
			//Home
			activeHours = (TextView)rootView.FindViewById (Resource.Id.homeActiveHoursNumber);
			sleepHours = (TextView)rootView.FindViewById (Resource.Id.homeSleepHoursNumber);
			caloriesNumber = (TextView)rootView.FindViewById (Resource.Id.homeCaloriesNumber);
			stepsNumber = (TextView)rootView.FindViewById (Resource.Id.homeStepsNumber);
			hydrationNumber = (TextView)rootView.FindViewById (Resource.Id.homeHydrationNumber);
			weightNumber = (TextView)rootView.FindViewById (Resource.Id.homeWeightNumber);
			// Uses the generic FindViewById, unlike the casts above; both return the TextView.
			weightLabel = rootView.FindViewById<TextView> (Resource.Id.homeWeightLabel);
			hydrationLabel = rootView.FindViewById<TextView> (Resource.Id.homeHydrationlabel);

		}

		void SetComponentsText()
		{
			activeHours.Text = progress.ActivityValue;
			sleepHours.Text = progress.SleepTimeValue;
			caloriesNumber.Text = progress.CaloriesBurnedValue;
			stepsNumber.Text = progress.StepsValue;
			// The hydration value goes through Convert.ToInt32 before display, so the label shows
			// a whole number, unlike the other values, which are shown as they are.
			hydrationNumber.Text = Convert.ToInt32 (progress.HydrationValue).ToString ();
			weightNumber.Text = progress.WeightValue;
			// Only the exact string "Imperial" gives lbs and oz. Any other result, including null,
			// falls back to kg and ml.
			weightLabel.Text = UserDefaultsHelper.GetMeasurementUnit () == "Imperial" ? "lbs" : "kg";
			hydrationLabel.Text = UserDefaultsHelper.GetMeasurementUnit () == "Imperial" ? "oz" : "ml";
		}


		//Chart flower clicks
		void ActivityFlowerClick (object sender, EventArgs e)
		{
			// Each chart handler follows the same pattern: it builds an intent for ChartActivity
			// with a "dayOfWeek" extra and a "chartName" extra naming the metric. Here "Activity"
			// selects the activity chart.
			Intent chart = new Intent (Activity, typeof (ChartActivity));
			// dyOfWeek is sent as its default ToString text, so the receiver gets a formatted date
			// string, not a DateTime.
			chart.PutExtra ("dayOfWeek", dyOfWeek.ToString ());
			chart.PutExtra ("chartName", "Activity");
			StartActivity (chart);
			// The event is logged after StartActivity, under a label unique to each metric.
			GoogleAnalyticsHelper.SendUXClickEvent (Activity, "ActivityFlowerClick");
		}
		void CaloriesFlowerClick (object sender, EventArgs e)
		{
			Intent chart = new Intent (Activity, typeof (ChartActivity));
			chart.PutExtra ("dayOfWeek", dyOfWeek.ToString ());
			chart.PutExtra ("chartName", "Calories");
			StartActivity (chart);
			GoogleAnalyticsHelper.SendUXClickEvent (Activity, "CaloriesFlowerClick");
		}
		/// <summary>
		/// Unlike the other handlers this one is public, so other code can trigger it directly with
		/// any sender.
		/// </summary>
		public void HydrationFlowerClick (object sender, EventArgs e)
		{
			Intent chart = new Intent (Activity, typeof (ChartActivity));
			chart.PutExtra ("dayOfWeek", dyOfWeek.ToString ());
			chart.PutExtra ("chartName", "Hydration");
			StartActivity (chart);
			GoogleAnalyticsHelper.SendUXClickEvent (Activity, "HydrationFlowerClick");
		}
		void SleepFlowerClick (object sender, EventArgs e)
		{
			Intent chart = new Intent (Activity, typeof (ChartActivity));
			chart.PutExtra ("dayOfWeek", dyOfWeek.ToString ());
			chart.PutExtra ("chartName", "Sleep");
			StartActivity (chart);
			GoogleAnalyticsHelper.SendUXClickEvent (Activity, "SleepFlowerClick");
		}
		void StepsFlowerClick (object sender, EventArgs e)
		{
			Intent chart = new Intent (Activity, typeof (ChartActivity));
			chart.PutExtra ("dayOfWeek", dyOfWeek.ToString ());
			chart.PutExtra ("chartName", "Steps");
			StartActivity (chart);
			GoogleAnalyticsHelper.SendUXClickEvent (Activity, "StepsFlowerClick");
		}
		/// <summary>
		/// Public like HydrationFlowerClick. It sends "Weight" as the chart name.
		/// </summary>
		public void WeightFlowerClick (object sender, EventArgs e)
		{
			Intent chart = new Intent (Activity, typeof (ChartActivity));
			chart.PutExtra ("dayOfWeek", dyOfWeek.ToString ());
			chart.PutExtra ("chartName", "Weight");
			StartActivity (chart);
			GoogleAnalyticsHelper.SendUXClickEvent (Activity, "WeightFlowerClick");
		}
	}
}
