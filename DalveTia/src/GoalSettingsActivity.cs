/*
 * Shows and edits the user's sleep, hydration, activity, steps, weight, calories and nutrition
 * goals on one Android screen. At creation each Initialize method loads its goal, fills its views
 * and sets which layouts are visible. The switch and click handlers are attached only after that,
 * and baseline copies of the goals are taken last. Top-level switches edit the shared goal
 * settings object, and the public Update methods take a picked value and write it into a view.
 * Saving copies the screen text back into the goal objects, then a worker thread writes them to
 * the local database and the cloud and posts the outcome to the UI thread. A communication service
 * is started and bound alongside, and its binder is kept once the connection reports back.
 */
using System;
using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;
using DalveTia.Activities;
using DalveTia.Controls.TimePicker;
using System.Globalization;
using Android.Content;
using Android.Content.PM;
using AndroidHUD; 
using System.Threading;
using System.Linq;

namespace DalveTia
{
    /// <summary>
    /// Activity to Set the Goal for users
    /// </summary>
    [Activity(Label = "GoalSettingsActivity", ParentActivity = typeof(MainScreenActivity), ScreenOrientation = ScreenOrientation.Portrait)]
    public class GoalSettingsActivity : BaseActivity
    {
        //Globals
        const int WEIGHT_PICKER_DIALOG_ID = 0;
        /// <summary>
        /// Holds the on/off and day-specific flags for every goal except nutrition. It starts as
        /// the global settings object, and the switch handlers set its flags directly. At save it
        /// is replaced by a fresh object from GetGoalSettings, and that object is what gets
        /// written.
        /// </summary>
        DbGoalSettings goalSettings;
        /// <summary>
        /// Hydration targets are kept in ml for each of the seven days. The object returned by
        /// GetGoalsFromMemory is changed in place at save and then handed to the save thread.
        /// </summary>
        DbGoal hydrationGoal;
        /// <summary>
        /// Steps and calories hold plain numeric daily targets. Sleep and activity hold values that
        /// are parsed at save with GetMinutesFromTimeString.
        /// </summary>
        DbGoal stepsGoal;
        DbGoal caloriesGoal;
        /// <summary>
        /// Every one of the seven days holds the same target weight. UpdateWeightGoalSettings
        /// writes them all, and the weight loader reads only Monday.
        /// </summary>
        DbGoal weightGoal;
        DbGoal sleepGoal;
        DbGoal activityGoal;
        /// <summary>
        /// The five nutrition goals are not part of DbGoalSettings. Whether they are active is
        /// tracked by GlobalBundle.IsNutritionGoalsSet, and each one keeps a single value copied to
        /// all seven days.
        /// </summary>
        DbGoal grainGoalDB;
        DbGoal fruitGoalDB;
        DbGoal dairyGoalDB;
        DbGoal vegatableGoalDB;
        DbGoal proteinGoalDB;

        /// <summary>
        /// Baseline copies of the goals as loaded. IsSettingsChanged compares against them, and
        /// they are rebuilt after a successful save. The nutrition goals have no baseline.
        /// </summary>
        DbGoalSettings oldGoalSettings;
        DbGoal oldHydrationGoal;
        DbGoal oldStepsGoal;
        DbGoal oldCaloriesGoal;
        DbGoal oldWeightGoal;
        DbGoal oldSleepGoal;
        DbGoal oldActivityGoal;

        /// <summary>
        /// Read once in OnCreate. OnResume does not refresh it, so the hydration conversions keep
        /// the unit that was in effect when the screen was created.
        /// </summary>
        string unit;

        #region Controls
        //sleep
        Switch sleepSwitch, sleepDailySwitch;
        LinearLayout sleepSettings, sleepEverydayValueLayout, sleepDailySettingsLayout;
        /// <summary>
        /// Sleep values are TextViews, not EditTexts. They change only when a picker writes into
        /// them, in the "&lt;hours&gt;h&lt;minutes&gt;" form that UpdateTimeGoalSettings produces.
        /// </summary>
        TextView sleepEverydayValueEditText, sleepSundayValue, sleepMondayValue, sleepTuesdayValue, sleepWednesdayValue, sleepThursdayValue, sleepFridayValue, sleepSaturdayValue;
        //hydration
        Switch hydrationSwitch, hydrationDailySwitch;
        LinearLayout hydrationSettings, hydrationEverydayValueLayout, hydrationDailySettingsLayout;
        /// <summary>
        /// Hydration values are typed directly. They show the number in the user's unit, which is
        /// ml or a rounded imperial figure.
        /// </summary>
        EditText hydrationEverydayValueEditText, hydrationSundayValue, hydrationMondayValue, hydrationTuesdayValue, hydrationWednesdayValue, hydrationThursdayValue, hydrationFridayValue, hydrationSaturdayValue;
        /// <summary>
        /// These unit labels are set once during loading, to "oz" or "ml".
        /// </summary>
        TextView hydrationMsrUnit, hydrationMsrUnitSunday, hydrationMsrUnitMonday, hydrationMsrUnitTuesday, hydrationMsrUnitWednesday, hydrationMsrUnitThursday, hydrationMsrUnitFriday, hydrationMsrUnitSaturday;
        //activity
        Switch activitySwitch, activityDailySwitch;
        LinearLayout activitySettings, activityEverydayValueLayout, activityDailySettingsLayout;
        /// <summary>
        /// Like sleep, the activity values are click-only TextViews and are edited through the time
        /// picker.
        /// </summary>
        TextView activityEverydayValueEditText, activitySundayValue, activityMondayValue, activityTuesdayValue, activityWednesdayValue, activityFridayValue, activityThursdayValue, activitySaturdayValue;
        //steps
        Switch stepsSwitch, stepsDailySwitch;
        LinearLayout stepsSettings, stepsEverydayValueLayout, stepsDailySettingsLayout;
        /// <summary>
        /// Steps are typed as whole numbers, one field for every day plus the everyday field.
        /// </summary>
        EditText stepsEverydayValueEditText, stepsSundayValue, stepsMondayValue, stepsTuesdayValue, stepsWednesdayValue, stepsFridayValue, stepsThursdayValue, stepsSaturdayValue;
        //weight
        Switch weightSwitch;
        LinearLayout weightSettings;
        /// <summary>
        /// weightGoalChange is the clickable label that opens the weight picker and shows the
        /// "lose"/"gain" text. weightGoalValue shows the target weight, and weightCurrentValue
        /// shows the latest stored weight.
        /// </summary>
        TextView weightGoalChange, weightStartDate, weightGoalValue, weightCurrentValue;
        //nutrition
        Switch nutritionSwitch;
        LinearLayout nutritionSettings;
        /// <summary>
        /// Each nutrition TextView opens the nutrition picker when clicked. Its text is parsed at
        /// save into all seven days of the matching goal.
        /// </summary>
        TextView grainGoal, fruitGoal, dairyGoal, vegetableGoal, proteinGoal;
        //calories
        Switch caloriesSwitch, caloriesDailySwitch;
        LinearLayout caloriesSettings, caloriesEverydayValueLayout, caloriesDailySettingsLayout;
        /// <summary>
        /// Calories are typed as whole numbers, using the same everyday/per-day layout as steps.
        /// </summary>
        EditText caloriesEverydayValueEditText, caloriesSundayValue, caloriesMondayValue, caloriesTuesdayValue, caloriesWednesdayValue, caloriesThursdayValue, caloriesFridayValue, caloriesSaturdayValue;
        #endregion

        /// <summary>
        /// Set to true by CommunicationServiceConnection when the service returns a
        /// CommunicationServiceBinder, and back to false when the service disconnects.
        /// </summary>
        bool isBound;
        CommunicationServiceBinder commSvcBinder;
        /// <summary>
        /// Created in InitServiceConnection and passed to BindService, which sends the connect and
        /// disconnect callbacks to it.
        /// </summary>
        CommunicationServiceConnection commServiceConnection;
        #region Activity Events
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            ActionBar.SetCustomView(Resource.Layout.action_bar_layout_back_only);
            // The mask argument limits the change to the ShowCustom flag, so the custom view is
            // switched on and the other display options are left as they were.
            ActionBar.SetDisplayOptions(ActionBarDisplayOptions.ShowCustom, ActionBarDisplayOptions.ShowCustom);
            ActionBar.SetDisplayHomeAsUpEnabled(true);
            // The title view belongs to the custom action bar layout set above, so it can be found
            // before SetContentView.
            FindViewById<TextView>(Resource.Id.TitleTextView).Text = "Goal Settings";
            // Cached once per activity. GetHydrationValueString and GetHydrationValue use this
            // value.
            unit = UserDefaultsHelper.GetMeasurementUnit();
            //create view
            SetContentView(Resource.Layout.GoalSettings);
            //If there is an existing service running returns a binder from the service
            InitServiceConnection();
            // Loads the goals and wires handlers. The Checked values set during loading happen
            // before the handlers are attached, so they do not fire them.
            InitializeEvents();
            // Keeps the soft keyboard hidden when the window gets focus, so the typed hydration,
            // steps and calories fields do not open it on arrival.
            Window.SetSoftInputMode(SoftInput.StateAlwaysHidden);
            GoogleAnalyticsHelper.SendAppView(this);
        }

        protected override void OnStart()
        {
            base.OnStart();
            // Paired with ReportActivityStop in OnStop, so that analytics can measure how long the
            // screen was visible.
            Android.Gms.Analytics.GoogleAnalytics.GetInstance(this).ReportActivityStart(this);
        }

        protected override void OnResume()
        {
            base.OnResume();
            // Clears cached culture data so number and date formats follow any locale change made
            // while away.
            CultureInfo.CurrentCulture.ClearCachedData();
        }

