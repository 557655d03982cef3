/*
 * Shows the vegetables eaten on the selected day and their share of a daily target, with a
 * horizontal slider for adding amounts. OnAttach keeps the host activity, and OnCreateView finds
 * the views, wires the MyHorizontalScrollView back to this fragment and reads goal values and
 * settings for dyOfWeek. OnResume and resetValues recompute the figures and scroll the slider to
 * its right end. SetCurrentValue stores a new amount on a background task and then updates the
 * texts and the host NutritionActivity on the UI thread.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using DalveTia.Activities;
using System;
using System.Linq;
using Java.Lang;
using Pivotal.Core.GlobalConstants;
using GalriVel.DailyProgress;
using GalriVel.AccountSettings;
using Pivotal.Core.utility;
using GalriVel.HealthActivities;
using GalriVel.common;
using Pivotal.Core.Helpers;
using DalveTia.Fragments;
using System.Threading.Tasks;
using GalriVel;
using DalveTia.Helpers;
using System.Diagnostics;
using Activity = Android.App.Activity;
using Xamarin;
using GalriVel.Enums;

namespace DalveTia
{
    public class FragmentVegatables : Fragment, ISliderUpdatable
    {
        private DateTime dyOfWeek;
        public FlowerProgress progress;
        private DatePickerFragment fragment;
        private TextView dummyTextView;
        private TextView _vegetableValue;
        private TextView veggyPercentage;
        private MyHorizontalScrollView myScrollView;

        private View root;
        float initialX;
        double currentValue;
        string measureUnit;
        Activity mActivity;
        private DbGoalValues goals;
        private DbDailyProgress dailyProgress;
        private DbGoalSettings goalSettings;
        private DateTime startTemp, endTemp;
        int age;
        bool isMale;
        float targetVeggy;

        float oldX = 0;
        bool toClick = true;
        int first = 0;
        int valueToAdd = 1;		   
        bool isLeftToRight = true;

        /// <summary>
        /// Fields are filled directly instead of through an arguments bundle, and RetainInstance
        /// keeps this instance across configuration changes.
        /// </summary>
        public static FragmentVegatables NewInstance(DateTime day, FlowerProgress prog, DatePickerFragment frag) {
            return new FragmentVegatables () {
                dyOfWeek = day,
                progress = prog,
                fragment = frag
            };
        }

        public void resetValues (DateTime day, FlowerProgress prog, DatePickerFragment frag)
        {
            // Returns early when not added or when progress is null, because SetValues needs the
            // views from OnCreateView.
            if (!IsAdded || progress == null)
                return;
            dyOfWeek = day;
            progress = prog;
            fragment = frag;
            SetValues ();
            SetScrollView ();
            myScrollView.SetVariables ();
        }

        public void SetFlowerProgress(FlowerProgress progress) {
            this.progress = progress;
        }

        public override void OnCreate (Bundle savedInstanceState)
        {
            base.OnCreate (savedInstanceState);
            RetainInstance = true;
        }

        public override void OnResume() {
            base.OnResume();

            System.Globalization.CultureInfo.CurrentCulture.ClearCachedData();
            SetValues();
            SetScrollView ();
            myScrollView.SetVariables ();
        }

        public override void OnAttach (Activity activity)
        {
            base.OnAttach (activity);
            mActivity = activity;
        }

        public override View OnCreateView (LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View view = inflater.Inflate (Resource.Layout.fragment_nutrition_vegetables, container, false);
            // A year of 1 is the default DateTime, meaning no day was passed, so today is used.
            if(dyOfWeek.Year == 1) dyOfWeek = DateTime.Now;

            _vegetableValue = (TextView)view.FindViewById (Resource.Id.txtVeggyValue);
            veggyPercentage = view.FindViewById<TextView> (Resource.Id.txtVeggyPercent);

            dummyTextView = (TextView)view.FindViewById (Resource.Id.txtDummyTextView);
            myScrollView = (MyHorizontalScrollView)view.FindViewById (Resource.Id.scrollView1);
            myScrollView.TextViewToChange = dummyTextView;
            myScrollView.RootFragment = this;
            // The slider on this page is set up with IsGrain false.
            myScrollView.IsGrain = false;
            myScrollView.IsToday = (DateTime.Now.Date == dyOfWeek.Date);
            // These are read once per view creation; resetValues changes dyOfWeek but does not
            // reload them.
            goals = DatabaseHelper.GetGoalValuesForDate (dyOfWeek);
            goalSettings = DatabaseHelper.GetGoalSettings ();

            root = view;
            SetDimensions ();

            return view;
        }

        public void SetValues() {
            // Totals every vegetable entry for the shared selectingDate rather than dyOfWeek; with
            // no entries the total is 0.
            currentValue = (float)DatabaseHelper.GetDailyNutritionSubtype(MeasurementsHelper.selectingDate.Date, DBEnums.MeasureSubtype.Vegetables).Sum(item => item.Value);
            _vegetableValue.Text = NutritionHelper.GetDisplayValueToC(currentValue);

            age = DatabaseHelper.GetCurrentUser ().Age;
            isMale = DatabaseHelper.GetCurrentUser().Gender == (int)DBEnums.Gender.Male;
            var veg = DatabaseHelper.GetGoalsFromMemory (DBEnums.GoalType.NutritionVegetable);
            // The age and gender default applies until nutrition goals are set, and after that the
            // stored MondayValue is used for every day.
            if(!GlobalBundle.IsNutritionGoalsSet) {
                targetVeggy = CommonBusiness.VegetablesTarget (isMale, age);
            } else {
                targetVeggy = veg.MondayValue;
            }

            // The percentage is truncated to an integer: 1.5 against a target of 2.5 gives 150 /
            // 2.5 = 60, shown as "60%".
            veggyPercentage.Text = (int)((currentValue * 100 / targetVeggy)) + "%";

            // The scroll arrow appears only when this page's day is today.
            if(DateTime.Now.Date != dyOfWeek.Date)
                root.FindViewById<ImageView> (Resource.Id.imgScrollArrow).Visibility = ViewStates.Gone;
            else
                root.FindViewById<ImageView> (Resource.Id.imgScrollArrow).Visibility = ViewStates.Visible;

            myScrollView.IsToday = (DateTime.Now.Date == MeasurementsHelper.selectingDate.Date);
        }

        /// <summary>
        /// currentValue grows at once, but the insert uses the current time and user id 0 for any
        /// selected day. The displayed figures and the host's progress and bar chart update only
        /// after the insert returns.
        /// </summary>
        public void SetCurrentValue (double fruitValue) {
            currentValue += fruitValue;
            var start = DateTime.Now;
            var end = DateTime.Now;

            var userId = 0;

            Task.Factory.StartNew (() => {
                MeasurementsHelper.InsertVegetables ((decimal)fruitValue, start, end, userId);

                mActivity.RunOnUiThread (() => {
                    _vegetableValue.Text = NutritionHelper.GetDisplayValueToC (currentValue);
                    veggyPercentage.Text = (int)((currentValue * 100 / targetVeggy)) + "%";
                    ((NutritionActivity)mActivity).SetVegetableProgressValue ((float)currentValue);
                    ((NutritionActivity)mActivity).SetNutritionProgress(MeasurementsHelper.selectingDate);
                    ((NutritionActivity)mActivity).SetupDataForBarChart ();
                });
            });
        }

        /// <summary>
        /// Updates the two texts without touching currentValue or the database, so SetValues later
        /// restores the stored total.
        /// </summary>
        public void UpdateTextViewOnly (double value) {
            mActivity.RunOnUiThread (() => {
                _vegetableValue.Text = NutritionHelper.GetDisplayValueToC (value);
                veggyPercentage.Text = (int)((value * 100 / targetVeggy)) + "%";
            });
        }

        public void SetScrollView()
        {
            // Posted so the scroll runs after layout, when the content width is known; FullScroll
            // to the right moves to the end.
            myScrollView.Post (new Runnable (() => {
                myScrollView.FullScroll((FocusSearchDirection)Android.Views.FocusSearchDirection.Right);
            }));
        }

        void SetDimensions ()
        {
            DisplayMetrics display = Resources.DisplayMetrics;
            RelativeLayout rl = root.FindViewById<RelativeLayout> (Resource.Id.scrollPanel);
            // Sets the scroll panel to the full screen width in pixels before the view is first
            // laid out.
            rl.LayoutParameters.Width = display.WidthPixels;
        }
    }
}
