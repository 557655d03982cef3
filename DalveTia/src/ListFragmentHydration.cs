/*
 * Shows one day's hydration total and percentage, and lets the user add water through a horizontal
 * scroll view. OnCreateView binds the views, loads goals and wires the scroll view back to this
 * fragment. OnResume and resetValues then fill labels and scroll position.
 * SetCurrentHydrationValue saves an added amount on a background task, then re-reads the daily
 * progress, updates the labels on the UI thread and redraws the flower in the owning
 * DatePickerFragment.
 */
using System;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using System.Threading.Tasks;
using GalriVel;
using System.Globalization;

namespace DalveTia
{
	public class ListFragmentHydration : Fragment
	{
		DateTime dyOfWeek;
		/// <summary>
		/// Hydration value of the shown day, rounded to a whole number. SetValues sets it and
		/// SetCurrentHydrationValue adds to it.
		/// </summary>
		bool toClick = true;
		
		public FlowerProgress progress;
		DatePickerFragment fragment;
		
		TextView hydrationListNumber, hydrationListPercentage, dummyTextView;
		MyHorizontalScrollView myScrollView;
		View root;
		int first = 0;
		
		float initialX;
		float oldX = 0;
		int valueToAdd = 1;
		int currentValue;
		bool isLeftToRight = true;
		string measureUnit;
		/// <summary>
		/// Incremented on each add and used as a seconds offset, so successive entries get
		/// different timestamps.
		/// </summary>
		int count = 0;
		/// <summary>
		/// Captured in OnAttach so the background task can post its UI update back through the
		/// activity.
		/// </summary>
		Activity mActivity;
		
		DbGoalValues goals;
		DbDailyProgress dailyProgress;
		DbGoalSettings goalSettings;
		
		/// <summary>
		/// Start and end times of the previous add. Both begin as DateTime.MinValue, so the first
		/// add always takes the insert path.
		/// </summary>
		DateTime startTemp;
		DateTime endTemp;
		
		public static ListFragmentHydration NewInstance(DateTime day, FlowerProgress prog, DatePickerFragment frag)
		{ 
			var fragment = new ListFragmentHydration {
				dyOfWeek = day,
				progress = prog,
				fragment = frag	
			};
			
			return fragment;
		}
		
		public void resetValues(DateTime day, FlowerProgress prog, DatePickerFragment frag)
		{
			// Does nothing before the fragment has a progress and is attached, because SetValues
			// needs the views and myScrollView bound in OnCreateView.
			if(IsAdded && progress != null)
			{
				dyOfWeek = day;
				progress = prog;
				fragment = frag;
				SetValues();
				SetScrollView();
				myScrollView.SetVariables();
			}
		}
		
		public void SetFlowerProgress(FlowerProgress progress)
		{
			this.progress = progress;	
		}
		
		public override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			
			this.RetainInstance = true;
		}
		
		public override void OnResume()
		{
            base.OnResume();
            // Drops cached culture data so that formatting picks up any change to the device
            // locale before the values are redrawn.
            System.Globalization.CultureInfo.CurrentCulture.ClearCachedData();
			SetValues();
			SetScrollView();
			myScrollView.SetVariables();
		}
		
		public override void OnAttach (Activity activity)
		{
			base.OnAttach (activity);
			mActivity = activity;
		}
		
		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			var view = inflater.Inflate(Resource.Layout.list_fragment_hyd, container, false);
			
			// An unset DateTime is 0001-01-01, so year 1 means no day was supplied and today is
			// used.
			if (dyOfWeek.Year == 1) {
				dyOfWeek = DateTime.Now;
			}
			
			hydrationListNumber = view.FindViewById<TextView>(Resource.Id.hydration_list_number);
			hydrationListPercentage = view.FindViewById<TextView>(Resource.Id.hydration_list_percentage);
			
			dummyTextView = view.FindViewById<TextView>(Resource.Id.dummyTextView);
			
			myScrollView = view.FindViewById<MyHorizontalScrollView>(Resource.Id.textScrollView);
			myScrollView.TextViewToChange = dummyTextView;
			myScrollView.RootFragment = this;
			myScrollView.IsHydration = true;
			// The scroll view is told whether the shown day is today. SetValues refreshes this
			// whenever the day changes.
			myScrollView.IsToday = DateTime.Now.Date == dyOfWeek.Date;
			
			goals = DatabaseHelper.GetGoalValuesForDate(dyOfWeek);
			goalSettings = DatabaseHelper.GetGoalSettings();
			
			view.Click += ListFragmentClick;
			
			root = view;
			
			SetDimensions();
			