        protected override void OnStop()
        {
            base.OnStop();   
            Android.Gms.Analytics.GoogleAnalytics.GetInstance(this).ReportActivityStop(this);
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            //must be overridden or it wont show.
            MenuInflater.Inflate(Resource.Menu.ActionBarItems, menu);
            // Returning true lets the inflated menu show, and so gives access to the save item.
            return true;
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            // Any other item, including Up/home, closes the screen without saving.
            if (item.ItemId == Resource.Id.ActionBarItem1)
            {
                OnSaveGoalsClick();
            }
            else
                Finish();
            // Every selection is reported as handled, so the base class does not process it again.
            return true;
        }
        #endregion

        #region UI Events
        void InitializeEvents()
        {
            InitializeComponents();
            //set events
            sleepSwitch.CheckedChange += GoalSettingSwitchOnClickEvent;
            hydrationSwitch.CheckedChange += GoalSettingSwitchOnClickEvent;
            activitySwitch.CheckedChange += GoalSettingSwitchOnClickEvent;
            stepsSwitch.CheckedChange += GoalSettingSwitchOnClickEvent;
            weightSwitch.CheckedChange += GoalSettingSwitchOnClickEvent;
            nutritionSwitch.CheckedChange += GoalSettingSwitchOnClickEvent;
            caloriesSwitch.CheckedChange += GoalSettingSwitchOnClickEvent;

            //day specific switches
            sleepDailySwitch.CheckedChange += GoalSettingDailySwitchOnClickEvent;
            hydrationDailySwitch.CheckedChange += GoalSettingDailySwitchOnClickEvent;
            activityDailySwitch.CheckedChange += GoalSettingDailySwitchOnClickEvent;
            stepsDailySwitch.CheckedChange += GoalSettingDailySwitchOnClickEvent;
            caloriesDailySwitch.CheckedChange += GoalSettingDailySwitchOnClickEvent;

            // The weight label and the five nutrition labels open picker dialogs instead of
            // accepting typed input.
            weightGoalChange.Click += OnWeightGoalChangeClick;
            grainGoal.Click += OnNutritionGoalClick;
            fruitGoal.Click += OnNutritionGoalClick;
            dairyGoal.Click += OnNutritionGoalClick;
            vegetableGoal.Click += OnNutritionGoalClick;
            proteinGoal.Click += OnNutritionGoalClick;
        }

        void InitializeComponents()
        {
            // This is the shared global settings object. The switch handlers change it in place
            // until UpdateGoalSettingsBasedOnScreenValue replaces the reference.
            goalSettings = GlobalBundle.dbAllGoalSettings;
            // Every loader except the nutrition one reads flags from goalSettings, so goalSettings
            // has to be assigned before they run. Each loader fetches its own goal and finds its
            // own views.
            InitializeSleepComponents();
            InitializeHydrationComponents();
            InitializeActivityComponents();
            InitializeStepsComponents();
            InitializeWeightComponents();
            InitializeCaloriesComponents();
            InitializeNutritionComponents();
            // Must run after every Initialize method, because it copies the goal objects they
            // load.
            UpdateOldGoalSettings();
        }
            
        void InitializeNutritionComponents()
        {
            // Each nutrition type is a separate goal record. All five are loaded whether or not
            // nutrition is switched on, because saving always parses and writes them.
            grainGoalDB = DatabaseHelper.GetGoalsFromMemory(DBEnums.GoalType.NutritionGrain);
            fruitGoalDB = DatabaseHelper.GetGoalsFromMemory(DBEnums.GoalType.NutritionFruit);
            dairyGoalDB = DatabaseHelper.GetGoalsFromMemory(DBEnums.GoalType.NutritionDairy);
            vegatableGoalDB = DatabaseHelper.GetGoalsFromMemory(DBEnums.GoalType.NutritionVegetable);
            proteinGoalDB = DatabaseHelper.GetGoalsFromMemory(DBEnums.GoalType.NutritionProtein);

            nutritionSwitch = FindViewById<Switch>(Resource.Id.NutritionSwitch);
            nutritionSettings = FindViewById<LinearLayout>(Resource.Id.NutritionSettigs);
            grainGoal = FindViewById<TextView>(Resource.Id.GrainGoal);
            fruitGoal = FindViewById<TextView>(Resource.Id.FruitGoal);
            dairyGoal = FindViewById<TextView>(Resource.Id.DairyGoal);
            vegetableGoal = FindViewById<TextView>(Resource.Id.VegetableGoal);
            proteinGoal = FindViewById<TextView>(Resource.Id.ProteinGoal);

            // The nutrition state comes from the global flag, not from goalSettings, because the
            // settings object has no nutrition field.
            if (GlobalBundle.IsNutritionGoalsSet)
            {
                nutritionSwitch.Checked = true;
                nutritionSettings.Visibility = ViewStates.Visible;
                // All nutrition days hold the same value, so Monday stands for the whole week.
                // "0.0#" always shows at least one decimal, for example 2 gives "2.0".
                grainGoal.Text = grainGoalDB.MondayValue.ToString("0.0#");
                fruitGoal.Text = fruitGoalDB.MondayValue.ToString("0.0#");
                dairyGoal.Text = dairyGoalDB.MondayValue.ToString("0.0#");
                vegetableGoal.Text = vegatableGoalDB.MondayValue.ToString("0.0#");
                proteinGoal.Text = proteinGoalDB.MondayValue.ToString("0.0#");
            }
            else
            {
                nutritionSwitch.Checked = false;
                // When nutrition is off the TextViews keep the text from the layout, and saving
                // still parses that text into all five nutrition goals.
                nutritionSettings.Visibility = ViewStates.Gone;

            }
        }

        void InitializeSleepComponents()
        {
            // Loaded before the views are found. If it were null, the value formatting further
            // down would fail.
            sleepGoal = DatabaseHelper.GetGoalsFromMemory(DBEnums.GoalType.Sleep);
            //Sleep
            sleepSwitch = FindViewById<Switch>(Resource.Id.SleepSwitch);
            sleepDailySwitch = FindViewById<Switch>(Resource.Id.SleepDailySwitch);
            sleepEverydayValueLayout = FindViewById<LinearLayout>(Resource.Id.SleepEverydayValueLayout);
            sleepDailySettingsLayout = FindViewById<LinearLayout>(Resource.Id.SleepDailySettingsLayout);
            sleepSettings = FindViewById<LinearLayout>(Resource.Id.SleepSettings);
            // When the goal is off, neither switch and neither layout is set here, so their layout
            // defaults remain. The daily switch therefore keeps its default state too.
            if (goalSettings.IsSleepGoalOn)
            {
                sleepSwitch.Checked = true;
                sleepSettings.Visibility = ViewStates.Visible;
                if (goalSettings.IsSleepDaySpecific)
                {
                    // With daily-specific goals disabled, a goal stored as day-specific is shown
                    // in everyday mode, using the Monday value.
                    if (DatabaseHelper.enable_daily_specific_goal)
                    {
                        sleepDailySwitch.Checked = true;
                        sleepDailySettingsLayout.Visibility = ViewStates.Visible;
                    }
                    else
                    {
                        sleepDailySwitch.Checked = false;
                        sleepEverydayValueLayout.Visibility = ViewStates.Visible;
                        sleepDailySettingsLayout.Visibility = ViewStates.Gone;
                    }
                }
                else
                {
                    sleepDailySwitch.Checked = false;
                    sleepEverydayValueLayout.Visibility = ViewStates.Visible;
                    sleepDailySettingsLayout.Visibility = ViewStates.Gone;
                }
            }

        
            // The everyday value and all seven day values are loaded even when the goal is off or
            // in everyday mode. Turning the daily switch on later then shows the stored days.
            sleepEverydayValueEditText = FindViewById<TextView>(Resource.Id.SleepEverydayValue);
            // Stored minutes are cast to int, so any fraction is dropped before formatting. The
            // everyday field shows the Monday value.
            sleepEverydayValueEditText.Text =  MeasurementsHelper.GetHoursValueString((int)sleepGoal.MondayValue);
            // All eight sleep fields get this handler, and sleep has no typed input.
            sleepEverydayValueEditText.Click += OnSleepEverydayClick;

            // Per-day values are filled in even when only the everyday layout is visible. In
            // everyday mode, saving overwrites them with the everyday text.
            sleepSundayValue = FindViewById<TextView>(Resource.Id.SleepSundayValue);
            sleepSundayValue.Text = MeasurementsHelper.GetHoursValueString((int)sleepGoal.SundayValue);
            sleepSundayValue.Click += OnSleepEverydayClick;

            sleepMondayValue = FindViewById<TextView>(Resource.Id.SleepMondayValue);
            sleepMondayValue.Text = MeasurementsHelper.GetHoursValueString((int)sleepGoal.MondayValue);
            sleepMondayValue.Click += OnSleepEverydayClick;

            sleepTuesdayValue = FindViewById<TextView>(Resource.Id.SleepTuesdayValue);
            sleepTuesdayValue.Text = MeasurementsHelper.GetHoursValueString((int)sleepGoal.TuesdayValue);
            sleepTuesdayValue.Click += OnSleepEverydayClick;

            sleepWednesdayValue = FindViewById<TextView>(Resource.Id.SleepWednesdayValue);
            sleepWednesdayValue.Text = MeasurementsHelper.GetHoursValueString((int)sleepGoal.WednesdayValue);
            sleepWednesdayValue.Click += OnSleepEverydayClick;

            sleepThursdayValue = FindViewById<TextView>(Resource.Id.SleepThursdayValue);
            sleepThursdayValue.Text = MeasurementsHelper.GetHoursValueString((int)sleepGoal.ThursdayValue);
            sleepThursdayValue.Click += OnSleepEverydayClick;

            sleepFridayValue = FindViewById<TextView>(Resource.Id.SleepFridayValue);
            sleepFridayValue.Text = MeasurementsHelper.GetHoursValueString((int)sleepGoal.FridayValue);
            sleepFridayValue.Click += OnSleepEverydayClick;

            sleepSaturdayValue = FindViewById<TextView>(Resource.Id.SleepSaturdayValue);
            sleepSaturdayValue.Text = MeasurementsHelper.GetHoursValueString((int)sleepGoal.SaturdayValue);
            sleepSaturdayValue.Click += OnSleepEverydayClick;
        }

