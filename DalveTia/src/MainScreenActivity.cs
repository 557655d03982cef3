using System;
using System.Linq;
using System.Text;
using System.ComponentModel;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

using Android;
using Android.App;
using Android.Bluetooth;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.Graphics;
using Android.Locations;
using Android.Net;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.App;
using Android.Support.V4.Widget;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Widget;

using GalriVel;

using DalveTia.Models;
using DalveTia.Receivers;
using DalveTia;
using DalveTia.Activities;
using Java.Util.Concurrent;
using DalveTia.CustomViews;
using Android.Gms.Analytics;
using Android.Preferences;
using Android.Media;

namespace DalveTia
{
    [IntentFilter(new[] { ("android.intent.action.MAIN") })]
    [Activity(Label = "DashboardActivity", ConfigurationChanges = ConfigChanges.Locale, Theme = "@style/NoActionBar", ScreenOrientation = ScreenOrientation.Portrait)]
    public class MainScreenActivity : Activities.BaseActivity
    {
        // Stays true until the end of the first OnResume. OnStart reads it so that the step
        // service, which OnCreate has already started, is started again only on later starts.
        private bool firstRun = true;
        public bool isSyncing = false;

        // The three tab fragments share Resource.Id.contentFrame and are switched by showing and
        // hiding them, so each keeps its view state. InitializeComponents assigns them during
        // OnCreate, before the other methods here use dashboardFragment.
        public DashboardFragment dashboardFragment = null;
        public ProfileFragment profileFragment = null;
        public NetworkingFragment networkingFragment = null;

        private const int DEFAULT_EPOCK_NUM = 72;
        private int pivotalTrackerTimeCount = 0;
        private bool isPivotalTrackerConnected = false;

        private const int REQUEST_CONNECT_DEVICE = 1;
        private const int REQUEST_ENABLE_BT = 2;

        private int retryCount = 0;

        private const int timeOut = 20;
        private Button dashboardButton, networkingButton, profileButton;
        // Registered in OnCreate and unregistered in OnDestroy, so it receives service results for
        // the whole life of the activity, including while it is paused.
        public CommSvcReceiver commBroadcastReceiver;
        private BluetoothStatusChange bluetoothStatusChangeReceiver;
        // Created in InitServiceConnection. commBinder is filled in by the connection's
        // OnServiceConnected callback, so it stays null until the bind completes.
        public  CommunicationServiceConnection commSvcConn;
        public  CommunicationServiceBinder commBinder;

        public DateTime selectedDate;
        
        // A new connection is made on each OnStart that binds, and OnStop clears it, so a stopped
        // activity holds no step-service connection.
        public StepServiceConnection stepSvcConn;

        public StepServiceBinder stepsBinder;
        
        public bool isBoundSteps;

        // Tracks whether HandlePropertyChanged is attached to the step service's PropertyChanged.
        // The Binder setter, OnPause and OnResume check it so the handler is never attached twice
        // or detached when absent.
        private bool registered;

        // Set by the tab buttons and the drawer handlers. OnPause uses these flags to decide
        // whether isVisible stays true while the activity is paused.
        private bool isNetworkTabSelected = false, isProfileTabSelected = false;

        private string lastSystemId;

        // These are static so that the static UpdatePendingIntent can rebuild the alarm intent.
        // pendingIntentId is the request code; reusing it with FLAG_UPDATE_CURRENT means each
        // rebuild updates the same PendingIntent instead of creating another one.
        public static Intent notificationIntent;

        public static int pendingIntentId = 1;

        public static PendingIntent pendingIntent;

		public static AlarmManager alarmManager;

        // Filled in OnResume from the last device of Band type in the login result. If there is no
        // such device, it keeps its previous value, which starts out empty.
        private string ownDeviceCode = string.Empty;

        // True between OnResume and OnPause. MessageReceiver re-renders the dashboard only while
        // this is set.
        public bool isViewVisible = false;

        // Reflects the communication-service binding. CommunicationServiceConnection sets and
        // clears it, and OnStop and OnDestroy clear it again when they unbind.
        private bool isBound;

        private System.Timers.Timer timer;

        private List<DbMeasurement> listMeasurements;

        private TextView dashboardLabel, networkingLabel, profileLabel;

        public DatePickerFragment currentFragment;

        private IntentFilter intentFilter;

        private MessageReceiver messageReceiver;

        private TextView subscriptionField;

        private TextView versionNumberInProfile;

        private CustomDrawerLayout _drawer;

        private ListView _drawerList;

        private string[] menuItems;

        private ArrayAdapter mAdapter;

        private MyActionBarDrawerToggle _drawerToggle;

        private RelativeLayout drawerPane;

        private ImageView profileImage;

        private DBUser dbUser;

        private TextView userName;

        private TextView desc;

        private ProgressCircleSmall progressBarMyProgress;

        private DbDailyProgress dbProgress;

        private int myResultPercent;

        private int myResultAngle;
        
        public bool IsBound
        {
            get { return isBound; }

            set { isBound = value; }
        }
        
        private string deviceAddress;
        
        // Setting a non-null binder fires a synthetic StepsToday change at once, then moves the
        // handler onto the new service. Detaching first when registered keeps the handler from
        // being attached twice. A null value is stored but leaves the current subscription
        // unchanged.
        public StepServiceBinder Binder
        {
            get { return stepsBinder; }

            set
            {
                stepsBinder = value;

                if (null == stepsBinder) return;

                HandlePropertyChanged(null, new PropertyChangedEventArgs("StepsToday"));

                if (registered) stepsBinder.StepService.PropertyChanged -= HandlePropertyChanged;

                stepsBinder.StepService.PropertyChanged += HandlePropertyChanged;

                registered = true;
            }
        }

        // Works with DisableBluetooth to restart the adapter. When the off state arrives while
        // isAutoTurnOffBluetooth is set, it turns the adapter back on and clears the flag. When
        // the on state arrives, it resets the dashboard's syncing flag. The receiver is registered
        // at run time for ActionStateChanged; any other action, including the boot broadcast named
        // in its attribute, matches no branch and does nothing.
        [BroadcastReceiver(Enabled = true)]
        [IntentFilter(new[] { Intent.ActionBootCompleted })]
        public class BluetoothStatusChange : BroadcastReceiver
        {
            // OnCreate sets this before the receiver is registered. A receiver the system creates
            // for the boot broadcast has it null.
            public MainScreenActivity Activity;

            public override void OnReceive(Context context, Intent intent)
            {
                if (intent.Action == BluetoothAdapter.ActionStateChanged)
                {
                    // Get the current Bluetooth state
                    int state = intent.GetIntExtra(BluetoothAdapter.ExtraState, -1);
                    // The extra holds the adapter state constant, which maps onto the State enum.
                    // A missing extra gives -1, which equals neither On nor Off, so nothing
                    // happens.
                    State bluetoothState = (State)state;
                    if (bluetoothState == State.On)
                    {
                        if (Activity != null)
                        {
                            Activity.EnableSyncing();
                        }
                    }
                    else if (bluetoothState == State.Off)
                    {
                        if (Activity.isAutoTurnOffBluetooth)
                        {
                            Activity.EnableBluetooth();
                            // Clearing the flag makes this a one-time restart: a later off state,
                            // such as the user switching Bluetooth off, does not turn it back on.
                            Activity.isAutoTurnOffBluetooth = false;
                        }
                    }
                }
            }
        }

        private Handler mHandler = new Handler();

        private int restartBluetoothCount = 0;

        // Set only by DisableBluetooth when it turns the adapter off. BluetoothStatusChange reads
        // it to decide whether to turn the adapter back on.
        public bool isAutoTurnOffBluetooth = false;

        // ConfigChanges.Locale in the Activity attribute sends locale changes here instead of
        // recreating the activity. The handler clears the session, the cached users, the
        // date-picker position and the stored credentials, then returns to MainActivity, so a
        // language change ends the login. Unlike forceLogout, it leaves the Bluetooth restart
        // count as it is.
        public override void OnConfigurationChanged(Configuration newConfig)
        {
            base.OnConfigurationChanged(newConfig);

            GlobalBundle.session = null;
            GlobalBundle.deviceType = DBEnums.DeviceType.None;
            GlobalBundle.newUser = null;
            GlobalBundle.localUser = null;
            GlobalBundle.datePickerCurrentPosition = -1;
            UserDefaultsHelper.SetUserEmail("");
            UserDefaultsHelper.SetUserPassword("");

            Intent GoTo = new Intent(this, typeof(MainActivity));
            GoTo.SetFlags(ActivityFlags.ReorderToFront);
            this.StartActivity(GoTo);

            Finish();
        }