			return view;
		}
		
		public void ListFragmentClick(object sender, EventArgs e)
		{
			var chartIntent = new Intent(Activity, typeof(ChartActivity));
			chartIntent.PutExtra("dayOfWeek", dyOfWeek.ToString());
			chartIntent.PutExtra("chartName", "Hydration");
			
			StartActivity(chartIntent);
			GoogleAnalyticsHelper.SendUXClickEvent(this.Activity, "ListFragmentHydrationClick");
		}
		
		private void SetValues()
		{
			// Any unit setting other than "Imperial" is shown as millilitres.
			measureUnit = UserDefaultsHelper.GetMeasurementUnit() == "Imperial" ? " oz" : " ml";
			
			if (progress == null)
			{
				dyOfWeek = DateTime.Now;
				progress = HelperMethods.getProgress(dyOfWeek);	
			}
			hydrationListNumber.Text =  progress.HydrationValue + measureUnit;
			hydrationListPercentage.Text = progress.HydrationPercent.ToString() + "%";
			
			double absValue = 0;
			// If the text does not parse, absValue stays 0. Example: "1250.6" parses to 1250.6 and
			// rounds to 1251.
			double.TryParse(this.progress.HydrationValue, out absValue);
			this.currentValue = (int) Math.Round(absValue);
			
			// The percent bar is shown only for today.
			if (DateTime.Now.Date == dyOfWeek.Date) {
				root.FindViewById<ImageView>(Resource.Id.hydrationPercentBar).Visibility = ViewStates.Visible; 		
			} else {
				root.FindViewById<ImageView>(Resource.Id.hydrationPercentBar).Visibility = ViewStates.Gone; 
			}
			
			myScrollView.IsToday = DateTime.Now.Date == dyOfWeek.Date;
		}
		
		public void SetCurrentHydrationValue(int hydrationValue)
		{
			int newValue = hydrationValue;
			currentValue += newValue;
			count++;
			// start and end come from two separate reads of the clock, each shifted by count
			// seconds. Example: the third add gets now + 3 s for both.
			var start = DateTime.Now.AddSeconds(count);
            var end = DateTime.Now.AddSeconds(count);
			
			var userId = 0;
			var device = GlobalBundle.localUser.Devices.LastOrDefault(i => i.DeviceTypeId == (int)DBEnums.DeviceType.Band);
			
			// Storage is metric: in Imperial mode the added ounces are converted and rounded, and
			// otherwise the value is rounded as it is.
			var addedValueMetric = UserDefaultsHelper.GetMeasurementUnit() == "Imperial" ? Math.Round((double)MeasurementsHelper.GetMetricHydrationNumber(newValue)) : Math.Round((double)newValue);
			
			// The update path is taken only when both timestamps equal the previous add's exactly;
			// otherwise a new hydration record is inserted.
			if ((start - startTemp).TotalSeconds == 0 && (end - endTemp).TotalSeconds == 0)
			{
				Task.Factory.StartNew(() => {
						MeasurementsHelper.UpdateHydration((int)addedValueMetric, start, end, userId, device?.DeviceCode);
						var dayGoals = DatabaseHelper.GetGoalValuesForDate(dyOfWeek);
						dailyProgress = DatabaseHelper.GetDailyProgress(dyOfWeek, dayGoals, null);
						mActivity.RunOnUiThread(() => 
							{
								hydrationListPercentage.Text = MeasurementsHelper.GetPercentString(dailyProgress.HydrationPercent);
								progress.HydrationPercent = dailyProgress.HydrationPercent;
								// The stored value is metric; in Imperial mode it is converted
								// back to rounded ounces for the progress text and the label.
								progress.HydrationValue = UserDefaultsHelper.GetMeasurementUnit() == "Imperial" ? MeasurementsHelper.GetImperialHydrationRound((float)dailyProgress.HydrationValue).ToString() : dailyProgress.HydrationValue.ToString();
								hydrationListNumber.Text = (UserDefaultsHelper.GetMeasurementUnit() == "Imperial" ? MeasurementsHelper.GetImperialHydrationRound((float)dailyProgress.HydrationValue).ToString() : dailyProgress.HydrationValue.ToString()) + measureUnit;
								bool goalOn = goalSettings.IsHydrationGoalOn;
								// When the hydration goal is off, the percentage text is replaced
								// by "Not set".
								if (!goalOn)
								{
									hydrationListPercentage.Text = "Not set";
								}
								// Asks the owning DatePickerFragment to redraw its flower with the
								// new totals.
								fragment.RenderJustFlower(DateTime.Now);
							});
					});
			} else {
				Task.Factory.StartNew(() => {
						MeasurementsHelper.InsertHydration((int)addedValueMetric, start, end, userId, device?.DeviceCode);
						var dayGoals = DatabaseHelper.GetGoalValuesForDate(dyOfWeek);
						dailyProgress = DatabaseHelper.GetDailyProgress(dyOfWeek, dayGoals, null);
						mActivity.RunOnUiThread(() => 
							{
								hydrationListPercentage.Text = MeasurementsHelper.GetPercentString(dailyProgress.HydrationPercent);
								progress.HydrationPercent = dailyProgress.HydrationPercent;
								progress.HydrationValue = UserDefaultsHelper.GetMeasurementUnit() == "Imperial" ? MeasurementsHelper.GetImperialHydrationRound((float)dailyProgress.HydrationValue).ToString() : dailyProgress.HydrationValue.ToString();
								hydrationListNumber.Text = (UserDefaultsHelper.GetMeasurementUnit() == "Imperial" ? MeasurementsHelper.GetImperialHydrationRound((float)dailyProgress.HydrationValue).ToString() : dailyProgress.HydrationValue.ToString()) + measureUnit;
								bool goalOn = goalSettings.IsHydrationGoalOn;
								if (!goalOn)
								{
									hydrationListPercentage.Text = "Not set";
								}
								fragment.RenderJustFlower(DateTime.Now);
							});
					});
			}
			// Kept so that the next add can be compared with this one.
			startTemp = start;
			endTemp = end;
		}
		
		public void SetScrollView()
		{
			// Post defers the scroll until the view has been laid out, so the full scroll to the
			// right is measured against real widths.
			this.myScrollView.Post(() => 
			{
				this.myScrollView.FullScroll(Android.Views.FocusSearchDirection.Right); 
			});
			
		}
		
		private void SetDimensions()
		{
			var metrics = this.Resources.DisplayMetrics;
			var rel = root.FindViewById<RelativeLayout>(Resource.Id.relScrollView);
			// Makes the container as wide as the screen in pixels.
			rel.LayoutParameters.Width = metrics.WidthPixels;
		}
		
	}
}