        void InitializeHydrationComponents()
        {
            hydrationGoal = DatabaseHelper.GetGoalsFromMemory(DBEnums.GoalType.Hydration);
            //Hydration
            hydrationSwitch = FindViewById<Switch>(Resource.Id.HydrationSwitch);
            hydrationDailySwitch = FindViewById<Switch>(Resource.Id.HydrationDailySwitch);
            hydrationEverydayValueLayout = FindViewById<LinearLayout>(Resource.Id.HydrationEverydayValueLayout);
            hydrationDailySettingsLayout = FindViewById<LinearLayout>(Resource.Id.HydrationDailySettingsLayout);
            hydrationSettings = FindViewById<LinearLayout>(Resource.Id.HydrationSettings);
            // This follows the same three-way visibility logic as sleep: off, day-specific when
            // the global flag allows it, or everyday.
            if (goalSettings.IsHydrationGoalOn)
            {
                hydrationSwitch.Checked = true;
                hydrationSettings.Visibility = ViewStates.Visible;
                if (goalSettings.IsHydrationDaySpecific)
                {
                    if (DatabaseHelper.enable_daily_specific_goal)
                    {
                        hydrationDailySwitch.Checked = true;
                        hydrationDailySettingsLayout.Visibility = ViewStates.Visible;
                    }
                    else
                    {
                        hydrationDailySwitch.Checked = false;
                        hydrationEverydayValueLayout.Visibility = ViewStates.Visible;
                        hydrationDailySettingsLayout.Visibility = ViewStates.Gone;
                    }
                }
                else
                {
                    hydrationDailySwitch.Checked = false;
                    hydrationEverydayValueLayout.Visibility = ViewStates.Visible;
                    hydrationDailySettingsLayout.Visibility = ViewStates.Gone;
                }
            }

            // Hydration fields are EditTexts with no click handler. Whatever the user types is
            // compared with the stored value at save.
            hydrationEverydayValueEditText = FindViewById<EditText>(Resource.Id.HydrationEverydayValue);
            // Hydration is stored in ml and shown in the user's unit through
            // GetHydrationValueString.
            hydrationEverydayValueEditText.Text = GetHydrationValueString((int)hydrationGoal.MondayValue);

            hydrationSundayValue = FindViewById<EditText>(Resource.Id.HydrationSundayValue);
            hydrationSundayValue.Text = GetHydrationValueString((int)hydrationGoal.SundayValue);

            hydrationMondayValue = FindViewById<EditText>(Resource.Id.HydrationMondayValue);
            hydrationMondayValue.Text = GetHydrationValueString((int)hydrationGoal.MondayValue);

            hydrationTuesdayValue = FindViewById<EditText>(Resource.Id.HydrationTuesdayValue);
            hydrationTuesdayValue.Text = GetHydrationValueString((int)hydrationGoal.TuesdayValue);

            hydrationWednesdayValue = FindViewById<EditText>(Resource.Id.HydrationWednesdayValue);
            hydrationWednesdayValue.Text = GetHydrationValueString((int)hydrationGoal.WednesdayValue);

            hydrationThursdayValue = FindViewById<EditText>(Resource.Id.HydrationThursdayValue);
            hydrationThursdayValue.Text = GetHydrationValueString((int)hydrationGoal.ThursdayValue);

            hydrationFridayValue = FindViewById<EditText>(Resource.Id.HydrationFridayValue);
            hydrationFridayValue.Text = GetHydrationValueString((int)hydrationGoal.FridayValue);

            hydrationSaturdayValue = FindViewById<EditText>(Resource.Id.HydrationSaturdayValue);
            hydrationSaturdayValue.Text = GetHydrationValueString((int)hydrationGoal.SaturdayValue);

            // The eight unit labels next to the hydration fields are found here and all get the
            // same text below.
            hydrationMsrUnit = FindViewById<TextView>(Resource.Id.HydrationMsrUnit);
            hydrationMsrUnitSunday = FindViewById<TextView>(Resource.Id.HydrationMsrUnitSunday);
            hydrationMsrUnitMonday = FindViewById<TextView>(Resource.Id.HydrationMsrUnitMonday);
            hydrationMsrUnitTuesday = FindViewById<TextView>(Resource.Id.HydrationMsrUnitTuesday);
            hydrationMsrUnitWednesday = FindViewById<TextView>(Resource.Id.HydrationMsrUnitWednesday);
            hydrationMsrUnitThursday = FindViewById<TextView>(Resource.Id.HydrationMsrUnitThursday);
            hydrationMsrUnitFriday = FindViewById<TextView>(Resource.Id.HydrationMsrUnitFriday);
            hydrationMsrUnitSaturday = FindViewById<TextView>(Resource.Id.HydrationMsrUnitSaturday);

            // Reads the unit again instead of using the cached field. Only "Imperial" switches the
            // labels to oz.
            if (UserDefaultsHelper.GetMeasurementUnit() == "Imperial")
            {
                hydrationMsrUnit.Text = "oz";
                hydrationMsrUnitSunday.Text = "oz";
                hydrationMsrUnitMonday.Text = "oz";
                hydrationMsrUnitTuesday.Text = "oz";
                hydrationMsrUnitWednesday.Text = "oz";
                hydrationMsrUnitThursday.Text = "oz";
                hydrationMsrUnitFriday.Text = "oz";
                hydrationMsrUnitSaturday.Text = "oz";
            }
            else
            {
                hydrationMsrUnit.Text = "ml";
                hydrationMsrUnitSunday.Text = "ml";
                hydrationMsrUnitMonday.Text = "ml";
                hydrationMsrUnitTuesday.Text = "ml";
                hydrationMsrUnitWednesday.Text = "ml";
                hydrationMsrUnitThursday.Text = "ml";
                hydrationMsrUnitFriday.Text = "ml";
                hydrationMsrUnitSaturday.Text = "ml";
            }
        }

        void InitializeActivityComponents()
        {
            // Activity uses the same load-and-display pattern as sleep, and its values are
            // formatted with GetHoursValueString too.
            activityGoal = DatabaseHelper.GetGoalsFromMemory(DBEnums.GoalType.Activity);
            //Activity
            activitySwitch = FindViewById<Switch>(Resource.Id.ActivitySwitch);
            activityDailySwitch = FindViewById<Switch>(Resource.Id.ActivityDailySwitch);
            activityEverydayValueLayout = FindViewById<LinearLayout>(Resource.Id.ActivityEverydayValueLayout);
            activityDailySettingsLayout = FindViewById<LinearLayout>(Resource.Id.ActivityDailySettingsLayout);
            activitySettings = FindViewById<LinearLayout>(Resource.Id.ActivitySettings);
            // When activity is off, the switch and layouts are left at their layout defaults.
            if (goalSettings.IsActivityGoalOn)
            {
                activitySwitch.Checked = true;
                activitySettings.Visibility = ViewStates.Visible;
                if (goalSettings.IsActivityDaySpecific)
                {
                    if (DatabaseHelper.enable_daily_specific_goal)
                    {
                        activityDailySwitch.Checked = true;
                        activityDailySettingsLayout.Visibility = ViewStates.Visible;
                    }
                    else
                    {
                        activityDailySwitch.Checked = false;
                        activityEverydayValueLayout.Visibility = ViewStates.Visible;
                        activityDailySettingsLayout.Visibility = ViewStates.Gone;
                    }

                }
                else
                {
                    activityDailySwitch.Checked = false;
                    activityEverydayValueLayout.Visibility = ViewStates.Visible;
                    activityDailySettingsLayout.Visibility = ViewStates.Gone;
                }
            }

            // The activity fields are TextViews, so they can only be changed through the time
            // picker.
            activityEverydayValueEditText = FindViewById<TextView>(Resource.Id.ActivityEverydayValue);
            activityEverydayValueEditText.Text = MeasurementsHelper.GetHoursValueString((int)activityGoal.MondayValue);
            // Activity fields use the same time picker handler as sleep. The picker writes back to
            // whichever TextView was clicked.
            activityEverydayValueEditText.Click += OnSleepEverydayClick;

            activitySundayValue = FindViewById<TextView>(Resource.Id.ActivitySundayValue);
            activitySundayValue.Text = MeasurementsHelper.GetHoursValueString((int)activityGoal.SundayValue);
            activitySundayValue.Click += OnSleepEverydayClick;

            activityMondayValue = FindViewById<TextView>(Resource.Id.ActivityMondayValue);
            activityMondayValue.Text = MeasurementsHelper.GetHoursValueString((int)activityGoal.MondayValue);
            activityMondayValue.Click += OnSleepEverydayClick;

            activityTuesdayValue = FindViewById<TextView>(Resource.Id.ActivityTuesdayValue);
            activityTuesdayValue.Text = MeasurementsHelper.GetHoursValueString((int)activityGoal.TuesdayValue);
            activityTuesdayValue.Click += OnSleepEverydayClick;

            activityWednesdayValue = FindViewById<TextView>(Resource.Id.ActivityWednesdayValue);
            activityWednesdayValue.Text = MeasurementsHelper.GetHoursValueString((int)activityGoal.WednesdayValue);
            activityWednesdayValue.Click += OnSleepEverydayClick;

            activityThursdayValue = FindViewById<TextView>(Resource.Id.ActivityThursdayValue);
            activityThursdayValue.Text = MeasurementsHelper.GetHoursValueString((int)activityGoal.ThursdayValue);
            activityThursdayValue.Click += OnSleepEverydayClick;

            activityFridayValue = FindViewById<TextView>(Resource.Id.ActivityFridayValue);
            activityFridayValue.Text = MeasurementsHelper.GetHoursValueString((int)activityGoal.FridayValue);
            activityFridayValue.Click += OnSleepEverydayClick;

            activitySaturdayValue = FindViewById<TextView>(Resource.Id.ActivitySaturdayValue);
            activitySaturdayValue.Text = MeasurementsHelper.GetHoursValueString((int)activityGoal.SaturdayValue);
            activitySaturdayValue.Click += OnSleepEverydayClick;
        }

