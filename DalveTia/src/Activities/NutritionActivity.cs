/*
 * Shows one day's intake for grains, fruit, dairy, vegetables and proteins against daily targets,
 * using five progress rings, five slider fragments and a bar chart split into five time-of-day
 * windows. OnCreate binds the views and fragments, then queues InitUI on the UI thread. InitUI
 * builds the chart and sets isLoaded, which SetNutritionProgress checks before it reads the
 * database. SetNutritionProgress sums each group's entries and has SetNutritionTarget fill
 * nutritionTargetValue before the per-group Set*ProgressValue methods read it. A broadcast
 * receiver, registered in OnResume and removed in OnPause, drives the sync indicator and refreshes
 * the numbers when a sync ends while the screen is in the foreground.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.Graphics;
using Android.Widget;
using Android.OS;
using Android.Views;
using Android.Util;
using Android.Gms.Analytics;
using Android.Content.PM;
using Android.Views.Animations;
using Android.App;
using Android.Content;
using Android.Support.V4.View;

namespace DalveTia.Activities
{
    /// <summary>
    /// Locked to portrait, so OnCreate does not have to handle a layout change for rotation.
    /// </summary>
    [Activity(Label = "NutritionActivity", Theme = "@style/NoActionBar", ScreenOrientation = ScreenOrientation.Portrait)]
    class NutritionActivity : BaseActivity, View.IOnTouchListener, Views.CustomScrollView.ScrollViewListener, ViewPager.IOnPageChangeListener
    {
        /// <summary>
        /// The five slider fragments are reused from the FragmentManager when they already exist,
        /// so these fields can refer to restored instances rather than new ones.
        /// </summary>
        private FragmentGrain fragmentGrain = null;
        private FragmentFruit fragmentFruit = null;
        private FragmentDairy fragmentDairy = null;
        private FragmentProtein fragmentProtein = null;
        private FragmentVegatables fragmentVegetables = null;

        /// <summary>
        /// Touch coordinates from the last Down and Up events, kept between OnTouch calls so the Up
        /// branch can measure the swipe.
        /// </summary>
        private float downX, downY, upX, upY;

        /// <summary>
        /// One flag per bar. A bar pulses only while its flag is true, the flag is cleared after
        /// the pulse, and it is set again when the bar leaves the trigger band. Each bar therefore
        /// pulses once per entry into view.
        /// </summary>
        private bool canPulseGrain = true, canPulseFruit = true, canPulseDairy = true, canPulseVeggy = true, canPulseProtein = true;
        /// <summary>
        /// Shared buffer for GetLocationOnScreen. It is reused for all five bars, so each bar's
        /// position must be read right after it is filled.
        /// </summary>
        private readonly int[] location = new int[2];

        static int MIN_DISTANCE_SCROLL = 400;
        /// <summary>
        /// Maximum vertical drift, in pixels, that OnTouch still accepts as a horizontal swipe.
        /// </summary>
        static int MIN_Y_DISTANCE_SCROLL = 300;
        /// <summary>
        /// Stays false until InitUI has built the chart. SetNutritionProgress returns early while
        /// it is false, because nutritionTargetValue is not set yet.
        /// </summary>
        bool isLoaded = false;

        /// <summary>
        /// Lower edge of the on-screen band that triggers a pulse, recomputed on every scroll in
        /// OnScrollChanged.
        /// </summary>
        private int yTop;

        /// <summary>
        /// Per-group daily targets written by SetNutritionTarget and read by each Set*ProgressValue
        /// method, both for the ring angle and for the "goal reached" colouring.
        /// </summary>
        class NutritionTargetValue
        {
            public float TargetGrain;
            public float TargetVegetable;
            public float TargetDairy;
            public float TargetProtein;
            public float TargetFruit;
        }

        /// <summary>
        /// Totals for one time window, one value per group, returned by GetGroupNutriValueByTime.
        /// The bars built from the same numbers go straight into chartData.
        /// </summary>
        class NutritionChartGroup
        {
            public float GrainValue;
            public float FruitValue;
            public float DairyValue;
            public float VeggyValue;
            public float ProtetinValue;
        }
        /// <summary>
        /// Flat list of bars: five per time window, in the order grain, fruit, dairy, vegetable,
        /// protein. GroupIndex ties each bar to its window.
        /// </summary>
        private IList<global::BarChart.BarModel> chartData;

        /// <summary>
        /// Lists the sync broadcasts the receiver handles. RegisterReceiver in OnResume uses it.
        /// </summary>
        IntentFilter intentFilter;
        MessageReceiver messageReceiver;

        Button backToDashboard;

        ProgressCircle dairyCircle,
                        fruitCircle,
                        graintCircle,
                        vegetableCircle,
                        proteinCircle,
                        bigDairyCircle,
                        bigNutritionCircle;

        Views.AutoSizeTextView grainValue, vegetableValue, fruitValue, proteinValue, dairyValue;

        TextView grainLabel, vegetableLable, fruitLabel, proteinLabel, dairyLabel;

        ImageView grainIcon, vegetableIcon, fruitIcon, proteinIcon, dairyIcon;

        ScrollView chartScroll;
        View chartTop;
        /// <summary>
        /// Chart filled by SetupDataForBarChart, with one group of five bars for each time window.
        /// </summary>
        global::BarChart.BarChartView barChart;
        /// <summary>
        /// ViewPager of date pages. OnResume moves it to the position kept in GlobalBundle.
        /// </summary>
        public ViewPager ViewPager;
        public DatePickerAdapter DpAdapter;
        public DateTime SelectedDate;
        /// <summary>
        /// True between OnResume and OnPause or OnStop. MessageReceiver checks it so that it
        /// refreshes data only while the screen is visible.
        /// </summary>
        public bool IsInForeground;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            SetContentView(Resource.Layout.Nutrition);

            backToDashboard = (Button)FindViewById(Resource.Id.back_to_dashboard);
            backToDashboard.Click += BackToDashboard;

            // init viewpager
            ViewPager = FindViewById<ViewPager>(Resource.Id.date_view_pager);
            // The adapter receives this activity, and its numberOfWeeks sets the last page index
            // used in OnResume.
            DpAdapter = new DatePickerAdapter(FragmentManager, this);
            ViewPager.Adapter = DpAdapter;
            ViewPager.SetOnPageChangeListener(this);

            chartTop = (RelativeLayout)FindViewById(Resource.Id.chart_top);
            chartScroll = FindViewById<ScrollView>(Resource.Id.chartscroll);

            dairyCircle = (ProgressCircle)FindViewById(Resource.Id.big_circle_dairy);
            fruitCircle = (ProgressCircle)FindViewById(Resource.Id.small_circle_fruit);
            graintCircle = (ProgressCircle)FindViewById(Resource.Id.small_circle_grain);
            vegetableCircle = (ProgressCircle)FindViewById(Resource.Id.small_circle_vegetable);
            proteinCircle = (ProgressCircle)FindViewById(Resource.Id.small_circle_protein);
            bigDairyCircle = (ProgressCircle)FindViewById(Resource.Id.big_circle_chart_dairy);
            bigNutritionCircle = (ProgressCircle)FindViewById(Resource.Id.big_circle);

            // On recreation, fragments are looked up by tag so existing instances are reused
            // rather than duplicated. The tags must match the strings used in Replace below.
            fragmentGrain = (FragmentGrain)FragmentManager.FindFragmentByTag("FragmentGrain");

            // Absent after a fresh start: a new fragment is created under the same tag that the
            // Replace call below uses.
            if (fragmentGrain == null)
            {
                fragmentGrain = new FragmentGrain();
                FragmentManager.BeginTransaction().Add(fragmentGrain, "FragmentGrain");
            }

            fragmentFruit = (FragmentFruit)FragmentManager.FindFragmentByTag("FragmentFruit");
            if (fragmentFruit == null)
            {
                fragmentFruit = new FragmentFruit();
                FragmentManager.BeginTransaction().Add(fragmentFruit, "FragmentFruit");
            }

            fragmentVegetables = (FragmentVegatables)FragmentManager.FindFragmentByTag("FragmentVegatables");
            if (fragmentVegetables == null)
            {
                fragmentVegetables = new FragmentVegatables();
                FragmentManager.BeginTransaction().Add(fragmentVegetables, "FragmentVegatables");
            }

            fragmentProtein = (FragmentProtein)FragmentManager.FindFragmentByTag("FragmentProtein");
            if (fragmentProtein == null)
            {
                fragmentProtein = new FragmentProtein();
                FragmentManager.BeginTransaction().Add(fragmentProtein, "FragmentProtein");
            }

            fragmentDairy = (FragmentDairy)FragmentManager.FindFragmentByTag("FragmentDairy");
            if (fragmentDairy == null)
            {
                fragmentDairy = new FragmentDairy();
                FragmentManager.BeginTransaction().Add(fragmentDairy, "FragmentDairy");
            }
            // Places each fragment into its slider container under its tag. Those tags are how
            // FindFragmentByTag finds the fragments again on recreation. CommitAllowingStateLoss
            // lets the commit go through even if the instance state has already been saved.
            FragmentManager.BeginTransaction()
                            .Replace(Resource.Id.first_slider_action, fragmentGrain, "FragmentGrain")
                            .Replace(Resource.Id.second_slider_action, fragmentFruit, "FragmentFruit")
                            .Replace(Resource.Id.third_slider_action, fragmentDairy, "FragmentDairy")
                            .Replace(Resource.Id.fourth_slider_action, fragmentVegetables, "FragmentVegatables")
                            .Replace(Resource.Id.fifth_slider_action, fragmentProtein, "FragmentProtein")
                            .CommitAllowingStateLoss();

            grainValue = FindViewById<Views.AutoSizeTextView>(Resource.Id.grain_value);
            vegetableValue = FindViewById<Views.AutoSizeTextView>(Resource.Id.vegatable_value);
            proteinValue = FindViewById<Views.AutoSizeTextView>(Resource.Id.protein_value);
            dairyValue = FindViewById<Views.AutoSizeTextView>(Resource.Id.dairy_value);
            fruitValue = FindViewById<Views.AutoSizeTextView>(Resource.Id.fruit_value);

            // All five value views start at the same size of 100 through SetTextSize on the
            // AutoSizeTextView.
            grainValue.SetTextSize(100);
            vegetableValue.SetTextSize(100);
            proteinValue.SetTextSize(100);
            dairyValue.SetTextSize(100);
            fruitValue.SetTextSize(100);

            grainLabel = FindViewById<TextView>(Resource.Id.grain_label);
            vegetableLable = FindViewById<TextView>(Resource.Id.vegatable_label);
            proteinLabel = FindViewById<TextView>(Resource.Id.protein_label);
            dairyLabel = FindViewById<TextView>(Resource.Id.dairy_label);
            fruitLabel = FindViewById<TextView>(Resource.Id.fruit_label);

            grainIcon = FindViewById<ImageView>(Resource.Id.grain_progress_icon);
            vegetableIcon = FindViewById<ImageView>(Resource.Id.vegatable_progress_icon);
            proteinIcon = FindViewById<ImageView>(Resource.Id.protein_progress_icon);
            dairyIcon = FindViewById<ImageView>(Resource.Id.dairy_progress_icon);
            fruitIcon = FindViewById<ImageView>(Resource.Id.fruit_progress_icon);
            // Captures the shared selected date once. OnResume later refreshes for this stored
            // value, while the chart and InitUI read MeasurementsHelper.selectingDate directly.
            SelectedDate = MeasurementsHelper.selectingDate.Date;

            intentFilter = new IntentFilter();
            intentFilter.AddAction(UserDefaultsHelper.UIFinishSyncingNotification);
            intentFilter.AddAction(UserDefaultsHelper.UIServiceSyncStartedNotification);
            intentFilter.AddAction(UserDefaultsHelper.UIServiceSyncEndedNotification);
            intentFilter.AddAction(UserDefaultsHelper.UIServiceUpdateDataEndedNotification);
            // The receiver keeps a reference to this activity, so its callbacks can find the
            // progress bar and call SetNutritionProgress.
            messageReceiver = new MessageReceiver(this);

            barChart = FindViewById<global::BarChart.BarChartView>(Resource.Id.barChart1);
            // The background task only posts two actions to the UI thread. They run in order after
            // OnCreate returns: ring colours first, then InitUI.
            Task.Factory.StartNew(() =>
            {
                RunOnUiThread(() =>
                {
                    dairyCircle.SetMainColor(Resources.GetColor(Resource.Color.dairyColor));
                    fruitCircle.SetMainColor(Resources.GetColor(Resource.Color.fruitColor));
                    graintCircle.SetMainColor(Resources.GetColor(Resource.Color.grainColor));
                    vegetableCircle.SetMainColor(Resources.GetColor(Resource.Color.vegetableColor));
                    proteinCircle.SetMainColor(Resources.GetColor(Resource.Color.proteinColor));
                    bigDairyCircle.SetMainColor(Resources.GetColor(Resource.Color.chartGray));
                    bigNutritionCircle.SetMainColor(Resources.GetColor(Resource.Color.chartGray));
                    // A progress of 360 draws the big rings as full gray circles, which serve as
                    // the background track behind the coloured rings.
                    bigNutritionCircle.SetProgress(360);
                    bigDairyCircle.SetProgress(360);
                });
                // Runs after the colour setup posted above, because actions posted with
                // RunOnUiThread from the same thread run in the order they were posted.
                RunOnUiThread(InitUI);
            });
        }

        void InitUI()
        {
            // The chart is built before isLoaded is set. SetNutritionProgress, called next, is the
            // first call allowed past its isLoaded guard.
            InitializeBarChart();
            isLoaded = true;
            SetNutritionProgress(MeasurementsHelper.selectingDate.Date);
        }

        /// <summary>
        /// Sizes the bars relative to screen width and fixes the y-axis scale, then fills the data.
        /// </summary>
        void InitializeBarChart()
        {
            var metrics = Resources.DisplayMetrics;
            var width = (float)metrics.WidthPixels;
            // Each bar is 1.5% of the screen width. For example, on a 1080-pixel-wide screen a bar
            // is 16.2 pixels wide.
            barChart.BarWidth = width * 0.015f;
            barChart.BarOffset = 2;
            barChart.LegendColor = Android.Graphics.Color.Gray;
            barChart.LegendFontSize = barChart.LegendFontSize * 1.2f;
            // Fixed upper bound for the bar scale. Values above 8 are drawn against this same
            // maximum.
            barChart.MaximumValue = 8;
            barChart.SetBackgroundColor(Android.Graphics.Color.White);
            SetupDataForBarChart();
        }

        void BackToDashboard(object sender, EventArgs e)
        {
            Finish();
        }

        /// <summary>
        /// Sums each food group over the window [startTime, endTime] and adds five bars for it to
        /// chartData. Only the grain bar, the first of the group, carries the header text, so each
        /// window is labelled once. The caller must have created chartData first.
        /// </summary>
        NutritionChartGroup GetGroupNutriValueByTime(DateTime startTime, DateTime endTime, int index, string header)
        {
            var nutri = new NutritionChartGroup
            {
                GrainValue = GetDailyNutritionSumSubtypeInPeriod(DBEnums.MeasureSubtype.Grains, startTime, endTime),
                FruitValue = GetDailyNutritionSumSubtypeInPeriod(DBEnums.MeasureSubtype.Fruits, startTime, endTime),
                DairyValue = GetDailyNutritionSumSubtypeInPeriod(DBEnums.MeasureSubtype.Dairy, startTime, endTime),
                VeggyValue = GetDailyNutritionSumSubtypeInPeriod(DBEnums.MeasureSubtype.Vegetables, startTime, endTime),
                ProtetinValue =
                    GetDailyNutritionSumSubtypeInPeriod(DBEnums.MeasureSubtype.Proteins, startTime, endTime)
            };

            chartData.Add(new global::BarChart.BarModel
            {
                Value = nutri.GrainValue,
                Color = Resources.GetColor(Resource.Color.grainColor),
                GroupIndex = index,
                GroupHeader = header,
            });

            chartData.Add(new global::BarChart.BarModel
            {
                Value = nutri.FruitValue,
                Color = Resources.GetColor(Resource.Color.fruitColor),
                GroupIndex = index
            });

            chartData.Add(new global::BarChart.BarModel
            {
                Value = nutri.DairyValue,
                Color = Resources.GetColor(Resource.Color.dairyColor),
                GroupIndex = index
            });

            chartData.Add(new global::BarChart.BarModel
            {
                Value = nutri.VeggyValue,
                Color = Resources.GetColor(Resource.Color.vegetableColor),
                GroupIndex = index
            });

            chartData.Add(new global::BarChart.BarModel
            {
                Value = nutri.ProtetinValue,
                Color = Resources.GetColor(Resource.Color.proteinColor),
                GroupIndex = index
            });

            return nutri;
        }

        /// <summary>
        /// Each call queries the database once, so one chart build makes 25 queries: five windows
        /// times five groups. Each query also passes the shared selected date.
        /// </summary>
        private float GetDailyNutritionSumSubtypeInPeriod(DBEnums.MeasureSubtype subtype, DateTime start, DateTime end)
        {
            var measurements = DatabaseHelper.GetDailyNutritionSubtypeInPeriod(MeasurementsHelper.selectingDate.Date, subtype, start, end);
            // Values are summed as the database type and then narrowed to float for the chart. An
            // empty result sums to 0.
            return (float)measurements.Sum(item => item.Value);
        }

        /// <summary>
        /// Rebuilds the whole chart for the selected day. The list is cleared first so that
        /// repeated calls do not add more bars.
        /// </summary>
        public void SetupDataForBarChart()
        {
            if (chartData == null)
            {
                chartData = new List<global::BarChart.BarModel>();
            }
            chartData.Clear();

            // The post-increment gives the five windows GroupIndex values 0 to 4 in call order.
            var index = 0;


            // The five windows cover the day in hours: 0–4 "Morning", 4–11 unlabelled, 11–17
            // "Afternoon", 17–22 "Evening", 22–24 unlabelled. Each one starts where the previous
            // one ends.
            GetGroupNutriValueByTime(MeasurementsHelper.selectingDate.Date.AddHours(0), MeasurementsHelper.selectingDate.Date.AddHours(4), index++, "Morning");

            GetGroupNutriValueByTime(MeasurementsHelper.selectingDate.Date.AddHours(4), MeasurementsHelper.selectingDate.Date.AddHours(11), index++, "");

            GetGroupNutriValueByTime(MeasurementsHelper.selectingDate.Date.AddHours(11), MeasurementsHelper.selectingDate.Date.AddHours(17), index++, "Afternoon");

            GetGroupNutriValueByTime(MeasurementsHelper.selectingDate.Date.AddHours(17), MeasurementsHelper.selectingDate.Date.AddHours(22), index++, "Evening");

            GetGroupNutriValueByTime(MeasurementsHelper.selectingDate.Date.AddHours(22), MeasurementsHelper.selectingDate.Date.AddHours(24), index++, "");

            // The chart receives the list only after all 25 bars are added.
            barChart.ItemsSource = chartData;
        }

        protected override void OnResume()
        {
            base.OnResume();

            // When the device is offline, an alert is shown whose OK button closes the activity.
            // The rest of OnResume still runs.
            CheckInternetConnection();
            IsInForeground = true;
            // Registered here and unregistered in OnPause, so broadcasts are handled only while
            // the activity is resumed.
            RegisterReceiver(messageReceiver, intentFilter);

            // A negative stored position jumps to the last page (numberOfWeeks - 1). A positive
            // position is restored only when GlobalBundle.isDateClicked is set. A position of
            // exactly 0 matches neither branch, so the pager stays where it is.
            if (GlobalBundle.datePickerCurrentPosition < 0)
                ViewPager.SetCurrentItem(DpAdapter.numberOfWeeks - 1, true);
            else if (GlobalBundle.datePickerCurrentPosition > 0 && GlobalBundle.isDateClicked)
            {
                if (ViewPager != null)
                    ViewPager.SetCurrentItem(GlobalBundle.datePickerCurrentPosition, true);
            }

            // Before InitUI has run, isLoaded is false and this call returns at once, so the first
            // real update comes from InitUI.
            SetNutritionProgress(SelectedDate);

            // The background sync runs only when enableLoadBackground is set. Any exception from
            // AddSyncDay is caught and only logged, so a failed sync does not stop the screen.
            if (UserDefaultsHelper.enableLoadBackground)
                Task.Factory.StartNew(() =>
                {
                    try
                    {
                        MeasurementsHelper.AddSyncDay(this, MeasurementsHelper.selectingDate, false);
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine("SyncTwoWeekDataWithServer fail");
                    }
                }
                );
        }

        /// <summary>
        /// Returns whether a connection is available. When there is none, the alert is posted to
        /// the UI thread and false is returned right away, without waiting for the user.
        /// </summary>
        private bool CheckInternetConnection()
        {
            if (!HelperMethods.IsNetworkConnectionOn(this, false))
            {
                RunOnUiThread(() =>
                {
                    var builder = new AlertDialog.Builder(this);
                    builder.SetTitle("No Internet connection");
                    builder.SetIcon(Android.Resource.Drawable.IcDialogAlert);
                    builder.SetMessage("Please check your connection and try again");
                    builder.SetPositiveButton("OK", (ss, ee) => {
                        Finish();
                    });
                    builder.Show();
                });
                return false;
            }
            return true;
        }

        /// <summary>
        /// Checks each of the five slider bars after every scroll. When a bar is inside the trigger
        /// band and GetIsToday is true, it plays the pulse animation once.
        /// </summary>
        public void OnScrollChanged(Views.CustomScrollView scrollView, int l, int t, int oldl, int oldt)
        {

            DisplayMetrics metrics = Resources.DisplayMetrics;
            var height = metrics.HeightPixels;

            // Every slider layout uses the same child id, bar_profile, so each lookup starts from
            // its own slider container to get the right bar.
            var grainCircle = FindViewById(Resource.Id.first_slider_action).FindViewById<MyHorizontalScrollView>(Resource.Id.bar_profile);
            var fruitCircle = FindViewById(Resource.Id.second_slider_action).FindViewById<MyHorizontalScrollView>(Resource.Id.bar_profile);
            var dairyCircle = FindViewById(Resource.Id.third_slider_action).FindViewById<MyHorizontalScrollView>(Resource.Id.bar_profile);
            var vegetableCircle = FindViewById(Resource.Id.fourth_slider_action).FindViewById<MyHorizontalScrollView>(Resource.Id.bar_profile);
            var proteinCircle = FindViewById(Resource.Id.fifth_slider_action).FindViewById<MyHorizontalScrollView>(Resource.Id.bar_profile);

            // The band reaches the scroll view's height plus half a bar. For example, with a
            // scroll view 1200 pixels high and a bar 200 pixels high, yTop is 1300.
            yTop = scrollView.Height + grainCircle.LayoutParameters.Height / 2;

            grainCircle.GetLocationOnScreen(location);
            Animation anim;
            // Trigger test on the bar's top edge: above 0 and at or below yTop. With yTop 1300, a
            // top at 1250 triggers the pulse, while 1400 or -10 re-arms the flag.
            if (location[1] > 0 && location[1] <= yTop)
            {

                if (canPulseGrain && grainCircle.GetIsToday())
                {
                    // A fresh Animation is loaded for each pulse instead of sharing one instance
                    // between bars.
                    anim = AnimationUtils.LoadAnimation(this, Resource.Animation.myanim);
                    grainCircle.StartAnimation(anim);
                    canPulseGrain = false;
                }
            }
            else
            {
                canPulseGrain = true;
            }

            fruitCircle.GetLocationOnScreen(location);
            if (location[1] > 0 && location[1] <= yTop)
            {

                if (canPulseFruit && fruitCircle.GetIsToday())
                {
                    anim = AnimationUtils.LoadAnimation(this, Resource.Animation.myanim);
                    fruitCircle.StartAnimation(anim);
                    canPulseFruit = false;
                }
            }
            else
            {
                canPulseFruit = true;
            }

            dairyCircle.GetLocationOnScreen(location);
            if (location[1] > 0 && location[1] <= yTop)
            {

                if (canPulseDairy && dairyCircle.GetIsToday())
                {
                    anim = AnimationUtils.LoadAnimation(this, Resource.Animation.myanim);
                    dairyCircle.StartAnimation(anim);
                    canPulseDairy = false;
                }
            }
            else
            {
                canPulseDairy = true;
            }

            vegetableCircle.GetLocationOnScreen(location);
            if (location[1] > 0 && location[1] <= yTop)
            {

                if (canPulseVeggy && vegetableCircle.GetIsToday())
                {
                    anim = AnimationUtils.LoadAnimation(this, Resource.Animation.myanim);
                    vegetableCircle.StartAnimation(anim);
                    canPulseVeggy = false;
                }
            }
            else
            {
                canPulseVeggy = true;
            }

            proteinCircle.GetLocationOnScreen(location);
            if (location[1] > 0 && location[1] <= yTop)
            {

                if (canPulseProtein && proteinCircle.GetIsToday())
                {
                    anim = AnimationUtils.LoadAnimation(this, Resource.Animation.myanim);
                    proteinCircle.StartAnimation(anim);
                    canPulseProtein = false;
                }
            }
            else
            {
                canPulseProtein = true;
            }
        }

        #region ViewChangeListener
        /// <summary>
        /// Required by ViewPager.IOnPageChangeListener. The three callbacks have no body, so
        /// changing the page does not by itself refresh the data here.
        /// </summary>
        public void OnPageScrollStateChanged(int state)
        {
        }

        public void OnPageScrolled(int position, float positionOffset, int positionOffsetPixels)
        {
        }

        public void OnPageSelected(int position)
        {
        }
        #endregion

        NutritionTargetValue nutritionTargetValue;

        /// <summary>
        /// Works out each group's target and writes "consumed / target" into the five value views.
        /// It also stores the targets in nutritionTargetValue for the Set*ProgressValue methods.
        /// </summary>
        private void SetNutritionTarget(float grain, float fruit, float dairy, float veggy, float protein)
        {
            var db = DatabaseHelper.GetCurrentUser();

            if (db != null)
            {
                var age = db.Age;
                var sex = db.Gender == 1;
                // Default targets come from the user's age and from sex (Gender == 1). The dairy
                // target depends on age only.
                var targetGrain = GalriVel.CommonBusiness.GrainsTarget(sex, age);
                var targetVegetable = GalriVel.CommonBusiness.VegetablesTarget(sex, age);
                var targetDairy = GalriVel.CommonBusiness.DairyTarget(age);
                var targetProtein = GalriVel.CommonBusiness.ProteinsTarget(sex, age);
                var targetFruit = GalriVel.CommonBusiness.FruitsTarget(sex, age);
                var nutri = DatabaseHelper.GetGoalsFromMemory(DBEnums.GoalType.NutritionGrain);
                var nfruit = DatabaseHelper.GetGoalsFromMemory(DBEnums.GoalType.NutritionFruit);
                var ndairy = DatabaseHelper.GetGoalsFromMemory(DBEnums.GoalType.NutritionDairy);
                var nveggy = DatabaseHelper.GetGoalsFromMemory(DBEnums.GoalType.NutritionVegetable);
                var nprotein = DatabaseHelper.GetGoalsFromMemory(DBEnums.GoalType.NutritionProtein);
                // When the user has set nutrition goals, the stored MondayValue of each goal
                // replaces the computed default for all five groups.
                if (GlobalBundle.IsNutritionGoalsSet)
                {
                    targetGrain = nutri.MondayValue;
                    targetFruit = nfruit.MondayValue;
                    targetDairy = ndairy.MondayValue;
                    targetVegetable = nveggy.MondayValue;
                    targetProtein = nprotein.MondayValue;
                }
                // Posted to the UI thread. The target field below is assigned on the calling
                // thread right away, so it is already set when the Set*ProgressValue methods run.
                RunOnUiThread(() =>
                {
                    grainValue.SetText(GetFractionDisplay(grain) + " / " + GetFractionDisplay(targetGrain));
                    fruitValue.SetText(GetFractionDisplay(fruit) + " / " + GetFractionDisplay(targetFruit));
                    vegetableValue.SetText(GetFractionDisplay(veggy) + " / " + GetFractionDisplay(targetVegetable));
                    dairyValue.SetText(GetFractionDisplay(dairy) + " / " + GetFractionDisplay(targetDairy));
                    proteinValue.SetText(GetFractionDisplay(protein) + " / " + GetFractionDisplay(targetProtein));
                });
                nutritionTargetValue = new NutritionTargetValue
                {
                    TargetDairy = targetDairy,
                    TargetFruit = targetFruit,
                    TargetGrain = targetGrain,
                    TargetProtein = targetProtein,
                    TargetVegetable = targetVegetable
                };
            }
            else
            {
                // Without a current user, every target is 0. The rings then show 0 progress, since
                // GetProgressNutrition returns 0 for a zero target, and the value text is left
                // unchanged.
                nutritionTargetValue = new NutritionTargetValue();
            }

        }

        /// <summary>
        /// Formats a serving count with half portions. The whole part comes from truncation, and
        /// any fractional part is shown as "½". For example, 2.5 gives "2½" and 3 gives "3".
        /// </summary>
        public static string GetFractionDisplay(float value)
        {
            // Handled on its own because truncating 0.5 gives 0, and the general branch would show
            // "0½" instead of "½".
            if (Convert.ToString(value).Equals("0.5"))
            {
                return "½";
            }
            else
            {
                return Convert.ToString((int)value) + (value % 1 == 0 ? string.Empty : "½");
            }
        }

        /// <summary>
        /// Refreshes the rings, labels and slider texts for one day.
        /// </summary>
        public void SetNutritionProgress(DateTime date)
        {
            // The guard keeps callers such as OnResume and MessageReceiver from running before
            // InitUI, since the Set*ProgressValue methods read nutritionTargetValue.
            if (!isLoaded)
                return;
            var grain = DatabaseHelper.GetDailyNutritionSubtype(date, DBEnums.MeasureSubtype.Grains);
            var fruit = DatabaseHelper.GetDailyNutritionSubtype(date, DBEnums.MeasureSubtype.Fruits);
            var dairy = DatabaseHelper.GetDailyNutritionSubtype(date, DBEnums.MeasureSubtype.Dairy);
            var veggy = DatabaseHelper.GetDailyNutritionSubtype(date, DBEnums.MeasureSubtype.Vegetables);
            var protein = DatabaseHelper.GetDailyNutritionSubtype(date, DBEnums.MeasureSubtype.Proteins);
            // Despite their names, these five locals hold the day's consumed totals. They are
            // passed as the consumed values to SetNutritionTarget.
            float targetGrain = (float)(grain.Sum((item) => item.Value));
            float targetFruit = (float)(fruit.Sum(item => item.Value));
            float targetDairy = (float)(dairy.Sum(item => item.Value));
            float targetVeggy = (float)(veggy.Sum(item => item.Value));
            float targetProtein = (float)(protein.Sum(item => item.Value));
            // Must run before the Set*ProgressValue calls below, which divide by the targets this
            // call stores.
            SetNutritionTarget(targetGrain, targetFruit, targetDairy, targetVeggy, targetProtein);
            //update progres of small txt and bar
            if (grain != null && fragmentGrain != null)
            {
                SetGrainProgressValue((float)grain.Sum(item => item.Value));
                // The fragment's text is updated only once it is attached to an activity.
                if (fragmentGrain.Activity != null)
                {
                    fragmentGrain.UpdateTextViewOnly((float)grain.Sum(item => item.Value));
                }
            }
            else
            {
                SetGrainProgressValue(0f);
                fragmentGrain.UpdateTextViewOnly(0f);
            }


            if (fruit != null)
            {
                SetFruitProgressValue((float)fruit.Sum(item => item.Value));
                fragmentFruit.UpdateTextViewOnly((float)fruit.Sum(item => item.Value));
            }

            if (dairy != null)
            {
                SetDairyProgressValue((float)dairy.Sum(item => item.Value));
                fragmentDairy.UpdateTextViewOnly((float)dairy.Sum(item => item.Value));
            }

            if (veggy != null)
            {
                SetVegetableProgressValue((float)veggy.Sum(item => item.Value));
                fragmentVegetables.UpdateTextViewOnly((float)veggy.Sum(item => item.Value));
            }

            if (protein != null)
            {
                SetProteinProgressValue((float)protein.Sum(item => item.Value));
                fragmentProtein.UpdateTextViewOnly((float)protein.Sum(item => item.Value));
            }
        }
        private void UpdateNutritionCircleText(float grain, float fruit, float dairy, float veggy, float protein)
        {
            RunOnUiThread(() =>
                {
                    grainValue.SetText(Convert.ToString((int)grain) + (grain % 1 == 0 ? string.Empty : "½"));
                    fruitValue.SetText(Convert.ToString((int)fruit) + (fruit % 1 == 0 ? string.Empty : "½"));
                    vegetableValue.SetText(Convert.ToString((int)veggy) + (veggy % 1 == 0 ? string.Empty : "½"));
                    dairyValue.SetText(Convert.ToString((int)dairy) + (dairy % 1 == 0 ? string.Empty : "½"));
                    proteinValue.SetText(Convert.ToString((int)protein) + (protein % 1 == 0 ? string.Empty : "½"));
                })
                ;
        }

        /// <summary>
        /// Has each existing slider fragment refresh its values through SetValues. Null fragments
        /// are skipped.
        /// </summary>
        public void CheckEnableSlider()
        {
            if (fragmentGrain != null)
            {
                fragmentGrain.SetValues();
            }

            if (fragmentFruit != null)
            {
                fragmentFruit.SetValues();
            }

            if (fragmentDairy != null)
            {
                fragmentDairy.SetValues();
            }

            if (fragmentVegetables != null)
            {
                fragmentVegetables.SetValues();
            }

            if (fragmentProtein != null)
            {
                fragmentProtein.SetValues();
            }
        }

        /// <summary>
        /// Sets the grain ring to the value's share of its target. Reaching the target switches the
        /// label and value text to white and swaps in the grain "finish" icon. Falling short
        /// restores the normal colours and icon.
        /// </summary>
        public void SetGrainProgressValue(float value)
        {
            var progressView = GetProgressNutrition(value, nutritionTargetValue.TargetGrain);
            // The ring calls run on the calling thread, and only the colour changes are posted to
            // the UI thread.
            graintCircle.SetProgress(progressView);
            graintCircle.SetCircleAnimation(progressView, true);

            RunOnUiThread(() =>
            {
                // Uses >=, so meeting the target exactly already counts as complete.
                if (value >= nutritionTargetValue.TargetGrain)
                {
                    grainLabel.SetTextColor(Android.Graphics.Color.White);
                    grainValue.SetTextColor(Android.Graphics.Color.White);
                    grainIcon.SetBackgroundResource(Resource.Drawable.icon_grain_finish);
                }
                else
                {
                    grainLabel.SetTextColor(Resources.GetColor(Resource.Color.primaryTextColor));
                    grainValue.SetTextColor(Resources.GetColor(Resource.Color.grainColor));
                    grainIcon.SetBackgroundResource(Resource.Drawable.icon_grain);
                }
            });
        }

        /// <summary>
        /// Same pattern as grain, except that the icon is tinted with a colour filter instead of
        /// being swapped: white when the target is met, the dairy colour otherwise.
        /// </summary>
        public void SetDairyProgressValue(float value)
        {
            var progressView = GetProgressNutrition(value, nutritionTargetValue.TargetDairy);
            dairyCircle.SetProgress(progressView);
            dairyCircle.SetCircleAnimation(progressView, true);

            RunOnUiThread(() =>
            {
                if (value >= nutritionTargetValue.TargetDairy)
                {
                    dairyLabel.SetTextColor(Android.Graphics.Color.White);
                    dairyValue.SetTextColor(Android.Graphics.Color.White);
                    dairyIcon.SetColorFilter(Android.Graphics.Color.White);
                }
                else
                {
                    dairyLabel.SetTextColor(Resources.GetColor(Resource.Color.primaryTextColor));
                    dairyValue.SetTextColor(Resources.GetColor(Resource.Color.dairyColor));
                    dairyIcon.SetColorFilter(Resources.GetColor(Resource.Color.dairyColor));
                }
            });
        }

        /// <summary>
        /// Vegetable version of the same ring-and-colour update, checked against TargetVegetable.
        /// </summary>
        public void SetVegetableProgressValue(float value)
        {
            var progressView = GetProgressNutrition(value, nutritionTargetValue.TargetVegetable);
            vegetableCircle.SetProgress(progressView);
            vegetableCircle.SetCircleAnimation(progressView, true);

            RunOnUiThread(() =>
            {
                if (value >= nutritionTargetValue.TargetVegetable)
                {
                    vegetableLable.SetTextColor(Android.Graphics.Color.White);
                    vegetableValue.SetTextColor(Android.Graphics.Color.White);
                    vegetableIcon.SetColorFilter(Android.Graphics.Color.White);
                }
                else
                {
                    vegetableLable.SetTextColor(Resources.GetColor(Resource.Color.primaryTextColor));
                    vegetableValue.SetTextColor(Resources.GetColor(Resource.Color.vegetableColor));
                    vegetableIcon.SetColorFilter(Resources.GetColor(Resource.Color.vegetableColor));
                }
            });
        }

        /// <summary>
        /// Fruit version of the same ring-and-colour update, checked against TargetFruit.
        /// </summary>
        public void SetFruitProgressValue(float value)
        {
            var progressView = GetProgressNutrition(value, nutritionTargetValue.TargetFruit);
            fruitCircle.SetProgress(progressView);
            fruitCircle.SetCircleAnimation(progressView, true);

            RunOnUiThread(() =>
            {
                if (value >= nutritionTargetValue.TargetFruit)
                {
                    fruitLabel.SetTextColor(Android.Graphics.Color.White);
                    fruitValue.SetTextColor(Android.Graphics.Color.White);
                    fruitIcon.SetColorFilter(Android.Graphics.Color.White);
                }
                else
                {
                    fruitLabel.SetTextColor(Resources.GetColor(Resource.Color.primaryTextColor));
                    fruitValue.SetTextColor(Resources.GetColor(Resource.Color.fruitColor));
                    fruitIcon.SetColorFilter(Resources.GetColor(Resource.Color.fruitColor));
                }
            });
        }

        /// <summary>
        /// Protein version of the same ring-and-colour update, checked against TargetProtein.
        /// </summary>
        public void SetProteinProgressValue(float value)
        {
            var progressView = GetProgressNutrition(value, nutritionTargetValue.TargetProtein);
            proteinCircle.SetProgress(progressView);
            proteinCircle.SetCircleAnimation(progressView, true);

            RunOnUiThread(() =>
            {
                if (value >= nutritionTargetValue.TargetProtein)
                {
                    proteinLabel.SetTextColor(Android.Graphics.Color.White);
                    proteinValue.SetTextColor(Android.Graphics.Color.White);
                    proteinIcon.SetColorFilter(Android.Graphics.Color.White);
                }
                else
                {
                    proteinLabel.SetTextColor(Resources.GetColor(Resource.Color.primaryTextColor));
                    proteinValue.SetTextColor(Resources.GetColor(Resource.Color.proteinColor));
                    proteinIcon.SetColorFilter(Resources.GetColor(Resource.Color.proteinColor));
                }
            });
        }

        /// <summary>
        /// Converts consumption to a ring angle in degrees, 360 being the full target. For example,
        /// 3 servings of a 6-serving target gives 180. Intake above the target gives more than 360:
        /// 9 of 6 gives 540. A zero target returns 0 to avoid dividing by zero.
        /// </summary>
        private int GetProgressNutrition(float value, float target)
        {
            if (target == 0)
            {
                return 0;
            }
            else
                return (int)((value * 360) / target);
        }

        protected override void OnPause()
        {
            base.OnPause();
            IsInForeground = false;
            // Unregistering is wrapped so that an exception from UnregisterReceiver is only logged
            // and does not interrupt pausing.
            try
            {
                if (messageReceiver != null)
                    UnregisterReceiver(messageReceiver);
            }
            catch (Exception e)
            {
                Console.WriteLine("" + e);
            }
        }

        protected override void OnStop()
        {
            base.OnStop();
            IsInForeground = false;

            // Reports the stop of this activity to the Google Analytics instance.
            GoogleAnalytics.GetInstance(this).ReportActivityStop(this);
        }

        /// <summary>
        /// Detects a rightward swipe across the chart header and closes the screen. It consumes the
        /// event only when it finishes the activity.
        /// </summary>
        public bool OnTouch(View v, MotionEvent e)
        {
            switch (e.Action)
            {
                case MotionEventActions.Down:
                    downX = e.GetX();     // get X coordinate at down time
                    downY = e.GetY();     // get Y coordinate at down time
                    break;
                case MotionEventActions.Up:
                    upX = e.GetX();       // get X coordinate at up time
                    upY = e.GetY();       // get Y coordinate at up time
                    // calculate difference
                    var deltaXAbs = downX - upX;
                    // Positive deltaX means the finger moved left, negative means it moved right.
                    var deltaYAbs = downY - upY;
                    // The horizontal travel must exceed one eighth of the view's width. For
                    // example, on an 800-pixel-wide view the finger must move more than 100
                    // pixels.
                    if (Math.Abs(deltaXAbs) > v.Width / 8)
                    {
                        // Accepts only a rightward move with under 300 pixels of vertical drift
                        // whose release point, shifted by the scroll offset, lies between
                        // chartTop's top and bottom. For example, upY 150 plus ScrollY 50 is 200,
                        // which falls inside a header spanning 100 to 400.
                        if (deltaXAbs < 0
                        && Math.Abs(deltaYAbs) < MIN_Y_DISTANCE_SCROLL && upY + chartScroll.ScrollY >= chartTop.Top && upY + chartScroll.ScrollY <= chartTop.Bottom)
                        {
                            Finish();
                            return true;
                        }
                    }
                    break;
            }
            return false;
        }

        #region MessageReceiver
        /// <summary>
        /// Turns sync broadcasts into indicator changes and, when a sync ends, into a data refresh.
        /// It holds the activity it was created for.
        /// </summary>
        public class MessageReceiver : BroadcastReceiver
        {
            readonly NutritionActivity activity;
            public MessageReceiver(NutritionActivity activity)
            {
                this.activity = activity;
            }

            public override void OnReceive(Context context, Intent intent)
            {
                // Messages from the load-data extra decide the branch: the first two branches run
                // only when it is the empty string.
                var message = intent.GetStringExtra(UserDefaultsHelper.MessageLoadDataNotification);
                // The progress bar is looked up on every broadcast, and each use is guarded
                // against null.
                var loading = (ProgressBar)activity.FindViewById(Resource.Id.sync_progress_bar);
                // A sync start with an empty message shows the indicator. A sync start with any
                // other message matches no branch and changes nothing.
                if (intent.Action == UserDefaultsHelper.UIServiceSyncStartedNotification && message == "")
                {
                    if (loading != null)
                    {
                        HelperMethods.ShowIndicatorSyncing(loading);
                    }
                }
                else if (intent.Action == UserDefaultsHelper.UIServiceSyncEndedNotification && message == "")
                {
                    if (loading != null)
                    {
                        HelperMethods.HideIndicatorSyncing(loading);
                    }

                    // Refreshes only while the activity is in the foreground, and always for the
                    // shared selected date at the moment the broadcast arrives.
                    if (activity != null && activity.IsInForeground)
                    {
                        var date = MeasurementsHelper.selectingDate.Date;
                        activity.SetNutritionProgress(date);
                    }
                }
                else if (intent.Action == UserDefaultsHelper.UIServiceSyncEndedNotification || intent.Action == UserDefaultsHelper.UIFinishSyncingNotification)
                {
                    if (loading != null)
                    {
                        HelperMethods.HideIndicatorSyncing(loading);
                    }
                }
            }
        }
        #endregion
    }
}
