/*
 * Shows the protein eaten on the selected day and its share of a daily target, and lets a
 * horizontal slider add amounts. OnAttach keeps the host activity, and OnCreateView finds the
 * views and wires the MyHorizontalScrollView back to this fragment. OnResume and resetValues
 * recompute the figures and scroll the slider to its right end. SetCurrentValue adds an amount in
 * memory, stores it on a background task, then refreshes the texts and the host
 * NutritionActivity's progress and bar chart on the UI thread.
 */
using System;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using GalriVel.common;
using Pivotal.Core.utility;
using DalveTia.Activities;
using Java.Lang;
using GalriVel.HealthActivities;
using GalriVel.AccountSettings;
using DalveTia.Fragments;
using System.Threading.Tasks;
using GalriVel.DailyProgress;
using Pivotal.Core.GlobalConstants;
using GalriVel;
using DalveTia.Helpers;
using System.Diagnostics;
using Activity = Android.App.Activity;
using Xamarin;
using GalriVel.Enums;

namespace DalveTia
{
    public class FragmentProtein : Fragment, ISliderUpdatable
    {
        private DateTime dyOfWeek;
        public FlowerProgress progress;
        private DatePickerFragment fragment;
        private TextView dummyTextView;
        private TextView _proteinValue;
        private TextView proteinPercentage;
        private MyHorizontalScrollView myScrollView;

        private View root;
        float initialX;
        double currentValue;
        string measureUnit;
        Activity mActivity;
        int age;
        bool isMale;
        float targetProtein;

        float oldX = 0;
        bool toClick = true;
        int first = 0;
        int valueToAdd = 1;
        bool isLeftToRight = true;

        /// <summary>
        /// The values live in fields rather than an arguments bundle, and RetainInstance in
        /// OnCreate keeps this instance with its fields across configuration changes.
        /// </summary>
        public static FragmentProtein NewInstance(DateTime day, FlowerProgress prog, DatePickerFragment frag) {
            return new FragmentProtein () {
                dyOfWeek = day,
                progress = prog,
                fragment = frag
            };
        }

        public void resetValues (DateTime day, FlowerProgress prog, DatePickerFragment frag)
        {
            // Does nothing when the fragment is not added or has no progress, because SetValues
            // needs the views made in OnCreateView.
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
            View view = inflater.Inflate (Resource.Layout.fragment_nutrition_protein, container, false);
            // Year 1 means dyOfWeek was never set (DateTime.MinValue), so today is used.
            if(dyOfWeek.Year == 1) dyOfWeek = DateTime.Now;

            _proteinValue = (TextView)view.FindViewById (Resource.Id.txtProteinValue);
            proteinPercentage = view.FindViewById<TextView> (Resource.Id.txtProteinPercent);

            dummyTextView = (TextView)view.FindViewById (Resource.Id.txtDummyTextView);
            myScrollView = (MyHorizontalScrollView)view.FindViewById (Resource.Id.scrollView1);
            myScrollView.TextViewToChange = dummyTextView;
            myScrollView.RootFragment = this;
            myScrollView.IsGrain = true;
            myScrollView.IsToday = (DateTime.Now.Date == dyOfWeek.Date);

            root = view;
            SetDimensions ();

            return view;
        }

        public void SetValues() {
            // Sums every protein entry for MeasurementsHelper.selectingDate, not dyOfWeek; a day
            // with no entries gives 0.
            currentValue = (float)DatabaseHelper.GetDailyNutritionSubtype(MeasurementsHelper.selectingDate.Date, DBEnums.MeasureSubtype.Proteins).Sum(item => item.Value);

            _proteinValue.Text = NutritionHelper.GetDisplayValueToOz (currentValue);

            age = DatabaseHelper.GetCurrentUser ().Age;
            isMale = DatabaseHelper.GetCurrentUser().Gender == (int)DBEnums.Gender.Male;
            var pro = DatabaseHelper.GetGoalsFromMemory (DBEnums.GoalType.NutritionProtein);
            // The default target from gender and age applies until nutrition goals are set, after
            // which MondayValue is the target for every weekday.
            if(!GlobalBundle.IsNutritionGoalsSet) {
                targetProtein = CommonBusiness.ProteinsTarget (isMale, age);
            } else {
                targetProtein = pro.MondayValue;
            }

            // The int cast truncates: 45 against a target of 56 gives 4500 / 56 = 80.36, shown as
            // "80%".
            proteinPercentage.Text = (int)((currentValue * 100 / targetProtein)) + "%";

            // The arrow follows this page's own day, while IsToday below follows the shared
            // selectingDate.
            if(DateTime.Now.Date != dyOfWeek.Date)
                root.FindViewById<ImageView> (Resource.Id.imgScrollArrow).Visibility = ViewStates.Gone;
            else
                root.FindViewById<ImageView> (Resource.Id.imgScrollArrow).Visibility = ViewStates.Visible;
   
            myScrollView.IsToday = (DateTime.Now.Date == MeasurementsHelper.selectingDate.Date);
        }

        /// <summary>
        /// The in-memory total grows before the insert runs. The record is stamped with the current
        /// time and user id 0 whatever day is selected, and the texts and the host's progress
        /// refresh only after the insert returns.
        /// </summary>
        public void SetCurrentValue (double fruitValue) {
            currentValue += fruitValue;
            var start = DateTime.Now;
            var end = DateTime.Now;

            var userId = 0;
            Task.Factory.StartNew (() => {
                MeasurementsHelper.InsertProtein ((decimal)fruitValue, start, end, userId);

                mActivity.RunOnUiThread (() => {
                    _proteinValue.Text = NutritionHelper.GetDisplayValueToOz (currentValue);
                    proteinPercentage.Text = (int)((currentValue * 100 / targetProtein)) + "%";
                    ((NutritionActivity)mActivity).SetProteinProgressValue ((float)currentValue);
                    ((NutritionActivity)mActivity).SetNutritionProgress(MeasurementsHelper.selectingDate);
                    ((NutritionActivity)mActivity).SetupDataForBarChart ();
                });
            });
        }

        /// <summary>
        /// Only the texts change, while currentValue and the database stay as they are, so a later
        /// SetValues shows the stored total again.
        /// </summary>
        public void UpdateTextViewOnly (double value) {
            mActivity.RunOnUiThread (() => {
                _proteinValue.Text = NutritionHelper.GetDisplayValueToOz (value);
                proteinPercentage.Text = (int)((value * 100 / targetProtein)) + "%";
            });
        }

        public void SetScrollView()
        {
            // Posting defers the scroll until the view has been laid out, so FullScroll to the
            // right has a measured width.
            myScrollView.Post (new Runnable (() => {
                myScrollView.FullScroll((FocusSearchDirection)Android.Views.FocusSearchDirection.Right);
            }));
        }

        void SetDimensions ()
        {
            DisplayMetrics display = Resources.DisplayMetrics;
            RelativeLayout rl = root.FindViewById<RelativeLayout> (Resource.Id.scrollPanel);
            // The scroll panel is made as wide as the screen in pixels, set from OnCreateView
            // before the first layout pass.
            rl.LayoutParameters.Width = display.WidthPixels;
        }
    }
}