        // Toggles the adapter. An enabled adapter is turned off and marked for automatic
        // re-enabling through isAutoTurnOffBluetooth, and the dashboard is marked as syncing until
        // BluetoothStatusChange sees the on state. A disabled adapter is simply turned on.
        // Failures from the adapter calls are logged and otherwise ignored.
        public void DisableBluetooth()
        {
            if (BluetoothAdapter.DefaultAdapter.IsEnabled)
            {
                try
                {
                    BluetoothAdapter.DefaultAdapter.Disable();

                    dashboardFragment.isSyncing = true;

                    isAutoTurnOffBluetooth = true;
                }
                catch (Exception ex)
                {
                    Android.Util.Log.Warn("Bluetooth", ex.ToString());
                }
            }
            else
            {
                try
                {
                    BluetoothAdapter.DefaultAdapter.Enable();
                }
                catch (Exception ex)
                {
                    Android.Util.Log.Warn("Bluetooth", ex.ToString());
                }
            }
        }
        public void EnableBluetooth()
        {
            try
            {
                // Enable is requested only when the adapter is off, so repeated calls do nothing
                // more. Exceptions are logged.
                if (!BluetoothAdapter.DefaultAdapter.IsEnabled)
                {
                    BluetoothAdapter.DefaultAdapter.Enable();
                }
            }
            catch (Exception ex)
            {
                Android.Util.Log.Warn("Bluetooth", ex.ToString());
            }
        }

        // Clears the dashboard's isSyncing flag. BluetoothStatusChange calls this when the adapter
        // reports on, which ends the syncing state that DisableBluetooth set.
        public void EnableSyncing()
        {
            dashboardFragment.isSyncing = false;
        }

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            // The same pending-notification hand-off appears in OnCreate, OnStart and OnResume.
            // The static flag is cleared before MessageDetailsActivity starts, so only the first
            // of these callbacks to see it opens the message.
            if (MainActivity.NeedShowNotificationActivity == true)
            {
                MainActivity.NeedShowNotificationActivity = false;

                Intent GoTo = new Intent(this, typeof(MessageDetailsActivity));
                GoTo.PutExtra("notificationId", MainActivity.NotificationId);
                GoTo.PutExtra("body", MainActivity.NotificationMessage);
                GoTo.PutExtra("title", MainActivity.NotificationTitle);
                GoTo.PutExtra("messageType", MainActivity.MessageType);

                StartActivity(GoTo);
            }

            // The shared selecting date starts at the current time. RefreshDatePicker and the
            // background AddSyncDay in OnResume work from it, and selectedDate takes its date part
            // below.
            MeasurementsHelper.selectingDate = DateTime.Now;
            listMeasurements = new List<DbMeasurement>();
           
            // The layout must be set before InitializeEvents, because InitializeComponents looks
            // up every view and the fragment container in it.
            SetContentView(Resource.Layout.Dashboard);

            InitializeEvents();

            InitServiceConnection();

            // The receiver is created before InitBroadcastReceiver because that method registers
            // this field. In the same way, the Bluetooth receiver gets its Activity reference
            // before InitBluetoothBroadcastReceiver registers it.
            commBroadcastReceiver = new CommSvcReceiver(this);

            InitBroadcastReceiver();

            bluetoothStatusChangeReceiver = new BluetoothStatusChange();
            bluetoothStatusChangeReceiver.Activity = this;
            InitBluetoothBroadcastReceiver();

            // Only an empty stored value is replaced, so a unit the user has already chosen is
            // kept.
            if (UserDefaultsHelper.GetMeasurementUnit() == string.Empty)
                UserDefaultsHelper.SetMeasurementUnit("Imperial");  //default measurement unit is "Imperial"

            StartStepService();

            // These fields are built without the NotificationId extra. UpdatePendingIntent
            // replaces them in each branch below that schedules an alarm.
            notificationIntent = new Intent(Android.App.Application.Context, typeof(AlarmReceiver));

			pendingIntent = PendingIntent.GetBroadcast(Android.App.Application.Context, pendingIntentId, notificationIntent, PendingIntentFlags.UpdateCurrent);
			alarmManager = (AlarmManager)this.GetSystemService(Context.AlarmService);

            // Both daily notifications on gives option 102, hydration only gives 100, and weight
            // only gives 101. When both are "false", or hold any other string, no branch runs and
            // no alarm is set here. Each branch stores the option before calling
            // UpdatePendingIntent, so the rebuilt intent carries it.
            if (UserDefaultsHelper.GetIsDailyHydrationNotification() == "true" && UserDefaultsHelper.GetIsDailyWeightNotification() == "true")
            {
                UserDefaultsHelper.SetNotificationOption(102.ToString());
                UpdatePendingIntent();
				
				// When IsFirstNotification is "false", the repeats start at the next-day trigger
				// time; any other value starts them at the stored trigger time. Either way the
				// alarm repeats every AlarmManager.IntervalDay on the RTC clock, which does not
				// wake a sleeping device, and reusing the same PendingIntent replaces any earlier
				// alarm set with it.
				if (UserDefaultsHelper.GetIsFirstNotification() == "false")
				{
					alarmManager.SetRepeating(AlarmType.Rtc, UserDefaultsHelper.GetTriggerTimeNextDayNotification().TimeInMillis, AlarmManager.IntervalDay, pendingIntent);
				}
				else
				{
					alarmManager.SetRepeating(AlarmType.Rtc, UserDefaultsHelper.GetTriggerTimeNotification().TimeInMillis, AlarmManager.IntervalDay, pendingIntent);
				}

                
            }
            else if (UserDefaultsHelper.GetIsDailyHydrationNotification() == "true" && UserDefaultsHelper.GetIsDailyWeightNotification() == "false")
            {
                UserDefaultsHelper.SetNotificationOption(100.ToString());
                UpdatePendingIntent();
				
				if (UserDefaultsHelper.GetIsFirstNotification() == "false")
				{
					alarmManager.SetRepeating(AlarmType.Rtc, UserDefaultsHelper.GetTriggerTimeNextDayNotification().TimeInMillis, AlarmManager.IntervalDay, pendingIntent);
				}
				else
				{
					alarmManager.SetRepeating(AlarmType.Rtc, UserDefaultsHelper.GetTriggerTimeNotification().TimeInMillis, AlarmManager.IntervalDay, pendingIntent);
				}
            }
            else if (UserDefaultsHelper.GetIsDailyHydrationNotification() == "false" && UserDefaultsHelper.GetIsDailyWeightNotification() == "true")
            {
                UserDefaultsHelper.SetNotificationOption(101.ToString());
                UpdatePendingIntent();
				
				if (UserDefaultsHelper.GetIsFirstNotification() == "false")
				{
					alarmManager.SetRepeating(AlarmType.Rtc, UserDefaultsHelper.GetTriggerTimeNextDayNotification().TimeInMillis, AlarmManager.IntervalDay, pendingIntent);
				}
				else
				{
					alarmManager.SetRepeating(AlarmType.Rtc, UserDefaultsHelper.GetTriggerTimeNotification().TimeInMillis, AlarmManager.IntervalDay, pendingIntent);
				}
            }

            GoogleAnalyticsHelper.SendAppView(this);

			// A non-empty auto-sync date means an earlier SaveSyncDate stored it and never reached
			// the success or no-data path that clears it. The upload is therefore retried here,
			// without the progress indicator and without any login attempt.
			string autoServiceSyncDateString = UserDefaultsHelper.GetAutoServiceSyncDate();

			if (!string.IsNullOrEmpty (autoServiceSyncDateString)) 
			{
				RunOnUiThread (() => {
					SaveSyncDate (autoServiceSyncDateString, false);
				});
			}

			// Creates the progress dialog once so that later uploads can show and update it. Once
			// the dialog exists, the message passed by later calls is ignored.
			InitializeProgressBar("Uploading measurements...");

			selectedDate = MeasurementsHelper.selectingDate.Date;

            // These UI notifications are filtered for messageReceiver, which OnResume registers
            // and OnPause unregisters. Sync status therefore reaches the screen only while it is
            // in the foreground.
            intentFilter = new IntentFilter();
            intentFilter.AddAction(UserDefaultsHelper.UIFinishSyncingNotification);
            intentFilter.AddAction(UserDefaultsHelper.UIServiceSyncStartedNotification);
            intentFilter.AddAction(UserDefaultsHelper.UIServiceSyncEndedNotification);
            intentFilter.AddAction(UserDefaultsHelper.UIServiceUpdateDataEndedNotification);

            messageReceiver = new MessageReceiver(this);
        }
        