        void InitializeStepsComponents()
        {
            // Steps use the same everyday/day-specific visibility rules as the other daily goals.
            stepsGoal = DatabaseHelper.GetGoalsFromMemory(DBEnums.GoalType.Steps);
            //Steps
            stepsSwitch = FindViewById<Switch>(Resource.Id.StepsSwitch);
            stepsDailySwitch = FindViewById<Switch>(Resource.Id.StepsDailySwitch);
            stepsEverydayValueLayout = FindViewById<LinearLayout>(Resource.Id.StepsEverydayValueLayout);
            stepsDailySettingsLayout = FindViewById<LinearLayout>(Resource.Id.StepsDailySettingsLayout);
            stepsSettings = FindViewById<LinearLayout>(Resource.Id.StepsSettings);
            // When steps are off, nothing here sets the switch or the layouts.
            if (goalSettings.IsStepsGoalOn)
            {
                stepsSwitch.Checked = true;
                stepsSettings.Visibility = ViewStates.Visible;
                if (goalSettings.IsStepsDaySpecific)
                {
                    if (DatabaseHelper.enable_daily_specific_goal)
                    {
                        stepsDailySwitch.Checked = true;
                        stepsDailySettingsLayout.Visibility = ViewStates.Visible;
                    }
                    else
                    {
                        stepsDailySwitch.Checked = false;
                        stepsEverydayValueLayout.Visibility = ViewStates.Visible;
                        stepsDailySettingsLayout.Visibility = ViewStates.Gone;
                    }
                }
                else
                {
                    stepsDailySwitch.Checked = false;
                    stepsEverydayValueLayout.Visibility = ViewStates.Visible;
                    stepsDailySettingsLayout.Visibility = ViewStates.Gone;

                }
            }

            // This is an EditText, and its text is copied to every day field at save when steps
            // are in everyday mode.
            stepsEverydayValueEditText = FindViewById<EditText>(Resource.Id.StepsEverydayValue);
            // Steps are shown as whole numbers; any fraction is truncated.
            stepsEverydayValueEditText.Text = ((int)stepsGoal.MondayValue).ToString();

            stepsSundayValue = FindViewById<EditText>(Resource.Id.StepsSundayValue);
            stepsSundayValue.Text = ((int)stepsGoal.SundayValue).ToString();

            stepsMondayValue = FindViewById<EditText>(Resource.Id.StepsMondayValue);
            stepsMondayValue.Text = ((int)stepsGoal.MondayValue).ToString();

            stepsTuesdayValue = FindViewById<EditText>(Resource.Id.StepsTuesdayValue);
            stepsTuesdayValue.Text = ((int)stepsGoal.TuesdayValue).ToString();

            stepsWednesdayValue = FindViewById<EditText>(Resource.Id.StepsWednesdayValue);
            stepsWednesdayValue.Text = ((int)stepsGoal.WednesdayValue).ToString();

            stepsThursdayValue = FindViewById<EditText>(Resource.Id.StepsThursdayValue);
            stepsThursdayValue.Text = ((int)stepsGoal.ThursdayValue).ToString();

            stepsFridayValue = FindViewById<EditText>(Resource.Id.StepsFridayValue);
            stepsFridayValue.Text = ((int)stepsGoal.FridayValue).ToString();

            stepsSaturdayValue = FindViewById<EditText>(Resource.Id.StepsSaturdayValue);
            stepsSaturdayValue.Text = ((int)stepsGoal.SaturdayValue).ToString();
        }

        void InitializeWeightComponents()
        {
            weightGoal = DatabaseHelper.GetGoalsFromMemory(DBEnums.GoalType.Weight);
            // This label only chooses the display unit. The stored goal and the current weight
            // stay in kg.
            var measurementUnit = "kg";
            if (UserDefaultsHelper.GetMeasurementUnit() == "Imperial")
                measurementUnit = "lbs";
            // .Value is taken directly, so a stored weight must exist for today or earlier, or
            // this screen fails to open.
            decimal currentWeight = DatabaseHelper.GetLastWeightForDate(DateTime.Now).Value;
            // Only Monday is read, because UpdateWeightGoalSettings gives all seven days the same
            // target.
            float goalWeight = weightGoal.MondayValue;
            // A goal below the current weight means losing; an equal goal counts as gaining.
            bool weightLose = goalWeight < (float)currentWeight;
            //Weight
            weightSwitch = FindViewById<Switch>(Resource.Id.WeightSwitch);
            weightSettings = FindViewById<LinearLayout>(Resource.Id.WeightSettings);
            weightGoalChange = FindViewById<TextView>(Resource.Id.WeightGoalValue);
            weightStartDate = FindViewById<TextView>(Resource.Id.WeightStartDateValue);
            weightGoalValue = FindViewById<TextView>(Resource.Id.WeightGoalETA);
            weightCurrentValue = FindViewById<TextView>(Resource.Id.WeightCurrentValue);

            // The "#.#" format drops a trailing zero and prints nothing for 0. For example, 72.0
            // gives "72kg".
            var currentWeightString = currentWeight.ToString("#.#") + "kg";
            if (measurementUnit != "kg")
            {
                // In lbs mode the kg figure is converted first and then formatted with the same
                // "#.#" pattern.
                currentWeightString = MeasurementsHelper.GetImperialWeightNumber((float)currentWeight).ToString("#.#") + "lbs";
            }
            weightCurrentValue.Text = currentWeightString.Trim();

            if (goalSettings.IsWeightGoalOn)
            {
                weightSwitch.Checked = true;
                weightSettings.Visibility = ViewStates.Visible;
            }
            else
            {
                // When the goal is off, the start date and the target show the default_value
                // resource string. The change label is not set on this path.
                weightStartDate.Text = this.GetString(Resource.String.default_value);
                weightGoalValue.Text = this.GetString(Resource.String.default_value);
            }
            // The change text, start date and goal value are filled only when the goal is on and a
            // target is stored. Otherwise the layout defaults remain.
            if (goalSettings.IsWeightGoalOn && (goalWeight != 0))
            {
                string weightGoalChangeString = weightLose ? "lose " : "gain ";
                // In kg both values are rounded to one decimal before subtracting. For example,
                // 80.04 and 75.0 give "lose 5 kg". In lbs the raw difference is converted first.
                weightGoalChangeString += (measurementUnit == "kg"
                    ? Math.Abs((float)Math.Round(currentWeight, 1) - Math.Round(goalWeight, 1)).ToString("#.#")
                    : MeasurementsHelper.GetImperialWeightNumber(Math.Abs((float)currentWeight - goalWeight)).ToString("#.#")) + " " + measurementUnit;
                weightGoalChange.Text = weightGoalChangeString;
                // Uses the same yyyy-MM-dd format that UpdateWeightGoalSettings writes when a new
                // target is picked.
                weightStartDate.Text = weightGoal.GoalTrackingStart.ToString("yyyy-MM-dd");
                // The value is cast to decimal before formatting. For example, a 75 kg goal
                // displays as "75 kg", because "#.#" drops the trailing zero.
                weightGoalValue.Text = (measurementUnit == "kg"
                    ? ((decimal)goalWeight).ToString("#.#")
                    : ((decimal)MeasurementsHelper.GetImperialWeightNumber(goalWeight)).ToString("#.#")) + " " + measurementUnit;
            }
            
        }

        void InitializeCaloriesComponents()
        {
            // Calorie goals are stored under the CalorieBurn goal type.
            caloriesGoal = DatabaseHelper.GetGoalsFromMemory(DBEnums.GoalType.CalorieBurn);
            //Calories
            caloriesSwitch = FindViewById<Switch>(Resource.Id.CaloriesSwitch);
            caloriesDailySwitch = FindViewById<Switch>(Resource.Id.CaloriesDailySwitch);
            caloriesEverydayValueLayout = FindViewById<LinearLayout>(Resource.Id.CaloriesEverydayValueLayout);
            caloriesDailySettingsLayout = FindViewById<LinearLayout>(Resource.Id.CaloriesDailySettingsLayout);
            caloriesSettings = FindViewById<LinearLayout>(Resource.Id.CaloriesSettings);
            // Same pattern as steps: the visibility is set only when the goal is on, and the
            // numbers are shown truncated to int.
            if (goalSettings.IsCaloriesGoalOn)
            {
                caloriesSwitch.Checked = true;
                caloriesSettings.Visibility = ViewStates.Visible;
                if (goalSettings.IsCaloriesDaySpecific)
                {
                    if (DatabaseHelper.enable_daily_specific_goal)
                    {
                        caloriesDailySwitch.Checked = true;
                        caloriesDailySettingsLayout.Visibility = ViewStates.Visible;
                    }
                    else
                    {
                        caloriesDailySwitch.Checked = false;
                        caloriesEverydayValueLayout.Visibility = ViewStates.Visible;
                        caloriesDailySettingsLayout.Visibility = ViewStates.Gone;
                    }
                }
                else
                {
                    caloriesDailySwitch.Checked = false;
                    caloriesEverydayValueLayout.Visibility = ViewStates.Visible;
                    caloriesDailySettingsLayout.Visibility = ViewStates.Gone;
                }
            }
            
            caloriesEverydayValueEditText = FindViewById<EditText>(Resource.Id.CaloriesEverydayValue);
            // The everyday field shows the Monday value. It overwrites all seven days at save only
            // when calories are in everyday mode.
            caloriesEverydayValueEditText.Text = ((int)caloriesGoal.MondayValue).ToString();

            caloriesSundayValue = FindViewById<EditText>(Resource.Id.CaloriesSundayValue);
            caloriesSundayValue.Text = ((int)caloriesGoal.SundayValue).ToString();

            caloriesMondayValue = FindViewById<EditText>(Resource.Id.CaloriesMondayValue);
            caloriesMondayValue.Text = ((int)caloriesGoal.MondayValue).ToString();

            caloriesTuesdayValue = FindViewById<EditText>(Resource.Id.CaloriesTuesdayValue);
            caloriesTuesdayValue.Text = ((int)caloriesGoal.TuesdayValue).ToString();

            caloriesWednesdayValue = FindViewById<EditText>(Resource.Id.CaloriesWednesdayValue);
            caloriesWednesdayValue.Text = ((int)caloriesGoal.WednesdayValue).ToString();

            caloriesThursdayValue = FindViewById<EditText>(Resource.Id.CaloriesThursdayValue);
            caloriesThursdayValue.Text = ((int)caloriesGoal.ThursdayValue).ToString();

            caloriesFridayValue = FindViewById<EditText>(Resource.Id.CaloriesFridayValue);
            caloriesFridayValue.Text = ((int)caloriesGoal.FridayValue).ToString();

            caloriesSaturdayValue = FindViewById<EditText>(Resource.Id.CaloriesSaturdayValue);
            caloriesSaturdayValue.Text = ((int)caloriesGoal.SaturdayValue).ToString();
        }

