/*
 * Shows the dairy total logged for the selected date as a value and a percentage of a daily
 * target, and lets the slider add more. OnCreateView inflates the layout, caches the labels and
 * scroll view, and registers this fragment as the scroll view's RootFragment. OnResume and
 * resetValues then reload the total and target through SetValues and scroll to the right end.
 * UpdateTextViewOnly only redraws the labels, while SetCurrentValue grows the total, stores a
 * measurement off the UI thread and then refreshes the labels and the host NutritionActivity.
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
		public class FragmentDairy : Fragment, DalveTia.Fragments.ISliderUpdatable
		{
			DateTime dyOfWeek;
			public FlowerProgress progress;
			DatePickerFragment fragment;
			TextView dummyTextView, _dairyValue, dairyPercentage;
			MyHorizontalScrollView myScrollView;
			View root;
			float initialX;
			double currentValue;
			string measureUnit;
			Activity mActivity;
			private int age;
			private bool isMale;
			private float targetDairy;
			private ImageView dairyIcon;

			/// <summary>
			/// Fields are set directly on the new instance; a day left at its default becomes the
			/// current time in OnCreateView.
			/// </summary>
			public static FragmentDairy NewInstance(DateTime day, FlowerProgress prog, DatePickerFragment frag)
			{
				FragmentDairy rFrag = new FragmentDairy();

				rFrag.dyOfWeek = day;
				rFrag.progress = prog;
				rFrag.fragment = frag;

				return rFrag;
			}

			public void resetValues(DateTime day, FlowerProgress prog, DatePickerFragment frag)
			{
				// Skips the reload while detached or before any progress exists, since SetValues
				// writes to views built in OnCreateView; the check reads the previous progress,
				// not prog.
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
				// Keeps this instance, with the fields set by NewInstance, across configuration
				// changes.
				RetainInstance = true;
			}

			public override void OnResume()
			{
				base.OnResume();

				// Drops cached culture data so the number formatting in SetValues follows a locale
				// change made while paused.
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
				View view = inflater.Inflate(Resource.Layout.SlideView, container, false);

				// A default DateTime has year 1, so this means no day was given.
				if (dyOfWeek.Year == 1)
					dyOfWeek = DateTime.Now;

				_dairyValue = (TextView)view.FindViewById(Resource.Id.currentValue);
				dairyPercentage = (TextView)view.FindViewById(Resource.Id.percentage);
				dummyTextView = (TextView)view.FindViewById(Resource.Id.textView100);
				myScrollView = (MyHorizontalScrollView)view.FindViewById(Resource.Id.HorizontalScroll);
				myScrollView.TextViewToChange = dummyTextView;
				myScrollView.RootFragment = this;
				myScrollView.IsGrain = false;
				myScrollView.IsToday = DateTime.Now.Date == dyOfWeek.Date;
				dairyIcon = (ImageView)view.FindViewById(Resource.Id.slidingItem);
				dairyIcon.SetColorFilter(Resources.GetColor(Resource.Color.red));
				root = view;
				SetDimensions();
				return view;
			}

			public void SetValues()
			{
				// Reads the selectingDate entries, not dyOfWeek; entries of 1 and 0.5 give a total
				// of 1.5.
				List<DbMeasurement> currentValues = DatabaseHelper.GetDailyNutritionSubtype(MeasurementsHelper.selectingDate.Date, DBEnums.MeasureSubtype.Dairy);
				currentValue = (float)currentValues.Sum(item => item.Value);
				_dairyValue.Text = NutritionHelper.GetDisplayValueToC(currentValue);

				var userTask = DatabaseHelper.GetCurrentUser();
				age = userTask.Age;
				var goal = DatabaseHelper.GetGoalsFromMemory(DBEnums.GoalType.NutritionDairy);
				// Without user nutrition goals the age-based default applies; otherwise the goal's
				// MondayValue is used whatever the weekday.
				if (!GlobalBundle.IsNutritionGoalsSet)
				{
					targetDairy = CommonBusiness.DairyTarget(age);
				}
				else {
					targetDairy = goal.MondayValue;
				}

				// Truncates rather than rounds: 2 of a target of 3 is 66.67, shown as 66%.
				dairyPercentage.Text = ((int)(currentValue * 100.0 / targetDairy) + "%");
				if (DateTime.Now.Date == dyOfWeek.Date)
					root.FindViewById<ImageView>(Resource.Id.points_circle).Visibility = ViewStates.Visible;
				else
					root.FindViewById<ImageView>(Resource.Id.points_circle).Visibility = ViewStates.Gone;

				// The slider's IsToday follows the selected date, while the points circle above
				// follows dyOfWeek.
				myScrollView.IsToday = DateTime.Now.Date == MeasurementsHelper.selectingDate.Date;
			}

			public void UpdateTextViewOnly(double value)
			{
				// Marshals to the UI thread so callers on any thread may use it; currentValue and
				// the database stay unchanged.
				mActivity.RunOnUiThread(() =>
				{
					_dairyValue.Text = NutritionHelper.GetDisplayValueToC(value);
					dairyPercentage.Text = ((int)(value * 100.0 / targetDairy) + "%");
				});
			}

			public void SetCurrentValue(double grainValue)
			{
                // The in-memory total grows at once; the insert then runs on a pool thread with
                // start and end both taken now.
                currentValue += grainValue;
                var addedValue = grainValue;
                var start = DateTime.Now;
                var end = DateTime.Now;
                int userId = 0;
                
                Task.Run(() =>
                {
                    MeasurementsHelper.InsertDairy((decimal)addedValue, start, end, userId, null);
                    
                    // Runs after the insert and reads currentValue at that moment, so quick
                    // repeated calls all show the latest total; the host must be a
                    // NutritionActivity or the casts throw.
                    mActivity.RunOnUiThread(() => 
                        {
                        
                          _dairyValue.Text = NutritionHelper.GetDisplayValueToC(currentValue);
                            dairyPercentage.Text = ((int)(currentValue * 100.0 / targetDairy) + "%");

                            ((NutritionActivity)mActivity).SetDairyProgressValue((float)currentValue);
                            ((NutritionActivity)mActivity).SetNutritionProgress(MeasurementsHelper.selectingDate);
                            ((NutritionActivity)mActivity).SetupDataForBarChart();
                        });
                	
                });

			}

			public void SetScrollView()
			{
				// Posted so the full scroll happens after layout, leaving the scroll view at its
				// right end.
				myScrollView.Post(new Java.Lang.Runnable(() =>
				{
					myScrollView.FullScroll(FocusSearchDirection.Right);
				}));
			}

			void SetDimensions()
			{
				// Stretches the root layout to the screen width in pixels; root must be set first.
				Android.Util.DisplayMetrics metrics = Resources.DisplayMetrics;
				RelativeLayout mainLayout = root.FindViewById<RelativeLayout>(Resource.Id.RelativeLayout1);
				mainLayout.LayoutParameters.Width = metrics.WidthPixels;
			}

			float oldX = 0; bool toClick = true; int first = 0; int valueToAdd = 1; bool isLeftToRight = true;
		}
}