        // Rebuilds the alarm's broadcast intent with the current notification option as its
        // NotificationId extra. FLAG_UPDATE_CURRENT with the shared request code updates the
        // extras of the existing PendingIntent. Nothing is scheduled here, so callers set the
        // alarm afterwards.
        public static void UpdatePendingIntent()
        {
            notificationIntent = new Intent(Android.App.Application.Context, typeof(AlarmReceiver));
            notificationIntent.PutExtra("NotificationId", UserDefaultsHelper.GetNotificationOption());
            pendingIntent = PendingIntent.GetBroadcast(Android.App.Application.Context, pendingIntentId, notificationIntent, PendingIntentFlags.UpdateCurrent);
        }

        protected override void OnStart()
        {
            base.OnStart();

            if (MainActivity.NeedShowNotificationActivity == true)
            {
                MainActivity.NeedShowNotificationActivity = false;

                Intent GoTo = new Intent(this, typeof(MessageDetailsActivity));
                GoTo.PutExtra("notificationId", MainActivity.NotificationId);
                GoTo.PutExtra("body", MainActivity.NotificationMessage);
                GoTo.PutExtra("title", MainActivity.NotificationTitle);
                GoTo.PutExtra("messageType", MainActivity.MessageType);

                // Here the activity finishes before the message opens, whereas OnCreate and
                // OnResume keep it underneath.
                Finish();
                StartActivity(GoTo);
            }
            // On the very first start, OnCreate has already started the step service. Later
            // starts, after the activity was stopped, start it again.
            if(!firstRun)
                StartStepService();

            // IsBound reflects the communication-service binding. While it is true, the
            // step-service bind and the analytics start report below are skipped.
            if (IsBound) return;
            
            Intent stepSvcIntent = new Intent(this, typeof(StepService));
            
            stepSvcConn = new StepServiceConnection(this);

            // Bind.AutoCreate creates the step service if it is not already running. A new
            // connection object is made here because OnStop clears the previous one.
            BindService(stepSvcIntent, stepSvcConn, Bind.AutoCreate);

            GoogleAnalytics.GetInstance(this).ReportActivityStart(this);
        }