        /// <summary>
        /// Called once after loading and again on the UI thread after a successful cloud save. Both
        /// calls need the live goal fields to be non-null.
        /// </summary>
        void UpdateOldGoalSettings()
        {
            // New copies are made so that later edits to the live goal objects do not change the
            // baseline.
            oldGoalSettings = new DbGoalSettings(goalSettings);
            oldHydrationGoal = new DbGoal(hydrationGoal);
            oldStepsGoal = new DbGoal(stepsGoal);
            oldCaloriesGoal = new DbGoal(caloriesGoal);
            oldWeightGoal = new DbGoal(weightGoal);
            oldSleepGoal = new DbGoal(sleepGoal);
            oldActivityGoal = new DbGoal(activityGoal);
        }
        /// <summary>
        /// Called by OnSaveGoalsClick and by IsSettingsChanged. Besides changing the goal objects,
        /// in everyday mode it also overwrites the hidden per-day TextViews with the everyday text.
        /// </summary>
        void UpdateGoalSettingsBasedOnScreenValue()
        {
            // Replaces the settings with a new object built from the current switch states. The
            // day-specific checks below therefore follow what is on screen, not what was loaded.
            goalSettings = GetGoalSettings();
            #region Steps
            // In everyday mode the single value is copied into every day field before parsing, so
            // all seven stored values end up equal.
            if (!goalSettings.IsStepsDaySpecific)
            {
                stepsMondayValue.Text = stepsEverydayValueEditText.Text;
                stepsTuesdayValue.Text = stepsEverydayValueEditText.Text;
                stepsWednesdayValue.Text = stepsEverydayValueEditText.Text;
                stepsThursdayValue.Text = stepsEverydayValueEditText.Text;
                stepsFridayValue.Text = stepsEverydayValueEditText.Text;
                stepsSaturdayValue.Text = stepsEverydayValueEditText.Text;
                stepsSundayValue.Text = stepsEverydayValueEditText.Text;
            }

            // Every day is parsed again unconditionally. For example, an everyday text of "8000"
            // copied to all days gives 8000 on each of the seven values.
            stepsGoal.MondayValue = HelperMethods.GetNumberRepresentation(stepsMondayValue.Text);
            stepsGoal.TuesdayValue = HelperMethods.GetNumberRepresentation(stepsTuesdayValue.Text);
            stepsGoal.WednesdayValue = HelperMethods.GetNumberRepresentation(stepsWednesdayValue.Text);
            stepsGoal.ThursdayValue = HelperMethods.GetNumberRepresentation(stepsThursdayValue.Text);
            stepsGoal.FridayValue = HelperMethods.GetNumberRepresentation(stepsFridayValue.Text);
            stepsGoal.SaturdayValue = HelperMethods.GetNumberRepresentation(stepsSaturdayValue.Text);
            stepsGoal.SundayValue = HelperMethods.GetNumberRepresentation(stepsSundayValue.Text);

            #endregion
            #region Hydration
            if (!goalSettings.IsHydrationDaySpecific)
            {
                // The everyday hydration value is copied to each day only when its text differs
                // from the stored Monday value in display units. Unchanged text then leaves the
                // stored values alone, so the oz-to-ml round trip cannot shift them.
                if (GetHydrationValueString((int)hydrationGoal.MondayValue) != hydrationEverydayValueEditText.Text)
                {
                    hydrationMondayValue.Text = hydrationEverydayValueEditText.Text;
                    hydrationTuesdayValue.Text = hydrationEverydayValueEditText.Text;
                    hydrationWednesdayValue.Text = hydrationEverydayValueEditText.Text;
                    hydrationThursdayValue.Text = hydrationEverydayValueEditText.Text;
                    hydrationFridayValue.Text = hydrationEverydayValueEditText.Text;
                    hydrationSaturdayValue.Text = hydrationEverydayValueEditText.Text;
                    hydrationSundayValue.Text = hydrationEverydayValueEditText.Text;
                }
            }

            // A day is written back only when its text differs from the stored value shown in
            // display units. For imperial users this keeps the stored ml value: converting the
            // rounded oz figure back to ml could give a slightly different number.
            if (GetHydrationValueString((int)hydrationGoal.MondayValue) != hydrationMondayValue.Text)
            {
                // For a metric user who types 2500 over a stored 2000, the text differs from
                // "2000", so 2500 is parsed and GetHydrationValue returns it unchanged.
                hydrationGoal.MondayValue = GetHydrationValue(HelperMethods.GetNumberRepresentation(hydrationMondayValue.Text));
            }
            if (GetHydrationValueString((int)hydrationGoal.TuesdayValue) != hydrationTuesdayValue.Text)
            {
                hydrationGoal.TuesdayValue = GetHydrationValue(HelperMethods.GetNumberRepresentation(hydrationTuesdayValue.Text));
            }
            if (GetHydrationValueString((int)hydrationGoal.WednesdayValue) != hydrationWednesdayValue.Text)
            {
                hydrationGoal.WednesdayValue = GetHydrationValue(HelperMethods.GetNumberRepresentation(hydrationWednesdayValue.Text));
            }
            if (GetHydrationValueString((int)hydrationGoal.ThursdayValue) != hydrationThursdayValue.Text)
            {
                hydrationGoal.ThursdayValue = GetHydrationValue(HelperMethods.GetNumberRepresentation(hydrationThursdayValue.Text));
            }
            if (GetHydrationValueString((int)hydrationGoal.FridayValue) != hydrationFridayValue.Text)
            {
                hydrationGoal.FridayValue = GetHydrationValue(HelperMethods.GetNumberRepresentation(hydrationFridayValue.Text));
            }
            if (GetHydrationValueString((int)hydrationGoal.SaturdayValue) != hydrationSaturdayValue.Text)
            {
                hydrationGoal.SaturdayValue = GetHydrationValue(HelperMethods.GetNumberRepresentation(hydrationSaturdayValue.Text));
            }
            if (GetHydrationValueString((int)hydrationGoal.SundayValue) != hydrationSundayValue.Text)
            {
                hydrationGoal.SundayValue = GetHydrationValue(HelperMethods.GetNumberRepresentation(hydrationSundayValue.Text));
            }
            
            #endregion
            #region Calories
            // Calories follow the steps rule: in everyday mode the single value overwrites all
            // seven day fields.
            if (!goalSettings.IsCaloriesDaySpecific)
            {
                caloriesMondayValue.Text = caloriesEverydayValueEditText.Text;
                caloriesTuesdayValue.Text = caloriesEverydayValueEditText.Text;
                caloriesWednesdayValue.Text = caloriesEverydayValueEditText.Text;
                caloriesThursdayValue.Text = caloriesEverydayValueEditText.Text;
                caloriesFridayValue.Text = caloriesEverydayValueEditText.Text;
                caloriesSaturdayValue.Text = caloriesEverydayValueEditText.Text;
                caloriesSundayValue.Text = caloriesEverydayValueEditText.Text;
            }

            // Unlike hydration, every calorie day is parsed and assigned whether or not its text
            // changed.
            caloriesGoal.MondayValue = HelperMethods.GetNumberRepresentation(caloriesMondayValue.Text);
            caloriesGoal.TuesdayValue = HelperMethods.GetNumberRepresentation(caloriesTuesdayValue.Text);
            caloriesGoal.WednesdayValue = HelperMethods.GetNumberRepresentation(caloriesWednesdayValue.Text);
            caloriesGoal.ThursdayValue = HelperMethods.GetNumberRepresentation(caloriesThursdayValue.Text);
            caloriesGoal.FridayValue = HelperMethods.GetNumberRepresentation(caloriesFridayValue.Text);
            caloriesGoal.SaturdayValue = HelperMethods.GetNumberRepresentation(caloriesSaturdayValue.Text);
            caloriesGoal.SundayValue = HelperMethods.GetNumberRepresentation(caloriesSundayValue.Text);
            #endregion
            #region Sleep
            // The everyday sleep text is copied as text, in the format the picker or
            // GetHoursValueString produced, before any day is parsed.
            if (!goalSettings.IsSleepDaySpecific)
            {
                sleepMondayValue.Text = sleepEverydayValueEditText.Text;
                sleepTuesdayValue.Text = sleepEverydayValueEditText.Text;
                sleepWednesdayValue.Text = sleepEverydayValueEditText.Text;
                sleepThursdayValue.Text = sleepEverydayValueEditText.Text;
                sleepFridayValue.Text = sleepEverydayValueEditText.Text;
                sleepSaturdayValue.Text = sleepEverydayValueEditText.Text;
                sleepSundayValue.Text = sleepEverydayValueEditText.Text;
            }

            // GetMinutesFromTimeString parses the same text shape that UpdateTimeGoalSettings
            // writes.
            sleepGoal.MondayValue = MeasurementsHelper.GetMinutesFromTimeString(sleepMondayValue.Text);
            sleepGoal.TuesdayValue = MeasurementsHelper.GetMinutesFromTimeString(sleepTuesdayValue.Text);
            sleepGoal.WednesdayValue = MeasurementsHelper.GetMinutesFromTimeString(sleepWednesdayValue.Text);
            sleepGoal.ThursdayValue = MeasurementsHelper.GetMinutesFromTimeString(sleepThursdayValue.Text);
            sleepGoal.FridayValue = MeasurementsHelper.GetMinutesFromTimeString(sleepFridayValue.Text);
            sleepGoal.SaturdayValue = MeasurementsHelper.GetMinutesFromTimeString(sleepSaturdayValue.Text);
            sleepGoal.SundayValue = MeasurementsHelper.GetMinutesFromTimeString(sleepSundayValue.Text);
            #endregion
            #region Activity
            // Activity uses the sleep copy rule and the same time parser.
            if (!goalSettings.IsActivityDaySpecific)
            {
                this.activityMondayValue.Text = this.activityEverydayValueEditText.Text;
                this.activityTuesdayValue.Text = this.activityEverydayValueEditText.Text;
                this.activityWednesdayValue.Text = this.activityEverydayValueEditText.Text;
                this.activityThursdayValue.Text = this.activityEverydayValueEditText.Text;
                this.activityFridayValue.Text = this.activityEverydayValueEditText.Text;
                this.activitySaturdayValue.Text = this.activityEverydayValueEditText.Text;
                this.activitySundayValue.Text = this.activityEverydayValueEditText.Text;
            }

            this.activityGoal.MondayValue = MeasurementsHelper.GetMinutesFromTimeString(this.activityMondayValue.Text);
            this.activityGoal.TuesdayValue = MeasurementsHelper.GetMinutesFromTimeString(this.activityTuesdayValue.Text);
            this.activityGoal.WednesdayValue = MeasurementsHelper.GetMinutesFromTimeString(this.activityWednesdayValue.Text);
            this.activityGoal.ThursdayValue = MeasurementsHelper.GetMinutesFromTimeString(this.activityThursdayValue.Text);
            this.activityGoal.FridayValue = MeasurementsHelper.GetMinutesFromTimeString(this.activityFridayValue.Text);
            this.activityGoal.SaturdayValue = MeasurementsHelper.GetMinutesFromTimeString(this.activitySaturdayValue.Text);
            this.activityGoal.SundayValue = MeasurementsHelper.GetMinutesFromTimeString(this.activitySundayValue.Text);
            #endregion
            #region Nutrition
            // Nutrition goals have one value for every day. The same parsed number is assigned to
            // all seven days.
            grainGoalDB.MondayValue = grainGoalDB.TuesdayValue = grainGoalDB.WednesdayValue = grainGoalDB.ThursdayValue = grainGoalDB.FridayValue = grainGoalDB.SaturdayValue = grainGoalDB.SundayValue = HelperMethods.GetNumberRepresentation(grainGoal.Text);
            fruitGoalDB.MondayValue = fruitGoalDB.TuesdayValue = fruitGoalDB.WednesdayValue = fruitGoalDB.ThursdayValue = fruitGoalDB.FridayValue = fruitGoalDB.SaturdayValue = fruitGoalDB.SundayValue = HelperMethods.GetNumberRepresentation(fruitGoal.Text);
            dairyGoalDB.MondayValue = dairyGoalDB.TuesdayValue = dairyGoalDB.WednesdayValue = dairyGoalDB.ThursdayValue = dairyGoalDB.FridayValue = dairyGoalDB.SaturdayValue = dairyGoalDB.SundayValue = HelperMethods.GetNumberRepresentation(dairyGoal.Text);
            vegatableGoalDB.MondayValue = vegatableGoalDB.TuesdayValue = vegatableGoalDB.WednesdayValue = vegatableGoalDB.ThursdayValue = vegatableGoalDB.FridayValue = vegatableGoalDB.SaturdayValue = vegatableGoalDB.SundayValue = HelperMethods.GetNumberRepresentation(vegetableGoal.Text);
            proteinGoalDB.MondayValue = proteinGoalDB.TuesdayValue = proteinGoalDB.WednesdayValue = proteinGoalDB.ThursdayValue = proteinGoalDB.FridayValue = proteinGoalDB.SaturdayValue = proteinGoalDB.SundayValue = HelperMethods.GetNumberRepresentation(proteinGoal.Text);
            #endregion
            // The tracking start is reset to now every time this runs, including from
            // IsSettingsChanged. The weight goal is left out here; its start is set in
            // UpdateWeightGoalSettings.
            stepsGoal.GoalTrackingStart = hydrationGoal.GoalTrackingStart = caloriesGoal.GoalTrackingStart = sleepGoal.GoalTrackingStart = activityGoal.GoalTrackingStart = DateTime.Now;
            grainGoalDB.GoalTrackingStart = fruitGoalDB.GoalTrackingStart = dairyGoalDB.GoalTrackingStart = vegatableGoalDB.GoalTrackingStart = proteinGoalDB.GoalTrackingStart = DateTime.Now;
        }
        void OnSaveGoalsClick()
        {
            // Must run first, so that the objects handed to the worker thread contain what is on
            // screen and goalSettings is the freshly built settings object.
            UpdateGoalSettingsBasedOnScreenValue();
            //Checks to see if Nutrition goals saved
            if (nutritionSwitch.Checked)
            {
                GlobalBundle.IsNutritionGoalsSet = true;
            }
            else
            {
                GlobalBundle.IsNutritionGoalsSet = false;
            }

            // The clear mask blocks touches until the save thread dismisses the HUD. Every path in
            // SaveGoalSettings dismisses it.
            AndHUD.Shared.Show(this, "Loading...", maskType: MaskType.Clear);
            // The save runs on a worker thread with the current goal objects. Any UI work inside
            // SaveGoalSettings must go through RunOnUiThread.
            Thread thread = new Thread(() => SaveGoalSettings(goalSettings, stepsGoal, hydrationGoal, caloriesGoal,activityGoal, sleepGoal, weightGoal, grainGoalDB, fruitGoalDB, dairyGoalDB, vegatableGoalDB, proteinGoalDB));

            thread.Start();
        }

