/*
 * Runs an Android screen where a team's goals are switched on and off and given values, either one
 * value for every day or one per weekday. OnCreate reads the editTeam extra and copies the goal
 * lists out of GlobalBundle. Each Initialize method then finds its views, attaches handlers and,
 * when editing, fills the views from the stored goals. The time, weight and nutrition pickers
 * write their results back into the views or into targetMetricWeight. On save,
 * UpdateGoalSettingsBasedOnScreenValue turns the views into seven-entry ValMetric lists, Monday to
 * Sunday, and SaveTeamSettings publishes them to GlobalBundle. In editing mode it also registers
 * changed goals and deletes switched-off ones on a background thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Webkit;
using Android.Widget;
using Android.Views;
using Android.Text;
using DalveTia.Activities;
using GalriVel;
using Android.Graphics;
using AndroidHUD;
using System.Threading;
using Newtonsoft.Json;
using ObbeTec.Droid.UWPHelpers;
using Android;
using Android.Graphics.Drawables;
using Android.Support.V4.Widget;
using SwipeMenuListView;
using Android.Util;
using Android.Support.V4.View;
using Android.Gms.Analytics;
using GoalTypeId = DBEnums.GoalType;
using DalveTia.Controls.TimePicker;

namespace DalveTia
{
    /// <summary>
    /// Portrait lock keeps the layout from switching orientation. OnCreate ignores its saved-state
    /// bundle and rebuilds everything from the intent extra and GlobalBundle, so a recreated
    /// activity starts again from the shared lists.
    /// </summary>
    [Activity(Label = "SettingTeamGoalsActivity", ScreenOrientation = ScreenOrientation.Portrait)]
    public class SettingTeamGoalsActivity : BaseActivity
    {
        /// <summary>
        /// True only when the starting intent carries editTeam as true. It decides three things:
        /// whether stored goals are restored into the views, whether switched-off goals are queued
        /// for deletion, and whether saving calls the server or only publishes the lists.
        /// </summary>
        private bool isEditing = false;

        //My State
        private List<GoalSettings> teamsGoalList;
        /// <summary>
        /// Holds at most one entry per goal type that is currently on. When editing, the entries
        /// start as the stored goals with their server GoalIDs.
        /// UpdateGoalSettingsBasedOnScreenValue then changes their values in place, appends types
        /// newly switched on and removes types switched off.
        /// </summary>
        private List<GoalSettings> editTeamsGoalList;
        /// <summary>
        /// Filled in OnCreate with copies made through the GoalSettings copy constructor. These are
        /// separate objects, so property assignments on the editTeamsGoalList entries, such as a
        /// new ValMetric, do not reach them.
        /// </summary>
        private List<GoalSettings> backupEditTeamsGoalList;
        /// <summary>
        /// Rebuilt empty on every call to UpdateGoalSettingsBasedOnScreenValue and filled with the
        /// GoalIDs of stored goals whose switch is now off. The background thread in
        /// SaveTeamSettings reads it after the registrations.
        /// </summary>
        private List<long> targetGoalsToDeleteId;

        //Goals
        private GalriVel.Goal hydrationGoal;
        private GalriVel.Goal stepsGoal;
        private GalriVel.Goal caloriesGoal;
        private GalriVel.Goal weightGoal;
        private GalriVel.Goal sleepGoal;
        private GalriVel.Goal activityGoal;
        /// <summary>
        /// Measurement unit name from user defaults, loaded during setup and again on every resume.
        /// The conversion and label code in this class calls UserDefaultsHelper.GetMeasurementUnit
        /// directly instead of reading this field.
        /// </summary>
        private string unit;

        // Sleep
        private Switch sleepSwitch;
        /// <summary>
        /// Container for all sleep inputs. GoalSettingSwitchOnClickEvent shows it when sleepSwitch
        /// is on and sets it to Gone when the switch is off.
        /// </summary>
        private LinearLayout sleepSettings;
        private Switch sleepDailySwitch;
        /// <summary>
        /// The everyday layout and the daily layout below are shown one at a time, and
        /// GoalSettingDailySwitchOnClickEvent flips between them. Both keep their text while
        /// hidden, but saving reads only the side the daily switch selects.
        /// </summary>
        private LinearLayout sleepEverydayValueLayout;
        /// <summary>
        /// Sleep values are TextViews and not EditTexts. They are filled by the time picker through
        /// SetTeamTimeSettings, or by GetHoursValueString on restore, and always hold text like
        /// "7h30".
        /// </summary>
        private TextView sleepEverydayValueEditText;
        private LinearLayout sleepDailySettingsLayout;
        private TextView sleepSundayValue;
        private TextView sleepMondayValue;
        private TextView sleepTuesdayValue;
        private TextView sleepWednesdayValue;
        private TextView sleepThursdayValue;
        private TextView sleepFridayValue;
        private TextView sleepSaturdayValue;

        // Hydration
        private Switch hydrationSwitch;
        private LinearLayout hydrationSettings;
        private Switch hydrationDailySwitch;
        private LinearLayout hydrationEverydayValueLayout;
        /// <summary>
        /// Hydration is typed in the display unit, ml for Metric and oz otherwise.
        /// SetHydrationValue converts it to metric when saving, and GetHydrationValue converts it
        /// back on restore.
        /// </summary>
        private EditText hydrationEverydayValueEditText;
        private LinearLayout hydrationDailySettingsLayout;
        private EditText hydrationSundayValue;
        private EditText hydrationMondayValue;
        private EditText hydrationTuesdayValue;
        private EditText hydrationWednesdayValue;
        private EditText hydrationThursdayValue;
        private EditText hydrationFridayValue;
        private EditText hydrationSaturdayValue;
        /// <summary>
        /// Unit labels next to the everyday field and each weekday field. All eight get the same
        /// text once during setup and are not refreshed when the unit setting changes later.
        /// </summary>
        private TextView hydrationMeasurementUnit;
        private TextView hydrationMeasurementUnitMonday;
        private TextView hydrationMeasurementUnitTuesday;
        private TextView hydrationMeasurementUnitWednesday;
        private TextView hydrationMeasurementUnitThursday;
        private TextView hydrationMeasurementUnitFriday;
        private TextView hydrationMeasurementUnitSaturday;
        private TextView hydrationMeasurementUnitSunday;

        // Activity
        private Switch activitySwitch;
        private LinearLayout activitySettings;
        private Switch activityDailySwitch;
        private LinearLayout activityEverydayValueLayout;
        /// <summary>
        /// Activity values work like the sleep values: TextViews filled by the time picker, holding
        /// "XhY" text that is saved as minutes.
        /// </summary>
        private TextView activityEverydayValueEditText;
        private LinearLayout activityDailySettingsLayout;
        private TextView activitySundayValue;
        private TextView activityMondayValue;
        private TextView activityTuesdayValue;
        private TextView activityWednesdayValue;
        private TextView activityFridayValue;
        private TextView activityThursdayValue;
        private TextView activitySaturdayValue;

        // Steps
        private Switch stepsSwitch;
        private LinearLayout stepsSettings;
        private Switch stepsDailySwitch;
        private LinearLayout stepsEverydayValueLayout;
        /// <summary>
        /// Steps are typed as plain numbers, and HelperMethods.GetNumberRepresentation parses them
        /// when saving. No unit conversion applies.
        /// </summary>
        private EditText stepsEverydayValueEditText;
        private LinearLayout stepsDailySettingsLayout;
        private EditText stepsSundayValue;
        private EditText stepsMondayValue;
        private EditText stepsTuesdayValue;
        private EditText stepsWednesdayValue;
        private EditText stepsFridayValue;
        private EditText stepsThursdayValue;
        private EditText stepsSaturdayValue;

        // Nutrition
        private Switch nutritionSwitch;
        /// <summary>
        /// Shown and hidden by nutritionSwitch through the shared switch handler. Its five value
        /// fields open the nutrition picker.
        /// </summary>
        private LinearLayout nutritionSettings;

        // Grain
        private TextView grainGoal;

        // Fruit
        private TextView fruitGoal;

        // Dairy
        private TextView dairyGoal;

        // Vegetable
        private TextView vegetableGoal;

        // Protein
        private TextView proteinGoal;

        // Weight
        private Switch weightSwitch;
        private LinearLayout weightSettings;
        /// <summary>
        /// Text such as "lose 5 kg" or "gain -5 kg". It is built on restore from the stored target,
        /// and rebuilt by UpdateWeightGoalSettings from the picker's change.
        /// </summary>
        private TextView weightGoalChange;
        private TextView weightStartDate;
        private TextView weightGoalValue;
        private TextView weightCurrentValue;
        /// <summary>
        /// Target weight in kg. It is set from the stored goal on restore or computed by
        /// UpdateWeightGoalSettings. The weight goal saves seven copies of this value. If neither
        /// has run, it keeps the float default of 0.
        /// </summary>
        private float targetMetricWeight;

        // Calories
        private Switch caloriesSwitch;
        private LinearLayout caloriesSettings;
        private Switch caloriesDailySwitch;
        private LinearLayout caloriesEverydayValueLayout;
        /// <summary>
        /// Calories are typed as plain numbers. On restore they are shown from the stored decimal
        /// without the int cast that steps use.
        /// </summary>
        private EditText caloriesEverydayValueEditText;
        private LinearLayout caloriesDailySettingsLayout;
        private EditText caloriesSundayValue;
        private EditText caloriesMondayValue;
        private EditText caloriesTuesdayValue;
        private EditText caloriesWednesdayValue;
        private EditText caloriesThursdayValue;
        private EditText caloriesFridayValue;
        private EditText caloriesSaturdayValue;

        /// <summary>
        /// The order matters here. isEditing and the goal lists must be set before
        /// InitializeEvents, because every Initialize method reads isEditing and editTeamsGoalList
        /// to restore stored goals.
        /// </summary>
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            SetContentView(Resource.Layout.settings_teams_goals_layout);

            // Replaces the standard action bar title with the custom settings layout. The
            // FindViewById for action_bar_title below only finds the title view after this layout
            // is set.
            ActionBar.SetCustomView(Resource.Layout.action_bar_settings);
            ActionBar.SetDisplayOptions(ActionBarDisplayOptions.ShowCustom, ActionBarDisplayOptions.ShowCustom);
            ActionBar.SetDisplayHomeAsUpEnabled(true);
            // set wording to "Edit Goals"
            FindViewById<TextView>(Resource.Id.action_bar_title).Text = "Edit Goals";

            // Bundle extra
            Bundle extra = Intent.Extras;
            // With no extras, isEditing keeps its false default and the screen acts as new-team
            // setup.
            if (extra != null)
            {
                // Android's Bundle.GetBoolean returns false when the key is missing, so an extra
                // bundle without editTeam also means a new team.
                this.isEditing = extra.GetBoolean("editTeam");
            }

            // check if is in editing mode
            if (isEditing)
            {
                // find team goal
                this.teamsGoalList = new List<GoalSettings>(GlobalBundle.teamGoalSettings);
                // The List constructor copies references, not objects. These entries are the same
                // GoalSettings instances held by GlobalBundle.editTeamGoalSettings, so the
                // in-place ValMetric and IsDaySpecific changes made on save also appear there.
                this.editTeamsGoalList = new List<GoalSettings>(GlobalBundle.editTeamGoalSettings);
                this.backupEditTeamsGoalList = new List<GoalSettings>();
                // Each stored goal is copied separately into the backup list, giving it its own
                // objects rather than shared references.
                foreach (GoalSettings gs in GlobalBundle.editTeamGoalSettings)
                {
                    var g = new GoalSettings(gs);
                    backupEditTeamsGoalList.Add(g);
                }
            }
            else
            {
                // initialize as new list
                this.editTeamsGoalList = new List<GoalSettings>(GlobalBundle.teamGoalSettings);
            }

            // Finds every view, wires the handlers and, when editing, restores the stored goals.
            // The nutrition handlers and the unit are set at the end.
            this.InitializeEvents();

            // Reports a screen view once per creation. OnStart and OnStop separately report the
            // activity's visible lifetime.
            GoogleAnalyticsHelper.SendAppView(this);
        }

        protected override void OnStart()
        {
            base.OnStart();
            // Paired with ReportActivityStop in OnStop, so the analytics session follows each
            // start and stop of the screen.
            GoogleAnalytics.GetInstance(this).ReportActivityStart(this);
        }

        protected override void OnStop()
        {
            base.OnStop();
            GoogleAnalytics.GetInstance(this).ReportActivityStop(this);
        }

        protected override void OnResume()
        {
            base.OnResume();
            // Reloads the unit each time the screen comes back, for example after the settings
            // were changed elsewhere. The hydration unit labels and the weight texts set during
            // creation are not redrawn here.
            this.unit = UserDefaultsHelper.GetMeasurementUnit();
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            // Inflate the menu to use in the action bar
            MenuInflater.Inflate(Resource.Menu.menu_goal_save, menu);

            // Returning true makes the inflated menu appear.
            return true;
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            // Save does not close the screen itself. SaveTeamSettings calls Finish when it is
            // done, or later from the background thread when editing.
            switch (item.ItemId)
            {
                case Resource.Id.goal_save:
                    // Save team settings
                    this.SaveTeamSettings();
                    break;
                default:
                    // Any other menu item, including the up button, closes the screen without
                    // saving.
                    Finish();
                    break;
            }

            // Every item counts as handled, so the base class never sees the home button.
            return true;
        }


        private void InitializeEvents()
        {
            // Only delegates to InitializeComponents, which does all the view lookup and wiring.
            this.InitializeComponents();
        }

        private void InitializeComponents()
        {
            // Sleep
            this.InitializeSleepComponents();

            // Hydration
            this.InitializeHydrationComponents();

            // Activity
            this.InitializeActivityComponents();

            // Steps
            this.InitializeStepsComponents();

            // Weight
            this.InitializeWeightComponents();

            // Calories
            this.InitializeCaloriesComponents();

            // Nutrition
            this.InitializeNutritionComponents();

            // nutrition settings
            nutritionSwitch.CheckedChange += GoalSettingSwitchOnClickEvent;
            // All five nutrition fields share one handler, which passes the tapped TextView as
            // sender to the picker so the picker knows which field to fill.
            grainGoal.Click += OnNutritionGoalClick;
            fruitGoal.Click += OnNutritionGoalClick;
            dairyGoal.Click += OnNutritionGoalClick;
            vegetableGoal.Click += OnNutritionGoalClick;
            proteinGoal.Click += OnNutritionGoalClick;

            // get unit
            this.unit = UserDefaultsHelper.GetMeasurementUnit();
        }

        private void OnNutritionGoalClick(object sender, EventArgs e)
        {
            // A new transaction and a new dialog fragment are made on every tap. The nutrition,
            // time and weight pickers all use the same tag, "dialog_fragment".
            var ft = FragmentManager.BeginTransaction();
            // The TextView cast is valid because this handler is attached only to the five
            // nutrition TextViews.
            NutritionPickerDialogFragment nutritionPickerDialog = new NutritionPickerDialogFragment(this, (TextView)sender, false);
            nutritionPickerDialog.Show(ft, "dialog_fragment");
        }

        private void InitializeNutritionComponents()
        {
            // Only the lookups are done here. The switch and click handlers for these views are
            // attached afterwards in InitializeComponents.
            nutritionSwitch = FindViewById<Switch>(Resource.Id.setting_switch_nutrition_goal);
            nutritionSettings = FindViewById<LinearLayout>(Resource.Id.setting_layout_nutrition_goal);

            // Grain
            grainGoal = FindViewById<TextView>(Resource.Id.setting_value_nutrition_goal_grain);

            // Fruit
            fruitGoal = FindViewById<TextView>(Resource.Id.setting_value_nutrition_goal_fruit);

            // Dairy
            dairyGoal = FindViewById<TextView>(Resource.Id.setting_value_nutrition_goal_dairy);

            // Vegetable
            vegetableGoal = FindViewById<TextView>(Resource.Id.setting_value_nutrition_goal_vegetable);

            // Protein
            proteinGoal = FindViewById<TextView>(Resource.Id.setting_value_nutrition_goal_protein);
        }

        /// <summary>
        /// The handlers are attached before the restore block below. If the restore ran first,
        /// setting sleepSwitch.Checked would not show the settings layout and the daily switch
        /// would not swap the layouts.
        /// </summary>
        private void InitializeSleepComponents()
        {
            // Switch and Layout
            this.sleepSwitch = FindViewById<Switch>(Resource.Id.settings_switch_sleep_goal);
            // The everyday switch and the two layouts it toggles must all be found before any
            // handler can run, because GoalSettingDailySwitchOnClickEvent reads these fields.
            this.sleepDailySwitch = FindViewById<Switch>(Resource.Id.settings_switch_sleep_goal_everyday);
            this.sleepEverydayValueLayout = FindViewById<LinearLayout>(Resource.Id.settings_value_layout_sleep_goal_everyday);
            this.sleepDailySettingsLayout = FindViewById<LinearLayout>(Resource.Id.settings_layout_sleep_goal_daily);
            this.sleepSettings = FindViewById<LinearLayout>(Resource.Id.settings_layout_sleep_goal);

            // Everyday Values
            this.sleepEverydayValueEditText = FindViewById<TextView>(Resource.Id.settings_value_sleep_goal_everyday);
            // Opens the time picker for this field. The same handler serves every sleep and
            // activity value.
            this.sleepEverydayValueEditText.Click += this.OnActivitySleepClick;
            // Daily Values
            // Sunday
            this.sleepSundayValue = FindViewById<TextView>(Resource.Id.setting_value_sleep_goal_sunday);
            this.sleepSundayValue.Click += this.OnActivitySleepClick;
            // Monday
            this.sleepMondayValue = FindViewById<TextView>(Resource.Id.setting_value_sleep_goal_monday);
            this.sleepMondayValue.Click += this.OnActivitySleepClick;
            // Tuesday
            this.sleepTuesdayValue = FindViewById<TextView>(Resource.Id.setting_value_sleep_goal_tuesday);
            this.sleepTuesdayValue.Click += this.OnActivitySleepClick;
            // Wednesday
            this.sleepWednesdayValue = FindViewById<TextView>(Resource.Id.setting_value_sleep_goal_wednesday);
            this.sleepWednesdayValue.Click += this.OnActivitySleepClick;
            // Thursday
            this.sleepThursdayValue = FindViewById<TextView>(Resource.Id.setting_value_sleep_goal_thursday);
            this.sleepThursdayValue.Click += this.OnActivitySleepClick;
            // Friday
            this.sleepFridayValue = FindViewById<TextView>(Resource.Id.setting_value_sleep_goal_friday);
            this.sleepFridayValue.Click += this.OnActivitySleepClick;
            // Saturday
            this.sleepSaturdayValue = FindViewById<TextView>(Resource.Id.setting_value_sleep_goal_saturday);
            this.sleepSaturdayValue.Click += this.OnActivitySleepClick;

            // set click events
            this.sleepSwitch.CheckedChange += this.GoalSettingSwitchOnClickEvent;
            this.sleepDailySwitch.CheckedChange += GoalSettingDailySwitchOnClickEvent;

            // restore settings if in editing mode
            if (isEditing)
            {
                // Restoring a goal also sets the switches. Setting them here raises the same
                // CheckedChange handlers a user tap would.
                GoalSettings g = this.editTeamsGoalList.FirstOrDefault(item => item.GoalTypeID == (int)GoalTypeId.SleepDuration);
                // FirstOrDefault returns the first stored sleep goal, or null when the team has
                // none. With null, the switch stays off and nothing is restored.
                if (g != null)
                {
                    // show settings
                    this.sleepSwitch.Checked = true;

                    // set settings
                    if (g.IsDaySpecific)
                    {
                        this.sleepDailySwitch.Checked = true;
                        // ValMetric is read Monday to Sunday, matching the order
                        // UpdateGoalSettingsBasedOnScreenValue writes.
                        this.sleepMondayValue.Text = GetHoursValueString((int)g.ValMetric[0]);
                        this.sleepTuesdayValue.Text = GetHoursValueString((int)g.ValMetric[1]);
                        this.sleepWednesdayValue.Text = GetHoursValueString((int)g.ValMetric[2]);
                        this.sleepThursdayValue.Text = GetHoursValueString((int)g.ValMetric[3]);
                        this.sleepFridayValue.Text = GetHoursValueString((int)g.ValMetric[4]);
                        this.sleepSaturdayValue.Text = GetHoursValueString((int)g.ValMetric[5]);
                        this.sleepSundayValue.Text = GetHoursValueString((int)g.ValMetric[6]);
                    }
                    else
                    {
                        // When the goal is not day-specific, all seven stored values are equal,
                        // because the save repeats one value seven times. So index 0 stands for
                        // every day.
                        this.sleepEverydayValueEditText.Text = GetHoursValueString((int)g.ValMetric[0]);
                    }

                }
            }
        }

        private void InitializeHydrationComponents()
        {
            // Measurement unit
            string hydrationMeasurementUnit = UserDefaultsHelper.GetMeasurementUnit() == "Metric" ? "ml" : "oz";

            // Switch and Layout
            this.hydrationSwitch = FindViewById<Switch>(Resource.Id.settings_switch_hydration_goal);
            this.hydrationDailySwitch = FindViewById<Switch>(Resource.Id.settings_switch_hydration_goal_everyday);
            this.hydrationEverydayValueLayout = FindViewById<LinearLayout>(Resource.Id.settings_value_layout_hydration_goal_everyday);
            this.hydrationDailySettingsLayout = FindViewById<LinearLayout>(Resource.Id.settings_layout_hydration_goal_daily);
            this.hydrationSettings = FindViewById<LinearLayout>(Resource.Id.settings_layout_hydration_goal);

            // Everyday Values
            this.hydrationEverydayValueEditText = FindViewById<EditText>(Resource.Id.settings_value_hydration_goal_everyday);
            // Daily Values
            this.hydrationSundayValue = FindViewById<EditText>(Resource.Id.setting_value_hydration_goal_sunday);
            this.hydrationMondayValue = FindViewById<EditText>(Resource.Id.setting_value_hydration_goal_monday);
            this.hydrationTuesdayValue = FindViewById<EditText>(Resource.Id.setting_value_hydration_goal_tuesday);
            this.hydrationWednesdayValue = FindViewById<EditText>(Resource.Id.setting_value_hydration_goal_wednesday);
            this.hydrationThursdayValue = FindViewById<EditText>(Resource.Id.setting_value_hydration_goal_thursday);
            this.hydrationFridayValue = FindViewById<EditText>(Resource.Id.setting_value_hydration_goal_friday);
            this.hydrationSaturdayValue = FindViewById<EditText>(Resource.Id.setting_value_hydration_goal_saturday);
            // Measurement Unit
            this.hydrationMeasurementUnit = FindViewById<TextView>(Resource.Id.setting_hydration_goal_unit_everyday);
            this.hydrationMeasurementUnitMonday = FindViewById<TextView>(Resource.Id.setting_hydration_goal_unit_monday);
            this.hydrationMeasurementUnitTuesday = FindViewById<TextView>(Resource.Id.setting_hydration_goal_unit_tuesday);
            this.hydrationMeasurementUnitWednesday = FindViewById<TextView>(Resource.Id.setting_hydration_goal_unit_wednesday);
            this.hydrationMeasurementUnitThursday = FindViewById<TextView>(Resource.Id.setting_hydration_goal_unit_thursday);
            this.hydrationMeasurementUnitFriday = FindViewById<TextView>(Resource.Id.setting_hydration_goal_unit_friday);
            this.hydrationMeasurementUnitSaturday = FindViewById<TextView>(Resource.Id.setting_hydration_goal_unit_saturday);
            this.hydrationMeasurementUnitSunday = FindViewById<TextView>(Resource.Id.setting_hydration_goal_unit_sunday);
            // The everyday label and the seven weekday labels receive the same unit text.
            this.hydrationMeasurementUnit.Text = hydrationMeasurementUnit;
            this.hydrationMeasurementUnitMonday.Text = hydrationMeasurementUnit;
            this.hydrationMeasurementUnitTuesday.Text = hydrationMeasurementUnit;
            this.hydrationMeasurementUnitWednesday.Text = hydrationMeasurementUnit;
            this.hydrationMeasurementUnitThursday.Text = hydrationMeasurementUnit;
            this.hydrationMeasurementUnitFriday.Text = hydrationMeasurementUnit;
            this.hydrationMeasurementUnitSaturday.Text = hydrationMeasurementUnit;
            this.hydrationMeasurementUnitSunday.Text = hydrationMeasurementUnit;

            // set click events
            this.hydrationSwitch.CheckedChange += this.GoalSettingSwitchOnClickEvent;
            this.hydrationDailySwitch.CheckedChange += GoalSettingDailySwitchOnClickEvent;

            // restore settings if in editing mode
            if (isEditing)
            {
                // Stored hydration is in metric, and GetHydrationValue converts it to the display
                // unit before it is shown.
                GoalSettings g = this.editTeamsGoalList.FirstOrDefault(item => item.GoalTypeID == (int)GoalTypeId.Hydration);
                if (g != null)
                {
                    // show settings
                    this.hydrationSwitch.Checked = true;

                    // set settings
                    if (g.IsDaySpecific)
                    {
                        this.hydrationDailySwitch.Checked = true;
                        // Each stored decimal is cast to float, converted, and shown with float's
                        // default ToString, so the field text may carry decimals.
                        this.hydrationMondayValue.Text = this.GetHydrationValue(((float)g.ValMetric[0])).ToString();
                        this.hydrationTuesdayValue.Text = this.GetHydrationValue(((float)g.ValMetric[1])).ToString();
                        this.hydrationWednesdayValue.Text = this.GetHydrationValue(((float)g.ValMetric[2])).ToString();
                        this.hydrationThursdayValue.Text = this.GetHydrationValue(((float)g.ValMetric[3])).ToString();
                        this.hydrationFridayValue.Text = this.GetHydrationValue(((float)g.ValMetric[4])).ToString();
                        this.hydrationSaturdayValue.Text = this.GetHydrationValue(((float)g.ValMetric[5])).ToString();
                        this.hydrationSundayValue.Text = this.GetHydrationValue(((float)g.ValMetric[6])).ToString();
                    }
                    else
                    {
                        // Index 0 stands for every day, as in the sleep restore.
                        this.hydrationEverydayValueEditText.Text = this.GetHydrationValue(((float)g.ValMetric[0])).ToString();
                    }
                }
            }
        }

        /// <summary>
        /// Same structure as the sleep setup: time-picker TextViews, handlers attached before the
        /// restore, and values stored as minutes.
        /// </summary>
        private void InitializeActivityComponents()
        {
            // Switch and Layout
            this.activitySwitch = FindViewById<Switch>(Resource.Id.settings_switch_activity_goal);
            this.activityDailySwitch = FindViewById<Switch>(Resource.Id.settings_switch_activity_goal_everyday);
            this.activityEverydayValueLayout = FindViewById<LinearLayout>(Resource.Id.settings_value_layout_activity_goal_everyday);
            this.activityDailySettingsLayout = FindViewById<LinearLayout>(Resource.Id.settings_layout_activity_goal_daily);
            this.activitySettings = FindViewById<LinearLayout>(Resource.Id.settings_layout_activity_goal);

            // Everyday Values
            this.activityEverydayValueEditText = FindViewById<TextView>(Resource.Id.settings_value_activity_goal_everyday);
            // Activity fields reuse the sleep click handler, which opens the time picker on
            // whichever TextView was tapped.
            this.activityEverydayValueEditText.Click += this.OnActivitySleepClick;
            // Daily Values
            // Sunday
            this.activitySundayValue = FindViewById<TextView>(Resource.Id.setting_value_activity_goal_sunday);
            this.activitySundayValue.Click += this.OnActivitySleepClick;
            // Monday
            this.activityMondayValue = FindViewById<TextView>(Resource.Id.setting_value_activity_goal_monday);
            this.activityMondayValue.Click += this.OnActivitySleepClick;
            // Tuesday
            this.activityTuesdayValue = FindViewById<TextView>(Resource.Id.setting_value_activity_goal_tuesday);
            this.activityTuesdayValue.Click += this.OnActivitySleepClick;
            // Wednesday
            this.activityWednesdayValue = FindViewById<TextView>(Resource.Id.setting_value_activity_goal_wednesday);
            this.activityWednesdayValue.Click += this.OnActivitySleepClick;
            // Thursday
            this.activityThursdayValue = FindViewById<TextView>(Resource.Id.setting_value_activity_goal_thursday);
            this.activityThursdayValue.Click += this.OnActivitySleepClick;
            // Friday
            this.activityFridayValue = FindViewById<TextView>(Resource.Id.setting_value_activity_goal_friday);
            this.activityFridayValue.Click += this.OnActivitySleepClick;
            // Saturday
            this.activitySaturdayValue = FindViewById<TextView>(Resource.Id.setting_value_activity_goal_saturday);
            this.activitySaturdayValue.Click += this.OnActivitySleepClick;

            // set click events
            this.activitySwitch.CheckedChange += this.GoalSettingSwitchOnClickEvent;
            this.activityDailySwitch.CheckedChange += GoalSettingDailySwitchOnClickEvent;

            // restore settings if in editing mode
            if (isEditing)
            {
                // The activity goal is stored under the ModerateOrGreaterActivity type, and the
                // save code uses the same type for it.
                GoalSettings g = this.editTeamsGoalList.FirstOrDefault(item => item.GoalTypeID == (int)GoalTypeId.ModerateOrGreaterActivity);
                if (g != null)
                {
                    // show settings
                    this.activitySwitch.Checked = true;

                    // set settings
                    if (g.IsDaySpecific)
                    {
                        this.activityDailySwitch.Checked = true;
                        // Stored minutes are cast to int first. For example, 90 gives "1h30"
                        // through GetHoursValueString.
                        this.activityMondayValue.Text = GetHoursValueString((int)g.ValMetric[0]);
                        this.activityTuesdayValue.Text = GetHoursValueString((int)g.ValMetric[1]);
                        this.activityWednesdayValue.Text = GetHoursValueString((int)g.ValMetric[2]);
                        this.activityThursdayValue.Text = GetHoursValueString((int)g.ValMetric[3]);
                        this.activityFridayValue.Text = GetHoursValueString((int)g.ValMetric[4]);
                        this.activitySaturdayValue.Text = GetHoursValueString((int)g.ValMetric[5]);
                        this.activitySundayValue.Text = GetHoursValueString((int)g.ValMetric[6]);
                    }
                    else
                    {
                        this.activityEverydayValueEditText.Text = GetHoursValueString((int)g.ValMetric[0]);
                    }
                }
            }
        }

        /// <summary>
        /// Steps are typed into EditTexts, so there are no click handlers for the value fields,
        /// only for the two switches.
        /// </summary>
        private void InitializeStepsComponents()
        {
            // Switch and Layout
            this.stepsSwitch = FindViewById<Switch>(Resource.Id.settings_switch_steps_goal);
            this.stepsDailySwitch = FindViewById<Switch>(Resource.Id.settings_switch_steps_goal_everyday);
            this.stepsEverydayValueLayout = FindViewById<LinearLayout>(Resource.Id.settings_value_layout_steps_goal_everyday);
            this.stepsDailySettingsLayout = FindViewById<LinearLayout>(Resource.Id.settings_layout_steps_goal_daily);
            this.stepsSettings = FindViewById<LinearLayout>(Resource.Id.settings_layout_steps_goal);

            // Everyday Values
            this.stepsEverydayValueEditText = FindViewById<EditText>(Resource.Id.settings_value_steps_goal_everyday);
            // Daily Values
            this.stepsSundayValue = FindViewById<EditText>(Resource.Id.setting_value_steps_goal_sunday);
            this.stepsMondayValue = FindViewById<EditText>(Resource.Id.setting_value_steps_goal_monday);
            this.stepsTuesdayValue = FindViewById<EditText>(Resource.Id.setting_value_steps_goal_tuesday);
            this.stepsWednesdayValue = FindViewById<EditText>(Resource.Id.setting_value_steps_goal_wednesday);
            this.stepsThursdayValue = FindViewById<EditText>(Resource.Id.setting_value_steps_goal_thursday);
            this.stepsFridayValue = FindViewById<EditText>(Resource.Id.setting_value_steps_goal_friday);
            this.stepsSaturdayValue = FindViewById<EditText>(Resource.Id.setting_value_steps_goal_saturday);

            // set click events
            this.stepsSwitch.CheckedChange += this.GoalSettingSwitchOnClickEvent;
            this.stepsDailySwitch.CheckedChange += this.GoalSettingDailySwitchOnClickEvent;

            // restore settings if in editing mode
            if (isEditing)
            {
                // Only the first stored steps goal is restored.
                GoalSettings g = this.editTeamsGoalList.FirstOrDefault(item => item.GoalTypeID == (int)GoalTypeId.Steps);
                if (g != null)
                {
                    // show settings
                    this.stepsSwitch.Checked = true;

                    // set settings
                    if (g.IsDaySpecific)
                    {
                        this.stepsDailySwitch.Checked = true;
                        // The int cast truncates toward zero, so a stored 8000.7 shows as "8000".
                        this.stepsMondayValue.Text = ((int)g.ValMetric[0]).ToString();
                        this.stepsTuesdayValue.Text = ((int)g.ValMetric[1]).ToString();
                        this.stepsWednesdayValue.Text = ((int)g.ValMetric[2]).ToString();
                        this.stepsThursdayValue.Text = ((int)g.ValMetric[3]).ToString();
                        this.stepsFridayValue.Text = ((int)g.ValMetric[4]).ToString();
                        this.stepsSaturdayValue.Text = ((int)g.ValMetric[5]).ToString();
                        this.stepsSundayValue.Text = ((int)g.ValMetric[6]).ToString();
                    }
                    else
                    {
                        // Index 0 stands for every day, as in the other restores.
                        this.stepsEverydayValueEditText.Text = ((int)g.ValMetric[0]).ToString();
                    }
                }
            }
        }

        /// <summary>
        /// Unlike the other goals, weight has no daily switch. One target value is picked through a
        /// dialog, and the start date and change texts are display only.
        /// </summary>
        private void InitializeWeightComponents()
        {
            // Switch and Layout
            this.weightSwitch = FindViewById<Switch>(Resource.Id.setting_switch_weight_goal);
            // Tapping anywhere in this layout opens the weight picker, through the Click handler
            // attached below.
            this.weightSettings = FindViewById<LinearLayout>(Resource.Id.setting_layout_weight_goal);

            // Weight Goal
            this.weightStartDate = FindViewById<TextView>(Resource.Id.setting_value_weight_goal_start_date);
            this.weightGoalValue = FindViewById<TextView>(Resource.Id.setting_value_weight_goal_target_value);
            this.weightCurrentValue = FindViewById<TextView>(Resource.Id.setting_value_weight_goal_current_value);
            // The current-weight text is filled once here from GlobalBundle.localUser and is not
            // updated later.
            this.weightGoalChange = FindViewById<TextView>(Resource.Id.setting_value_weight_goal_change);

            // set current weight
            this.weightCurrentValue.Text = UserDefaultsHelper.GetMeasurementUnit() == "Metric" ? GlobalBundle.localUser.WeightMetric.Value.ToString("#.#") + " kg" : GlobalBundle.localUser.WeightImperial.Value.ToString("#.#") + " lbs";

            // set click events
            this.weightSwitch.CheckedChange += this.GoalSettingSwitchOnClickEvent;
            // The picker calls back UpdateWeightGoalSettings, which sets targetMetricWeight and
            // all three weight texts.
            this.weightSettings.Click += this.OnWeightGoalChangeClick;

            // restore settings if in editing mode
            if (isEditing)
            {
                // If no weight goal is stored, targetMetricWeight stays 0 unless the picker is
                // used before saving.
                GoalSettings g = this.editTeamsGoalList.FirstOrDefault(item => item.GoalTypeID == (int)GoalTypeId.WeightLoseOrGain);
                if (g != null)
                {
                    // show settings
                    this.weightSwitch.Checked = true;

                    // set settings; the stored target is kept unless the picker sets a new one
                    this.targetMetricWeight = (float)g.ValMetric[0];
                    // The "#.#" custom format drops a trailing zero. For example, 75.0 shows "75
                    // kg" and 75.25 shows "75.3 kg". A value of 0 shows as an empty number.
                    this.weightGoalValue.Text = UserDefaultsHelper.GetMeasurementUnit() == "Metric" ? g.ValMetric[0].ToString("#.#") + " kg" : MeasurementsHelper.GetImperialWeightNumber((float)g.ValMetric[0]).ToString("#.#") + " lbs";
                    // Convert.ToDateTime parses the stored start string with the current culture,
                    // and the result is shown as year-month-day.
                    this.weightStartDate.Text = Convert.ToDateTime(g.GoalTrackingStart).ToString("yyyy-MM-dd");
                    // This is cleared first because the branches below build the text with +=.
                    this.weightGoalChange.Text = "";

                    // The direction comes from comparing metric values. The amount is current
                    // weight minus target, so for a gain it is negative and is formatted with its
                    // minus sign.
                    if (GlobalBundle.localUser.WeightMetric.Value - g.ValMetric[0] < 0)
                    {
                        // Example in Metric: current 70 kg and target 75 kg give 70 - 75 = -5, so
                        // the text becomes "gain -5 kg".
                        if (UserDefaultsHelper.GetMeasurementUnit() == "Metric")
                        {
                            // Each weight is rounded to one decimal before the subtraction, so the
                            // difference has at most one decimal before "#.#" formats it.
                            this.weightGoalChange.Text += "gain " + (Math.Round(((float)GlobalBundle.localUser.WeightMetric.Value), 1) - Math.Round(((float)g.ValMetric[0]), 1)).ToString("#.#");
                        }
                        else
                        {
                            // In imperial, the current imperial weight is compared with the stored
                            // metric target converted to pounds. Both are rounded to one decimal
                            // first.
                            this.weightGoalChange.Text += "gain " + (Math.Round(((float)GlobalBundle.localUser.WeightImperial.Value), 1) - Math.Round(MeasurementsHelper.GetImperialWeightNumber((float)g.ValMetric[0]), 1)).ToString("#.#");
                        }
                    }
                    else
                    {
                        if (UserDefaultsHelper.GetMeasurementUnit() == "Metric")
                        {
                            // Example in Metric: current 80 kg and target 75 kg give 5, so the
                            // text becomes "lose 5 kg". An equal weight also lands here, and a
                            // difference of 0 shows as "lose " followed by an empty number.
                            this.weightGoalChange.Text += "lose " + (Math.Round(((float)GlobalBundle.localUser.WeightMetric.Value), 1) - Math.Round(((float)g.ValMetric[0]), 1)).ToString("#.#");
                        }
                        else
                        {
                            this.weightGoalChange.Text += "lose " + (Math.Round(((float)GlobalBundle.localUser.WeightImperial.Value), 1) - Math.Round(MeasurementsHelper.GetImperialWeightNumber((float)g.ValMetric[0]), 1)).ToString("#.#");
                        }
                    }

                    // The unit suffix is added after either branch, so the branches above write
                    // only the direction and the number.
                    if (UserDefaultsHelper.GetMeasurementUnit() == "Metric")
                        this.weightGoalChange.Text += " kg";
                    else
                        this.weightGoalChange.Text += " lbs";
                }
            }
        }

        /// <summary>
        /// Same structure as steps: typed EditTexts, handlers attached before the restore, and
        /// values stored without conversion.
        /// </summary>
        private void InitializeCaloriesComponents()
        {
            // Switch and Layout
            this.caloriesSwitch = FindViewById<Switch>(Resource.Id.settings_switch_calories_goal);
            this.caloriesDailySwitch = FindViewById<Switch>(Resource.Id.settings_switch_calories_goal_everyday);
            this.caloriesEverydayValueLayout = FindViewById<LinearLayout>(Resource.Id.settings_value_layout_calories_goal_everyday);
            this.caloriesDailySettingsLayout = FindViewById<LinearLayout>(Resource.Id.settings_layout_calories_goal_daily);
            this.caloriesSettings = FindViewById<LinearLayout>(Resource.Id.settings_layout_calories_goal);

            // Everyday Values
            this.caloriesEverydayValueEditText = FindViewById<EditText>(Resource.Id.settings_value_calories_goal_everyday);
            // Daily Values
            this.caloriesSundayValue = FindViewById<EditText>(Resource.Id.setting_value_calories_goal_sunday);
            this.caloriesMondayValue = FindViewById<EditText>(Resource.Id.setting_value_calories_goal_monday);
            this.caloriesTuesdayValue = FindViewById<EditText>(Resource.Id.setting_value_calories_goal_tuesday);
            this.caloriesWednesdayValue = FindViewById<EditText>(Resource.Id.setting_value_calories_goal_wednesday);
            this.caloriesThursdayValue = FindViewById<EditText>(Resource.Id.setting_value_calories_goal_thursday);
            this.caloriesFridayValue = FindViewById<EditText>(Resource.Id.setting_value_calories_goal_friday);
            this.caloriesSaturdayValue = FindViewById<EditText>(Resource.Id.setting_value_calories_goal_saturday);

            // set click events
            this.caloriesSwitch.CheckedChange += this.GoalSettingSwitchOnClickEvent;
            this.caloriesDailySwitch.CheckedChange += GoalSettingDailySwitchOnClickEvent;

            // restore settings if in editing mode
            if (isEditing)
            {
                // Only the first stored calories goal is restored.
                GoalSettings g = this.editTeamsGoalList.FirstOrDefault(item => item.GoalTypeID == (int)GoalTypeId.Calories);
                if (g != null)
                {
                    // show settings
                    this.caloriesSwitch.Checked = true;

                    // set settings
                    if (g.IsDaySpecific)
                    {
                        this.caloriesDailySwitch.Checked = true;
                        // The decimal's own ToString is used, so any scale stored with the value
                        // appears in the field.
                        this.caloriesMondayValue.Text = g.ValMetric[0].ToString();
                        this.caloriesTuesdayValue.Text = g.ValMetric[1].ToString();
                        this.caloriesWednesdayValue.Text = g.ValMetric[2].ToString();
                        this.caloriesThursdayValue.Text = g.ValMetric[3].ToString();
                        this.caloriesFridayValue.Text = g.ValMetric[4].ToString();
                        this.caloriesSaturdayValue.Text = g.ValMetric[5].ToString();
                        this.caloriesSundayValue.Text = g.ValMetric[6].ToString();
                    }
                    else
                    {
                        this.caloriesEverydayValueEditText.Text = g.ValMetric[0].ToString();
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds teamsGoalList as only the goals that are new or whose ValMetric differs from
        /// the stored one, and refreshes editTeamsGoalList in place to match the switches. It is
        /// not idempotent: a second call sees the goals already updated, so an unchanged goal is
        /// not resent.
        /// </summary>
        private void UpdateGoalSettingsBasedOnScreenValue()
        {
            // A new list on every call, so the goals to send reflect only this call's comparison
            // with editTeamsGoalList.
            this.teamsGoalList = new List<GoalSettings>();
            // A team not yet created has nothing stored: every goal switched on is sent, also one
            // chosen again unchanged when the screen is reopened.
            if (!isEditing)
                this.editTeamsGoalList = new List<GoalSettings>();
            // Collects the GoalIDs of goals switched off during editing. SaveTeamSettings sends
            // each to DeleteGoal after the registrations.
            targetGoalsToDeleteId = new List<long>();

            // Each goal type below follows the same steps: build seven values, queue the goal if
            // it is new or its values differ, then update or add it in editTeamsGoalList. When the
            // switch is off, the stored goal is queued for deletion.
            if (stepsSwitch.Checked)
            {
                // GoalTrackingStart is the local time at the moment of saving, formatted for the
                // server.
                var teamsSteps = new GoalSettings
                {
                    GoalTypeID = (int)GoalTypeId.Steps,
                    GoalTrackingStart = DateTime.Now.ToString(UserDefaultsHelper.DATE_FORMAT_TO_SERVER)
                };

                // A new list for each call. After the assignments below, both the new goal and any
                // stored entry it updates hold this same list object.
                var teamStepsMetric = new List<decimal>();
                if (!stepsDailySwitch.Checked)
                {
                    // Example: an everyday value of "8000" gives seven entries of 8000.
                    teamsSteps.IsDaySpecific = false;
                    // With one value for every day, the value is repeated seven times so ValMetric
                    // always holds seven entries. The weekday branch and AreTheSame depend on that
                    // length.
                    teamStepsMetric.AddRange(Enumerable.Repeat((decimal)HelperMethods.GetNumberRepresentation(stepsEverydayValueEditText.Text), 7));
                }
                else
                {
                    // Weekday order is Monday first and Sunday last, index 0 to 6. The restore
                    // code in the Initialize methods reads ValMetric in the same order.
                    teamStepsMetric.Add((decimal)HelperMethods.GetNumberRepresentation(stepsMondayValue.Text));
                    teamStepsMetric.Add((decimal)HelperMethods.GetNumberRepresentation(stepsTuesdayValue.Text));
                    teamStepsMetric.Add((decimal)HelperMethods.GetNumberRepresentation(stepsWednesdayValue.Text));
                    teamStepsMetric.Add((decimal)HelperMethods.GetNumberRepresentation(stepsThursdayValue.Text));
                    teamStepsMetric.Add((decimal)HelperMethods.GetNumberRepresentation(stepsFridayValue.Text));
                    teamStepsMetric.Add((decimal)HelperMethods.GetNumberRepresentation(stepsSaturdayValue.Text));
                    teamStepsMetric.Add((decimal)HelperMethods.GetNumberRepresentation(stepsSundayValue.Text));
                    teamsSteps.IsDaySpecific = true;
                }

                // copy imperial value for new created item
                teamsSteps.ValImperial = teamStepsMetric;
                // ValImperial and ValMetric refer to the same list object, so a change through
                // either one is seen through the other.
                teamsSteps.ValMetric = teamStepsMetric;

                // A goal is queued for sending when no goal of that type was stored, or when its
                // seven values differ. A goal whose only change is the daily switch, with the same
                // values, is not queued.
                if (this.editTeamsGoalList.FirstOrDefault(item => item.GoalTypeID == (int)GoalTypeId.Steps) == null || !AreTheSame(this.editTeamsGoalList.FirstOrDefault(item => item.GoalTypeID == (int)GoalTypeId.Steps).ValMetric, teamsSteps.ValMetric))
                    this.teamsGoalList.Add(teamsSteps);

                // The stored entry keeps its GoalID and only takes the new values and day flag.
                // This lets a later delete still find the server ID.
                if (this.editTeamsGoalList.FirstOrDefault(item => item.GoalTypeID == (int)GoalTypeId.Steps) == null)
                    this.editTeamsGoalList.Add(teamsSteps);
                else
                {
                    // Only ValMetric and IsDaySpecific are copied. The stored entry keeps its own
                    // GoalTrackingStart, while the queued copy in teamsGoalList carries the
                    // current time.
                    this.editTeamsGoalList.FirstOrDefault(item => item.GoalTypeID == (int)GoalTypeId.Steps).ValMetric = teamsSteps.ValMetric;
                    this.editTeamsGoalList.FirstOrDefault(item => item.GoalTypeID == (int)GoalTypeId.Steps).IsDaySpecific = teamsSteps.IsDaySpecific;
                }
            }
            else
            {
                // Deletion only happens in editing mode and only for a type that is stored. On a
                // new team, a switched-off goal is simply never added.
                if (!stepsSwitch.Checked && this.editTeamsGoalList != null && this.editTeamsGoalList.Count > 0 && isEditing && this.editTeamsGoalList.FirstOrDefault(item => item.GoalTypeID == (int)GoalTypeId.Steps) != null)
                {
                    // First cannot fail here, because the condition has just checked
                    // FirstOrDefault for a match.
                    targetGoalsToDeleteId.Add(this.editTeamsGoalList.First(item1 => item1.GoalTypeID == (int)GoalTypeId.Steps).GoalID);
                    // RemoveAll drops every steps entry, not only the first, so no stale entry of
                    // that type survives.
                    this.editTeamsGoalList.RemoveAll(item => item.GoalTypeID == (int)GoalTypeId.Steps);
                }
            }

            // Calories follow the same pattern as steps, with typed values saved without
            // conversion.
            if (caloriesSwitch.Checked)
            {
                var teamsCalories = new GoalSettings
                {
                    GoalTypeID = (int)GoalTypeId.Calories,
                    GoalTrackingStart = DateTime.Now.ToString(UserDefaultsHelper.DATE_FORMAT_TO_SERVER)
                };

                var teamCaloriesMetric = new List<decimal>();
                if (!caloriesDailySwitch.Checked)
                {
                    teamsCalories.IsDaySpecific = false;
                    // One typed value is repeated for all seven days, as with steps.
                    teamCaloriesMetric.AddRange(Enumerable.Repeat((decimal)HelperMethods.GetNumberRepresentation(caloriesEverydayValueEditText.Text), 7));
                }
                else
                {
                    teamCaloriesMetric.Add((decimal)HelperMethods.GetNumberRepresentation(caloriesMondayValue.Text));
                    teamCaloriesMetric.Add((decimal)HelperMethods.GetNumberRepresentation(caloriesTuesdayValue.Text));
                    teamCaloriesMetric.Add((decimal)HelperMethods.GetNumberRepresentation(caloriesWednesdayValue.Text));
                    teamCaloriesMetric.Add((decimal)HelperMethods.GetNumberRepresentation(caloriesThursdayValue.Text));
                    teamCaloriesMetric.Add((decimal)HelperMethods.GetNumberRepresentation(caloriesFridayValue.Text));
                    teamCaloriesMetric.Add((decimal)HelperMethods.GetNumberRepresentation(caloriesSaturdayValue.Text));
                    teamCaloriesMetric.Add((decimal)HelperMethods.GetNumberRepresentation(caloriesSundayValue.Text));
                    teamsCalories.IsDaySpecific = true;
                }

                // copy imperial value for new created item
                teamsCalories.ValImperial = teamCaloriesMetric;
                teamsCalories.ValMetric = teamCaloriesMetric;

                // Example: stored 2000 on each day and new 2000 on each day give AreTheSame true,
                // so calories are not queued. A single day changed to 1800 queues them.
                if (this.editTeamsGoalList.FirstOrDefault(item => item.GoalTypeID == (int)GoalTypeId.Calories) == null || !AreTheSame(this.editTeamsGoalList.FirstOrDefault(item => item.GoalTypeID == (int)GoalTypeId.Calories).ValMetric, teamsCalories.ValMetric))
                    this.teamsGoalList.Add(teamsCalories);

                if (this.editTeamsGoalList.FirstOrDefault(item => item.GoalTypeID == (int)GoalTypeId.Calories) == null)
                    this.editTeamsGoalList.Add(teamsCalories);
                else
                {
                    this.editTeamsGoalList.FirstOrDefault(item => item.GoalTypeID == (int)GoalTypeId.Calories).ValMetric = teamsCalories.ValMetric;
                    this.editTeamsGoalList.FirstOrDefault(item => item.GoalTypeID == (int)GoalTypeId.Calories).IsDaySpecific = teamsCalories.IsDaySpecific;
                }
            }
            else
            {
                // This guard tests teamsGoalList for null, where the other branches test
                // editTeamsGoalList. It still needs editTeamsGoalList to be non-null for the Count
                // check.
                if (!caloriesSwitch.Checked && this.teamsGoalList != null && this.editTeamsGoalList.Count > 0 && isEditing && this.editTeamsGoalList.FirstOrDefault(item => item.GoalTypeID == (int)GoalTypeId.Calories) != null)
                {
                    // The stored GoalID is queued before the entry is removed, because after
                    // RemoveAll it could not be found.
                    targetGoalsToDeleteId.Add(this.editTeamsGoalList.First(item1 => item1.GoalTypeID == (int)GoalTypeId.Calories).GoalID);
                    this.editTeamsGoalList.RemoveAll(item => item.GoalTypeID == (int)GoalTypeId.Calories);
                }
            }

            // Hydration follows the same pattern, except that each typed value passes through
            // SetHydrationValue so metric is stored.
            if (hydrationSwitch.Checked)
            {
                var teamsHydration = new GoalSettings
                {
                    GoalTypeID = (int)GoalTypeId.Hydration,
                    GoalTrackingStart = DateTime.Now.ToString(UserDefaultsHelper.DATE_FORMAT_TO_SERVER)
                };

                var teamHydrationMetric = new List<decimal>();
                if (!hydrationDailySwitch.Checked)
                {
                    teamsHydration.IsDaySpecific = false;
                    // Hydration is entered in the user's unit but stored metric. SetHydrationValue
                    // converts imperial entries before they are saved.
                    teamHydrationMetric.AddRange(Enumerable.Repeat((decimal)SetHydrationValue(HelperMethods.GetNumberRepresentation(hydrationEverydayValueEditText.Text)), 7));
                }
                else
                {
                    // Each weekday value is parsed and then converted separately, in the same
                    // Monday to Sunday order.
                    teamHydrationMetric.Add((decimal)SetHydrationValue(HelperMethods.GetNumberRepresentation(hydrationMondayValue.Text)));
                    teamHydrationMetric.Add((decimal)SetHydrationValue(HelperMethods.GetNumberRepresentation(hydrationTuesdayValue.Text)));
                    teamHydrationMetric.Add((decimal)SetHydrationValue(HelperMethods.GetNumberRepresentation(hydrationWednesdayValue.Text)));
                    teamHydrationMetric.Add((decimal)SetHydrationValue(HelperMethods.GetNumberRepresentation(hydrationThursdayValue.Text)));
                    teamHydrationMetric.Add((decimal)SetHydrationValue(HelperMethods.GetNumberRepresentation(hydrationFridayValue.Text)));
                    teamHydrationMetric.Add((decimal)SetHydrationValue(HelperMethods.GetNumberRepresentation(hydrationSaturdayValue.Text)));
                    teamHydrationMetric.Add((decimal)SetHydrationValue(HelperMethods.GetNumberRepresentation(hydrationSundayValue.Text)));
                    teamsHydration.IsDaySpecific = true;
                }

                // copy imperial value for new created item
                teamsHydration.ValImperial = teamHydrationMetric;
                // Both properties refer to the converted metric list, even though the values were
                // typed in the user's unit.
                teamsHydration.ValMetric = teamHydrationMetric;

                // The comparison is made on metric values, so a restored value that is saved
                // unchanged is compared after a round trip through GetHydrationValue and
                // SetHydrationValue.
                if (this.editTeamsGoalList.FirstOrDefault(item => item.GoalTypeID == (int)GoalTypeId.Hydration) == null || !AreTheSame(this.editTeamsGoalList.FirstOrDefault(item => item.GoalTypeID == (int)GoalTypeId.Hydration).ValMetric, teamsHydration.ValMetric))
                    this.teamsGoalList.Add(teamsHydration);

                if (this.editTeamsGoalList.FirstOrDefault(item => item.GoalTypeID == (int)GoalTypeId.Hydration) == null)
                    this.editTeamsGoalList.Add(teamsHydration);
                else
                {
                    this.editTeamsGoalList.FirstOrDefault(item => item.GoalTypeID == (int)GoalTypeId.Hydration).ValMetric = teamsHydration.ValMetric;
                    this.editTeamsGoalList.FirstOrDefault(item => item.GoalTypeID == (int)GoalTypeId.Hydration).IsDaySpecific = teamsHydration.IsDaySpecific;
                }
            }
            else
            {
                if (!hydrationSwitch.Checked && this.editTeamsGoalList != null && this.editTeamsGoalList.Count > 0 && isEditing && this.editTeamsGoalList.FirstOrDefault(item => item.GoalTypeID == (int)GoalTypeId.Hydration) != null)
                {
                    targetGoalsToDeleteId.Add(this.editTeamsGoalList.First(item1 => item1.GoalTypeID == (int)GoalTypeId.Hydration).GoalID);
                    this.editTeamsGoalList.RemoveAll(item => item.GoalTypeID == (int)GoalTypeId.Hydration);
                }
            }

            // Sleep follows the same pattern and stores the minutes parsed from the time text.
            if (sleepSwitch.Checked)
            {
                var teamsSleep = new GoalSettings
                {
                    GoalTypeID = (int)GoalTypeId.SleepDuration,
                    GoalTrackingStart = DateTime.Now.ToString(UserDefaultsHelper.DATE_FORMAT_TO_SERVER)
                };

                var teamSleepMetric = new List<decimal>();

                if (!sleepDailySwitch.Checked)
                {
                    teamsSleep.IsDaySpecific = false;
                    // Sleep and activity fields show "XhY" text from the time picker and are
                    // stored as minutes. For example, "7h30" gives 450.
                    teamSleepMetric.AddRange(Enumerable.Repeat((decimal)MeasurementsHelper.GetMinutesFromTimeString(sleepEverydayValueEditText.Text), 7));
                }
                else
                {
                    // Each weekday text is turned into minutes in the same Monday to Sunday order
                    // that the restore reads.
                    teamSleepMetric.Add((decimal)MeasurementsHelper.GetMinutesFromTimeString(sleepMondayValue.Text));
                    teamSleepMetric.Add((decimal)MeasurementsHelper.GetMinutesFromTimeString(sleepTuesdayValue.Text));
                    teamSleepMetric.Add((decimal)MeasurementsHelper.GetMinutesFromTimeString(sleepWednesdayValue.Text));
                    teamSleepMetric.Add((decimal)MeasurementsHelper.GetMinutesFromTimeString(sleepThursdayValue.Text));
                    teamSleepMetric.Add((decimal)MeasurementsHelper.GetMinutesFromTimeString(sleepFridayValue.Text));
                    teamSleepMetric.Add((decimal)MeasurementsHelper.GetMinutesFromTimeString(sleepSaturdayValue.Text));
                    teamSleepMetric.Add((decimal)MeasurementsHelper.GetMinutesFromTimeString(sleepSundayValue.Text));
                    teamsSleep.IsDaySpecific = true;
                }

                // copy imperial value for new created item
                teamsSleep.ValImperial = teamSleepMetric;
                teamsSleep.ValMetric = teamSleepMetric;

                // Minutes are compared, so picking the same time again does not queue the goal.
                if (this.editTeamsGoalList.FirstOrDefault(item => item.GoalTypeID == (int)GoalTypeId.SleepDuration) == null || !AreTheSame(this.editTeamsGoalList.FirstOrDefault(item => item.GoalTypeID == (int)GoalTypeId.SleepDuration).ValMetric, teamsSleep.ValMetric))
                    this.teamsGoalList.Add(teamsSleep);

                if (this.editTeamsGoalList.FirstOrDefault(item => item.GoalTypeID == (int)GoalTypeId.SleepDuration) == null)
                    this.editTeamsGoalList.Add(teamsSleep);
                else
                {
                    this.editTeamsGoalList.FirstOrDefault(item => item.GoalTypeID == (int)GoalTypeId.SleepDuration).ValMetric = teamsSleep.ValMetric;
                    this.editTeamsGoalList.FirstOrDefault(item => item.GoalTypeID == (int)GoalTypeId.SleepDuration).IsDaySpecific = teamsSleep.IsDaySpecific;
                }
            }
            else
            {
                if (!sleepSwitch.Checked && this.editTeamsGoalList != null && this.editTeamsGoalList.Count > 0 && isEditing && this.editTeamsGoalList.FirstOrDefault(item => item.GoalTypeID == (int)GoalTypeId.SleepDuration) != null)
                {
                    targetGoalsToDeleteId.Add(this.editTeamsGoalList.First(item1 => item1.GoalTypeID == (int)GoalTypeId.SleepDuration).GoalID);
                    this.editTeamsGoalList.RemoveAll(item => item.GoalTypeID == (int)GoalTypeId.SleepDuration);
                }
            }

            // Activity works like sleep and is stored as minutes under the
            // ModerateOrGreaterActivity type.
            if (activitySwitch.Checked)
            {
                var teamsActivity = new GoalSettings
                {
                    GoalTypeID = (int)GoalTypeId.ModerateOrGreaterActivity,
                    GoalTrackingStart = DateTime.Now.ToString(UserDefaultsHelper.DATE_FORMAT_TO_SERVER)
                };

                var teamActivityMetric = new List<decimal>();

                if (!activityDailySwitch.Checked)
                {
                    teamsActivity.IsDaySpecific = false;
                    // Example: "1h0" from the picker is stored as 60 for each of the seven days.
                    teamActivityMetric.AddRange(Enumerable.Repeat((decimal)MeasurementsHelper.GetMinutesFromTimeString(activityEverydayValueEditText.Text), 7));
                }
                else
                {
                    teamActivityMetric.Add((decimal)MeasurementsHelper.GetMinutesFromTimeString(activityMondayValue.Text));
                    teamActivityMetric.Add((decimal)MeasurementsHelper.GetMinutesFromTimeString(activityTuesdayValue.Text));
                    teamActivityMetric.Add((decimal)MeasurementsHelper.GetMinutesFromTimeString(activityWednesdayValue.Text));
                    teamActivityMetric.Add((decimal)MeasurementsHelper.GetMinutesFromTimeString(activityThursdayValue.Text));
                    teamActivityMetric.Add((decimal)MeasurementsHelper.GetMinutesFromTimeString(activityFridayValue.Text));
                    teamActivityMetric.Add((decimal)MeasurementsHelper.GetMinutesFromTimeString(activitySaturdayValue.Text));
                    teamActivityMetric.Add((decimal)MeasurementsHelper.GetMinutesFromTimeString(activitySundayValue.Text));
                    teamsActivity.IsDaySpecific = true;
                }

                // copy imperial value for new created item
                teamsActivity.ValImperial = teamActivityMetric;
                teamsActivity.ValMetric = teamActivityMetric;

                if (this.editTeamsGoalList.FirstOrDefault(item => item.GoalTypeID == (int)GoalTypeId.ModerateOrGreaterActivity) == null || !AreTheSame(this.editTeamsGoalList.FirstOrDefault(item => item.GoalTypeID == (int)GoalTypeId.ModerateOrGreaterActivity).ValMetric, teamsActivity.ValMetric))
                    this.teamsGoalList.Add(teamsActivity);

                if (this.editTeamsGoalList.FirstOrDefault(item => item.GoalTypeID == (int)GoalTypeId.ModerateOrGreaterActivity) == null)
                    this.editTeamsGoalList.Add(teamsActivity);
                else
                {
                    this.editTeamsGoalList.FirstOrDefault(item => item.GoalTypeID == (int)GoalTypeId.ModerateOrGreaterActivity).ValMetric = teamsActivity.ValMetric;
                    this.editTeamsGoalList.FirstOrDefault(item => item.GoalTypeID == (int)GoalTypeId.ModerateOrGreaterActivity).IsDaySpecific = teamsActivity.IsDaySpecific;
                }
            }
            else
            {
                if (!activitySwitch.Checked && this.editTeamsGoalList != null && this.editTeamsGoalList.Count > 0 && isEditing && this.editTeamsGoalList.FirstOrDefault(item => item.GoalTypeID == (int)GoalTypeId.ModerateOrGreaterActivity) != null)
                {
                    targetGoalsToDeleteId.Add(this.editTeamsGoalList.First(item1 => item1.GoalTypeID == (int)GoalTypeId.ModerateOrGreaterActivity).GoalID);
                    this.editTeamsGoalList.RemoveAll(item => item.GoalTypeID == (int)GoalTypeId.ModerateOrGreaterActivity);
                }
            }

            // Weight
            if (weightSwitch.Checked)
            {
                // Build weight goals
                var weightMetric = new List<decimal>() { (decimal)targetMetricWeight,
                                                     (decimal)targetMetricWeight,
                                                     (decimal)targetMetricWeight,
                                                     (decimal)targetMetricWeight,
                                                     (decimal)targetMetricWeight,
                                                     (decimal)targetMetricWeight,
                                                     (decimal)targetMetricWeight };

                // The weight goal sets no IsDaySpecific or ValImperial. When updating, only
                // ValMetric is copied onto the stored entry.
                var weightGoal = new GoalSettings
                {
                    GoalTypeID = (int)GoalTypeId.WeightLoseOrGain,
                    GoalTrackingStart = DateTime.Now.ToString(UserDefaultsHelper.DATE_FORMAT_TO_SERVER),
                    ValMetric = weightMetric
                };

                // The new list holds seven copies of targetMetricWeight. A new pick, or a first
                // pick with no stored goal, queues the goal. A restored target that is not picked
                // again is not queued.
                if (this.editTeamsGoalList.FirstOrDefault(item => item.GoalTypeID == (int)GoalTypeId.WeightLoseOrGain) == null || !AreTheSame(this.editTeamsGoalList.FirstOrDefault(item => item.GoalTypeID == (int)GoalTypeId.WeightLoseOrGain).ValMetric, weightGoal.ValMetric))
                    this.teamsGoalList.Add(weightGoal);

                // If the stored weight entry exists, only its ValMetric is replaced. Its
                // IsDaySpecific and ValImperial are left as stored.
                if (this.editTeamsGoalList.FirstOrDefault(item => item.GoalTypeID == (int)GoalTypeId.WeightLoseOrGain) == null)
                    this.editTeamsGoalList.Add(weightGoal);
                else
                    this.editTeamsGoalList.FirstOrDefault(item => item.GoalTypeID == (int)GoalTypeId.WeightLoseOrGain).ValMetric = weightGoal.ValMetric;

            }
            else
            {
                // The weight goal is deleted under the same conditions as the other types.
                if (!weightSwitch.Checked && this.editTeamsGoalList != null && this.editTeamsGoalList.Count > 0 && isEditing && this.editTeamsGoalList.FirstOrDefault(item => item.GoalTypeID == (int)GoalTypeId.WeightLoseOrGain) != null)
                {
                    targetGoalsToDeleteId.Add(this.editTeamsGoalList.First(item1 => item1.GoalTypeID == (int)GoalTypeId.WeightLoseOrGain).GoalID);
                    this.editTeamsGoalList.RemoveAll(item => item.GoalTypeID == (int)GoalTypeId.WeightLoseOrGain);
                }
            }
        }

        /// <summary>
        /// One handler serves all seven goal switches. The switch's view ID picks the settings
        /// layout to show or hide.
        /// </summary>
        private void GoalSettingSwitchOnClickEvent(object sender, EventArgs e)
        {
            var toggle = (Switch)sender;

            LinearLayout layout = null;

            // The view ID has to match one of these cases. A switch with any other ID leaves
            // layout null and changes nothing.
            switch (toggle.Id)
            {
                case Resource.Id.settings_switch_sleep_goal:
                    layout = this.sleepSettings;
                    break;
                case Resource.Id.settings_switch_hydration_goal:
                    layout = this.hydrationSettings;
                    break;
                case Resource.Id.settings_switch_activity_goal:
                    layout = this.activitySettings;
                    break;
                case Resource.Id.settings_switch_steps_goal:
                    layout = this.stepsSettings;
                    break;
                case Resource.Id.setting_switch_weight_goal:
                    layout = this.weightSettings;
                    break;
                case Resource.Id.settings_switch_calories_goal:
                    layout = this.caloriesSettings;
                    break;
                case Resource.Id.setting_switch_nutrition_goal:
                    layout = this.nutritionSettings;
                    break;
            }

            // exit if layout null, for some reason
            if (layout == null)
                return;

            // hide or show layout
            if (toggle.Checked)
                layout.Visibility = ViewStates.Visible;
            else
                layout.Visibility = ViewStates.Gone;
        }

        /// <summary>
        /// One handler serves the five daily switches. The view ID picks the pair of layouts to
        /// swap.
        /// </summary>
        private void GoalSettingDailySwitchOnClickEvent(object sender, EventArgs e)
        {
            var toggle = (Switch)sender;

            LinearLayout everydayValueLayout = null;
            LinearLayout dailyValueLayout = null;

            switch (toggle.Id)
            {
                case Resource.Id.settings_switch_sleep_goal_everyday:
                    everydayValueLayout = this.sleepEverydayValueLayout;
                    dailyValueLayout = this.sleepDailySettingsLayout;
                    break;
                case Resource.Id.settings_switch_hydration_goal_everyday:
                    everydayValueLayout = this.hydrationEverydayValueLayout;
                    dailyValueLayout = this.hydrationDailySettingsLayout;
                    break;
                case Resource.Id.settings_switch_activity_goal_everyday:
                    everydayValueLayout = this.activityEverydayValueLayout;
                    dailyValueLayout = this.activityDailySettingsLayout;
                    break;
                case Resource.Id.settings_switch_steps_goal_everyday:
                    everydayValueLayout = this.stepsEverydayValueLayout;
                    dailyValueLayout = this.stepsDailySettingsLayout;
                    break;
                case Resource.Id.settings_switch_calories_goal_everyday:
                    everydayValueLayout = this.caloriesEverydayValueLayout;
                    dailyValueLayout = this.caloriesDailySettingsLayout;
                    break;
            }

            // exit if layout null, for some reason
            if (everydayValueLayout == null)
                return;

            // Both layouts must be found. If either is null, no visibility changes, so the pair
            // never ends up half switched.
            if (dailyValueLayout == null)
                return;

            // Turning the daily switch on shows the daily layout instead of the everyday one.
            // Turning it off hides the daily layout.
            if (toggle.Checked)
            {
                dailyValueLayout.Visibility = ViewStates.Visible;
                everydayValueLayout.Visibility = ViewStates.Gone;
            }
            else
            {
                dailyValueLayout.Visibility = ViewStates.Gone;
                everydayValueLayout.Visibility = ViewStates.Visible;
            }
        }

        /// <summary>
        /// Saves the screen. The goal lists are always copied into GlobalBundle first. Only in
        /// editing mode does it reach the server: one background thread registers each changed
        /// goal, then deletes the removed ones. A new team only publishes the lists and closes the
        /// screen.
        /// </summary>
        private void SaveTeamSettings()
        {
            // This must run before publishing. It builds teamsGoalList, refreshes
            // editTeamsGoalList and fills targetGoalsToDeleteId, and all three are read below and
            // on the background thread.
            this.UpdateGoalSettingsBasedOnScreenValue();

            //Update the user's goals
            GlobalBundle.teamGoalSettings = teamsGoalList;
            // In editing mode, teamGoalSettings now holds only the new or changed goals, and
            // editTeamGoalSettings holds every goal still switched on.
            GlobalBundle.editTeamGoalSettings = editTeamsGoalList;

            if (isEditing)
            {
                // A value of -1 for the progress argument is passed with a clear mask. The HUD
                // stays up until the background thread dismisses it on the UI thread.
                AndHUD.Shared.Show(this, "Loading...", -1, MaskType.Clear);
                // The server calls run on a plain background thread. Anything that touches views
                // or the HUD is posted back with RunOnUiThread.
                var t = new Thread(new ThreadStart(delegate
                {
                    // Any exception from any call in either loop ends the whole block and leads to
                    // the error dialog. Calls that already succeeded are not undone.
                    try
                    {
                        // Update team goals
                        foreach (GoalSettings goalSetting in GlobalBundle.teamGoalSettings)
                        {
                            // Create a new team goal
                            GalriVel.Goal teamGoal = new GalriVel.Goal();
                            // A new server Goal is built for every queued setting, so each changed
                            // goal is registered again instead of being updated by its GoalID.
                            teamGoal.GoalTypeId = (int)goalSetting.GoalTypeID;
                            teamGoal.GoalTrackingStart = goalSetting.GoalTrackingStart;
                            teamGoal.IsDaySpecific = goalSetting.IsDaySpecific;
                            // The population comes from GlobalBundle.teamToEditPopulation, which
                            // this block reads only in editing mode.
                            teamGoal.PopulationId = GlobalBundle.teamToEditPopulation.PopulationId;

                            // Weight and non-day-specific goals send their value through
                            // RegisterGoal itself. When the flag is on, other goal types leave
                            // ValueMetric unset there and get their values from the per-day or
                            // all-days update below.
                            if (teamGoal.GoalTypeId == (int)GoalTypeId.WeightLoseOrGain)
                                teamGoal.ValueMetric = goalSetting.ValMetric[0];
                            else if (!DatabaseHelper.enable_daily_specific_goal)
                            {
                                // With the global daily flag off, every goal sends its first value
                                // here, and the per-day or all-days update below still runs for
                                // non-weight goals.
                                teamGoal.ValueMetric = goalSetting.ValMetric[0];
                            }

                            // create goal
                            var goalResult = ServiceHandler.Instance.RegisterGoal(GlobalBundle.session.SessionId, teamGoal);

                            // Weight goals stop after registration. Other goals get their values
                            // through the GoalsDefaultID that RegisterGoal returned.
                            if (teamGoal.GoalTypeId != (int)GoalTypeId.WeightLoseOrGain)
                            {
                                if (goalSetting.IsDaySpecific)
                                {
                                    // The seven strings keep the Monday to Sunday order of
                                    // ValMetric and use decimal's ToString.
                                    var metricStringList = new List<string>() {
                                    goalSetting.ValMetric[0].ToString(),
                                    goalSetting.ValMetric[1].ToString(),
                                    goalSetting.ValMetric[2].ToString(),
                                    goalSetting.ValMetric[3].ToString(),
                                    goalSetting.ValMetric[4].ToString(),
                                    goalSetting.ValMetric[5].ToString(),
                                    goalSetting.ValMetric[6].ToString()
                                };

                                    // update value per day
                                    var result = ServiceHandler.Instance.UpdateGoalValuePerDay(GlobalBundle.session.SessionId, goalResult.GoalsDefaultID ?? 0, null, metricStringList, goalSetting.GoalTrackingStart);

                                }
                                else
                                {
                                    // update default value for everyday
                                    var result = ServiceHandler.Instance.UpdateGoalValueAllDays(GlobalBundle.session.SessionId, goalResult.GoalsDefaultID ?? 0, "0", goalSetting.ValMetric[0].ToString(), goalSetting.GoalTrackingStart);

                                }
                            }
                        }

                        // Deletions run only after every registration has succeeded. An exception
                        // in the first loop skips them, and the error dialog is shown instead.
                        foreach (long targetId in this.targetGoalsToDeleteId)
                        {
                            // Deletes run in the order their switches were checked in
                            // UpdateGoalSettingsBasedOnScreenValue: steps, calories, hydration,
                            // sleep, activity, weight.
                            ServiceHandler.Instance.DeleteGoal(GlobalBundle.session.SessionId, targetId);
                            // The GoalID is cast to int for the comparison, so this match holds
                            // only for IDs within int range.
                            GlobalBundle.editTeamGoalSettings.RemoveAll(item => item.GoalID == (int)targetId);
                        }

                        // Dismiss box
                        this.RunOnUiThread(() =>
                        {
                            // The HUD is dismissed and the screen closed only after every call has
                            // returned.
                            AndHUD.Shared.Dismiss();

                            // go back to overview
                            Finish();
                        });
                    }
                    catch (Exception)
                    {
                        // After a failure, the published GlobalBundle lists and the in-place
                        // updates stay as they are. A second save compares against those updated
                        // entries, and the goals already removed are no longer in the list, so
                        // they are not queued again.
                        this.RunOnUiThread(() =>
                        {
                            AndHUD.Shared.Dismiss();

                            //Notify of error
                            Android.App.AlertDialog.Builder builder = new Android.App.AlertDialog.Builder(this);
                            // The dialog cannot be cancelled by tapping outside it or pressing
                            // back. Only OK closes it, and the screen stays open.
                            builder.SetCancelable(false);
                            builder.SetTitle("Save goal failed");
                            builder.SetIcon(Android.Resource.Drawable.IcDialogAlert);
                            builder.SetMessage("Couldn't save team goals.");
                            // The OK handler is empty. Pressing the button dismisses the dialog
                            // through the default button behaviour.
                            builder.SetPositiveButton("OK", delegate (Object ss, DialogClickEventArgs ee) { });
                            builder.Show();
                        });
                    }
                }));

                // The thread starts after the HUD is shown, so the HUD is already up when either
                // branch dismisses it.
                t.Start();
            }
            else
            {
                // A new team never calls the server here. The lists published above are all this
                // screen provides.
                Finish();
            }
        }

        /// <summary>
        /// Converts a hydration amount typed in the user's unit to metric. The helper returns text
        /// with a two-character unit suffix, which is cut off before parsing. Metric users get the
        /// value back unchanged.
        /// </summary>
        private float SetHydrationValue(float value)
        {
            if (UserDefaultsHelper.GetMeasurementUnit() != "Metric")
            {
                var result = MeasurementsHelper.GetMetricHydration(value);
                // The helper's text keeps all but its last two characters. float.Parse then reads
                // them with the current culture's number format.
                value = float.Parse(result.Substring(0, result.Length - 2));
            }

            return value;
        }

        /// <summary>
        /// The reverse of SetHydrationValue. It turns a stored metric amount into the display unit,
        /// stripping the same two-character suffix.
        /// </summary>
        private float GetHydrationValue(float value)
        {
            if (UserDefaultsHelper.GetMeasurementUnit() != "Metric")
            {
                // Same parsing rule as SetHydrationValue, applied to the imperial helper's text.
                var result = MeasurementsHelper.GetImperialHydration(value);
                value = float.Parse(result.Substring(0, result.Length - 2));
            }

            return value;
        }

        /// <summary>
        /// Opens the time picker for the tapped sleep or activity TextView. The picker receives
        /// that view so it can write back into it.
        /// </summary>
        private void OnActivitySleepClick(object sender, EventArgs e)
        {
            var ft = FragmentManager.BeginTransaction();
            // The cast is valid because only sleep and activity TextViews are wired to this
            // handler.
            TimePickerDialogFragment timePickerDialog = new TimePickerDialogFragment(this, (TextView)sender, false);
            timePickerDialog.Show(ft, "dialog_fragment");
        }

        /// <summary>
        /// Unlike the time picker, no view is passed. The weight picker reports back through
        /// UpdateWeightGoalSettings.
        /// </summary>
        private void OnWeightGoalChangeClick(object sender, EventArgs e)
        {
            var ft = FragmentManager.BeginTransaction();
            WeightPickerDialogFragment weightPickerDialog = new WeightPickerDialogFragment(this, false);
            weightPickerDialog.Show(ft, "dialog_fragment");
        }

        public void SetTeamTimeSettings(string hours, string minutes, TextView toUpdate)
        {
            // Writes the picker result in the "XhY" form that GetMinutesFromTimeString reads when
            // saving.
            toUpdate.Text = hours + "h" + minutes;
        }

        /// <summary>
        /// Formats minutes as hours and minutes without zero padding. For example, 450 gives "7h30"
        /// and 65 gives "1h5". GetMinutesFromTimeString reads this format back.
        /// </summary>
        public static string GetHoursValueString(int value)
        {
            // Integer division gives whole hours and the remainder gives minutes. For example, 125
            // gives 2 and 5, so "2h5", and 0 gives "0h0".
            int hour = value / 60;
            int min = value % 60;

            return hour.ToString() + "h" + min.ToString();
        }

        /// <summary>
        /// Called by the weight picker. loseGainWeightProperty 0 means lose; any other value means
        /// gain. The picker value is incremented first, so the first picker position counts as 1.
        /// </summary>
        public void UpdateWeightGoalSettings(int loseGainWeightProperty, float weightProperty)
        {
            // Example: picker value 4 becomes 5, so "lose" in Metric with 80 kg current gives a
            // target of 75 and the text "lose 5 kg".
            weightProperty++;
            float weight = weightProperty;
            // The current weight is always taken in kg, even for imperial users, because the
            // target is stored metric.
            var localUserWeightMetric = GlobalBundle.localUser.WeightMetric;

            // convert imperial value back to metric
            if (UserDefaultsHelper.GetMeasurementUnit() == "Imperial")
            {
                // The change is entered in the display unit but stored metric. Imperial input is
                // converted to kg before it is applied to the user's metric weight.
                weight = MeasurementsHelper.GetMetricWeightNumber(weight);
            }

            // Target = current metric weight minus the change when losing, or plus it when
            // gaining. For example, 80 kg with a 5 kg loss gives 75.
            targetMetricWeight = loseGainWeightProperty == 0 ? (float)localUserWeightMetric.Value - weight : (float)localUserWeightMetric.Value + weight;
            // The start date shown is today whenever a new change is picked. The saved goal also
            // takes the time of saving as its tracking start.
            weightStartDate.Text = DateTime.Now.ToString("yyyy-MM-dd");
            // The target text uses "#.#". For imperial users, the metric target is converted back
            // to pounds for display.
            weightGoalValue.Text = UserDefaultsHelper.GetMeasurementUnit() == "Metric" ? targetMetricWeight.ToString("#.#") + " kg" : MeasurementsHelper.GetImperialWeightNumber(targetMetricWeight).ToString("#.#") + " lbs";

            var weightChangeString = loseGainWeightProperty == 0 ? "lose " : "gain ";

            // Shows the entered change rounded to a whole number in the display unit. It is not
            // the converted metric amount.
            weightChangeString += weightProperty.ToString("0");
            weightChangeString += UserDefaultsHelper.GetMeasurementUnit() == "Imperial" ? " lbs" : " kg";
            weightGoalChange.Text = weightChangeString;
        }

        /// <summary>
        /// Compares element by element over the length of first, so both lists are expected to hold
        /// seven values.
        /// </summary>
        private bool AreTheSame(List<decimal> first, List<decimal> second)
        {
            // An empty first list never enters the loop and returns true, whatever second holds.
            bool result = true;

            // The loop runs over first's length and indexes second at the same positions, so a
            // second list shorter than first throws when the index runs past its end.
            for (int i = 0; i < first.Count; ++i)
            {
                if (first[i] != second[i])
                {
                    result = false;
                    break;
                }
            }

            return result;
        }

        /// <summary>
        /// Runs UpdateGoalSettingsBasedOnScreenValue, which rebuilds both lists and the delete IDs
        /// as a side effect. Calling this before a save changes what the save sends.
        /// </summary>
        private bool IsSettingsChanged()
        {
            // Because this rebuilds teamsGoalList and targetGoalsToDeleteId and updates
            // editTeamsGoalList in place, a later save compares against the already updated
            // entries.
            this.UpdateGoalSettingsBasedOnScreenValue();

            // Except uses GoalSettings equality. Entries updated in place in both lists only
            // compare unequal if that equality compares more than identity.
            var editChange = this.editTeamsGoalList.Except(GlobalBundle.editTeamGoalSettings).ToList();
            var goalChange = GlobalBundle.editTeamGoalSettings.Except(this.editTeamsGoalList).ToList();

            // Any goal queued in teamsGoalList counts as a change, even when both Except results
            // are empty.
            if (editChange.Count > 0 || goalChange.Count > 0 || this.teamsGoalList.Count > 0)
                return true;
            else
                return false;
        }
    }
}
