/*
 * Runs the settings screen for a fitness band's wake-up alarm, inactivity reminder and intelligent
 * wake-up. On resume it either fetches the saved alarm from the server on a thread-pool thread, or
 * reads the local database copy when there is no network. Server results come back to the UI
 * thread as Handler messages, and UpdateLayoutOnCurrentData then fills the switches and pickers.
 * Saving checks that the alarm and the reminder window do not collide, packs the values into bytes
 * and writes them to the band over Bluetooth. Only after the band reports success are they posted
 * to the server and then stored locally; a nested receiver follows Bluetooth adapter state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Android.App;
using Android.Bluetooth;
using Android.Content;
using Android.Content.PM;
using Android.Gms.Analytics;
using Android.OS;
using Android.Text.Format;
using Android.Views;
using Android.Widget;
using AndroidHUD;
using GalriVel;
using DalveTia.Helpers;
using Pivotal.Core;
using GalriVel.Objects;
using DalveTia.Activities;

namespace DalveTia
{
    /// <summary>
    /// Portrait-only activity. It implements Handler.ICallback so that work finished on a pool
    /// thread reaches HandleMessage on the thread that created mHandler, which is the UI thread.
    /// </summary>
    [Activity(Label = "LifeTrackerActivity", ScreenOrientation = ScreenOrientation.Portrait)]
    public class LifeTrackerActivity : BaseActivity, Handler.ICallback
    {
        /// <summary>
        /// Message codes for mHandler. HandleMessage switches on exactly these two values, so any
        /// new code needs a matching case there or its message is ignored.
        /// </summary>
        const int MSG_NETWORK_NOT_AVAILABLE = 1000;
        const int MSG_UPDATE_LAYOUT_ON_ALARM = 1001;
        bool isWriteDone = false;
        bool isTimedOut = false;
        /// <summary>
        /// Rounded distance value derived from the steps goal and the stored user height in
        /// UpdateLayoutOnCurrentData. SaveSetting sends it to the band as DistanceValue. It stays 0
        /// when the steps goal is off or no user is stored.
        /// </summary>
        int stepsGoalValue = 0;

        /// <summary>
        /// Wake-up alarm switches. When everyDaySwitch is on, GetWakeUpDays ignores the seven
        /// weekday switches and sends all days.
        /// </summary>
        Switch wakeUpSwitch, everyDaySwitch,
            mondaySwitch, tuesdaySwitch, wednesdaySwitch, thursdaySwitch,
            fridaySwitch, saturdaySwitch, sundaySwitch;
        TimePicker wakeUpTimePicker;
        RelativeLayout everyDayLayout;
        LinearLayout daysLinearLayout;

        /// <summary>
        /// Device code of the last band-type device in the login user's list. It is refreshed in
        /// OnResume and SyncClickEvent, and SyncClickEvent uses it as the key for looking up the
        /// band's stored Bluetooth address.
        /// </summary>
        string ownDeviceCode = string.Empty;

        /// <summary>
        /// Inactivity reminder switches, laid out like the wake-up ones; everyDayActivitySwitch
        /// overrides the weekday switches in GetInactiveDays.
        /// </summary>
        Switch activityReminderSwitch, everyDayActivitySwitch,
            mondayActivitySwitch, tuesdayActivitySwitch, wednesdayActivitySwitch, thursdayActivitySwitch,
            fridayActivitySwitch, saturdayActivitySwitch, sundayActivitySwitch;
        /// <summary>
        /// For fromNumberPicker and toNumberPicker the picker index is the hour of day, 0 to 23,
        /// and the shown text is only its 12-hour label.
        /// </summary>
        NumberPicker activityIntervalPicker, fromNumberPicker, toNumberPicker;
        RelativeLayout activityReminderLayout, everyDayActivityLayout,
            fromRelativeLayout, toRelativeLayout;
        LinearLayout daysActivityLinearLayout;
        TextView fromLabel, toLabel;

        TextView goalStepsTextView;

        /// <summary>
        /// Reminder interval in minutes, parsed from the text of the interval picker. The default
        /// 20 matches that picker's first entry.
        /// </summary>
        int alarm_interval = 20;

        Switch intelligentWakeupSwitch;
        NumberPicker intelligentWakeupIntervalPicker;
        RelativeLayout intelligentWakeupRelativeLayout;
        /// <summary>
        /// Intelligent wake-up interval in minutes, parsed the same way. The default 10 matches the
        /// first entry of its picker.
        /// </summary>
        int intelligentWakeupInterval = 10;

        /// <summary>
        /// lifetrackerSettings holds the on/off switch states and lifetracker holds the numeric
        /// alarm values. Either can be null until a server reply or the local database has been
        /// loaded.
        /// </summary>
        DbLifeTrackerSettings lifetrackerSettings;
        DbLifeTracker lifetracker;

        /// <summary>
        /// fromTime and endTime are the start and end hours of the reminder window. SyncClickEvent
        /// turns an endTime of 0 into 24 before its checks.
        /// </summary>
        int hour, minute, fromTime, endTime;

        /// <summary>
        /// Server id of the user's band, or 0 when there is none. It is sent with the alarm fetch
        /// and copied into the Alarm payload on save.
        /// </summary>
        int? deviceId = 0;
        string deviceMac = string.Empty;
        /// <summary>
        /// Set by DisableBluetooth after it switched the adapter off. The receiver reads it when
        /// the adapter reports Off, turns the adapter back on once, and clears it.
        /// </summary>
        public bool isAutoTurnOffBluetooth = false;

        ProgressDialog progressDialog;
        BluetoothStatusChange bluetoothStatusChangeReceiver;

        /// <summary>
        /// Created in OnCreate on the UI thread, so messages posted from GetAlarmFromServer are
        /// handled there.
        /// </summary>
        Handler mHandler;

        int restartBluetoothCount = 0;

        #region Global Variable

        /// <summary>
        /// Body measurements passed in every settings packet to the band. They are only ever
        /// assigned here in the shown code.
        /// </summary>
        int Height = 170;
        int Weight = 60;
        /// <summary>
        /// Values sent to the band, filled by SaveSetting only for features that are switched on.
        /// For a feature that is off they keep whatever the previous save on this instance set, or
        /// 0. SaveToServer later copies them into lifetracker.
        /// </summary>
        int AlarmHour;
        int AlarmMinute;
        int AlarmDays;

        int ActiveAlarmStartHour;
        int ActiveAlarmEndHour;
        int ActiveAlarmDays;
        int ActiveAlarmInterval;
        int DistanceValue = 0;
        int IntelligentAwakeInterval;

        /// <summary>
        /// Cleared by DisableBluetooth and set again by the receiver when the adapter turns on.
        /// While false, SyncClickEvent returns without doing anything or showing a message.
        /// </summary>
        bool canUseBluetooth = true;

        #endregion

        #region Bluetooth

        /// <summary>
        /// Works as a toggle. If the adapter is on it is turned off and both flags are set; if it
        /// is off, enabling is requested instead. Any exception from the adapter is swallowed. The
        /// flags are set only when Disable returns without throwing.
        /// </summary>
        public void DisableBluetooth()
        {
            if (BluetoothAdapter.DefaultAdapter.IsEnabled)
            {
                try
                {
                    BluetoothAdapter.DefaultAdapter.Disable();
                    canUseBluetooth = false;
                    isAutoTurnOffBluetooth = true;
                }
                catch (System.Exception e)
                {
                }
            }
            else
            {
                try
                {
                    BluetoothAdapter.DefaultAdapter.Enable();
                }
                catch (System.Exception e)
                {
                }
            }
        }

        /// <summary>
        /// Asks the adapter to turn on if it is off. The receiver calls this after the adapter goes
        /// off while isAutoTurnOffBluetooth is set.
        /// </summary>
        public void EnableBluetooth()
        {
            try
            {
                if (!BluetoothAdapter.DefaultAdapter.IsEnabled)
                {
                    BluetoothAdapter.DefaultAdapter.Enable();
                }

            }
            catch (System.Exception e)
            {
            }
        }

        /// <summary>
        /// Static, so it is shared by every instance of this screen. When true,
        /// UpdateLayoutOnCurrentData forces both every-day switches on in the stored settings and
        /// hides the every-day rows. The switch handlers also keep those rows hidden while it is
        /// true.
        /// </summary>
        static bool disable_everyday_alarm = false;

        #endregion

        #region Activity Life Cycle

        /// <summary>
        /// The order matters. The handler exists before any fetch can post to it.
        /// SetVariablesAndEvents binds the views that OnResume touches next. The receiver gets its
        /// activity link before it is registered, so state events can reach this instance.
        /// </summary>
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            // Handler(this) uses this activity's HandleMessage as the callback and binds to the
            // current (UI) thread's looper.
            mHandler = new Handler(this);

            SetContentView(Resource.Layout.LifeTracker);

            ActionBar.SetCustomView(Resource.Layout.LifeTrackerCustomActionBar);
            ActionBar.SetDisplayOptions(ActionBarDisplayOptions.ShowCustom,
                ActionBarDisplayOptions.ShowCustom);
            ActionBar.SetDisplayHomeAsUpEnabled(true);
            this.FindViewById<TextView>(Resource.Id.textViewBarTitle).Text = "Band";

            // get deviceId
            if (GlobalBundle.localUser != null
                && GlobalBundle.localUser.Devices != null
                && GlobalBundle.localUser.Devices.Count > 0)
            {
                // Takes the last band-type device in the local user's list. A missing user, an
                // empty list, no band or a band without an id all leave deviceId at 0.
                var device = GlobalBundle.localUser.Devices
                    .LastOrDefault(i => i.DeviceTypeId == (int)BluetoothConstant.DeviceType.BAND);
                if (device != null && device.DeviceId.HasValue)
                {
                    deviceId = device.DeviceId;
                }
                else deviceId = 0;
            }
            else
            {
                deviceId = 0;
            }

            // Must run before any code that reads the view fields. It also hides every dependent
            // section until data is loaded.
            SetVariablesAndEvents();
            bluetoothStatusChangeReceiver = new BluetoothStatusChange();
            // The receiver needs this link to change canUseBluetooth and isAutoTurnOffBluetooth on
            // this instance.
            bluetoothStatusChangeReceiver._activity = this;
            InitBluetoothBroadcastReceiver();
            GoogleAnalyticsHelper.SendAppView(this);
        }
        /// <summary>
        /// Registers for adapter state changes only. The boot-completed filter on the receiver
        /// class attribute belongs to its manifest entry, not to this runtime registration.
        /// </summary>
        private void InitBluetoothBroadcastReceiver()
        {
            var filter = new IntentFilter();
            filter.AddAction(BluetoothAdapter.ActionStateChanged);
            RegisterReceiver(bluetoothStatusChangeReceiver, filter);
        }

        /// <summary>
        /// Runs on a thread-pool thread queued by OnResume, so the blocking service call does not
        /// hold up the UI. It never touches views directly. Every outcome is posted to mHandler,
        /// and both messages end with the loading spinner being dismissed on the UI thread.
        /// </summary>
        public void GetAlarmFromServer()
        {
            try
            {
                // A second reachability check on the worker thread. If it fails, the UI thread
                // shows a warning that also dismisses the spinner.
                if (!HelperMethods.IsNetworkReachable())
                {
                    mHandler.SendEmptyMessage(MSG_NETWORK_NOT_AVAILABLE);
                    return;
                }

                // The device id is sent as text. With no band this is "0".
                Alarm alarm = ServiceHandler.Instance.GetAlarmSetting(GlobalBundle.session.SessionId, deviceId.ToString());
                // Wraps the result so it can travel in Message.Obj. A null alarm is passed along
                // too, and UpdateLayoutOnAlarm answers it with a toast.
                ObjectWrapper<Alarm> wrapper = new ObjectWrapper<Alarm>(alarm);
                mHandler.ObtainMessage(MSG_UPDATE_LAYOUT_ON_ALARM, wrapper).SendToTarget();
            }
            catch
            {
                // A failed fetch shows the same warning, which also closes the progress dialog.
                mHandler.SendEmptyMessage(MSG_NETWORK_NOT_AVAILABLE);
            }
        }
        /// <summary>
        /// Reports the screen's start to Google Analytics; it is paired with ReportActivityStop in
        /// OnStop.
        /// </summary>
        protected override void OnStart()
        {
            base.OnStart();
            Android.Gms.Analytics.GoogleAnalytics.GetInstance(this).ReportActivityStart(this);
        }

        protected override void OnStop()
        {
            base.OnStop();
            Android.Gms.Analytics.GoogleAnalytics.GetInstance(this).ReportActivityStop(this);
        }

        /// <summary>
        /// Unregisters the Bluetooth receiver. An exception here, such as one from unregistering a
        /// receiver that is not registered, is only written to the console.
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();

            try
            {
                if (bluetoothStatusChangeReceiver != null)
                    UnregisterReceiver(bluetoothStatusChangeReceiver);
            }
            catch (System.Exception ex)
            {
                System.Console.WriteLine(ex.ToString());
            }
        }

        /// <summary>
        /// Marks the inherited visibility flag and tells the shared band manager to stop scanning
        /// while keeping any open connection.
        /// </summary>
        protected override void OnPause()
        {
            base.OnPause();
            isVisible = false;
            // The band manager is a shared global, so this affects any other screen that uses it.
            BluetoothHelper.GlobalBandBluetoothManager.StopSearchAndKeepConnection();
        }

        /// <summary>
        /// Reloads on every return to the screen. The time picker is first set to the current time,
        /// so it shows that time until stored or server values replace it.
        /// </summary>
        protected override void OnResume()
        {
            base.OnResume();
            isVisible = true;

            // Refreshes ownDeviceCode from the login data using the same last-band-device rule as
            // OnCreate. If no band is found, the previous value is kept.
            if (GlobalBundle.loginReturn != null
                    && GlobalBundle.loginReturn.User != null
                    && GlobalBundle.loginReturn.User.Devices != null)
            {
                var device = GlobalBundle.loginReturn.User.Devices
                    .LastOrDefault(i => i.DeviceTypeId == (int)BluetoothConstant.DeviceType.BAND);
                if (device != null)
                {
                    ownDeviceCode = device.DeviceCode;
                }
            }

            wakeUpTimePicker.CurrentHour = (Java.Lang.Integer)UserDefaultsHelper.GetCurrentDateTime().Hour;
            wakeUpTimePicker.CurrentMinute = (Java.Lang.Integer)UserDefaultsHelper.GetCurrentDateTime().Minute;

            // Online path. A non-cancelable spinner is shown and the fetch is queued. Either
            // ShowDialogNetworkNotAvailable or UpdateLayoutOnAlarm dismisses the spinner when the
            // message arrives.
            if (HelperMethods.IsNetworkConnectionOn(this, false))
            {
                RunOnUiThread(() =>
                {
                    // OnResume already runs on the UI thread, so this action runs right away and
                    // the spinner exists before the background fetch can finish.
                    progressDialog = new ProgressDialog(this);
                    progressDialog.SetProgressStyle(ProgressDialogStyle.Spinner);
                    progressDialog.SetCanceledOnTouchOutside(false);
                    progressDialog.SetMessage("Loading alarm settings...");
                    progressDialog.SetCancelable(false);
                    progressDialog.Show();
                });

                // The result comes back through HandleMessage and not through a return value.
                ThreadPool.QueueUserWorkItem
                    (o => GetAlarmFromServer());
            }
            else
            {
                // Offline path. The user is warned, and the layout is filled from the last copy
                // saved in the local database. Any failure while loading is only logged, which
                // leaves the sections hidden as SetVariablesAndEvents set them.
                try
                {
                    RunOnUiThread(() =>
                    {
                        var dialog = new AlertDialog.Builder(this);
                        dialog.SetTitle("Warning");
                        dialog.SetIcon(Android.Resource.Drawable.IcDialogAlert);
                        dialog.SetMessage("No Internet connection! Please turn on your connection and try again!");
                        dialog.SetPositiveButton("OK", (ss, ee) => { });
                        dialog.Show();
                    });

                    // These become the current state through UpdateLayoutOnCurrentData, just as a
                    // server reply would.
                    lifetracker = DatabaseHelper.GetCurrentLifeTracker();
                    lifetrackerSettings = DatabaseHelper.GetCurrentLifeTrackerSettings();
                    UpdateLayoutOnCurrentData(lifetracker, lifetrackerSettings);
                }
                catch (System.Exception ex)
                {
                    System.Console.WriteLine(ex.ToString());
                }
            }
        }

        #endregion

        #region Action Bat

        /// <summary>
        /// Inflates the menu that holds the settings action handled in OnOptionsItemSelected.
        /// </summary>
        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            MenuInflater.Inflate(Resource.Menu.LifeTracker, menu);
            return true;
        }

        /// <summary>
        /// The settings item starts the save flow in SyncClickEvent. Every other item, including
        /// the Up arrow enabled in OnCreate, closes the screen.
        /// </summary>
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == Resource.Id.action_setting_life)
                SyncClickEvent();
            else
                Finish();

            return true;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Binds every view and attaches the change handlers, then hides every dependent section.
        /// Because the handlers are attached here, the later programmatic Checked assignments in
        /// GetSettings fire them as well. UpdateLayoutOnCurrentData sets the final visibility after
        /// loading.
        /// </summary>
        void SetVariablesAndEvents()
        {
            wakeUpSwitch = FindViewById<Switch>(Resource.Id.wakeUpSwitch);
            everyDaySwitch = FindViewById<Switch>(Resource.Id.everyDaySwitch);
            mondaySwitch = FindViewById<Switch>(Resource.Id.mondaySwitch);
            tuesdaySwitch = FindViewById<Switch>(Resource.Id.tuesdaySwitch);
            wednesdaySwitch = FindViewById<Switch>(Resource.Id.wednesdaySwitch);
            thursdaySwitch = FindViewById<Switch>(Resource.Id.thursdaySwitch);
            fridaySwitch = FindViewById<Switch>(Resource.Id.fridaySwitch);
            saturdaySwitch = FindViewById<Switch>(Resource.Id.saturdaySwitch);
            sundaySwitch = FindViewById<Switch>(Resource.Id.sundaySwitch);
            wakeUpTimePicker = FindViewById<TimePicker>(Resource.Id.wakeUpTimePicker);
            everyDayLayout = FindViewById<RelativeLayout>(Resource.Id.everyDayRelativeLayout);
            daysLinearLayout = FindViewById<LinearLayout>(Resource.Id.daysLinearLayout);

            intelligentWakeupSwitch = FindViewById<Switch>(Resource.Id.intelligentWakeupSwitch);
            intelligentWakeupIntervalPicker = FindViewById<NumberPicker>(Resource.Id.intelligentWakeupIntervalPicker);
            intelligentWakeupRelativeLayout = FindViewById<RelativeLayout>(Resource.Id.intelligentWakeupRelativeLayout);

            activityReminderSwitch = FindViewById<Switch>(Resource.Id.activityReminderSwitch);
            everyDayActivitySwitch = FindViewById<Switch>(Resource.Id.everyDayActivitySwitch);
            mondayActivitySwitch = FindViewById<Switch>(Resource.Id.mondayActivitySwitch);
            tuesdayActivitySwitch = FindViewById<Switch>(Resource.Id.tuesdayActivitySwitch);
            wednesdayActivitySwitch = FindViewById<Switch>(Resource.Id.wednesdayActivitySwitch);
            thursdayActivitySwitch = FindViewById<Switch>(Resource.Id.thursdayActivitySwitch);
            fridayActivitySwitch = FindViewById<Switch>(Resource.Id.fridayActivitySwitch);
            saturdayActivitySwitch = FindViewById<Switch>(Resource.Id.saturdayActivitySwitch);
            sundayActivitySwitch = FindViewById<Switch>(Resource.Id.sundayActivitySwitch);
            activityReminderLayout = FindViewById<RelativeLayout>(Resource.Id.activityReminderLayout);
            daysActivityLinearLayout = FindViewById<LinearLayout>(Resource.Id.daysActivityLinearLayout);
            everyDayActivityLayout = FindViewById<RelativeLayout>(Resource.Id.everyDayActivityLayout);
            fromRelativeLayout = FindViewById<RelativeLayout>(Resource.Id.fromSelectedLayout);
            toRelativeLayout = FindViewById<RelativeLayout>(Resource.Id.toSelectedLayout);
            activityIntervalPicker = FindViewById<NumberPicker>(Resource.Id.activityIntervalPicker);
            fromNumberPicker = FindViewById<NumberPicker>(Resource.Id.fromNumberPicker);
            toNumberPicker = FindViewById<NumberPicker>(Resource.Id.toNumberPicker);
            fromLabel = FindViewById<TextView>(Resource.Id.fromLabel);
            toLabel = FindViewById<TextView>(Resource.Id.toLabel);

            goalStepsTextView = FindViewById<TextView>(Resource.Id.goalStepsTextView);

            // The handlers attached from here receive events from user taps and from code that
            // assigns Checked or Value alike.
            wakeUpSwitch.CheckedChange += new EventHandler<CompoundButton.CheckedChangeEventArgs>(OnWakeUpCheckedChanged);
            everyDaySwitch.CheckedChange += new EventHandler<CompoundButton.CheckedChangeEventArgs>(OnEveryDayCheckedChanged);
            intelligentWakeupSwitch.CheckedChange += new EventHandler<CompoundButton.CheckedChangeEventArgs>(OnIntelligentWakeupCheckedChanged);

            activityReminderSwitch.CheckedChange += new EventHandler<CompoundButton.CheckedChangeEventArgs>(OnReminderActivityCheckedChanged);
            everyDayActivitySwitch.CheckedChange += new EventHandler<CompoundButton.CheckedChangeEventArgs>(OnEveryDayActivityCheckedChanged);
            toRelativeLayout.Click += new EventHandler(OnToLayoutClick);
            fromRelativeLayout.Click += new EventHandler(OnFromLayoutClick);
            fromNumberPicker.ValueChanged += new EventHandler<NumberPicker.ValueChangeEventArgs>(OnFromNumberPickerValueChanged);
            toNumberPicker.ValueChanged += new EventHandler<NumberPicker.ValueChangeEventArgs>(OnToNumberPickerValueChanged);
            activityIntervalPicker.ValueChanged += new EventHandler<NumberPicker.ValueChangeEventArgs>(activityIntervalPicker_ValueChanged);
            intelligentWakeupIntervalPicker.ValueChanged += new EventHandler<NumberPicker.ValueChangeEventArgs>(intelligentAwakePicker_ValueChanged);

            // Starting state before any data is known. UpdateLayoutOnCurrentData and the switch
            // handlers show the parts that match the loaded switches.
            wakeUpTimePicker.Visibility = ViewStates.Gone;
            everyDayLayout.Visibility = ViewStates.Gone;
            daysLinearLayout.Visibility = ViewStates.Gone;
            activityIntervalPicker.Visibility = ViewStates.Gone;
            toNumberPicker.Visibility = ViewStates.Gone;
            fromNumberPicker.Visibility = ViewStates.Gone;
            activityReminderLayout.Visibility = ViewStates.Gone;
            daysActivityLinearLayout.Visibility = ViewStates.Gone;

            intelligentWakeupIntervalPicker.Visibility = ViewStates.Gone;
            intelligentWakeupRelativeLayout.Visibility = ViewStates.Gone;
        }

        /// <summary>
        /// Maps the selected index to its shown text and keeps the number before the first space.
        /// For example, index 1 shows "40 Minutes", which gives 40. It depends on the shown values
        /// set in UpdateLayoutOnCurrentData.
        /// </summary>
        void activityIntervalPicker_ValueChanged(object sender, NumberPicker.ValueChangeEventArgs e)
        {
            var picker = (NumberPicker)sender;
            var value = picker.Value;
            // Reads the shown-text array of the bound picker field, which is the same picker as
            // the sender.
            var text = activityIntervalPicker.GetDisplayedValues()[value];
            String firstPart = text.Split(' ')[0];
            alarm_interval = Convert.ToInt32(firstPart);
        }

        /// <summary>
        /// Same parsing for intelligent wake-up. For example, index 2 shows "30 Minutes", which
        /// gives 30.
        /// </summary>
        void intelligentAwakePicker_ValueChanged(object sender, NumberPicker.ValueChangeEventArgs e)
        {
            var picker = (NumberPicker)sender;
            var value = picker.Value;
            var text = intelligentWakeupIntervalPicker.GetDisplayedValues()[value];
            String firstPart = text.Split(' ')[0];
            intelligentWakeupInterval = Convert.ToInt32(firstPart);
        }

        /// <summary>
        /// Makes the given records the current state, applies the every-day rule, sets up the
        /// picker ranges and labels, and works out the steps goal. GetSettings then copies the
        /// stored values into the widgets, and the visibility of each section is recomputed from
        /// the final switch states. The picker labels must be set before GetSettings, because it
        /// matches stored numbers against that text.
        /// </summary>
        void UpdateLayoutOnCurrentData(DbLifeTracker dbLifeTracker,
           DbLifeTrackerSettings dbLifeTrackerSettings)
        {
            // Both fields are replaced even with null, so a null argument clears the state held
            // before.
            lifetracker = dbLifeTracker;
            lifetrackerSettings = dbLifeTrackerSettings;
            if (lifetracker != null)
            {
                wakeUpTimePicker.CurrentHour = (Java.Lang.Integer)lifetracker.AlarmHour;
                wakeUpTimePicker.CurrentMinute = (Java.Lang.Integer)lifetracker.AlarmMinute;
            }

            // This branch needs lifetrackerSettings to be non-null. The changed flag keeps the
            // database write to cases where a value actually changed.
            if (disable_everyday_alarm)
            {
                bool changed = false;
                if (!lifetrackerSettings.ActiveEveryDaySwitchOn)
                {
                    lifetrackerSettings.ActiveEveryDaySwitchOn = true;
                    changed = true;
                }
                if (!lifetrackerSettings.WakeUpEveryDaySwitchOn)
                {
                    lifetrackerSettings.WakeUpEveryDaySwitchOn = true;
                    changed = true;
                }
                if (changed)
                    DatabaseHelper.InsertOrUpdateLifeTrackerSettings(lifetrackerSettings);
                everyDayActivityLayout.Visibility = ViewStates.Gone;
                everyDayLayout.Visibility = ViewStates.Gone;
            }



            // Each shown-text array has exactly MaxValue - MinValue + 1 entries: 3 intervals, 24
            // hours and 6 wake-up intervals.
            activityIntervalPicker.MinValue = 0;
            activityIntervalPicker.MaxValue = 2;
            activityIntervalPicker.SetDisplayedValues(new String[] { "20 Minutes", "40 Minutes", "60 Minutes" });
            fromNumberPicker.MinValue = 0;
            fromNumberPicker.MaxValue = 23;
            toNumberPicker.MinValue = 0;
            toNumberPicker.MaxValue = 23;
            fromNumberPicker.SetDisplayedValues(new String[] { "12 AM", "1 AM", "2 AM", "3 AM", "4 AM", "5 AM", "6 AM", "7 AM", "8 AM", "9 AM", "10 AM",
                "11 AM", "12 PM", "1 PM", "2 PM", "3 PM", "4 PM", "5 PM", "6 PM", "7 PM", "8 PM", "9 PM", "10 PM", "11 PM" });
            toNumberPicker.SetDisplayedValues(new String[] { "12 AM", "1 AM", "2 AM", "3 AM", "4 AM", "5 AM", "6 AM", "7 AM", "8 AM", "9 AM", "10 AM",
                "11 AM", "12 PM", "1 PM", "2 PM", "3 PM", "4 PM", "5 PM", "6 PM", "7 PM", "8 PM", "9 PM", "10 PM", "11 PM" });

            intelligentWakeupIntervalPicker.MinValue = 0;
            intelligentWakeupIntervalPicker.MaxValue = 5;
            intelligentWakeupIntervalPicker.SetDisplayedValues(new String[] { "10 Minutes", "20 Minutes", "30 Minutes", "40 Minutes", "50 Minutes", "60 Minutes" });


            // Reads the steps goal only when that goal is switched on; otherwise the screen shows
            // "N/A" and stepsGoalValue keeps its last value.
            var goalSettings = DatabaseHelper.GetGoalSettings();

            if (goalSettings.IsStepsGoalOn)
            {
                var stepsGoal = DatabaseHelper.GetGoals(DBEnums.GoalType.Steps);
                List<float> values = new List<float>
                { stepsGoal.MondayValue, stepsGoal.TuesdayValue,
                    stepsGoal.WednesdayValue, stepsGoal.ThursdayValue,
                    stepsGoal.FridayValue, stepsGoal.SaturdayValue,
                    stepsGoal.SundayValue};
                // The goal is the largest of the seven daily targets. For example, Monday 8000 and
                // Saturday 10000 give 10000. The Any test is always true here, because the list
                // always has seven entries.
                int goal = values.Any() ? (int)values.Max() : 0;

                var user = DatabaseHelper.GetCurrentUser();
                if (user != null)
                {
                    // Scales the goal by the height-based step distance over 10000 and rounds half
                    // up. It truncates to an int, then adds 1 when the fraction is at least 0.5.
                    // For example, 8360 steps at a distance of 70 gives 58.52, which becomes 59.
                    // The same goal at 75 gives 62.7, which becomes 63.
                    int heightValue = (int)user.Height;
                    int steDistance = HelperMethods.calculateStepDistance(heightValue);
                    float n = (float)goal * steDistance / 10000;
                    stepsGoalValue = (int)n;
                    float dx = n - stepsGoalValue;
                    if (dx >= 0.5f)
                        stepsGoalValue++;
                    // The text view shows the step count itself, while stepsGoalValue holds the
                    // scaled distance. With no stored user, neither value is updated.
                    goalStepsTextView.Text = goal.ToString();
                }
            }
            else
            {
                goalStepsTextView.Text = "N/A";
            }

            // Setting Checked inside GetSettings fires the switch handlers. The explicit
            // visibility settings that follow decide the final layout, whatever those handlers
            // did.
            GetSettings();

            if (!wakeUpSwitch.Checked)
            {
                wakeUpTimePicker.Visibility = ViewStates.Gone;
                everyDayLayout.Visibility = ViewStates.Gone;
            }
            else
            {
                wakeUpTimePicker.Visibility = ViewStates.Visible;
                everyDayLayout.Visibility = ViewStates.Visible;
            }

            // This resets the intelligent wake-up switch to its stored state.
            SetVisibleIntelligentWakeup();

            // The weekday row is shown only while the alarm is on and not set to every day.
            if (!everyDaySwitch.Checked && wakeUpSwitch.Checked)
                daysLinearLayout.Visibility = ViewStates.Visible;
            else
                daysLinearLayout.Visibility = ViewStates.Gone;

            if (!activityReminderSwitch.Checked)
            {
                activityReminderLayout.Visibility = ViewStates.Gone;
            }
            else
            {
                activityReminderLayout.Visibility = ViewStates.Visible;
            }
            // Same rule for the reminder weekday row.
            if (!everyDayActivitySwitch.Checked && activityReminderSwitch.Checked)
                daysActivityLinearLayout.Visibility = ViewStates.Visible;
            else
                daysActivityLinearLayout.Visibility = ViewStates.Gone;
        }



        /// <summary>
        /// Intelligent wake-up depends on the wake-up alarm. While the alarm is on, the switch is
        /// reset from the stored settings, so an unsaved change to it is dropped whenever this
        /// runs. While the alarm is off, the switch is cleared and disabled, and its picker and row
        /// are hidden.
        /// </summary>
        void SetVisibleIntelligentWakeup()
        {
            // Called from UpdateLayoutOnCurrentData and from every wake-up toggle. Turning the
            // alarm off and on again therefore restores the stored intelligent state.
            if (wakeUpSwitch.Checked)
            {
                if (lifetrackerSettings != null && lifetrackerSettings.IntelligentAwakeSwitchOn)
                {
                    intelligentWakeupSwitch.Checked = true;
                }
                else
                {
                    intelligentWakeupSwitch.Checked = false;
                }

                intelligentWakeupSwitch.Enabled = true;
                if (intelligentWakeupSwitch.Checked)
                {
                    intelligentWakeupIntervalPicker.Visibility = ViewStates.Visible;
                    intelligentWakeupRelativeLayout.Visibility = ViewStates.Visible;
                }
                else
                {
                    intelligentWakeupIntervalPicker.Visibility = ViewStates.Gone;
                    intelligentWakeupRelativeLayout.Visibility = ViewStates.Gone;
                }
            }
            else
            {
                // Clearing Checked here also fires OnIntelligentWakeupCheckedChanged, which hides
                // the same views again.
                intelligentWakeupSwitch.Checked = false;
                intelligentWakeupSwitch.Enabled = false;
                intelligentWakeupIntervalPicker.Visibility = ViewStates.Gone;
                intelligentWakeupRelativeLayout.Visibility = ViewStates.Gone;
            }
        }

        #endregion

        #region Events

        /// <summary>
        /// Shows the time picker and the day controls only while the alarm is on. The every-day row
        /// is hidden whenever disable_everyday_alarm is set.
        /// </summary>
        void OnWakeUpCheckedChanged(object sender, EventArgs e)
        {
            var wakeUpSwitch = (Switch)sender;
            if (wakeUpSwitch.Checked)
            {
                wakeUpTimePicker.Visibility = ViewStates.Visible;
                // The weekday row appears only if every-day is off, which matches the rule used in
                // UpdateLayoutOnCurrentData.
                if (!disable_everyday_alarm)
                {
                    everyDayLayout.Visibility = ViewStates.Visible;
                    if (!everyDaySwitch.Checked)
                        daysLinearLayout.Visibility = ViewStates.Visible;
                }
                else
                {
                    everyDayLayout.Visibility = ViewStates.Gone;
                    daysLinearLayout.Visibility = ViewStates.Gone;
                }
            }
            else
            {
                wakeUpTimePicker.Visibility = ViewStates.Gone;
                everyDayLayout.Visibility = ViewStates.Gone;
                daysLinearLayout.Visibility = ViewStates.Gone;
            }

            // Keeps the intelligent wake-up controls in step with the alarm switch.
            SetVisibleIntelligentWakeup();
        }

        /// <summary>
        /// Turning every-day on clears all seven weekday switches and hides their row. Turning it
        /// off later shows them all unchecked. GetWakeUpDays ignores them anyway while every-day is
        /// on.
        /// </summary>
        void OnEveryDayCheckedChanged(object sender, EventArgs e)
        {
            var wakeUpSwitch = (Switch)sender;
            if (wakeUpSwitch.Checked)
            {
                // Clearing the weekday switches also keeps the overlap check in SyncClickEvent
                // from seeing leftover weekday choices under an every-day alarm.
                mondaySwitch.Checked = false;
                tuesdaySwitch.Checked = false;
                wednesdaySwitch.Checked = false;
                thursdaySwitch.Checked = false;
                fridaySwitch.Checked = false;
                saturdaySwitch.Checked = false;
                sundaySwitch.Checked = false;

                daysLinearLayout.Visibility = ViewStates.Gone;
            }
            else
            {
                daysLinearLayout.Visibility = ViewStates.Visible;
            }

        }

        /// <summary>
        /// Shows the interval picker and its row only while intelligent wake-up is on.
        /// </summary>
        void OnIntelligentWakeupCheckedChanged(object sender, EventArgs e)
        {
            var wakeUpSwitch = (Switch)sender;
            if (wakeUpSwitch.Checked)
            {
                intelligentWakeupIntervalPicker.Visibility = ViewStates.Visible;
                intelligentWakeupRelativeLayout.Visibility = ViewStates.Visible;
            }
            else
            {
                intelligentWakeupIntervalPicker.Visibility = ViewStates.Gone;
                intelligentWakeupRelativeLayout.Visibility = ViewStates.Gone;
            }
        }

        /// <summary>
        /// Shows or hides the whole reminder section, including the from and to rows, following the
        /// rules used for the wake-up alarm.
        /// </summary>
        void OnReminderActivityCheckedChanged(object sender, EventArgs e)
        {
            var wakeUpSwitch = (Switch)sender;
            if (wakeUpSwitch.Checked)
            {
                activityIntervalPicker.Visibility = ViewStates.Visible;
                activityReminderLayout.Visibility = ViewStates.Visible;
                fromRelativeLayout.Visibility = ViewStates.Visible;
                toRelativeLayout.Visibility = ViewStates.Visible;
                if (!disable_everyday_alarm)
                {
                    everyDayActivityLayout.Visibility = ViewStates.Visible;
                    if (!everyDayActivitySwitch.Checked)
                        daysActivityLinearLayout.Visibility = ViewStates.Visible;
                }
                else
                {
                    everyDayActivityLayout.Visibility = ViewStates.Gone;
                    everyDayActivityLayout.Visibility = ViewStates.Gone;
                }

                // An interval of 0 can come from loaded data. It matches no picker entry, so it is
                // reset to 20, the first entry.
                if (alarm_interval == 0)
                    alarm_interval = 20;
            }
            else
            {
                activityIntervalPicker.Visibility = ViewStates.Gone;
                activityReminderLayout.Visibility = ViewStates.Gone;
                fromRelativeLayout.Visibility = ViewStates.Gone;
                toRelativeLayout.Visibility = ViewStates.Gone;
                everyDayActivityLayout.Visibility = ViewStates.Gone;
                daysActivityLinearLayout.Visibility = ViewStates.Gone;
            }
        }
        /// <summary>
        /// Same rules as OnEveryDayCheckedChanged, applied to the reminder weekday switches.
        /// </summary>
        void OnEveryDayActivityCheckedChanged(object sender, EventArgs e)
        {
            var wakeUpSwitch = (Switch)sender;
            if (wakeUpSwitch.Checked)
            {
                mondayActivitySwitch.Checked = false;
                tuesdayActivitySwitch.Checked = false;
                wednesdayActivitySwitch.Checked = false;
                thursdayActivitySwitch.Checked = false;
                fridayActivitySwitch.Checked = false;
                saturdayActivitySwitch.Checked = false;
                sundayActivitySwitch.Checked = false;

                daysActivityLinearLayout.Visibility = ViewStates.Gone;
            }
            else
            {
                daysActivityLinearLayout.Visibility = ViewStates.Visible;
            }

        }
        /// <summary>
        /// Tapping the "to" row shows or hides its hour picker; the picker only becomes visible
        /// through these taps.
        /// </summary>
        void OnToLayoutClick(object sender, EventArgs e)
        {
            if (toNumberPicker.Visibility == ViewStates.Gone)
                toNumberPicker.Visibility = ViewStates.Visible;
            else
                toNumberPicker.Visibility = ViewStates.Gone;
        }
        void OnFromLayoutClick(object sender, EventArgs e)
        {
            if (fromNumberPicker.Visibility == ViewStates.Gone)
                fromNumberPicker.Visibility = ViewStates.Visible;
            else
                fromNumberPicker.Visibility = ViewStates.Gone;
        }
        /// <summary>
        /// The picker index is the hour. For example, index 13 sets fromTime to 13 and the label to
        /// "1 PM".
        /// </summary>
        void OnFromNumberPickerValueChanged(object sender, EventArgs e)
        {
            var wakeUpSwitch = (NumberPicker)sender;
            fromTime = wakeUpSwitch.Value;
            fromLabel.Text = fromNumberPicker.GetDisplayedValues()[fromTime];
        }
        /// <summary>
        /// Same for the end hour. Index 0 gives "12 AM", which SyncClickEvent treats as 24 when
        /// checking and saving.
        /// </summary>
        void OnToNumberPickerValueChanged(object sender, EventArgs e)
        {

            var wakeUpSwitch = (NumberPicker)sender;
            endTime = wakeUpSwitch.Value;
            toLabel.Text = toNumberPicker.GetDisplayedValues()[endTime];
        }

        /// <summary>
        /// Copies the stored switch states into the switches, which fires their handlers. It then
        /// copies the stored hours and intervals into the fields, or uses the current time and the
        /// defaults 0, 0, 20 and 10 when no record exists. Interval pickers are positioned by
        /// matching their numbers against the shown text.
        /// </summary>
        void GetSettings()
        {
            if (lifetrackerSettings != null)
            {
                wakeUpSwitch.Checked = lifetrackerSettings.WakeUpSwitchOn;
                everyDaySwitch.Checked = lifetrackerSettings.WakeUpEveryDaySwitchOn;
                mondaySwitch.Checked = lifetrackerSettings.WakeUpMondaySwitchOn;
                tuesdaySwitch.Checked = lifetrackerSettings.WakeUpTuesdaySwitchOn;
                wednesdaySwitch.Checked = lifetrackerSettings.WakeUpWednesdaySwitchOn;
                thursdaySwitch.Checked = lifetrackerSettings.WakeUpThursdaySwitchOn;
                fridaySwitch.Checked = lifetrackerSettings.WakeUpFridaySwitchOn;
                saturdaySwitch.Checked = lifetrackerSettings.WakeUpSaturdaySwitchOn;
                sundaySwitch.Checked = lifetrackerSettings.WakeUpSundaySwitchOn;
                activityReminderSwitch.Checked = lifetrackerSettings.ActiveSwitchOn;
                everyDayActivitySwitch.Checked = lifetrackerSettings.ActiveEveryDaySwitchOn;
                mondayActivitySwitch.Checked = lifetrackerSettings.ActiveMondaySwitchOn;
                tuesdayActivitySwitch.Checked = lifetrackerSettings.ActiveTuesdaySwitchOn;
                wednesdayActivitySwitch.Checked = lifetrackerSettings.ActiveWednesdaySwitchOn;
                thursdayActivitySwitch.Checked = lifetrackerSettings.ActiveThursdaySwitchOn;
                fridayActivitySwitch.Checked = lifetrackerSettings.ActiveFridaySwitchOn;
                saturdayActivitySwitch.Checked = lifetrackerSettings.ActiveSaturdaySwitchOn;
                sundayActivitySwitch.Checked = lifetrackerSettings.ActiveSundaySwitchOn;
                intelligentWakeupSwitch.Checked = lifetrackerSettings.IntelligentAwakeSwitchOn;
            }
            // Stored hours and intervals overwrite whatever the pickers last set in the fields.
            if (lifetracker != null)
            {
                wakeUpTimePicker.CurrentHour = (Java.Lang.Integer)lifetracker.AlarmHour;
                wakeUpTimePicker.CurrentMinute = (Java.Lang.Integer)lifetracker.AlarmMinute;
                fromTime = lifetracker.ActiveAlarmStartHour;
                endTime = lifetracker.ActiveAlarmEndHour;
                alarm_interval = lifetracker.ActiveAlarmInterval;
                intelligentWakeupInterval = lifetracker.IntelligentAwake;
            }
            else
            {
                // With no stored record, the current time is also kept in the hour and minute
                // fields.
                hour = UserDefaultsHelper.GetCurrentDateTime().Hour;
                minute = UserDefaultsHelper.GetCurrentDateTime().Minute;
                wakeUpTimePicker.CurrentHour = (Java.Lang.Integer)hour;
                wakeUpTimePicker.CurrentMinute = (Java.Lang.Integer)minute;
                fromTime = 0;
                endTime = 0;
                alarm_interval = 20;
                intelligentWakeupInterval = 10;
            }
            // Finds the entry whose leading number equals the interval. A value that matches no
            // entry leaves the picker at its current position while the field keeps the unmatched
            // number.
            var items = activityIntervalPicker.GetDisplayedValues();
            for (int i = 0; i < items.Length; i++)
            {
                var item = items[i];
                var itemFirstPart = item.Split(' ')[0];
                if (alarm_interval == Convert.ToInt32(itemFirstPart))
                {
                    activityIntervalPicker.Value = i;
                }
            }

            // Same matching for the intelligent wake-up interval.
            var intelligentWakeupItems = intelligentWakeupIntervalPicker.GetDisplayedValues();
            for (int i = 0; i < intelligentWakeupItems.Length; i++)
            {
                var item = intelligentWakeupItems[i];
                var itemFirstPart = item.Split(' ')[0];
                if (intelligentWakeupInterval == Convert.ToInt32(itemFirstPart))
                {
                    intelligentWakeupIntervalPicker.Value = i;
                }
            }

            // The start hour is used directly as the picker index.
            fromNumberPicker.Value = fromTime;
            // An end hour saved as 24 has no entry among the 24 labels (0 to 23), so index 0, "12
            // AM", is used for the label.
            fromLabel.Text = fromNumberPicker.GetDisplayedValues()[fromTime != 24 ? fromTime : 0];
            toNumberPicker.Value = endTime;
            toLabel.Text = toNumberPicker.GetDisplayedValues()[endTime != 24 ? endTime : 0];
        }

        /// <summary>
        /// Mirror of GetSettings. It writes every switch back into lifetrackerSettings and creates
        /// the record first if none was loaded. The numeric values are copied in SaveToServer.
        /// </summary>
        void SetSettings()
        {
            if (lifetrackerSettings == null)
            {
                lifetrackerSettings = new DbLifeTrackerSettings();
            }
            lifetrackerSettings.WakeUpSwitchOn = wakeUpSwitch.Checked;
            lifetrackerSettings.WakeUpEveryDaySwitchOn = everyDaySwitch.Checked;
            lifetrackerSettings.WakeUpMondaySwitchOn = mondaySwitch.Checked;
            lifetrackerSettings.WakeUpTuesdaySwitchOn = tuesdaySwitch.Checked;
            lifetrackerSettings.WakeUpWednesdaySwitchOn = wednesdaySwitch.Checked;
            lifetrackerSettings.WakeUpThursdaySwitchOn = thursdaySwitch.Checked;
            lifetrackerSettings.WakeUpFridaySwitchOn = fridaySwitch.Checked;
            lifetrackerSettings.WakeUpSaturdaySwitchOn = saturdaySwitch.Checked;
            lifetrackerSettings.WakeUpSundaySwitchOn = sundaySwitch.Checked;
            lifetrackerSettings.ActiveSwitchOn = activityReminderSwitch.Checked;
            lifetrackerSettings.ActiveEveryDaySwitchOn = everyDayActivitySwitch.Checked;
            lifetrackerSettings.ActiveMondaySwitchOn = mondayActivitySwitch.Checked;
            lifetrackerSettings.ActiveTuesdaySwitchOn = tuesdayActivitySwitch.Checked;
            lifetrackerSettings.ActiveWednesdaySwitchOn = wednesdayActivitySwitch.Checked;
            lifetrackerSettings.ActiveThursdaySwitchOn = thursdayActivitySwitch.Checked;
            lifetrackerSettings.ActiveFridaySwitchOn = fridayActivitySwitch.Checked;
            lifetrackerSettings.ActiveSaturdaySwitchOn = saturdayActivitySwitch.Checked;
            lifetrackerSettings.ActiveSundaySwitchOn = sundayActivitySwitch.Checked;
            lifetrackerSettings.IntelligentAwakeSwitchOn = intelligentWakeupSwitch.Checked;
        }

        /// <summary>
        /// Runs a chain of gates, each of which can stop the save. The gates are Bluetooth allowed,
        /// network on, adapter present, adapter enabled, endTime normalised, and two overlap
        /// checks. Only then are the band id and address resolved and SaveSetting called.
        /// </summary>
        void SyncClickEvent()
        {
            // Stops silently while this screen has turned the adapter off and the receiver has not
            // yet seen it come back on.
            if (!canUseBluetooth)
            {
                return;
            }

            // The server save after the band write needs the network, so the check is done before
            // anything is sent to the band.
            if (!HelperMethods.IsNetworkConnectionOn(this, false))
            {
                RunOnUiThread(() =>
                {
                    var dialog = new AlertDialog.Builder(this);
                    dialog.SetTitle("No Internet connection");
                    dialog.SetIcon(Android.Resource.Drawable.IcDialogAlert);
                    dialog.SetMessage("Please check your connection and try again");
                    dialog.SetPositiveButton("OK", (ss, ee) => { });
                    dialog.Show();
                });

                return;
            }

            // Null when the phone has no Bluetooth adapter.
            BluetoothAdapter bluetoothAdapter = BluetoothAdapter.DefaultAdapter;
            if (bluetoothAdapter == null)
            {
                // Device does not support Bluetooth
                Toast.MakeText(this, "Bluetooth is not available", ToastLength.Long).Show();
                return;
            }

            // Asks the system to turn Bluetooth on and stops. The user has to tap save again after
            // enabling.
            if (!bluetoothAdapter.IsEnabled)
            {
                const int REQUEST_ENABLE_BT = 2;
                Intent enableBtIntent = new Intent(BluetoothAdapter.ActionRequestEnable);
                StartActivityForResult(enableBtIntent, REQUEST_ENABLE_BT);
                return;
            }

            // A "12 AM" end hour counts as the end of the day. For example, a window from 8 to 0
            // becomes 8 to 24, so endTime >= fromTime holds and the alarm hours 8 to 23 fall
            // inside it.
            if (endTime == 0)
            {
                endTime = 24;
            }

            //Check overlapping of wake-up and inactivity days
            int wakeUpTimePickerHour = (int)wakeUpTimePicker.CurrentHour;

            // The overlap result starts true unless both features are on, and is set inside this
            // branch. A window whose end hour is before its start hour, such as 22 to 6, is
            // therefore refused with the "no overlapping" dialog only while both are on.
            bool isNotOverlapping = !(wakeUpSwitch.Checked && activityReminderSwitch.Checked);
            // With the window from 8 to 20 and the alarm at 7, the alarm is outside and the check
            // passes. With the alarm at 9, both features on, the alarm on Monday and the reminder
            // set to every day, the Monday term fails and the dialog is shown.
            if (endTime >= fromTime)
            {
                if (wakeUpTimePickerHour >= fromTime && wakeUpTimePickerHour <= endTime
                    && wakeUpSwitch.Checked && activityReminderSwitch.Checked)
                {
                    // When the alarm hour is inside the window, saving needs two things. The two
                    // every-day switches may not both be on, and no alarm weekday may be a
                    // reminder day, where every day counts as each weekday of the reminder.
                    isNotOverlapping = !(everyDaySwitch.Checked && everyDayActivitySwitch.Checked)
                        && !(mondaySwitch.Checked && (mondayActivitySwitch.Checked || everyDayActivitySwitch.Checked))
                        && !(tuesdaySwitch.Checked && (tuesdayActivitySwitch.Checked || everyDayActivitySwitch.Checked))
                        && !(wednesdaySwitch.Checked && (wednesdayActivitySwitch.Checked || everyDayActivitySwitch.Checked))
                        && !(thursdaySwitch.Checked && (thursdayActivitySwitch.Checked || everyDayActivitySwitch.Checked))
                        && !(fridaySwitch.Checked && (fridayActivitySwitch.Checked || everyDayActivitySwitch.Checked))
                        && !(saturdaySwitch.Checked && (saturdayActivitySwitch.Checked || everyDayActivitySwitch.Checked))
                        && !(sundaySwitch.Checked && (sundayActivitySwitch.Checked || everyDayActivitySwitch.Checked));
                }
                else
                {
                    // The alarm hour is outside the window or one of the features is off, so there
                    // is nothing to collide.
                    isNotOverlapping = true;
                }
            }

            // Leaves without saving; the user can change fields and tap save again.
            if (!isNotOverlapping)
            {
                var dialog = new AlertDialog.Builder(this);
                dialog.SetTitle("Settings not saved");
                dialog.SetIcon(Android.Resource.Drawable.IcDialogAlert);
                dialog.SetMessage("Please check fields once again, and make sure that there is no overlapping");
                dialog.SetPositiveButton("OK", (ss, ee) => { });
                dialog.Show();

                return;
            }

            //Check except ActiveInterval
            bool isExceptActiveInterval = true;
            // Catches what the first check cannot see. When every-day is on, the weekday alarm
            // switches were cleared, so those terms were false. For example, an alarm at 9:00
            // every day with a reminder from 8 to 20 on Monday passes the first check but fails
            // here.
            if ((int)wakeUpTimePicker.CurrentHour >= fromTime && (int)wakeUpTimePicker.CurrentHour <= endTime
                && wakeUpSwitch.Checked && activityReminderSwitch.Checked)
            {
                isExceptActiveInterval = !(everyDaySwitch.Checked && everyDayActivitySwitch.Checked)
                    && !(everyDaySwitch.Checked && mondayActivitySwitch.Checked)
                    && !(everyDaySwitch.Checked && tuesdayActivitySwitch.Checked)
                    && !(everyDaySwitch.Checked && wednesdayActivitySwitch.Checked)
                    && !(everyDaySwitch.Checked && thursdayActivitySwitch.Checked)
                    && !(everyDaySwitch.Checked && fridayActivitySwitch.Checked)
                    && !(everyDaySwitch.Checked && saturdayActivitySwitch.Checked)
                    && !(everyDaySwitch.Checked && sundayActivitySwitch.Checked);
            }
            // A different message from the overlap dialog, so the user can tell which check
            // refused the save.
            if (!isExceptActiveInterval)
            {
                var dialog = new AlertDialog.Builder(this);
                dialog.SetTitle("Settings not saved");
                dialog.SetIcon(Android.Resource.Drawable.IcDialogAlert);
                dialog.SetMessage("Wake-up alarm time must be outside the inactivity reminder time interval");
                dialog.SetPositiveButton("OK", (ss, ee) => { });
                dialog.Show();

                return;
            }

            // Looks up the last band-type device again. Its stored Bluetooth address is read from
            // user defaults under its device code. With no band, the address stays empty and the
            // previous device code is kept.
            var listDevices = GlobalBundle.loginReturn.User.Devices;
            deviceMac = string.Empty;
            if (listDevices != null && listDevices.Count > 0)
            {
                var device = listDevices.LastOrDefault(i => i.DeviceTypeId == (int)BluetoothConstant.DeviceType.BAND);
                if (device != null)
                {
                    ownDeviceCode = device.DeviceCode;
                    deviceMac = UserDefaultsHelper.GetStringForKey(ownDeviceCode);
                }
            }

            // The shared band manager needs its target set before SaveSetting starts the write.
            BluetoothHelper.GlobalBandBluetoothManager.DeviceId = ownDeviceCode;
            BluetoothHelper.GlobalBandBluetoothManager.BluetoothId = deviceMac;
            SaveSetting();
        }

        /// <summary>
        /// Builds the server payload. The arguments are only tested for null, while the values are
        /// read from the instance fields through this. When either argument is null, an Alarm with
        /// default values is returned. Numbers are cast to byte, which keeps only the low 8 bits,
        /// so hours, minutes, day masks and intervals fit but values above 255 would not.
        /// </summary>
        Alarm CreateAlarmSettings(DbLifeTracker lifetracker,
            DbLifeTrackerSettings lifetrackerSettings)
        {
            Alarm alarm = new Alarm();
            // Both records are checked; in SaveToServer they are the same objects as the fields.
            if (lifetracker != null && lifetrackerSettings != null)
            {
                alarm.Height = this.lifetracker.Height;
                alarm.Weight = this.lifetracker.Weight;

                // Hours 0 to 24, minutes 0 to 59 and the day mask up to 127 all fit in a byte.
                alarm.AlarmHour = (byte)this.lifetracker.AlarmHour;
                alarm.AlarmMinute = (byte)this.lifetracker.AlarmMinute;
                alarm.AlarmDays = (byte)this.lifetracker.AlarmDays;

                alarm.ActiveAlarmStartHour = (byte)this.lifetracker.ActiveAlarmStartHour;
                alarm.ActiveAlarmEndHour = (byte)this.lifetracker.ActiveAlarmEndHour;
                alarm.ActiveAlarmDays = (byte)this.lifetracker.ActiveAlarmDays;
                alarm.ActiveAlarmInterval = (byte)this.lifetracker.ActiveAlarmInterval;

                alarm.IntelligentAwake = (byte)this.lifetracker.IntelligentAwake;

                alarm.WakeUpSwitchOn = this.lifetrackerSettings.WakeUpSwitchOn;
                alarm.WakeUpEveryDaySwitchOn = this.lifetrackerSettings.WakeUpEveryDaySwitchOn;
                alarm.WakeUpMondaySwitchOn = this.lifetrackerSettings.WakeUpMondaySwitchOn;
                alarm.WakeUpTuesdaySwitchOn = this.lifetrackerSettings.WakeUpTuesdaySwitchOn;
                alarm.WakeUpWednesdaySwitchOn = this.lifetrackerSettings.WakeUpWednesdaySwitchOn;
                alarm.WakeUpThursdaySwitchOn = this.lifetrackerSettings.WakeUpThursdaySwitchOn;
                alarm.WakeUpFridaySwitchOn = this.lifetrackerSettings.WakeUpFridaySwitchOn;
                alarm.WakeUpSaturdaySwitchOn = this.lifetrackerSettings.WakeUpSaturdaySwitchOn;
                alarm.WakeUpSundaySwitchOn = this.lifetrackerSettings.WakeUpSundaySwitchOn;

                alarm.ActiveSwitchOn = this.lifetrackerSettings.ActiveSwitchOn;
                alarm.ActiveEveryDaySwitchOn = this.lifetrackerSettings.ActiveEveryDaySwitchOn;
                alarm.ActiveMondaySwitchOn = this.lifetrackerSettings.ActiveMondaySwitchOn;
                alarm.ActiveTuesdaySwitchOn = this.lifetrackerSettings.ActiveTuesdaySwitchOn;
                alarm.ActiveWednesdaySwitchOn = this.lifetrackerSettings.ActiveWednesdaySwitchOn;
                alarm.ActiveThursdaySwitchOn = this.lifetrackerSettings.ActiveThursdaySwitchOn;
                alarm.ActiveFridaySwitchOn = this.lifetrackerSettings.ActiveFridaySwitchOn;
                alarm.ActiveSaturdaySwitchOn = this.lifetrackerSettings.ActiveSaturdaySwitchOn;
                alarm.ActiveSundaySwitchOn = this.lifetrackerSettings.ActiveSundaySwitchOn;

                alarm.IntelligentAwakeSwitchOn = this.lifetrackerSettings.IntelligentAwakeSwitchOn;

                // Carries the band's server id, 0 when none was found in OnCreate.
                alarm.DeviceId = deviceId;
            }
            return alarm;
        }

        /// <summary>
        /// Packs the alarm days into a number. A binary string is built with a leading 0 followed
        /// by Sunday down to Monday, so Monday is bit 0 and Sunday is bit 6. For example, Monday
        /// and Friday give "00010001", which is 17, and every day gives 127.
        /// </summary>
        int GetWakeUpDays()
        {
            // The leading zero keeps the string at eight characters, and bit 7 stays clear.
            string mybinary = "0";

            if (!wakeUpSwitch.Checked)
            {
                return 0;
            }
            if (sundaySwitch.Checked)
            {
                mybinary = mybinary + "1";
            }
            else
                mybinary = mybinary + "0";

            if (saturdaySwitch.Checked)
            {
                mybinary = mybinary + "1";
            }
            else
                mybinary = mybinary + "0";
            if (fridaySwitch.Checked)
            {
                mybinary = mybinary + "1";
            }
            else mybinary = mybinary + "0";

            if (thursdaySwitch.Checked)
            {
                mybinary = mybinary + "1";
            }
            else mybinary = mybinary + "0";

            if (wednesdaySwitch.Checked)
            {
                mybinary = mybinary + "1";
            }
            else mybinary = mybinary + "0";

            if (tuesdaySwitch.Checked)
            {
                mybinary = mybinary + "1";
            }
            else mybinary = mybinary + "0";

            if (mondaySwitch.Checked)
            {
                mybinary = mybinary + "1";
            }
            else mybinary = mybinary + "0";

            // Every-day replaces the weekday bits completely. An alarm that is on with no day
            // selected gives 0, the same value as an alarm that is off.
            if (everyDaySwitch.Checked)
            {
                mybinary = "01111111";
            }

            // Parses the string as base 2.
            int returnValue = System.Convert.ToInt32(mybinary, 2);

            return returnValue;
        }

        /// <summary>
        /// Same packing for the reminder days. For example, Saturday and Sunday only give
        /// "01100000", which is 96.
        /// </summary>
        int GetInactiveDays()
        {
            string mybinary = "0";

            if (!activityReminderSwitch.Checked)
            {
                return 0;
            }
            if (sundayActivitySwitch.Checked)
            {
                mybinary = mybinary + "1";
            }
            else
                mybinary = mybinary + "0";

            if (saturdayActivitySwitch.Checked)
            {
                mybinary = mybinary + "1";
            }
            else
                mybinary = mybinary + "0";
            if (fridayActivitySwitch.Checked)
            {
                mybinary = mybinary + "1";
            }
            else mybinary = mybinary + "0";

            if (thursdayActivitySwitch.Checked)
            {
                mybinary = mybinary + "1";
            }
            else mybinary = mybinary + "0";

            if (wednesdayActivitySwitch.Checked)
            {
                mybinary = mybinary + "1";
            }
            else mybinary = mybinary + "0";

            if (tuesdayActivitySwitch.Checked)
            {
                mybinary = mybinary + "1";
            }
            else mybinary = mybinary + "0";

            if (mondayActivitySwitch.Checked)
            {
                mybinary = mybinary + "1";
            }
            else mybinary = mybinary + "0";

            // Every-day overrides the weekday bits here too, giving 127.
            if (everyDayActivitySwitch.Checked)
            {
                mybinary = "01111111";
            }

            int returnValue = System.Convert.ToInt32(mybinary, 2);

            return returnValue;
        }

        /// <summary>
        /// Runs on the UI thread after the band confirmed the write. It copies the switches and the
        /// values SaveSetting prepared into the current records, then posts them to the server. The
        /// records go to the local database only when the server returns true. On a false result or
        /// an exception the user is told and the local copy stays as it was.
        /// </summary>
        public void SaveToServer()
        {
            // Also creates lifetrackerSettings if none was loaded. lifetracker was already created
            // by SaveSetting if it was null.
            SetSettings();
            var hour = wakeUpTimePicker.CurrentHour;
            var minute = wakeUpTimePicker.CurrentMinute;
            // These fields hold what SaveSetting sent to the band, including any value left from
            // an earlier save for a feature that is off.
            lifetracker.AlarmDays = AlarmDays;
            lifetracker.AlarmHour = (int)hour;
            lifetracker.AlarmMinute = (int)minute;
            lifetracker.ActiveAlarmDays = ActiveAlarmDays;
            lifetracker.ActiveAlarmEndHour = ActiveAlarmEndHour;
            lifetracker.ActiveAlarmInterval = ActiveAlarmInterval;
            lifetracker.ActiveAlarmStartHour = ActiveAlarmStartHour;
            lifetracker.IntelligentAwake = IntelligentAwakeInterval;
            // The network call blocks the calling thread, which is the UI thread when called from
            // SaveSettingCallBack.
            try
            {
                AndHUD.Shared.Dismiss();
                System.Threading.Thread.Sleep(10);
                AndHUD.Shared.Show(this, "Saving...", maskType: MaskType.Clear);
                System.Threading.Thread.Sleep(50);
                // The payload is read from the fields that were just updated, so the server
                // receives what the band received.
                Alarm lifetrackerToWeb = CreateAlarmSettings(lifetracker, lifetrackerSettings);
                bool isSaved = ServiceHandler.Instance.SaveAlarmSetting(GlobalBundle.session.SessionId,
                    lifetrackerToWeb);
                // The local copy follows the server only after a confirmed save. Otherwise the
                // next offline load shows the previous values.
                if (isSaved)
                {
                    DatabaseHelper.InsertOrUpdateLifeTracker(lifetracker);
                    DatabaseHelper.InsertOrUpdateLifeTrackerSettings(lifetrackerSettings);

                    AndHUD.Shared.Dismiss();

                    Toast.MakeText(this, "Settings successfully saved", ToastLength.Long).Show();
                }
                else
                {
                    // The progress overlay is dismissed inside the same UI action that shows the
                    // failure dialog.
                    RunOnUiThread(() =>
                    {
                        var dialog = new AlertDialog.Builder(this);
                        dialog.SetTitle("We have a problem");
                        dialog.SetIcon(Android.Resource.Drawable.IcDialogAlert);
                        dialog.SetMessage("Settings are not saved. Please try again!");
                        dialog.SetPositiveButton("OK", (ss, ee) => { });
                        AndHUD.Shared.Dismiss();
                        dialog.Show();
                    });

                    return;
                }
            }
            catch (System.Exception e)
            {
                // Any exception, from building the payload or from the service call, ends in the
                // same toast without saving locally.
                AndHUD.Shared.Dismiss();
                Toast.MakeText(this, "Settings are not saved. Please try again!", ToastLength.Long).Show();
            }
        }


        /// <summary>
        /// Receives the band manager's result, possibly off the UI thread, so each branch moves its
        /// UI work onto it. SUCCESS dismisses the wait overlay and continues with the server save.
        /// FAILED reports that no band was found. STATE_CHANGE only shows progress, and any other
        /// status is ignored.
        /// </summary>
        private void SaveSettingCallBack(BluetoothResponse response)
        {
            // On FAILED nothing is saved to the server or the database.
            switch (response.StatusCode)
            {
                case BluetoothConstant.BluetoothStatus.SUCCESS:
                    RunOnUiThread(
                        () =>
                        {
                            AndHUD.Shared.Dismiss();
                            SaveToServer();
                        });
                    break;
                case BluetoothConstant.BluetoothStatus.FAILED:
                    RunOnUiThread(() =>
                        {
                            AndHUD.Shared.Dismiss();
                            Toast.MakeText(this, "No band found. Please try again.", ToastLength.Long).Show();
                        });
                    break;
                case BluetoothConstant.BluetoothStatus.STATE_CHANGE:
                    RunOnUiThread(() =>
                    {
                        Toast.MakeText(this, "Saving...", ToastLength.Long).Show();
                    });
                    break;
            }
        }

        /// <summary>
        /// Works out the values to send, but only for the features that are switched on, and builds
        /// the settings packet and a separate units packet. It then starts the asynchronous write
        /// to the band. The flow continues in SaveSettingCallBack, and the wait overlay stays up
        /// until that callback dismisses it.
        /// </summary>
        public void SaveSetting(bool reset = false)
        {
            var hour = wakeUpTimePicker.CurrentHour;
            var minute = wakeUpTimePicker.CurrentMinute;

            // The window hours come from the fields as SyncClickEvent normalised them, so an end
            // of 0 is sent as 24.
            if (activityReminderSwitch.Checked)
            {
                ActiveAlarmDays = GetInactiveDays();
                ActiveAlarmEndHour = endTime;
                ActiveAlarmStartHour = fromTime;
                ActiveAlarmInterval = alarm_interval;
            }

            // The intelligent interval is only refreshed when both the alarm and intelligent
            // wake-up are on. Otherwise the earlier value is sent.
            if (wakeUpSwitch.Checked)
            {
                AlarmDays = GetWakeUpDays();
                AlarmHour = (int)hour;
                AlarmMinute = (int)minute;

                if (intelligentWakeupSwitch.Checked)
                {
                    IntelligentAwakeInterval = intelligentWakeupInterval;
                }
            }

            // The distance computed in UpdateLayoutOnCurrentData goes to the band as is.
            DistanceValue = stepsGoalValue;
            byte[] SettingBytes = BluetoothHelper.GetSettingsForLifeTracker
                (Height, Weight, AlarmHour, AlarmMinute,
                AlarmDays, ActiveAlarmStartHour,
                ActiveAlarmEndHour, ActiveAlarmDays,
                ActiveAlarmInterval, IntelligentAwakeInterval, reset,
                DistanceValue);

            // The reset flag goes into the packet, and the user is told that measurements are
            // being reset.
            if (reset)
            {
                RunOnUiThread(() =>
                {
                    Toast.MakeText(this, "User measurements are being reset", ToastLength.Long).Show();
                });
            }

            // The units packet carries the imperial or metric choice, compared against the exact
            // text "Imperial", and the phone's 24-hour setting.
            bool is24Hour = Android.Text.Format.DateFormat.Is24HourFormat(this);
            byte[] unitBytes;
            if (UserDefaultsHelper.GetMeasurementUnit() == "Imperial")
            {
                unitBytes = BluetoothHelper.GetSettingsForUnits(true, is24Hour);
            }
            else
            {
                unitBytes = BluetoothHelper.GetSettingsForUnits(false, is24Hour);
            }

            // Ensures SaveToServer has a record to write into when nothing was loaded.
            if (lifetracker == null)
                lifetracker = new DbLifeTracker();

            // A progress value of -1 shows the overlay without a progress figure; the callback
            // dismisses it.
            AndHUD.Shared.Show(this, "Please wait.", -1, MaskType.Clear);

            // The band manager does the Bluetooth write and reports back through
            // SaveSettingCallBack.
            BluetoothHelper.GlobalBandBluetoothManager.SetSettingOnDevice
                (SettingBytes, unitBytes, SaveSettingCallBack, BluetoothConstant.DeviceType.BAND);
        }

        #endregion

        #region Alarm On ChangeData

        const int REQUEST_ENABLE_BT = 2;

        /// <summary>
        /// Reached on the UI thread through HandleMessage when the fetch found no network or threw.
        /// It dismisses the loading spinner from OnResume first, so the screen is not left blocked.
        /// </summary>
        private void ShowDialogNetworkNotAvailable()
        {
            if (progressDialog != null)
            {
                progressDialog.Dismiss();
            }

            var dialog = new AlertDialog.Builder(this);
            dialog.SetTitle("Warning");
            dialog.SetIcon(Android.Resource.Drawable.IcDialogAlert);
            dialog.SetMessage("Can't get alarm settings! Please check your internet connection and try again!");
            dialog.SetPositiveButton("OK", (ss, ee) => { });
            dialog.Show();
        }

        /// <summary>
        /// Turns a server alarm into new database records. The current SettingsId is kept, or 0
        /// when nothing was loaded, so the insert-or-update works on the same row. It saves them,
        /// refreshes the layout from them and dismisses the spinner. A null alarm gives a toast and
        /// only dismisses the spinner.
        /// </summary>
        private void UpdateLayoutOnAlarm(Alarm alarmSettings)
        {
            if (alarmSettings != null)
            {
                DbLifeTracker lifetracker = new DbLifeTracker();
                // The locals shadow the fields, so this.lifetracker here is the record loaded
                // earlier, not the new one.
                lifetracker.SettingsId = this.lifetracker != null ? this.lifetracker.SettingsId : 0;
                lifetracker.Height = (int)alarmSettings.Height;
                lifetracker.Weight = (int)alarmSettings.Weight;

                lifetracker.AlarmHour = (int)alarmSettings.AlarmHour;
                lifetracker.AlarmMinute = (int)alarmSettings.AlarmMinute;
                lifetracker.AlarmDays = (int)alarmSettings.AlarmDays;

                lifetracker.ActiveAlarmStartHour = (int)alarmSettings.ActiveAlarmStartHour;
                lifetracker.ActiveAlarmEndHour = (int)alarmSettings.ActiveAlarmEndHour;
                lifetracker.ActiveAlarmDays = (int)alarmSettings.ActiveAlarmDays;
                lifetracker.ActiveAlarmInterval = (int)alarmSettings.ActiveAlarmInterval;
                lifetracker.IntelligentAwake = (int)alarmSettings.IntelligentAwake;

                DbLifeTrackerSettings lifetrackerSettings = new DbLifeTrackerSettings();
                lifetrackerSettings.SettingsId = this.lifetrackerSettings != null ? this.lifetrackerSettings.SettingsId : 0;
                lifetrackerSettings.WakeUpSwitchOn = (bool)alarmSettings.WakeUpSwitchOn;
                lifetrackerSettings.WakeUpEveryDaySwitchOn = (bool)alarmSettings.WakeUpEveryDaySwitchOn;
                lifetrackerSettings.WakeUpMondaySwitchOn = (bool)alarmSettings.WakeUpMondaySwitchOn;
                lifetrackerSettings.WakeUpTuesdaySwitchOn = (bool)alarmSettings.WakeUpTuesdaySwitchOn;
                lifetrackerSettings.WakeUpWednesdaySwitchOn = (bool)alarmSettings.WakeUpWednesdaySwitchOn;
                lifetrackerSettings.WakeUpThursdaySwitchOn = (bool)alarmSettings.WakeUpThursdaySwitchOn;
                lifetrackerSettings.WakeUpFridaySwitchOn = (bool)alarmSettings.WakeUpFridaySwitchOn;
                lifetrackerSettings.WakeUpSaturdaySwitchOn = (bool)alarmSettings.WakeUpSaturdaySwitchOn;
                lifetrackerSettings.WakeUpSundaySwitchOn = (bool)alarmSettings.WakeUpSundaySwitchOn;

                lifetrackerSettings.ActiveSwitchOn = (bool)alarmSettings.ActiveSwitchOn;
                lifetrackerSettings.ActiveEveryDaySwitchOn = (bool)alarmSettings.ActiveEveryDaySwitchOn;
                lifetrackerSettings.ActiveMondaySwitchOn = (bool)alarmSettings.ActiveMondaySwitchOn;
                lifetrackerSettings.ActiveTuesdaySwitchOn = (bool)alarmSettings.ActiveTuesdaySwitchOn;
                lifetrackerSettings.ActiveWednesdaySwitchOn = (bool)alarmSettings.ActiveWednesdaySwitchOn;
                lifetrackerSettings.ActiveThursdaySwitchOn = (bool)alarmSettings.ActiveThursdaySwitchOn;
                lifetrackerSettings.ActiveFridaySwitchOn = (bool)alarmSettings.ActiveFridaySwitchOn;
                lifetrackerSettings.ActiveSaturdaySwitchOn = (bool)alarmSettings.ActiveSaturdaySwitchOn;
                lifetrackerSettings.ActiveSundaySwitchOn = (bool)alarmSettings.ActiveSundaySwitchOn;
                lifetrackerSettings.IntelligentAwakeSwitchOn = (bool)alarmSettings.IntelligentAwakeSwitchOn;
                // The server copy replaces the local one before the layout is built, so the next
                // offline load sees it.
                DatabaseHelper.InsertOrUpdateLifeTracker(lifetracker);
                DatabaseHelper.InsertOrUpdateLifeTrackerSettings(lifetrackerSettings);

                // This makes the new records the current state through the same path as the
                // offline load.
                UpdateLayoutOnCurrentData(lifetracker, lifetrackerSettings);
                if (progressDialog != null)
                {
                    progressDialog.Dismiss();
                }
            }
            else
            {
                // The layout stays as SetVariablesAndEvents left it, with dependent sections
                // hidden.
                Toast.MakeText(this, "Can not get the alarm settings information from server!", ToastLength.Long).Show();
                if (progressDialog != null)
                {
                    progressDialog.Dismiss();
                }
            }
        }
        #endregion

        /// <summary>
        /// Runs on the UI thread for messages sent through mHandler. An unknown code falls through
        /// the switch untouched.
        /// </summary>
        public bool HandleMessage(Message msg)
        {
            switch (msg.What)
            {
                case MSG_NETWORK_NOT_AVAILABLE:
                    ShowDialogNetworkNotAvailable();
                    break;
                case MSG_UPDATE_LAYOUT_ON_ALARM:
                    ObjectWrapper<Alarm> wrapper = (ObjectWrapper<Alarm>)msg.Obj;
                    UpdateLayoutOnAlarm(wrapper.Value);
                    break;
            }
            // Returning false lets the Handler go on to its own handleMessage after this callback.
            return false;
        }

        /// <summary>
        /// Reacts to Bluetooth adapter state broadcasts for the activity it is linked to. When the
        /// adapter turns on, Bluetooth use is allowed again. When it turns off after this screen
        /// switched it off, the adapter is turned back on once and the flag is cleared. Any other
        /// action, including boot completed from its manifest filter, does nothing.
        /// </summary>
        [BroadcastReceiver(Enabled = true)]
        [IntentFilter(new[] { Intent.ActionBootCompleted})]
        public class BluetoothStatusChange : BroadcastReceiver
        {
            public LifeTrackerActivity _activity;
            public override void OnReceive(Context context, Intent intent)
            {
                if (intent.Action == BluetoothAdapter.ActionStateChanged)
                {
                    // -1 is the fallback when the extra is missing. It matches neither On nor Off,
                    // so such a broadcast does nothing.
                    int iBluetoothState = intent.GetIntExtra(BluetoothAdapter.ExtraState, -1);
                    var bluetoothState = (Android.Bluetooth.State)iBluetoothState;
                    if (bluetoothState == Android.Bluetooth.State.On)
                    {
                        if (_activity != null)
                            _activity.canUseBluetooth = true;
                    }
                    else if (bluetoothState == Android.Bluetooth.State.Off)
                    {
                        // Only an Off caused by DisableBluetooth triggers the re-enable, and
                        // clearing the flag limits it to once per disable.
                        if (_activity.isAutoTurnOffBluetooth)
                        {
                            _activity.EnableBluetooth();
                            _activity.isAutoTurnOffBluetooth = false;
                        }
                    }
                }
            }
        }
    }
}