        /// <summary>
        /// Runs on the worker thread. Parameters such as grainGoal and proteinGoal shadow the
        /// TextView fields of the same names, so inside this method those names refer to the DbGoal
        /// arguments.
        /// </summary>
        public void SaveGoalSettings(DbGoalSettings goalSettings, DbGoal stepsGoal, DbGoal hydrationGoal, DbGoal caloriesGoal, DbGoal activityGoal, DbGoal sleepGoal, DbGoal weightGoal, DbGoal grainGoal, DbGoal fruitGoal, DbGoal dairyGoal, DbGoal vegetableGoal, DbGoal proteinGoal)
        {
            // The local database is written before the cloud call. These writes stay even when the
            // cloud save fails or throws.
            DatabaseHelper.InsertOrUpdateGoalSettings(goalSettings);
            DatabaseHelper.InsertOrUpdateGoal(stepsGoal);
            DatabaseHelper.InsertOrUpdateGoal(hydrationGoal);
            DatabaseHelper.InsertOrUpdateGoal(caloriesGoal);
            DatabaseHelper.InsertOrUpdateGoal(sleepGoal);
            DatabaseHelper.InsertOrUpdateGoal(activityGoal);
            DatabaseHelper.InsertOrUpdateGoal(weightGoal);
            DatabaseHelper.InsertOrUpdateGoal(grainGoal);
            DatabaseHelper.InsertOrUpdateGoal(fruitGoal);
            DatabaseHelper.InsertOrUpdateGoal(dairyGoal);
            DatabaseHelper.InsertOrUpdateGoal(vegetableGoal);
            DatabaseHelper.InsertOrUpdateGoal(proteinGoal);
            
            try
            {
                // The return value decides between the success path and the plain failure path. An
                // exception takes the alert path instead.
                bool rv = MeasurementsHelper.SaveGoalsOnCloud(goalSettings, stepsGoal, hydrationGoal, caloriesGoal,
                                             activityGoal, sleepGoal, weightGoal, grainGoal, fruitGoal, dairyGoal,
                                             vegetableGoal, proteinGoal, GlobalBundle.IsNutritionGoalsSet, this);
                if (rv)
                {
                    // The in-memory copies are reloaded from the database only after a cloud
                    // success, so other screens see the saved goals.
                    GlobalBundle.dbAllGoalSettings = DatabaseHelper.GetGoalSettings();
                    // Both globals are replaced with fresh database reads. goalSettings in a newly
                    // opened screen then starts from the saved flags.
                    GlobalBundle.dbAllGoals = DatabaseHelper.GetAllGoals();
                    // Records the latest weight as of the moment the goal was saved. The call is
                    // on .Value, so it needs a weight to exist.
                    UserDefaultsHelper.SetStringForKey("weightWhenSetGoal", DatabaseHelper.GetLastWeightForDate(DateTime.Now).Value.ToString());
                    RunOnUiThread(() =>
                        {
                            // The HUD is dismissed on the UI thread before the toast, so the input
                            // mask is removed first.
                            AndHUD.Shared.Dismiss();
                            Toast.MakeText(this, "Goals successfully saved", ToastLength.Long).Show();
                            // Resets the baseline so the saved state counts as unchanged.
                            UpdateOldGoalSettings();
                            // On success the screen closes right after the baseline is reset.
                            Finish();
                        });
                }
                else
                {
                    RunOnUiThread(() => {
                        AndHUD.Shared.Dismiss();
                        Toast.MakeText(this, "Couldn't save goals.", ToastLength.Long).Show();
                        // On a failed cloud save the nutrition flag is cleared, even though the
                        // local goals were already written.
                        GlobalBundle.IsNutritionGoalsSet = false;
                        // The failure path also closes the screen. Only the exception path keeps
                        // it open.
                        Finish();
                    });
                }
            }
            catch (System.Exception e)
            {
                // Only the exception message is written to the console, and it is not shown to the
                // user.
                Console.WriteLine("Goal settings not saved, reason " +e.Message);

                // This runs on the worker thread before the UI post. Only the dialog itself is
                // built on the UI thread.
                GlobalBundle.IsNutritionGoalsSet = false;
                RunOnUiThread(() =>
                              {
                    AndHUD.Shared.Dismiss();
                    AlertDialog.Builder alert = new AlertDialog.Builder(this);
                    // Not cancelable, so the user must press OK. The activity stays open on this
                    // path.
                    alert.SetCancelable(false);
                    alert.SetTitle("Save goal failed");
                    alert.SetIcon(Android.Resource.Drawable.IcDialogAlert);
                    alert.SetMessage("Couldn't save goals.");
                    // The OK handler adds nothing beyond the dialog's own dismissal. The user is
                    // left on the screen and can press Save again.
                    alert.SetPositiveButton("OK", (ss, ee) =>
                                            {
                        
                        return;
                    });

                    alert.Show();
                });
            }

        }