        protected override void OnStop()
        {
            base.OnStop();

            if (IsBound)
            {
                UnbindService(commSvcConn);
                IsBound = false;
            }

            // Unbinding a connection that never completed can throw, so failures are swallowed.
            // The field is cleared either way so the next OnStart builds a new connection.
            if (stepSvcConn != null)
            {
                try
                {
                    UnbindService(stepSvcConn);
                }
                catch
                {
                }
                stepSvcConn = null;
            }
  
            GoogleAnalytics.GetInstance(this).ReportActivityStop(this);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            if (IsBound)
            {
                UnbindService(commSvcConn);
                IsBound = false;
            }
            
            // Each unregister is wrapped separately, so a failure for one receiver does not stop
            // the other from being released.
            try
            {
                if (commBroadcastReceiver != null)
                {
                    UnregisterReceiver(commBroadcastReceiver);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }

            try
            {
                if (bluetoothStatusChangeReceiver != null)
                {
                    UnregisterReceiver(bluetoothStatusChangeReceiver);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }

            // stepSvcConn is usually null or already unbound after OnStop, so any exception here
            // is swallowed.
            try
            {
                UnbindService(stepSvcConn);
            }
            catch
            {
            }
            
            BluetoothHelper.ReleaseBluetoothManager();
            
        }

        protected override void OnPause()
        {
            base.OnPause();
            
            isViewVisible = false;
            isVisible = false;

            // Detaches the step handler while the activity is paused. OnResume reattaches it if
            // the binder is still present.
            if (registered && null != stepsBinder)
            {
                stepsBinder.StepService.PropertyChanged -= HandlePropertyChanged;
                registered = false;
            }

            dashboardFragment.isSyncing = false;

            // isVisible is forced to false above and set back to true when the networking tab is
            // active, or when the profile tab is active and EditProfileActivity is not showing. On
            // the dashboard tab it stays false.
            if (isNetworkTabSelected || (isProfileTabSelected && !EditProfileActivity.isShowing))
            {
                isVisible = true;
            }
            else
            {
                isVisible = false;
            }

            // messageReceiver is registered on every OnResume, so this unregister pairs with that
            // call. The catch covers a pause that was not preceded by a registration.
            try
            {
                if (messageReceiver != null)
                    UnregisterReceiver(messageReceiver);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
            
        }

        protected override void OnResume()
        {
            base.OnResume();

            if (MainActivity.NeedShowNotificationActivity == true)
            {
                MainActivity.NeedShowNotificationActivity = false;

                Intent GoTo = new Intent(this, typeof(MessageDetailsActivity));
                GoTo.PutExtra("notificationId", MainActivity.NotificationId);
                GoTo.PutExtra("body", MainActivity.NotificationMessage);
                GoTo.PutExtra("title", MainActivity.NotificationTitle);
                GoTo.PutExtra("messageType", MainActivity.MessageType);

                StartActivity(GoTo);
            }

            if (dashboardFragment != null)
            {
                if (dashboardFragment.parent == null)
                {
                    dashboardFragment.parent = this;
                }

                // The sync button is hidden on every resume. Its enabled state and text color are
                // still set according to whether the login result lists at least one device.
                dashboardFragment.syncDeviceBtn.Visibility = ViewStates.Invisible;

                isVisible = true;
                isViewVisible = true;

                if (GlobalBundle.loginReturn == null || GlobalBundle.loginReturn.User == null || GlobalBundle.loginReturn.User.Devices == null || GlobalBundle.loginReturn.User.Devices.Count <= 0)
                {
                    dashboardFragment.syncDeviceBtn.Enabled = false;

                    dashboardFragment.syncDeviceBtn.SetTextColor(Color.Gray);
                }
                else
                {
                    dashboardFragment.syncDeviceBtn.Enabled = true;

                    dashboardFragment.syncDeviceBtn.SetTextColor(Color.White);

                    // When several Band devices are listed, the last one is used. When there is
                    // none, ownDeviceCode keeps its previous value.
                    var device = GlobalBundle.loginReturn.User.Devices.LastOrDefault(i => i.DeviceTypeId == (int)DBEnums.DeviceType.Band);
                    if (device != null)
                    {
                        ownDeviceCode = device.DeviceCode;
                    }

                }

            }

            DateTime registrationDate;
            // The registration date is first parsed with the server's exact format, and if that
            // fails, with Converter's parser. Both results are shifted to local time before the
            // dates are compared.
            if (DateTime.TryParseExact(GlobalBundle.localUser.RegistrationDate, UserDefaultsHelper.DATE_FORMAT_FROM_SERVER, CultureInfo.InvariantCulture, DateTimeStyles.None, out registrationDate))
            {
                registrationDate = registrationDate.ToLocalTime();
            }
            else
            {
                registrationDate = Converter.parseDateTimeFromString(GlobalBundle.localUser.RegistrationDate);
                registrationDate = registrationDate.ToLocalTime();
            }

            // A registration date later than today means the device clock is behind, for example
            // set one day before the account was created. The dialog cannot be dismissed, and its
            // only button calls forceLogout.
            if (DateTime.Today < registrationDate.Date)
            {
                RunOnUiThread(() =>
                {
                    var creatingDialog = new AlertDialog.Builder(this);
                    creatingDialog.SetCancelable(false);
                    creatingDialog.SetTitle("Warning!");
                    creatingDialog.SetIcon(Android.Resource.Drawable.IcDialogAlert);
                    creatingDialog.SetMessage("There is a problem with your current date. Please check your Date & time setting on your device and try again.");
                    creatingDialog.SetPositiveButton("OK", delegate
                    {
                        forceLogout();
                    });
                    creatingDialog.Show();
                });
            }

            // From here on, OnStart treats each start as a restart.
            firstRun = false;
            
            // Reattaches the step handler that OnPause detached, provided the binder has arrived.
            if (!registered && null != stepsBinder)
            {
                stepsBinder.StepService.PropertyChanged += HandlePropertyChanged;
                registered = true;
            }

            RefreshDatePicker();

            AndroidHUD.AndHUD.Shared.Dismiss();
            isVisible = true;

            // Registered on every resume to pair with the unregister in OnPause.
            RegisterReceiver(messageReceiver, intentFilter);

            // When enabled, the selected day is loaded on a thread-pool task, off the UI thread.
            // Any exception from that load is discarded.
            if(UserDefaultsHelper.enableLoadBackground)
            {
                Task.Factory.StartNew(() =>
                {
                    try
                    {
                        MeasurementsHelper.AddSyncDay(this, MeasurementsHelper.selectingDate, true);
                    }
                    catch (Exception)
                    {
                       
                    }
                });


            }

        }
        
        public override void OnBackPressed()
        {
            // Back does not return to a previous activity. It sets HelperMethods.isExit and
            // finishes this one.
            HelperMethods.isExit = true;
            Finish();
        }

        // Reloads the week pages and chooses which page to show. A stored position below zero, as
        // left by logout or a locale change, jumps to the last page without animation; for
        // example, with 5 weeks it selects item 4. A stored position together with a date click
        // jumps there with animation. Otherwise the pager stays where it is. The page finally
        // shown is saved back to GlobalBundle.datePickerCurrentPosition, and its fragment is
        // refreshed for the selecting date.
        public void RefreshDatePicker()
        {
			if (dashboardFragment != null) {
				dashboardFragment.dpAdapter.Refresh ();
				int count = dashboardFragment.dpAdapter.datePickerWeeks.Count ();

				if (GlobalBundle.datePickerCurrentPosition < 0) {
					dashboardFragment._viewPager.SetCurrentItem (count - 1, false);
				} else if (GlobalBundle.datePickerCurrentPosition >= 0 && GlobalBundle.isDateClicked) {
					dashboardFragment._viewPager.SetCurrentItem (GlobalBundle.datePickerCurrentPosition, true);
				}

				var currentPos = dashboardFragment._viewPager.CurrentItem;
				currentFragment = dashboardFragment.dpAdapter.getFragment (currentPos);

				GlobalBundle.datePickerCurrentPosition = currentPos;

				if (currentFragment != null) {
					currentFragment.refreshWithDate (MeasurementsHelper.selectingDate);
				} else if (currentFragment != null && GlobalBundle.shouldBeRefreshed) {
					currentFragment.RenderJustFlower (MeasurementsHelper.selectingDate);
				}
			}
        }
        
        #region -- Service Connection Manipulation --

        // Starting the service before binding keeps it running after the activity unbinds, because
        // a started service lives until it is stopped. The bind delivers the binder through
        // CommunicationServiceConnection.
        private void InitServiceConnection()
        {
            Intent intent = new Intent(this, typeof(CommunicationService));
            commSvcConn = new CommunicationServiceConnection(this);
           
            StartService(intent);
            BindService(intent, commSvcConn, Bind.AutoCreate);
        }

        #endregion
        
        #region -- Drawer --

        private void InitializeComponents()
        {
            // The offline dialog only warns. Setup continues, and the screen is still built
            // without a connection.
            if (!HelperMethods.IsNetworkConnectionOn(this, false))
            {
                RunOnUiThread(() =>
                {
                    AlertDialog.Builder builder = new AlertDialog.Builder(this);
                    builder.SetTitle("No Internet connection");
                    builder.SetIcon(Android.Resource.Drawable.IcDialogAlert);
                    builder.SetMessage("Please check your connection and try again");
                    builder.SetPositiveButton("OK", (ss, ee) =>
                    {
                    });
                    builder.Show();
                });
            }
            
            dashboardButton = (Button)FindViewById(Resource.Id.dashboardButton);
            networkingButton = (Button)FindViewById(Resource.Id.networkingButton);
            profileButton = (Button)FindViewById(Resource.Id.profileButton);
            
            dashboardLabel = (TextView)FindViewById(Resource.Id.dashboardLabel);
            networkingLabel = (TextView)FindViewById(Resource.Id.networkingLabel);
            profileLabel = (TextView)FindViewById(Resource.Id.profileLabel);

            // An existing fragment under this tag is reused. Otherwise a new one is made, and the
            // transaction below places it in the content frame.
            dashboardFragment = (DashboardFragment)FragmentManager.FindFragmentByTag("DashboardFragment");
            if (dashboardFragment == null)
            {
                dashboardFragment = DashboardFragment.NewInstance(this);
                FragmentManager.BeginTransaction().Add(dashboardFragment, "DashboardFragment");
            }
            
            profileFragment = new ProfileFragment();
            networkingFragment = new NetworkingFragment();
            
            // The dashboard replaces whatever occupies the content frame, and the profile and
            // networking fragments are added hidden on top, so switching tabs only toggles
            // visibility. CommitAllowingStateLoss lets the commit go through even if the activity
            // state has already been saved.
            FragmentManager.BeginTransaction()
            .Replace(Resource.Id.contentFrame, dashboardFragment, "DashboardFragment")
            .Add(Resource.Id.contentFrame, profileFragment)
            .Add(Resource.Id.contentFrame, networkingFragment)
            .Hide(networkingFragment)
            .Hide(profileFragment)
            .CommitAllowingStateLoss();

            // Index 1 styles the dashboard tab as selected, matching the visible fragment.
            SetCurrentViewPagerItem(1);

            menuItems = Resources.GetStringArray(Resource.Array.drawer_list_items);
            drawerPane = (RelativeLayout)FindViewById(Resource.Id.right_pane);
            profileImage = FindViewById<ImageView>(Resource.Id.imageAvatar);
            _drawer = FindViewById<CustomDrawerLayout>(Resource.Id.drawer_layout);
            versionNumberInProfile = FindViewById<TextView>(Resource.Id.textViewVersionNumber);
            subscriptionField = FindViewById<TextView>(Resource.Id.textViewSubscriptionDays);
            // While locked closed, the drawer cannot be swiped open; it opens through OpenDrawer.
            _drawer.SetDrawerLockMode(DrawerLayout.LockModeLockedClosed);
 
            _drawerList = FindViewById<ListView>(Resource.Id.right_drawer);

            userName = (TextView)FindViewById(Resource.Id.userName);
            desc = (TextView)FindViewById(Resource.Id.desc);

            dbUser = DatabaseHelper.GetCurrentUser();

            // The full name shows only when both parts are non-empty. If either part is missing,
            // the field is blank.
            if (!string.IsNullOrEmpty(dbUser.FirstName) && !string.IsNullOrEmpty(dbUser.LastName))
            {
                userName.Text = dbUser.FirstName + " " + dbUser.LastName;
            }
            else
            {
                userName.Text = string.Empty;
            }

            // The item order must match the positions handled in SelectItem, from 0 for
            // notifications through 8 for support.
            var myCustomList = new List<NavItem> {
              new NavItem("Notifications", Resource.Drawable.ic_notifications),  
              new NavItem("Dashboard", Resource.Drawable.ic_menu_home),
              new NavItem("Nutrition", Resource.Drawable.ic_nutrition),
              new NavItem("Network", Resource.Drawable.ic_menu_friendslist),
              new NavItem("Goals", Resource.Drawable.ic_menu_goal_calories),
              new NavItem("Profile", Resource.Drawable.ic_profile),
              new NavItem("Devices", Resource.Drawable.ic_menu_manage),
              new NavItem("Settings", Resource.Drawable.ic_settings),
              new NavItem("Support", Resource.Drawable.ic_menu_help),
            };

            var adapter = new DalveTia.Adapters.DrawerListAdapter(this, myCustomList);
            _drawerList.Adapter = adapter;

            _drawerList.ItemClick += (object sender, AdapterView.ItemClickEventArgs args) => SelectItem (args.Position); 

            progressBarMyProgress = (ProgressCircleSmall)FindViewById(Resource.Id.myProgress);
            progressBarMyProgress.SetMainColor(this.Resources.GetColor(Resource.Color.drawer_progress_color));
        }

        private static float DpFromPx(int px)
        {
            return px / Application.Context.Resources.DisplayMetrics.Density;
        }

        // Dashboard (1) and Network (3) switch the in-place fragments exactly as the tab buttons
        // do, including the tab flags. The other positions open separate activities or the support
        // link and leave the current tab as it is. The drawer closes after every choice, and a
        // position outside 0 to 8 only checks the item and closes the drawer.
        void SelectItem (int position)
        {
            _drawerList.SetItemChecked (position, true);

            switch (position)
            {
                case 0:
                    Intent GoToInbox = new Intent(this, typeof(InboxActivity));
                    this.StartActivity(GoToInbox);

                    break;
                case 1:
                    
                    FragmentManager.BeginTransaction().Show(dashboardFragment).Hide(profileFragment).Hide(networkingFragment).CommitAllowingStateLoss();
                    SetCurrentViewPagerItem(1);

                    isNetworkTabSelected = false;
                    isProfileTabSelected = false;

                    break;
                case 2: //Click Nutrition menu
                    Intent GoToNutrition = new Intent(this, typeof(NutritionActivity));
                    this.StartActivity(GoToNutrition);
                    break;
                case 3:
                    NetworkingFragment.isFromNetworkTab = false;

                    if (FriendsFragment.GetInstance() != null)
                        FriendsFragment.GetInstance().GetFriendsFromServer();

                    FragmentManager.BeginTransaction().Hide(dashboardFragment).Hide(profileFragment).Show(networkingFragment).CommitAllowingStateLoss();
                    SetCurrentViewPagerItem(0);

                    isNetworkTabSelected = true;
                    isProfileTabSelected = false;

                    break;
                case 4: //GOALS
                    Intent GoToGoalSettings = new Intent(this, typeof(GoalSettingsActivity));
                    this.StartActivity(GoToGoalSettings);
                    break;
                case 5: //Profile
                    Intent GoToProfile = new Intent(this, typeof(EditProfileActivity));
                    this.StartActivity(GoToProfile);
                    break;
                case 6:
                    Intent GoToDevice = new Intent(this, typeof(DeviceManagerActivity));
                    this.StartActivity(GoToDevice);
                    break;
                case 7:
                    Intent GoToSettings = new Intent(this, typeof(SettingsActivity));
                    this.StartActivity(GoToSettings);
                    break;
                case 8:
                    OnSupportLinkClick();
                    break;
            }
            _drawer.CloseDrawer (drawerPane);
        }

        private void OnSupportLinkClick()
        {
            // Without a connection, it warns and returns before building any intent.
            if (!HelperMethods.IsNetworkConnectionOn(this, false))
            {
                RunOnUiThread(() =>
                {
                    AlertDialog.Builder builder = new AlertDialog.Builder(this);
                    builder.SetTitle("No Internet connection");
                    builder.SetIcon(Android.Resource.Drawable.IcDialogAlert);
                    builder.SetMessage("Please check your connection and try again");
                    builder.SetPositiveButton("OK", (ss, ee) =>
                    {
                    });
                    builder.Show();
                });

                return;
            }

            // Opens the support link with ACTION_VIEW. A parse failure, or no app able to show the
            // link, lands in the catch, which reports the link that could not be opened.
            try
            {
                Android.Net.Uri webAddress = Android.Net.Uri.Parse(Global.ObbeTecSupportLink);

                Intent gotoWebsite = new Intent(Intent.ActionView, webAddress);
                StartActivity(gotoWebsite);
            }
            catch (System.Exception)
            {
                RunOnUiThread(() =>
                {
                    AlertDialog.Builder builder = new AlertDialog.Builder(this);
                    builder.SetTitle("Can not open url");
                    builder.SetIcon(Android.Resource.Drawable.IcDialogAlert);
                    builder.SetMessage("Can not open url " + Global.ObbeTecSupportLink);
                    builder.SetPositiveButton("OK", (ss, ee) =>
                    {
                    });
                    builder.Show();
                });
                return;
            }
        }

        

        private void InitializeEvents()
        {
            // InitializeComponents must run first, because it assigns the buttons and the profile
            // image that these handlers attach to.
            InitializeComponents();

            dashboardButton.Click += this.DashboardButtonClick;
            networkingButton.Click += this.NetworkingButtonClick;
            profileButton.Click += this.ProfileButtonClick;
            
            profileImage.Click += this.ProfileImageClick;
        }

        private void ProfileImageClick(object sender, EventArgs e)
        {
            Intent GoToProfile = new Intent (this, typeof(EditProfileActivity));
            this.StartActivity (GoToProfile);
        }

        // Matches drawer position 3. It clears NetworkingFragment.isFromNetworkTab, asks an
        // existing FriendsFragment to reload friends, shows the networking fragment and marks the
        // networking tab for OnPause.
        private void NetworkingButtonClick(object sender, EventArgs e)
        {
            NetworkingFragment.isFromNetworkTab = false;

            if (FriendsFragment.GetInstance() != null)
            {
                FriendsFragment.GetInstance().GetFriendsFromServer();
            }
            FragmentManager.BeginTransaction().Hide(dashboardFragment).Hide(profileFragment).Show(networkingFragment).CommitAllowingStateLoss();
            SetCurrentViewPagerItem(0);

            isNetworkTabSelected = true;
            isProfileTabSelected = false;
        }

        private void DashboardButtonClick(object sender, EventArgs e)
        {
            FragmentManager.BeginTransaction().Show(dashboardFragment).Hide(profileFragment).Hide(networkingFragment).CommitAllowingStateLoss();
            SetCurrentViewPagerItem(1);

            isNetworkTabSelected = false;
            isProfileTabSelected = false;
        }

        // Only this tab button reaches the profile fragment; the drawer's Profile entry opens
        // EditProfileActivity instead.
        private void ProfileButtonClick(object sender, EventArgs e)
        {
            FragmentManager.BeginTransaction().Hide(dashboardFragment).Show(profileFragment).Hide(networkingFragment).CommitAllowingStateLoss();
            SetCurrentViewPagerItem(2);

            isNetworkTabSelected = false;
            isProfileTabSelected = true;
        }

        // Only restyles the tab bar. Index 0 highlights networking, 1 the dashboard and 2 the
        // profile, by setting each button's background and label color. The callers handle
        // fragment visibility, and any other index changes nothing.
        public void SetCurrentViewPagerItem(int position)
        {
            switch (position)
            {
                case 0:
                    networkingButton.SetBackgroundResource(Resource.Drawable.tab_index_1_selected);
                    dashboardButton.SetBackgroundResource(Resource.Drawable.tab_index_2_unselected);
                    profileButton.SetBackgroundResource(Resource.Drawable.tab_index_3_unselected);
                    networkingLabel.SetTextColor(this.Resources.GetColor(Resource.Color.dashboard_button_selected_color));
                    dashboardLabel.SetTextColor(this.Resources.GetColor(Resource.Color.dashboard_button_nonselected_color));
                    profileLabel.SetTextColor(this.Resources.GetColor(Resource.Color.dashboard_button_nonselected_color));
                    break;
                case 1:
                    dashboardButton.SetBackgroundResource(Resource.Drawable.tab_index_2_selected);
                    profileButton.SetBackgroundResource(Resource.Drawable.tab_index_3_unselected);
                    networkingButton.SetBackgroundResource(Resource.Drawable.tab_index_1_unselected);
                    networkingLabel.SetTextColor(this.Resources.GetColor(Resource.Color.dashboard_button_nonselected_color));
                    dashboardLabel.SetTextColor(this.Resources.GetColor(Resource.Color.dashboard_button_selected_color));
                    profileLabel.SetTextColor(this.Resources.GetColor(Resource.Color.dashboard_button_nonselected_color));
                    break;
                case 2:
                    profileButton.SetBackgroundResource(Resource.Drawable.tab_index_3_selected);
                    dashboardButton.SetBackgroundResource(Resource.Drawable.tab_index_2_unselected);
                    networkingButton.SetBackgroundResource(Resource.Drawable.tab_index_1_unselected);
                    networkingLabel.SetTextColor(this.Resources.GetColor(Resource.Color.dashboard_button_nonselected_color));
                    dashboardLabel.SetTextColor(this.Resources.GetColor(Resource.Color.dashboard_button_nonselected_color));
                    profileLabel.SetTextColor(this.Resources.GetColor(Resource.Color.dashboard_button_selected_color));
                    break;
            }

        }

        // Refreshes the drawer's contents each time it is opened; they are not kept current while
        // the drawer is closed.
        public void OpenDrawer()
        {
            _drawer.OpenDrawer(drawerPane);
	
            // Today's goal values feed the daily progress, and its average score against the goal
            // settings gives a percentage. FlowerProgress turns that percentage into the arc value
            // that the small progress circle draws and animates.
            var goalValues = DatabaseHelper.GetGoalValuesForDate(DateTime.Now);
            var dailyProgress = DatabaseHelper.GetDailyProgress(DateTime.Now, goalValues, null);
            var goalSettings = DatabaseHelper.GetGoalSettings();
            myResultPercent = DatabaseHelper.GetAverageScoreFromDailyProgress(dailyProgress, goalSettings);
            myResultAngle = FlowerProgress.GetArcPercentage(myResultPercent);
            
            progressBarMyProgress.SetProgress(myResultAngle);
			progressBarMyProgress.SetCircleAnimation (myResultAngle, true);

			
			// The avatar is reloaded only when a local user is cached.
			if (GlobalBundle.localUser != null)
			{
				HelperMethods.DisplayImage(GlobalBundle.localUser.UserPic, profileImage, false);
			}

			// An empty stored sync date, or one that Convert.ToDateTime cannot parse, leaves the
			// text as N/A. Otherwise the date is shown as month/day followed by 12-hour time with
			// AM/PM.
			string lastSyncDate = string.Empty;
			if (UserDefaultsHelper.GetServiceSyncDate () != null && UserDefaultsHelper.GetServiceSyncDate () != string.Empty) {
				try{
					lastSyncDate = Convert.ToDateTime (UserDefaultsHelper.GetServiceSyncDate ()).ToString("MM/dd hh:mm tt");
				}catch(Exception){
				}
			}
			
			desc.Text =  lastSyncDate == string.Empty ? 
				"Last synced: N/A" : "Last synced: " + lastSyncDate;

			Android.Util.Log.Debug ("test","expired: " + Convert.ToDateTime (GlobalBundle.localUser.SubscriptionExpiration).Millisecond.ToString () + "  -now: " + DateTime.Now.Millisecond.ToString ());
		
			// The remaining membership is the difference between the expiration and now in
			// milliseconds, converted to whole days by TimeUnit, which truncates. For example, 2.5
			// days left is 216,000,000 ms and shows 2 days. An expired membership shows zero or a
			// negative count.
			subscriptionField.Text = "Membership: " + (TimeUnit.Days.Convert((long) (Convert.ToDateTime (GlobalBundle.localUser.SubscriptionExpiration) - DateTime.Now).TotalMilliseconds, TimeUnit.Milliseconds)).ToString() + " days";

			versionNumberInProfile.Text = UserDefaultsHelper.GetVersionNumber ();
        }

        #endregion

        // Clears the dashboard's syncing flag after a scan time-out.
        public void ScaningTimedOut()
        {
            dashboardFragment.isSyncing = false;
        }

        // The HUD dismissal and the toast are posted to the UI thread, but the syncing flag is
        // cleared on the calling thread straight away.
        private void SyncDataFailed(string reasonMessage)
        {
            RunOnUiThread(() =>
            {
                AndroidHUD.AndHUD.Shared.Dismiss ();
                Toast.MakeText(this, reasonMessage, ToastLength.Long).Show();
            });

            dashboardFragment.isSyncing = false;
        }

        private DateTime GetLastSyncDate ()
        {
            string syncDate = UserDefaultsHelper.GetServiceSyncDate();
            DateTime lastSyncDate = new DateTime (DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 0, 0, 0);

			if (!string.IsNullOrEmpty(syncDate))
            {
                DateTime lastSync = Converter.parseDateTimeForSync(syncDate);
                lastSyncDate = new DateTime(lastSync.Year, lastSync.Month, lastSync.Day, lastSync.Hour, lastSync.Minute, 0);
            }

            return lastSyncDate;
        }

        // isShowLoadingIndicator separates a user-started sync from the silent retry in OnCreate.
        // When it is false, the early failure paths return without any message, no login is
        // attempted, uploads never take the chunked path and the progress dialog is not shown.
        public void SaveSyncDate(string date, bool isShowLoadingIndicator)
        {
            #region Check Network Connection

            if (!HelperMethods.IsNetworkConnectionOn(this, false))
            {
                if (isShowLoadingIndicator)
                {
					AndroidHUD.AndHUD.Shared.Dismiss();
                    RunOnUiThread(() =>
                    {
                        Toast.MakeText(this, "No Internet connection.", ToastLength.Long).Show();
                    });
                }

                return;
            }
            else if (GlobalBundle.session == null || GlobalBundle.localUser == null)
            {
                if (isShowLoadingIndicator)
                {
					AndroidHUD.AndHUD.Shared.Dismiss();
                    RunOnUiThread(() =>
                    {
                        Toast.MakeText(this, "Invalid token.", ToastLength.Long).Show();
                    });
                }

                return;
            }

            #endregion

            try
            {
                #region Save Goals

                // Dirty goals are pushed before measurements. All eleven goal types are read and
                // uploaded with the nutrition-goals flag, and once SaveGoalsOnCloud returns, the
                // dirty flag is cleared and saved.
                var dirtyFlags = DatabaseHelper.GetDirtyFlags();
                if (dirtyFlags.IsGoalDirty)
                {
                    //Save Goals
                    DbGoalSettings goalSettings = DatabaseHelper.GetGoalSettings();
                    DbGoal goalSteps = DatabaseHelper.GetGoals(DBEnums.GoalType.Steps);
                    DbGoal goalHydration = DatabaseHelper.GetGoals(DBEnums.GoalType.Hydration);
                    DbGoal goalCalorieBurn = DatabaseHelper.GetGoals(DBEnums.GoalType.CalorieBurn);
                    DbGoal goalActivity = DatabaseHelper.GetGoals(DBEnums.GoalType.Activity);
                    DbGoal goalSleep = DatabaseHelper.GetGoals(DBEnums.GoalType.Sleep);
                    DbGoal goalWeight = DatabaseHelper.GetGoals(DBEnums.GoalType.Weight);
                    DbGoal goalNutritionGrain = DatabaseHelper.GetGoals(DBEnums.GoalType.NutritionGrain);
                    DbGoal goalNutritionFruit = DatabaseHelper.GetGoals(DBEnums.GoalType.NutritionFruit);
                    DbGoal goalNutritionDairy = DatabaseHelper.GetGoals(DBEnums.GoalType.NutritionDairy);
                    DbGoal goalNutritionVegetable = DatabaseHelper.GetGoals(DBEnums.GoalType.NutritionVegetable);
                    DbGoal goalNutritionProtein = DatabaseHelper.GetGoals(DBEnums.GoalType.NutritionProtein);

                    MeasurementsHelper.SaveGoalsOnCloud(goalSettings, goalSteps, goalHydration, goalCalorieBurn, goalActivity, goalSleep,
                                                        goalWeight, goalNutritionGrain, goalNutritionFruit, goalNutritionDairy,
                                                        goalNutritionVegetable, goalNutritionProtein, GlobalBundle.IsNutritionGoalsSet ,this);
                    
                    dirtyFlags.IsGoalDirty = false;

                    DatabaseHelper.InsertOrUpdateDirtyFlags(dirtyFlags);
                }
                #endregion

                #region Sync Data

                // The date is stored before the upload and cleared only after a confirmed success,
                // or when there is nothing to send. An interrupted or failed upload therefore
                // leaves it in place for the retry in OnCreate.
                UserDefaultsHelper.SetAutoServiceSyncDate(date);

                var contractMeasurements = MeasurementsHelper.GetAllMeasurementToSync();

                // A missing session triggers a fresh login from the stored credentials, but only
                // for a user-started sync. The silent retry returns here without uploading
                // anything.
                if (GlobalBundle.session == null)
                {
					if (!isShowLoadingIndicator)
						return;

                    #region DO LOGIN 

                    DBUser user = DatabaseHelper.GetCurrentUser();
                    GalriVel.Login login = new GalriVel.Login
                    {
                        Email = user.Email,
                        OtherTruth = user.Password,
                        CallerApp = 1.ToString(),
                        AppAccessDeviceType = (byte)2,
                    };

                    // The device token is sent only when one is stored.
                    if (UserDefaultsHelper.GetDeviceToken() != string.Empty)
                        login.AppAccessDeviceToken = UserDefaultsHelper.GetDeviceToken();

                    LoginReturn loginRetVal = null;
                    
                    try
                    {
                        const string TAG = "PivotalTest";
                        Android.Util.Log.Warn(TAG, "MainScreenActivity:1092 this is a warning message");
                        loginRetVal = ServiceHandler.Instance.Login(login);
                    }
                    catch (System.Exception ex)
                    {
                        RunOnUiThread(() =>
                        {
							AlertDialog.Builder builder = new AlertDialog.Builder(this);
                            builder.SetTitle("Login failed");
                            builder.SetIcon(Android.Resource.Drawable.IcDialogAlert);
                            builder.SetMessage(ex.Message);
                            builder.SetPositiveButton("OK", (ss, ee) =>
                            {
                            });
							AndroidHUD.AndHUD.Shared.Dismiss();
                            builder.Show();
                        });
                    }

                    Session mySess = loginRetVal.Session;

                    // With a new session, the local device table is rebuilt from the returned
                    // user. All devices are deleted first, then each returned device is converted
                    // and inserted, so a user with no devices ends up with an empty table.
                    if (mySess != null)
                    {
                        GlobalBundle.session = mySess;
                        if (loginRetVal.User != null)
                        {
                            var devices = loginRetVal.User.Devices;

                            DatabaseHelper.DeleteAllDevices();

                            if (devices != null && devices.Count > 0)
                            {
                                foreach (var device in devices.Select(device => Converter.ToDBContract(device)))
                                {
                                    DatabaseHelper.InsertOrUpdateDevice(device);
                                }
                            }
                            
                        }

                    }

                    #endregion
                }

                if (contractMeasurements != null && contractMeasurements.Count > 0)
                {
                    InitializeProgressBar("Uploading measurements...");

                    // Large batches, with at least MEASUREMENTS_LENGHT items, go out in chunks
                    // with a progress bar, but only for a user-started sync. Smaller batches, and
                    // every silent retry, use a single RegisterMultipleMeasurements call. Both run
                    // on thread-pool tasks, so this method carries on to its end before the upload
                    // finishes.
                    if (contractMeasurements.Count >= UserDefaultsHelper.MEASUREMENTS_LENGHT && isShowLoadingIndicator)
                    {
                        ShowProgressBar();
                        Task.Factory.StartNew(() => 
				        {
                            SendMeasurementsInChunks (date, contractMeasurements);
                            CloseProgressBar();
                        });
                    }
                    else
                    {
						if(isShowLoadingIndicator){
							ShowProgressBar();
						}
                        Task.Factory.StartNew(() => 
				        {
                            try
				            {
					            // A false return with no exception closes the progress dialog and
					            // leaves the auto-sync date as it is.
					            if (ServiceHandler.Instance.RegisterMultipleMeasurements(GlobalBundle.session.SessionId, contractMeasurements))
					            {
                                    // Progress jumps straight to 100, because a single call has no
                                    // intermediate steps.
                                    SetValueProgressBar(100);

                                    if(isShowLoadingIndicator){
                                        CloseProgressBar();
                                    }

                                    RunOnUiThread(() =>
                                    {
                                        AndroidHUD.AndHUD.Shared.Dismiss ();
                                        if (isShowLoadingIndicator)
                                            Toast.MakeText(this, "Measurements saved successfully.", ToastLength.Long).Show();

                                        UserDefaultsHelper.SetAutoServiceSyncDate(string.Empty);
                                    });
					            }
					            else if (isShowLoadingIndicator)
					            {
					                CloseProgressBar();
					            }
					        }
					        catch (System.Exception exception)
					        {
					            Console.WriteLine("Measurements were not saved, reason " + exception.Message);
						
                                // The silent retry logs the failure and ends without telling the
                                // user.
                                if (isShowLoadingIndicator)
					            {
                                    CloseProgressBar();

                                    RunOnUiThread(() =>
                                    {
                                        AndroidHUD.AndHUD.Shared.Dismiss ();
                                        Toast.MakeText(this, exception.Message, ToastLength.Long).Show();
                                    });

					                return;
					            }
					        }
                        });
                    }
                }
                else
                {
                    // When nothing is pending, a toast still appears, even for the silent retry,
                    // and the stored date is cleared so OnCreate stops retrying.
                    RunOnUiThread(() =>
                    {
                        AndroidHUD.AndHUD.Shared.Dismiss ();
                        Toast.MakeText(this, "No new data to sync.", ToastLength.Long).Show();

                        UserDefaultsHelper.SetAutoServiceSyncDate(string.Empty);
                    });
                }

                // For a user-started sync, the pager jumps to the last week and refreshes it for
                // today. This runs while the upload task may still be in progress.
                if (isShowLoadingIndicator)
                {
                    AndroidHUD.AndHUD.Shared.Dismiss ();

                    RunOnUiThread(() => {
                        dashboardFragment._viewPager.SetCurrentItem(dashboardFragment.dpAdapter.numberOfWeeks - 1, true);
                        var currentPos = dashboardFragment._viewPager.CurrentItem;
                        currentFragment = dashboardFragment.dpAdapter.getFragment(currentPos);

                        if (currentFragment != null)
                        {
                            currentFragment.refreshWithDate(DateTime.Now);
                        }
                    });
                }
                #endregion
            }
            catch (Exception exception)
            {
                // Errors from the goal upload, the login or the measurement lookup land here, and
                // only a user-started sync reports them.
                Console.WriteLine("Measurements were not saved, reason " + exception.Message);
                if (isShowLoadingIndicator)
                {
                    CloseProgressBar();

                    RunOnUiThread(() =>
                    {
                        AndroidHUD.AndHUD.Shared.Dismiss ();
                        Toast.MakeText(this, exception.Message, ToastLength.Long).Show();
                    });
                }
            }
        }

        // Clears the session, the cached users, the date-picker position, the stored credentials
        // and the Bluetooth restart count. It then brings MainActivity to the front and finishes
        // this screen, so Back does not return to it.
        public void forceLogout(){
            GlobalBundle.session = null;
            GlobalBundle.deviceType = DBEnums.DeviceType.None;
            GlobalBundle.newUser = null;
            GlobalBundle.localUser = null;
            GlobalBundle.datePickerCurrentPosition = -1;
            UserDefaultsHelper.SetUserEmail("");
            UserDefaultsHelper.SetUserPassword("");
            UserDefaultsHelper.SetRestartBluetoothCountRegisterUser(0);

            Intent GoTo = new Intent(this, typeof(MainActivity));
            GoTo.SetFlags(ActivityFlags.ReorderToFront);
            this.StartActivity(GoTo);

            Finish();
        }


        public void SendMeasurementsInChunks(string date, List<Measurement> contractMeasurements)
        {
            // The chunk count is a ceiling division. With a chunk size of 100, for example, 250
            // measurements give three chunks of 100, 100 and 50, and integer division makes the
            // progress step through 33, 66 and 100.
            var numberMeasurements = contractMeasurements.Count % UserDefaultsHelper.NUMBER_ITEMS_IN_CHUNK == 0 ? contractMeasurements.Count / UserDefaultsHelper.NUMBER_ITEMS_IN_CHUNK : contractMeasurements.Count / UserDefaultsHelper.NUMBER_ITEMS_IN_CHUNK + 1;

            bool saveSuccessfulToObbeTec = true;
            // Chunks are sent in order, and the loop stops at the first chunk that is refused or
            // throws. Chunks that were already accepted are not rolled back.
            for (int i = 1; i <= numberMeasurements; i++)
            {
                List<Measurement> measurementList = null;
                
                measurementList = contractMeasurements.Skip((i - 1) * UserDefaultsHelper.NUMBER_ITEMS_IN_CHUNK).Take(UserDefaultsHelper.NUMBER_ITEMS_IN_CHUNK).ToList();

                try
                {
                    if (ServiceHandler.Instance.RegisterMultipleMeasurements(GlobalBundle.session.SessionId, measurementList))
                    {
                        SetValueProgressBar(i * 100 / numberMeasurements);
                    }
                    else
                    {
                        saveSuccessfulToObbeTec = false;
                        break;
                    }
                }
                catch (System.Exception)
                {
                    saveSuccessfulToObbeTec = false;
                    break;
                }
            }

            // Only a complete run clears the stored auto-sync date and moves the pager to the
            // current week. A partial run keeps the date and shows a dialog asking for another
            // sync. This method runs on a background task, so screen work is posted with
            // RunOnUiThread.
            if (saveSuccessfulToObbeTec)
            {
                RunOnUiThread(() =>
                {
                    AndroidHUD.AndHUD.Shared.Dismiss ();
                    Toast.MakeText(this, "Measurements saved successfully.", ToastLength.Long).Show();

                    UserDefaultsHelper.SetAutoServiceSyncDate(string.Empty);
                    dashboardFragment._viewPager.SetCurrentItem(dashboardFragment.dpAdapter.numberOfWeeks - 1, true);
                    var currentPos = dashboardFragment._viewPager.CurrentItem;
                    currentFragment = dashboardFragment.dpAdapter.getFragment(currentPos);

                    if (currentFragment != null)
                    {
                        currentFragment.refreshWithDate(DateTime.Now);
                    }
                });
            }
            else
            {
                AndroidHUD.AndHUD.Shared.Dismiss ();
                RunOnUiThread(() =>
                {
                    AlertDialog.Builder builder = new AlertDialog.Builder(this);
                    builder.SetTitle("Save measurement");
                    builder.SetIcon(Android.Resource.Drawable.IcDialogAlert);
                    builder.SetMessage("Save measurement one or some parts failed!. Please try to synchronize again.");
                    builder.SetPositiveButton("OK", (ss, ee) =>
                    {
                    });
                    builder.Show();
                });
            }
        }

        // Builds a horizontal, non-cancelable dialog with a 0 to 100 range and no number label,
        // but only when none exists yet. The creation is posted to the UI thread, so
        // progressDialog is set once that post runs.
        public void InitializeProgressBar (string message)
        {
            if (progressDialog == null)
            {
                RunOnUiThread(() => 
                {
                    progressDialog = new ProgressDialog(this);
                    progressDialog.SetProgressStyle(ProgressDialogStyle.Horizontal);
                    progressDialog.SetCanceledOnTouchOutside(false);
                    progressDialog.SetMessage(message);
                    progressDialog.SetProgressNumberFormat("");
                    progressDialog.SetCancelable(false);
                    progressDialog.Max = 100;
                    progressDialog.Progress = 0;
                });
            }
        }

        // Posts the value to the UI thread and ignores it while no dialog exists. Values are
        // percentages, matching Max = 100.
        public void SetValueProgressBar (int value)
        {
            RunOnUiThread(() =>
            {
                if (progressDialog != null)
                {
                    progressDialog.Progress = value;
                }
            });
        }

        public void ShowProgressBar()
        {
            // Shows the dialog only if it exists and is not already showing, so repeated calls do
            // not stack dialogs.
            if (progressDialog != null && !progressDialog.IsShowing)
            {
                RunOnUiThread(() =>
                {
                    progressDialog.Show();
                });
            }
        }

        public void CloseProgressBar()
        {
            // Waits 250 ms on the calling thread before posting the dismissal, and resets the
            // progress to 0 so the next show starts empty. Nothing happens if the dialog is
            // missing or already hidden.
            if (progressDialog != null && progressDialog.IsShowing)
            {
                Thread.Sleep(250);
                RunOnUiThread(() =>
                {
                    progressDialog.Progress = 0;
                    progressDialog.Dismiss();
                });
            }
        }

        // Hands the bound service's binder to the activity. A binder of any other type is ignored
        // and leaves IsBound false; otherwise commBinder is stored and IsBound is set. A
        // disconnect clears IsBound but keeps the last commBinder reference.
        public class CommunicationServiceConnection : Java.Lang.Object, IServiceConnection
        {
            readonly MainScreenActivity activity;

            public CommunicationServiceConnection(MainScreenActivity activity)
            {
                this.activity = activity;
            }

            public void OnServiceConnected(ComponentName name, IBinder binder)
            {
                CommunicationServiceBinder commBinder = binder as CommunicationServiceBinder;

                if (commBinder == null)
                {
                    return;
                }

                activity.commBinder = commBinder;
                activity.IsBound = true;
            }

            public void OnServiceDisconnected(ComponentName name)
            {
                activity.IsBound = false;
            }
        }

        // Drives the syncing indicator from the service's UI notifications. The started and ended
        // intents act fully only when the load-data extra is an empty string. A missing extra
        // gives null, which is not equal to string.Empty, so such a start changes nothing and such
        // an end only hides the indicator, as the finish notification does. A sync end with an
        // empty extra also re-renders the dashboard for the selecting date while the view is
        // visible.
        public class MessageReceiver : BroadcastReceiver
        {
            readonly MainScreenActivity activity;
            
            public MessageReceiver(MainScreenActivity activity)
            {
                this.activity = activity;
            }
            
            public override void OnReceive(Context context, Intent intent)
            {
                string loadDataNotification = intent.GetStringExtra(UserDefaultsHelper.MessageLoadDataNotification);
				// The indicator is looked up on every broadcast and may be absent from the current
				// layout, which is why each use is null-checked.
				ProgressBar indicatorSyncing = (ProgressBar)activity.FindViewById(Resource.Id.indicatorSyncing);

                if (intent.Action == UserDefaultsHelper.UIServiceSyncStartedNotification && loadDataNotification == string.Empty)
                {
					if (indicatorSyncing != null)
					{
						HelperMethods.ShowIndicatorSyncing(indicatorSyncing);
					}
                }
                else if (intent.Action == UserDefaultsHelper.UIServiceSyncEndedNotification && loadDataNotification == string.Empty)
                {
					if (indicatorSyncing != null)
					{
						HelperMethods.HideIndicatorSyncing(indicatorSyncing);
					}

                    if (activity.dashboardFragment != null && activity.dashboardFragment.dpAdapter.fragment != null)
                    {
			if (activity.isViewVisible)
					activity.dashboardFragment.dpAdapter.fragment.RenderDashboardFragments(MeasurementsHelper.selectingDate);
                    }
                }
                else if (intent.Action == UserDefaultsHelper.UIServiceSyncEndedNotification ||
                         intent.Action == UserDefaultsHelper.UIFinishSyncingNotification)
                {
					if (indicatorSyncing != null)
					{
						HelperMethods.HideIndicatorSyncing(indicatorSyncing);
					}
                }
            }
        }


        #region -- CommServiceReceiver Manipulation --

        // Turns communication-service results into toasts and the scan time-out dialog. Actions
        // with an empty branch, and registered actions with no branch, such as the friend results
        // and a failed goal save, are received and ignored. Because the receiver stays registered
        // from OnCreate to OnDestroy, it can show these messages while the activity is paused.
        public class CommSvcReceiver : BroadcastReceiver
        {
            readonly MainScreenActivity activity;

            public CommSvcReceiver(MainScreenActivity activity)
            {
                this.activity = activity;
            }

            public override void OnReceive(Context context, Intent intent)
            {
                string action = intent.Action;
                if (action.Equals("ACTION_LOGIN_SUCCESS"))
                {

                }
                else if (action.Equals("ACTION_LOGIN_FAIL"))
                {
                }
                else if (action.Equals("ACTION_SAVEMEASUREMENTS_SUCCESS"))
                {
                    Toast.MakeText(activity, "Measurements successfully saved", ToastLength.Long).Show();
                }
                else if (action.Equals("ACTION_SAVEMEASUREMENTS_FAIL"))
                {
                    // The failure text comes from the intent's Exception extra.
                    string exceptionMessage = intent.GetStringExtra("Exception");
                    Toast.MakeText(activity, exceptionMessage, ToastLength.Long).Show();
                }
                else if (action.Equals("ACTION_SYNCMEASUREMENTS_SUCCESS"))
                {
                }
                else if (action.Equals("ACTION_SYNCMEASUREMENTS_SUCCESS"))
                {
                }
                else if (action.Equals("ACTION_SAVEGOALS_SUCCESS"))
                {
                    Toast.MakeText(activity, "Goals successfully saved", ToastLength.Long).Show();
                }
                else if (action.Equals("ACTION_CONNECTEDTODEVICE_SUCCESS"))
                {
                }
                else if (action.Equals("ACTION_BLUETOOTHSCAN_TIMEOUT"))
                {
                    AlertDialog.Builder builder = new AlertDialog.Builder(activity);
                    builder.SetTitle("Band not found");
                    builder.SetIcon(Android.Resource.Drawable.IcDialogAlert);
                    builder.SetMessage("No band found. Please try again.");
                    builder.SetPositiveButton("OK", (ss, ee) =>
                    {
                    });

					// Any HUD still showing for the scan is dismissed before the dialog appears.
					AndroidHUD.AndHUD.Shared.Dismiss ();
                    builder.Show();
                }
            }
        }

        // Registers commBroadcastReceiver for the service's result actions. OnDestroy holds the
        // matching unregister.
        private void InitBroadcastReceiver()
        {
            var filter = new IntentFilter();

            filter.AddAction("ACTION_LOGIN_SUCCESS");
            filter.AddAction("ACTION_LOGIN_FAIL");
            filter.AddAction("ACTION_GETFRIENDS_SUCCESS");
            filter.AddAction("ACTION_GETFRIENDS_FAIL");
            filter.AddAction("ACTION_SAVEMEASUREMENTS_SUCCESS");
            filter.AddAction("ACTION_SAVEMEASUREMENTS_FAIL");
            filter.AddAction("ACTION_SYNCMEASUREMENTS_SUCCESS");
            filter.AddAction("ACTION_SYNCMEASUREMENTS_SUCCESS");
            filter.AddAction("ACTION_SAVEGOALS_SUCCESS");
            filter.AddAction("ACTION_SAVEGOALS_FAIL");
            filter.AddAction("ACTION_CONNECTEDTODEVICE_SUCCESS");
            filter.AddAction("ACTION_BLUETOOTHSCAN_TIMEOUT");
            
            RegisterReceiver (commBroadcastReceiver, filter);
        }

        // Listens only for adapter state changes, the one action BluetoothStatusChange acts on.
        // OnDestroy unregisters it.
        private void InitBluetoothBroadcastReceiver()
        {
            var filter = new IntentFilter();

            filter.AddAction(BluetoothAdapter.ActionStateChanged);
            RegisterReceiver(bluetoothStatusChangeReceiver, filter);
        }

        #endregion

        #region "Step Counter Service Helpers"

        // Running the step service as a started service keeps it alive independently of the bind
        // in OnStart. Any failure to start it is swallowed.
        private void StartStepService()
        {
            try
            {
                Intent i = new Intent(this, typeof(StepService));
                ComponentName cn = StartService(i);
            }
            catch (Exception)
            {
            }
        }

        private void HandlePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != "StepsToday") return;
        }

        #endregion
    }
}
