/*
 * Shows one day's weight and lets the user enter a new one through a horizontal scroll view.
 * OnCreateView binds the views and wires the scroll view back to this fragment. OnResume and
 * resetValues set the scroll position and fill the label. SetNewWeightValue saves the entry on a
 * background task, then on the UI thread updates the progress, the in-memory user's metric and
 * imperial weights and the stored user, and redraws the owning DatePickerFragment's flower.
 */
using System;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using System.Threading.Tasks;
using GalriVel;
using System.Globalization;

namespace DalveTia
{
	public class ListFragmentWght : Fragment
	{
		DateTime dyOfWeek;
		
		public FlowerProgress progress;
		DatePickerFragment fragment;
		
		TextView wghtListNumber, wghtListPercentage, dummyTextView;
		MyHorizontalScrollView myScrollView;
		View root;
		
		/// <summary>
		/// Latest entered weight in kilograms, converted from pounds when needed.
		/// </summary>
		double newValueInMetric;
		string measurementUnit;
		Activity mActivity;
		
		DbGoalValues goals;
		DbDailyProgress dailyProgress;
		DbGoalSettings goalSettings;
		
		/// <summary>
		/// Parsed weight from progress, shown with one decimal place.
		/// </summary>
		float WeightValue;
		
		/// <summary>
		/// Start and end times of the previous save. Both begin as DateTime.MinValue, so the first
		/// save inserts a record.
		/// </summary>
		DateTime startTemp;
		DateTime endTemp;

		public override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			
			this.RetainInstance = true;
		}

		public static ListFragmentWght NewInstance(DateTime day, FlowerProgress prog, DatePickerFragment frag)
		{
			var fragment = new ListFragmentWght
			{
				dyOfWeek = day,
				progress = prog,
				fragment = frag
				
			};

			return fragment;
		}
		
		public void resetValues(DateTime day, FlowerProgress prog, DatePickerFragment frag)
		{
			// Needs the views from OnCreateView, so it does nothing while the fragment is
			// detached.
			if(IsAdded)
			{
				dyOfWeek = day;
				progress = prog;
				fragment = frag;
				SetScrollView();
				myScrollView.SetVariables();
				SetValues();
			}
		}

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			var view = inflater.Inflate(Resource.Layout.list_fragment_wght, container, false);
			
			// Year 1 is an unset DateTime, so today is used instead.
			if (dyOfWeek.Year == 1) {
				dyOfWeek = DateTime.Now;
			}
			
			wghtListNumber = view.FindViewById<TextView>(Resource.Id.wght_list_number);
			wghtListPercentage = view.FindViewById<TextView>(Resource.Id.wght_list_percentage);
			dummyTextView = view.FindViewById<TextView>(Resource.Id.dummyTextViewWeight);
			
			myScrollView = view.FindViewById<MyHorizontalScrollView>(Resource.Id.textScrollViewWeight);
			myScrollView.TextViewToChange = dummyTextView;
			myScrollView.RootFragment = this;
			myScrollView.IsWeight = true;
			myScrollView.IsToday = DateTime.Now.Date == dyOfWeek.Date;
			
			goals = DatabaseHelper.GetGoalValuesForDate(dyOfWeek);
			goalSettings = DatabaseHelper.GetGoalSettings();
			
			view.Click += ListFragmentClick;
			
			root = view;
			
			SetDimensions();
			
