/*
 * Shows the grain amount logged for the selected date, formatted in ounces, with a percentage of a
 * target from the user's age and gender or stored goals. OnCreateView builds the view and marks
 * the scroll view with IsGrain set to true and this fragment as RootFragment. SetValues reloads
 * the total and target on resume or reset, then the scroll view is pushed to its right end.
 * UpdateTextViewOnly only redraws labels, while SetCurrentValue adds the amount, inserts a grain
 * measurement on a background task and refreshes the labels and NutritionActivity on the UI
 * thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using DalveTia.Activities;
using Java.Lang;
using Android.Views.Animations;
using DalveTia.Helpers;
using System.Threading.Tasks;
using GalriVel;
namespace DalveTia
{
		[Android.Runtime.Preserve(AllMembers = true)]
		public class FragmentGrain : Fragment, DalveTia.Fragments.ISliderUpdatable
		{
			DateTime dyOfWeek;
			public FlowerProgress progress;
			DatePickerFragment fragment;
			TextView dummyTextView, _grainValue, grainPercentage;
			MyHorizontalScrollView myScrollView;
			View root;
			float initialX;
			double currentValue;
			string measureUnit;
			Activity mActivity;
			private int age;
			private bool isMale;
			private float targetGrain;

			public static FragmentGrain NewInstance(DateTime day, FlowerProgress prog, DatePickerFragment frag)
			{
				FragmentGrain rFrag = new FragmentGrain();

				rFrag.dyOfWeek = day;
				rFrag.progress = prog;
				rFrag.fragment = frag;

				return rFrag;
			}

			/// <summary>
			/// Does nothing unless the fragment is added and a progress was already held, because
			/// SetValues touches views from OnCreateView.
			/// </summary>
			public void ResetValues(DateTime day, FlowerProgress prog, DatePickerFragment frag)
			{
				if (!IsAdded || progress == null)
					return;
				
				dyOfWeek = day;
				this.progress = prog;
				this.fragment = frag;
				SetValues();
				SetScrollView();
				myScrollView.SetVariables();
			}

			public void SetFlowerProgress(FlowerProgress progress)
			{
				this.progress = progress;
			}

			public override void OnCreate(Bundle savedInstanceState)
			{
				base.OnCreate(savedInstanceState);
				// Keeps this instance and its fields across configuration changes.
				RetainInstance = true;
			}

			public override void OnResume()
			{
				base.OnResume();

				// Refreshes cached culture data so the formatting below reflects the current
				// locale.
				System.Globalization.CultureInfo.CurrentCulture.ClearCachedData();

				SetValues();
				SetScrollView();
				myScrollView.SetVariables();
			}

			public override void OnAttach(Activity activity)
			{
				base.OnAttach(activity);
				mActivity = activity;
			}

			public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
			{
				View view = inflater.Inflate(Resource.Layout.SlideView3, container, false);

				// A DateTime never assigned has year 1; fall back to now.
				if (dyOfWeek.Year == 1)
					dyOfWeek = DateTime.Now;

				_grainValue = (TextView)view.FindViewById(Resource.Id.currentValue);
				grainPercentage = (TextView)view.FindViewById(Resource.Id.percentage3);
				dummyTextView = (TextView)view.FindViewById(Resource.Id.textView100);
				myScrollView = (MyHorizontalScrollView)view.FindViewById(Resource.Id.HorizontalScroll);
				myScrollView.TextViewToChange = dummyTextView;
				myScrollView.RootFragment = this;
				myScrollView.IsGrain = true;
				myScrollView.IsToday = DateTime.Now.Date == dyOfWeek.Date;

				root = view;
				SetDimensions();
				return view;
			}

			public void SetValues()
			{
				// Totals the grain entries for selectingDate; entries of 2 and 1.5 give 3.5.
				List<DbMeasurement> currentValues = DatabaseHelper.GetDailyNutritionSubtype(MeasurementsHelper.selectingDate.Date, DBEnums.MeasureSubtype.Grains);
				currentValue = (float)currentValues.Sum(item => item.Value);
				_grainValue.Text = NutritionHelper.GetDisplayValueToOz(currentValue);


				DBUser userTask = DatabaseHelper.GetCurrentUser();

				age = userTask.Age;
				// Gender 1 maps to male; every other value to not male.
				isMale = userTask.Gender == 1 ? true : false;
				var goal = DatabaseHelper.GetGoalsFromMemory(DBEnums.GoalType.NutritionGrain);
				// The stored goal's MondayValue replaces the default only when user nutrition
				// goals exist.
				if (!GlobalBundle.IsNutritionGoalsSet)
				{
					targetGrain = CommonBusiness.GrainsTarget(isMale, age);
				}
				else
				{
					targetGrain = goal.MondayValue;
				}

				// Truncated percentage: 3.5 against 6 is 58.33, shown as 58%.
				grainPercentage.Text = ((int)(currentValue * 100.0 / targetGrain) + "%");
				if (DateTime.Now.Date == dyOfWeek.Date)
					root.FindViewById<ImageView>(Resource.Id.points_circle).Visibility = ViewStates.Visible;
				else
					root.FindViewById<ImageView>(Resource.Id.points_circle).Visibility = ViewStates.Gone;

				// IsToday tracks the selected date, unlike the points circle, which tracks
				// dyOfWeek.
				myScrollView.IsToday = DateTime.Now.Date == MeasurementsHelper.selectingDate.Date;
			}

			public void SetCurrentValue(double grainValue)
			{
                // The total grows immediately; the insert gets the added amount with start and end
                // both the current time.
                currentValue += grainValue;
                var addedValue = grainValue;
                var start = DateTime.Now;
                var end = DateTime.Now;
                int userId = 0;
                Task.Run(() =>
                {
                    MeasurementsHelper.InsertGrain((decimal)addedValue, start, end, userId, null);

                    // After the insert, labels and activity use currentValue as it then stands;
                    // the host must be a NutritionActivity for the casts to succeed.
                    mActivity.RunOnUiThread(() =>
                    {
                        _grainValue.Text = NutritionHelper.GetDisplayValueToOz(currentValue);
                        grainPercentage.Text = ((int)(currentValue * 100.0 / targetGrain) + "%");
                        ((NutritionActivity)mActivity).SetGrainProgressValue((float)currentValue);
						((NutritionActivity)mActivity).SetNutritionProgress(MeasurementsHelper.selectingDate);

						((NutritionActivity)mActivity).SetupDataForBarChart();
                    });

                });
			}

			public void UpdateTextViewOnly(double value)
			{
				// Switches to the UI thread to redraw the labels only; nothing is stored.
				mActivity.RunOnUiThread(() =>
				{
					_grainValue.Text = NutritionHelper.GetDisplayValueToOz(value);
					grainPercentage.Text = ((int)(value * 100.0 / targetGrain) + "%");
				});
			}

			public void SetScrollView()
			{
				// Posting waits for layout so FullScroll can reach the right end.
				myScrollView.Post(new Java.Lang.Runnable(() =>
				{
					myScrollView.FullScroll(FocusSearchDirection.Right);
				}));
			}

			void SetDimensions()
			{
				// Makes the main layout as wide as the screen in pixels; root must already hold
				// the inflated view.
				Android.Util.DisplayMetrics metrics = Resources.DisplayMetrics;
				RelativeLayout mainLayout = root.FindViewById<RelativeLayout>(Resource.Id.RelativeLayout1);
				mainLayout.LayoutParameters.Width = metrics.WidthPixels;
			}

			float oldX = 0; bool toClick = true; int first = 0; int valueToAdd = 1; bool isLeftToRight = true;
		}
}