        /// <summary>
        /// Takes a stored ml value and returns the text the hydration fields show. For a metric
        /// user, 2000 becomes "2000". Otherwise the rounded imperial figure is returned.
        /// </summary>
        string GetHydrationValueString(int value)
        {
            string rv = value.ToString();
            // Any unit string other than "Metric" is shown as imperial here, while other parts of
            // this screen test for "Imperial". The cached unit is used, not a fresh read.
            if (unit != "Metric")
            {
                rv = MeasurementsHelper.GetImperialHydrationRound(value).ToString();
            }
            return rv;
        }

        /// <summary>
        /// This is the reverse of GetHydrationValueString and is used only when a hydration field's
        /// text has changed. For a metric user, 2500 comes back as 2500.
        /// </summary>
        float GetHydrationValue(float value)
        {
            if (unit != "Metric")
            {
                // Converts the imperial figure back to ml and rounds it to a whole number, because
                // the stored hydration value is always metric.
                var rv = (float)Math.Round(MeasurementsHelper.GetMetricHydrationNumber(value));
                return rv;
            }
            return value;
        }
        #endregion

        #region UpdateGoalSettingsValue


        void GoalSettingSwitchOnClickEvent(object sender, EventArgs e)
        {
            // Only the switches registered in InitializeEvents call this handler, so the cast to
            // Switch holds.
            Switch goalType = (Switch)sender;
            LinearLayout settingToSwitch = null;
            switch (goalType.Id)
            {
                case Resource.Id.SleepSwitch:
                    if (goalType.Checked)
                    {
                        // The flags are written into the shared settings object directly. The
                        // daily flag follows the daily switch at the moment the goal is switched
                        // on.
                        goalSettings.IsSleepGoalOn = true;
                        if (sleepDailySwitch.Checked)
                        {
                            goalSettings.IsSleepDaySpecific = true;
                        }
                        else
                        {
                            goalSettings.IsSleepDaySpecific = false;
                            
                        }
                    }
                    else
                    {
                        // Turning a goal off zeroes all its days and writes them to the database
                        // at once, before Save is pressed. Leaving the screen does not undo it.
                        // The IsXGoalOn flag is not cleared here; GetGoalSettings picks it up from
                        // the switch when saving.
                        if (sleepGoal != null)
                        {
                            sleepGoal.MondayValue = sleepGoal.TuesdayValue = sleepGoal.WednesdayValue = sleepGoal.ThursdayValue = sleepGoal.FridayValue = sleepGoal.SaturdayValue = sleepGoal.SundayValue = 0;
                            DatabaseHelper.InsertOrUpdateGoal(sleepGoal);
                        }
                    }
                    settingToSwitch = sleepSettings;
                    break;
                case Resource.Id.HydrationSwitch:
                    if (goalType.Checked)
                    {
                        goalSettings.IsHydrationGoalOn = true;
                        if (hydrationDailySwitch.Checked)
                        {
                            goalSettings.IsHydrationDaySpecific = true;
                        }
                        else
                        {
                            goalSettings.IsHydrationDaySpecific = false;
                            
                        }
                    }
                    else
                    {
                        if (hydrationGoal != null)
                        {
                            // The zeroed values do not last through a save: at save the goal is
                            // rebuilt from the text fields, and this branch does not change those
                            // fields.
                            hydrationGoal.MondayValue = hydrationGoal.TuesdayValue = hydrationGoal.WednesdayValue = hydrationGoal.ThursdayValue = hydrationGoal.FridayValue = hydrationGoal.SaturdayValue = hydrationGoal.SundayValue = 0;
                            DatabaseHelper.InsertOrUpdateGoal(hydrationGoal);
                        }
                    }
                    settingToSwitch = hydrationSettings;
                    break;
                case Resource.Id.ActivitySwitch:
                    if (goalType.Checked)
                    {
                        goalSettings.IsActivityGoalOn = true;
                        if (activityDailySwitch.Checked)
                            goalSettings.IsActivityDaySpecific = true;
                        else
                            goalSettings.IsActivityDaySpecific = false;

                    }
                    else
                    {
                        if (activityGoal != null)
                        {
                            activityGoal.MondayValue = activityGoal.TuesdayValue = activityGoal.WednesdayValue = activityGoal.ThursdayValue = activityGoal.FridayValue = activityGoal.SaturdayValue = activityGoal.SundayValue = 0;
                            DatabaseHelper.InsertOrUpdateGoal(activityGoal);
                            
                        }
                    }
                    settingToSwitch = activitySettings;
                    break;
                case Resource.Id.StepsSwitch:
                    if (goalType.Checked)
                    {
                        goalSettings.IsStepsGoalOn = true;
                        // The day-specific flag follows the daily switch at the moment the goal is
                        // switched on.
                        goalSettings.IsStepsDaySpecific = stepsDailySwitch.Checked;

                    }
                    else
                    {
                        if (stepsGoal != null)
                        {
                            stepsGoal.MondayValue = stepsGoal.TuesdayValue = stepsGoal.WednesdayValue = stepsGoal.ThursdayValue = stepsGoal.FridayValue = stepsGoal.SaturdayValue = stepsGoal.SundayValue = 0;
                            DatabaseHelper.InsertOrUpdateGoal(stepsGoal);
                            
                        }
                        
                    }
                    settingToSwitch = stepsSettings;
                    break;
                // The weight switch only changes visibility. Its on/off state reaches the settings
                // through GetGoalSettings.
                case Resource.Id.WeightSwitch:
                    settingToSwitch = weightSettings;
                    break;
                case Resource.Id.NutritionSwitch:
                    settingToSwitch = nutritionSettings;
                    // Every time nutrition is switched on, the five text fields are overwritten
                    // with defaults computed from the current user's age and gender. Any earlier
                    // custom values are replaced.
                    if (goalType.Checked)
                    {
                        //after making this checked, set the defaults.
                        DBUser user = DatabaseHelper.GetCurrentUser();
                        int age = user.Age; 
                        // Only a stored Gender of 1 becomes true. That boolean is the first
                        // argument to the target functions that take it.
                        bool gender = user.Gender == 1;
                        float grains = GalriVel.CommonBusiness.GrainsTarget(gender, age);
                        float vegetables = GalriVel.CommonBusiness.VegetablesTarget(gender, age);
                        float dairy = GalriVel.CommonBusiness.DairyTarget(age);
                        float protein = GalriVel.CommonBusiness.ProteinsTarget(gender, age);
                        float fruit = GalriVel.CommonBusiness.FruitsTarget(gender, age);

                        // Formatted with "0.0#", so for example 3 becomes "3.0" and 2.5 stays
                        // "2.5". These texts are parsed again at save.
                        grainGoal.Text = grains.ToString("0.0#");
                        fruitGoal.Text = fruit.ToString("0.0#");
                        dairyGoal.Text = dairy.ToString("0.0#");
                        vegetableGoal.Text = vegetables.ToString("0.0#");
                        proteinGoal.Text = protein.ToString("0.0#");
                    }
                    break;
                case Resource.Id.CaloriesSwitch:
                    if (goalType.Checked)
                    {
                        goalSettings.IsCaloriesGoalOn = true;
                        goalSettings.IsCaloriesDaySpecific = caloriesDailySwitch.Checked;
                    }
                    else
                    {
                        if (caloriesGoal != null)
                        {
                            caloriesGoal.MondayValue = caloriesGoal.TuesdayValue = caloriesGoal.WednesdayValue = caloriesGoal.ThursdayValue = caloriesGoal.FridayValue = caloriesGoal.SaturdayValue = caloriesGoal.SundayValue = 0;
                            DatabaseHelper.InsertOrUpdateGoal(caloriesGoal);
                            DatabaseHelper.InsertOrUpdateGoal(caloriesGoal);
                            
                        }
                    }
                    settingToSwitch = caloriesSettings;
                    break;
            }
            // Any switch not handled above leaves visibility unchanged.
            if (settingToSwitch == null)
                return;            
            // The settings block is shown or hidden according to the switch's new state, whether
            // it was turned on or off.
            settingToSwitch.Visibility = goalType.Checked ? ViewStates.Visible : ViewStates.Gone;
        }