			return view;
		}
		
		public override void OnAttach (Activity activity)
		{
			base.OnAttach (activity);
			mActivity = activity;
		}
		
		public override void OnResume()
		{
            base.OnResume();
            // Drops cached culture data so that number formatting follows the current device
            // locale.
            System.Globalization.CultureInfo.CurrentCulture.ClearCachedData();
			SetScrollView();
			myScrollView.SetVariables();
			SetValues();
		}
		
		public void ListFragmentClick(object sender, EventArgs e)
		{
			var chartIntent = new Intent(Activity, typeof(ChartActivity));
			chartIntent.PutExtra("dayOfWeek", dyOfWeek.ToString());
			chartIntent.PutExtra("chartName", "Weight");
			
			StartActivity(chartIntent);
			GoogleAnalyticsHelper.SendUXClickEvent(this.Activity, "ListFragmentWeightClick");
		}
		
		private void SetValues()
		{
			if(progress == null)
			{
				dyOfWeek = DateTime.Now;
				progress = HelperMethods.getProgress(dyOfWeek);
			}
			
			// float.Parse throws if the progress weight text is not a number.
			this.WeightValue = float.Parse(progress.WeightValue);
			measurementUnit = UserDefaultsHelper.GetMeasurementUnit() == "Imperial" ? " lbs" : " kg";
			
			// Example: 72.46 becomes "72.5 kg" in metric mode. The percentage label is left empty
			// for weight.
			wghtListNumber.Text = string.Format("{0:0.0}", WeightValue) + measurementUnit;
			wghtListPercentage.Text = "";
			
			// The percent bar is shown only when the day is today.
			if (DateTime.Now.Date == dyOfWeek.Date) {
				root.FindViewById<ImageView>(Resource.Id.weigthPercentBar).Visibility = ViewStates.Visible; 		
			} else {
				root.FindViewById<ImageView>(Resource.Id.weigthPercentBar).Visibility = ViewStates.Gone;
			}
			
			myScrollView.IsToday = DateTime.Now.Date == dyOfWeek.Date;
		}
		
		public void SetScrollView()
		{
			// Posted so that the scroll runs after layout, when the content width is known.
			this.myScrollView.Post(() => 
			{
				this.myScrollView.FullScroll(Android.Views.FocusSearchDirection.Right); 
			});
			
		}
		
		private void SetDimensions()
		{
			var metrics = this.Resources.DisplayMetrics;
			var rel = root.FindViewById<RelativeLayout>(Resource.Id.relScrollViewWeight);
			rel.LayoutParameters.Width = metrics.WidthPixels;
		}
		
		public void SetNewWeightValue(float newWeightValue)
		{
			// Any unit setting other than "Metric" is treated as pounds and converted to
			// kilograms.
			this.newValueInMetric = UserDefaultsHelper.GetMeasurementUnit() == "Metric" ? newWeightValue : MeasurementsHelper.GetMetricWeightNumber(newWeightValue);
			// The local copy is captured by the task, so a later entry that overwrites the field
			// does not change what this save writes.
			var newValueInMetric = this.newValueInMetric;
			// The label shows the value as entered, before the save finishes.
			wghtListNumber.Text = newWeightValue + measurementUnit;
			
			var start = DateTime.Now;
            // The entry spans one second from now.
            var end = DateTime.Now.AddSeconds(1);
			
			var userId = 0;
			var device = GlobalBundle.localUser.Devices.LastOrDefault(i => i.DeviceTypeId == (int)DBEnums.DeviceType.Scale);
			
			// The update path is taken only when both timestamps equal the previous save's
			// exactly; otherwise a new weight record is inserted.
			if ((start - startTemp).TotalSeconds == 0 && (end - endTemp).TotalSeconds == 0)
			{
				Task.Factory.StartNew(() => {
						MeasurementsHelper.UpdateWeight((decimal) newValueInMetric, start, end, userId, device?.DeviceCode);
						var dayGoals = DatabaseHelper.GetGoalValuesForDate(dyOfWeek);
						dailyProgress = DatabaseHelper.GetDailyProgress(dyOfWeek, dayGoals, null);
						mActivity.RunOnUiThread(() => 
							{
								progress.WeightPercent = dailyProgress.WeightPercent;
								WeightValue = newWeightValue;
								
								// The in-memory user gets both the metric weight and an imperial
								// weight derived from it, and is then written to the database.
								GlobalBundle.localUser.WeightMetric = (decimal)newValueInMetric;
								GlobalBundle.localUser.WeightImperial = (decimal)MeasurementsHelper.GetImperialWeightNumber((float)newValueInMetric);
								
								fragment.RenderJustFlower(DateTime.Now);
								progress.WeightValue = newWeightValue.ToString();
								DBUser user = Converter.ToDBContract(GlobalBundle.localUser);
        			
		        				try
		        				{
		        					DatabaseHelper.InsertOrUpdateUser(user);
		        				}
		        				catch
		        				{
		        					// Any failure in the save is replaced by a plain Exception
		        					// thrown on the UI thread.
		        					throw new Exception("Can not save to the database");
		        				}
							});
					});
			} else {
				Task.Factory.StartNew(() => {
						MeasurementsHelper.InsertWeight((decimal) newValueInMetric, start, end, userId, device?.DeviceCode);
						var dayGoals = DatabaseHelper.GetGoalValuesForDate(dyOfWeek);
						dailyProgress = DatabaseHelper.GetDailyProgress(dyOfWeek, dayGoals, null);
						mActivity.RunOnUiThread(() => 
							{
								progress.WeightPercent = dailyProgress.WeightPercent;
								WeightValue = newWeightValue;
								
								GlobalBundle.localUser.WeightMetric = (decimal)newValueInMetric;
								GlobalBundle.localUser.WeightImperial = (decimal)MeasurementsHelper.GetImperialWeightNumber((float)newValueInMetric);
								
								fragment.RenderJustFlower(DateTime.Now);
								progress.WeightValue = newWeightValue.ToString();
								DBUser user = Converter.ToDBContract(GlobalBundle.localUser);
        			
		        				try
		        				{
		        					DatabaseHelper.InsertOrUpdateUser(user);
		        				}
		        				catch
		        				{
		        					throw new Exception("Can not save to the database");
		        				}
							});
					});
			}
			
			// Stored so that the next entry can be compared with this one.
			startTemp = start;
			endTemp = end;
		}
	}
}
