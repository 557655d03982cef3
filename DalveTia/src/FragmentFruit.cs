/*
 * Shows the fruit amount logged for the selected date against a target chosen from the user's age
 * and gender or from stored goals. The view is built in OnCreateView, where this fragment becomes
 * the scroll view's RootFragment; SetValues fills the labels on each resume or reset.
 * UpdateTextViewOnly redraws the labels for a given amount without storing it, whereas
 * SetCurrentValue adds the amount, inserts a fruit measurement on a background task and then
 * updates the labels and the NutritionActivity's progress and bar chart on the UI thread.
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
		public class FragmentFruit : Fragment, DalveTia.Fragments.ISliderUpdatable
		{
			DateTime dyOfWeek;
			public FlowerProgress progress;
			DatePickerFragment fragment;
			TextView _fruitValue, fruitPercentage, dummyTextView;
			MyHorizontalScrollView myScrollView;
			View root;
			float initialX;
			string measureUnit;
			double currentValue;
			Activity mActivity;
			private int age;
			private bool isMale;
			private float targetFruit;

			public static FragmentFruit NewInstance(DateTime day, FlowerProgress prog, DatePickerFragment frag)
			{
				FragmentFruit rFrag = new FragmentFruit();

				rFrag.dyOfWeek = day;
				rFrag.progress = prog;
				rFrag.fragment = frag;

				return rFrag;
			}

			public void resetValues(DateTime day, FlowerProgress prog, DatePickerFragment frag)
			{
				// Returns early when the fragment is not added or no progress was set before,
				// because the calls below need the views from OnCreateView.
				if (!IsAdded || progress == null)
					return;
				
				this.dyOfWeek = day;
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
				// Retaining the instance keeps the day, progress and picker fields alive across
				// configuration changes.
				RetainInstance = true;
			}

			public override void OnResume()
			{
				base.OnResume();

				// Clears cached culture data so the amount and percentage text use the current
				// locale settings.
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
				View view = inflater.Inflate(Resource.Layout.SlideView2, container, false);

				// Year 1 marks a DateTime left at its default.
				if (dyOfWeek.Year == 1)
					dyOfWeek = DateTime.Now;

				_fruitValue = (TextView)view.FindViewById(Resource.Id.currentValue);
				fruitPercentage = (TextView)view.FindViewById(Resource.Id.percentage2);
				dummyTextView = (TextView)view.FindViewById(Resource.Id.textView100);
				myScrollView = (MyHorizontalScrollView)view.FindViewById(Resource.Id.HorizontalScroll);
				myScrollView.TextViewToChange = dummyTextView;
				myScrollView.RootFragment = this;
				myScrollView.IsGrain = false;
				myScrollView.IsToday = DateTime.Now.Date == dyOfWeek.Date;

				root = view;
				SetDimensions();
				return view;
			}

			public void SetValues()
			{
				List<DbMeasurement> currentValues = DatabaseHelper.GetDailyNutritionSubtype(MeasurementsHelper.selectingDate.Date, DBEnums.MeasureSubtype.Fruits);
				// The sum passes through float before being stored as a double.
				currentValue = (float)currentValues.Sum(item => item.Value);

				_fruitValue.Text = NutritionHelper.GetDisplayValueToC(currentValue);

				var userTask = DatabaseHelper.GetCurrentUser();
				age = userTask.Age;
				// A Gender of 1 sets isMale; any other value counts as not male for FruitsTarget.
				isMale = userTask.Gender == 1 ? true : false;
				var goal = DatabaseHelper.GetGoalsFromMemory(DBEnums.GoalType.NutritionFruit);
				// Default target unless user goals are set, in which case MondayValue serves every
				// day.
				if (!GlobalBundle.IsNutritionGoalsSet)
				{
					targetFruit = CommonBusiness.FruitsTarget(isMale, age);
				}
				else {
					targetFruit = goal.MondayValue;
				}

				// Example: 1.5 against a target of 2 gives 75%; fractions are cut off, not
				// rounded.
				fruitPercentage.Text = ((int)(currentValue * 100.0 / targetFruit) + "%");
				if (DateTime.Now.Date == dyOfWeek.Date)
					root.FindViewById<ImageView>(Resource.Id.points_circle).Visibility = ViewStates.Visible;
				else
					root.FindViewById<ImageView>(Resource.Id.points_circle).Visibility = ViewStates.Gone;
				// Compares only the date parts, so any time on the selected day counts as today.
				myScrollView.IsToday = DateTime.Now.Date == MeasurementsHelper.selectingDate.Date;
			}

			public void UpdateTextViewOnly(double value)
			{
				// Runs on the UI thread; neither currentValue nor the database changes.
				mActivity.RunOnUiThread(() =>
				{
					_fruitValue.Text = NutritionHelper.GetDisplayValueToC(value);
					fruitPercentage.Text = ((int)(value * 100.0 / targetFruit) + "%");
				});
			}

			public void SetCurrentValue(double fruitValue)
			{
                // Updates the running total before the insert so later calls add on top of it.
                currentValue += fruitValue;
                var addedValue = fruitValue;
                var start = DateTime.Now;
                var end = DateTime.Now;
                int userId = 0;
                Task.Run(() =>
                {
                    MeasurementsHelper.InsertFruit((decimal)addedValue, start, end, userId, null);

                    // Queued after the insert finishes; the casts assume the host activity is a
                    // NutritionActivity.
                    mActivity.RunOnUiThread(() => {
                    
					_fruitValue.Text = NutritionHelper.GetDisplayValueToC(currentValue);
						fruitPercentage.Text = ((int)(currentValue * 100.0 / targetFruit) + "%");

                    ((NutritionActivity)mActivity).SetFruitProgressValue((float)currentValue);
					((NutritionActivity)mActivity).SetNutritionProgress(MeasurementsHelper.selectingDate);

					((NutritionActivity)mActivity).SetupDataForBarChart();
                });
					
				});
			}

			public void SetScrollView()
			{
				// Deferred with Post so the scroll runs once the view has been measured.
				myScrollView.Post(new Java.Lang.Runnable(() =>
				{
					myScrollView.FullScroll(FocusSearchDirection.Right);
				}));
			}

			void SetDimensions()
			{
				// Sets the main layout width to the full display width in pixels; needs root from
				// OnCreateView.
				Android.Util.DisplayMetrics metrics = Resources.DisplayMetrics;
				RelativeLayout mainLayout = root.FindViewById<RelativeLayout>(Resource.Id.RelativeLayout1);
				mainLayout.LayoutParameters.Width = metrics.WidthPixels;
			}

			float oldX = 0; bool toClick = true; int first = 0; int valueToAdd = 1; bool isLeftToRight = true;
		}
}