        void GoalSettingDailySwitchOnClickEvent(object sender, EventArgs e)
        {
            // Only the daily switches registered in InitializeEvents reach this handler. It
            // changes visibility only, and the day-specific flags come from GetGoalSettings at
            // save.
            Switch goalType = (Switch)sender;
            LinearLayout everydayTableRow = null;
            LinearLayout dailySpecificTableRow = null;
            switch (goalType.Id)
            {
                case Resource.Id.SleepDailySwitch:
                    everydayTableRow = sleepEverydayValueLayout;
                    dailySpecificTableRow = sleepDailySettingsLayout;
                    break;
                case Resource.Id.HydrationDailySwitch:
                    everydayTableRow = hydrationEverydayValueLayout;
                    dailySpecificTableRow = hydrationDailySettingsLayout;
                    break;
                case Resource.Id.ActivityDailySwitch:
                    everydayTableRow = activityEverydayValueLayout;
                    dailySpecificTableRow = activityDailySettingsLayout;
                    break;
                case Resource.Id.StepsDailySwitch:
                    everydayTableRow = stepsEverydayValueLayout;
                    dailySpecificTableRow = stepsDailySettingsLayout;
                    break;
                case Resource.Id.CaloriesDailySwitch:
                    everydayTableRow = caloriesEverydayValueLayout;
                    dailySpecificTableRow = caloriesDailySettingsLayout;
                    break;
            }
            // Both layouts must be resolved. An unmatched Id leaves both null and changes nothing.
            if (everydayTableRow == null)
                return;
            if (dailySpecificTableRow == null)
                return;
            // On shows the seven per-day rows and hides the single everyday row. Off does the
            // reverse, and neither direction copies any values between them.
            if (goalType.Checked)
            {
                everydayTableRow.Visibility = ViewStates.Gone;
                dailySpecificTableRow.Visibility = ViewStates.Visible;
            }
            else
            {
                dailySpecificTableRow.Visibility = ViewStates.Gone;
                everydayTableRow.Visibility = ViewStates.Visible;
            }
        }

        /// <summary>
        /// Built only from switch states. Nutrition is not part of these settings; it is tracked
        /// separately by GlobalBundle.IsNutritionGoalsSet.
        /// </summary>
        DbGoalSettings GetGoalSettings()
        {
            // A new object is built on each call. Every flag copies its switch, including the
            // day-specific flags of goals that are switched off.
            DbGoalSettings settings = new DbGoalSettings
                                      {
                IsActivityDaySpecific = activityDailySwitch.Checked, 
                IsActivityGoalOn = activitySwitch.Checked,
                IsCaloriesDaySpecific = caloriesDailySwitch.Checked, 
                IsCaloriesGoalOn = caloriesSwitch.Checked,
                IsHydrationDaySpecific = hydrationDailySwitch.Checked, 
                IsHydrationGoalOn = hydrationSwitch.Checked,
                IsSleepDaySpecific = sleepDailySwitch.Checked, 
                IsSleepGoalOn = sleepSwitch.Checked,
                IsStepsDaySpecific = stepsDailySwitch.Checked, 
                IsStepsGoalOn = stepsSwitch.Checked,
                IsWeightGoalOn = weightSwitch.Checked, 
            };
            return settings;
        }

        #endregion

        #region OnClickEvents
        void OnWeightGoalChangeClick(object sender, EventArgs e)
        {
            // Opens the weight picker as a dialog fragment in goal mode. Nothing here reads its
            // result.
            FragmentTransaction ft = FragmentManager.BeginTransaction();
            WeightPickerDialogFragment frag = new WeightPickerDialogFragment(this, isGoalSettings: true);
            frag.Show(ft, "dialog_fragment");
        }

        void OnNutritionGoalClick(object sender, EventArgs e)
        {
            // The same dialog tag is used for every picker on this screen.
            FragmentTransaction ft = FragmentManager.BeginTransaction();
            // The clicked TextView goes to the picker, which writes the new value back through
            // UpdateNutritionGoalSettings.
            NutritionPickerDialogFragment frag = new NutritionPickerDialogFragment(this, (TextView)sender, isGoalSettings: true);
            frag.Show(ft, "dialog_fragment");
        }
        #endregion

        #region On Time Change Related
        /// <summary>
        /// loseGainWeightProperty chooses the direction and weightProperty is the picked amount in
        /// the user's unit. The method writes the new target into all seven days of the live weight
        /// goal and refreshes the three weight labels.
        /// </summary>
        public void UpdateWeightGoalSettings(int loseGainWeightProperty, float weightProperty)
        {
            // The picker value is raised by one before use. For example, 4 becomes 5, and "lose"
            // from a current weight of 80 kg gives a 75 kg goal with the label "lose 5 kg".
            weightProperty++;
            var localWeightProperty = weightProperty;
            // Needs a stored weight, because .Value is read directly. The new target is measured
            // from today's latest weight.
            decimal currentWeight = DatabaseHelper.GetLastWeightForDate(DateTime.Now).Value;
            // The goal is stored in kg, so an imperial difference is converted to metric before it
            // is applied to the metric current weight.
            if (UserDefaultsHelper.GetMeasurementUnit() == "Imperial")
                localWeightProperty = MeasurementsHelper.GetMetricWeightNumber(localWeightProperty);
            
            // 0 means lose; any other value means gain.
            var weightGoal = loseGainWeightProperty == 0
                ? (float)currentWeight - localWeightProperty
                : (float)currentWeight + localWeightProperty;

            // A weight goal has one target for all seven days.
            this.weightGoal.MondayValue = this.weightGoal.TuesdayValue = this.weightGoal.WednesdayValue = this.weightGoal.ThursdayValue = this.weightGoal.FridayValue = this.weightGoal.SaturdayValue = this.weightGoal.SundayValue = (float)weightGoal;
            this.weightGoal.GoalTrackingStart = DateTime.Now;
            // The displayed start date matches the GoalTrackingStart set just above.
            weightStartDate.Text = DateTime.Now.ToString("yyyy-MM-dd");
            // Only "Metric" shows kg here. Any other unit string shows lbs.
            weightGoalValue.Text = UserDefaultsHelper.GetMeasurementUnit() == "Metric"
                ? weightGoal.ToString("#.#") + " kg"
                : MeasurementsHelper.GetImperialWeightNumber((float)weightGoal).ToString("#.#") + " lbs";
            string weightGoalString = loseGainWeightProperty == 0 ? "lose " : "gain ";
            // The label shows the incremented picker amount in the user's unit with no decimals.
            // For example, 5 gives "gain 5 kg" for a metric user or "gain 5 lbs" for an imperial
            // user.
            weightGoalString += weightProperty.ToString("0");
            weightGoalString += UserDefaultsHelper.GetMeasurementUnit() == "Imperial" ? " lbs" : " kg";
            weightGoalChange.Text = weightGoalString;
        }

        public void UpdateTimeGoalSettings(string hours, string minutes, TextView toUpdate)
        {
            // Written as "<hours>h<minutes>", for example "7h30". This is the text read back by
            // GetMinutesFromTimeString when saving.
            toUpdate.Text = hours + "h" + minutes;
        }

        public void UpdateNutritionGoalSettings(string hours, string minutes, TextView toUpdate)
        {
            // The two parts are joined with nothing between them. A result of exactly "0.0" is
            // raised to "0.5", so the picker cannot set a zero nutrition goal.
            toUpdate.Text = hours + minutes;
            // Any other joined text is kept exactly as written and is parsed at save by
            // GetNumberRepresentation.
            if (toUpdate.Text.Equals("0.0"))
            {
                toUpdate.Text = "0.5";
            }
        }

        void OnSleepEverydayClick(object sender, EventArgs e)
        {
            FragmentTransaction ft = FragmentManager.BeginTransaction();
            // Shared by all sleep and activity fields. The clicked TextView is passed on so that
            // the chosen time is written into that same view.
            TimePickerDialogFragment frag = new TimePickerDialogFragment(this, (TextView)sender, isGoalScreen: true);
            frag.Show(ft, "dialog_fragment");
        }
        #endregion
        #region Communication
        private void InitServiceConnection()
        {
            // The same explicit intent is used both to start the service and to bind to it.
            Intent bindingIntent = new Intent(this, typeof(CommunicationService));
            commServiceConnection = new CommunicationServiceConnection(this);
            // Started and then bound, so the service keeps running after this activity unbinds.
            ComponentName svc = StartService(bindingIntent);
            // AutoCreate creates the service if it is not running. The connection callbacks then
            // fill in commSvcBinder and isBound.
            BindService(bindingIntent, commServiceConnection, Bind.AutoCreate);
        }
        #endregion
        #region Cleanup
        /// <summary>
        /// Receives the bind callbacks and copies the binder into the owning activity's fields. It
        /// derives from Java.Lang.Object so that Android can call it as an IServiceConnection.
        /// </summary>
        class CommunicationServiceConnection : Java.Lang.Object, IServiceConnection
        {
            /// <summary>
            /// Holds a reference to the activity so the callbacks can set its private fields.
            /// </summary>
            readonly GoalSettingsActivity activity;

            public CommunicationServiceConnection(GoalSettingsActivity activity)
            {
                this.activity = activity;
            }

            public void OnServiceConnected(ComponentName name, Android.OS.IBinder binder)
            {
                CommunicationServiceBinder commSvcBinder = binder as CommunicationServiceBinder;
                // A binder of another type leaves isBound false.
                if (commSvcBinder == null)
                {
                    //weird we binded to the wrong thing.
                }
                else
                {
                    activity.commSvcBinder = commSvcBinder;
                    // The binder is stored before isBound is set to true, so code that sees
                    // isBound as true also finds the binder.
                    activity.isBound = true;
                }
            }

            public void OnServiceDisconnected(ComponentName name)
            {
                // Only the flag is cleared; the stored binder reference stays.
                activity.isBound = false;

            }
        }
        #endregion

        /// <summary>
        /// This call rewrites the goal objects and the per-day text fields from the screen, so it
        /// is not read-only. Nutrition goals are not compared.
        /// </summary>
        bool IsSettingsChanged()
        {
            UpdateGoalSettingsBasedOnScreenValue();
            // goalSettings here is the object that UpdateGoalSettingsBasedOnScreenValue has just
            // built. Each comparison uses IsEqualTo against the copies taken at load or after the
            // last successful save.
            if (!goalSettings.IsEqualTo(oldGoalSettings) ||
                !hydrationGoal.IsEqualTo(oldHydrationGoal) ||
                !stepsGoal.IsEqualTo(oldStepsGoal) ||
                !caloriesGoal.IsEqualTo(oldCaloriesGoal) ||
                !weightGoal.IsEqualTo(oldWeightGoal) ||
                !sleepGoal.IsEqualTo(oldSleepGoal) ||
                !activityGoal.IsEqualTo(oldActivityGoal))
            {
                    return true;
            }
            return false;
            
        }
    }
}
