/*
 * Runs a settings screen that keeps the unit choice and four notification toggles in local
 * preferences, loads them from the server on open and saves them back from the menu. Saving also
 * pushes profile data to the first registered scale and re-arms or cancels the daily alarm owned
 * by MainScreenActivity. The screen also starts Bluetooth work through the shared band manager:
 * resetting the band's time, resetting the scale, and a search-and-confirm loop for picking a
 * replacement band. Scan failures are counted, and past a limit the adapter is switched off. A
 * nested receiver then switches it back on and reopens the Bluetooth buttons.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using Android.App;
using Android.Bluetooth;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;
using Pivotal;
using Pivotal.Core;
using Pivotal.Data;
using GalriVel;
using AndroidHUD;
using Color = Android.Graphics.Color;

namespace DalveTia
{
	[Activity (Label = "SettingsActivity", ScreenOrientation = ScreenOrientation.Portrait)]
	public class SettingsActivity : Activities.BaseActivity
	{
		/// <summary>
		/// Request code passed with the system "enable Bluetooth" intent by each of the three
		/// Bluetooth buttons.
		/// </summary>
		const int REQUEST_ENABLE_BT = 2;
		RadioButton imperialRadioButton;
		RadioButton metricRadioButton;
		RadioGroup radioGroup;
		ISharedPreferences prefs;
		ISharedPreferencesEditor editor;
		Button resetTimeButton;
		Button deleteAccountButton;
		Button replaceBandButton;
		Switch isDailyNotificationSwitch;
		Switch isDailyWeightNotificationSwitch;
		Switch isSyncSaveNotificationSwitch;
		Switch isCoachingNotificationSwitch;
		Intent alarmIntent;
		PendingIntent pendingIntent;
		AlarmManager alarmManager;
		/// <summary>
		/// True only for a reset started from the band-time dialog, false for a replacement-band
		/// flow; WriteDoneAction reads it to decide whether to show the success toast.
		/// </summary>
		bool isResetTimeOnBand;
		/// <summary>
		/// Id of the candidate band currently offered in the verification dialog; FoundDevice
		/// ignores repeat reports of this id, and it is cleared on pause, on Cancel and after
		/// opening ReplaceBandActivity.
		/// </summary>
		String deviceCodeString = null;
		/// <summary>
		/// Code of the user's own device for the current flow: the band for time reset and
		/// replacement search, or the scale for scale reset.
		/// </summary>
		String ownDeviceCode = String.Empty;
		String bluetoothAddressString = null;
		Handler mHandlerRestartBluetooth = new Handler ();
		/// <summary>
		/// Consecutive scan failures counted by FoundDevice and ScanBandTimedOut; reaching
		/// BLUETOOTH_RESTART_MAX_TRY_COUNT triggers DisableBluetooth and resets it to zero.
		/// </summary>
		int restartBluetoothCount = 0;
		bool isConnectBand;
		/// <summary>
		/// True while a replacement-band search is running, so OnPause knows to stop it; cleared on
		/// Yes, Cancel or a failed search.
		/// </summary>
		bool findingBand2Replace;
		Bluetooth.PivotalTrackerIdentifierWriteCallback identCallback;
		bool isShowToastResetTimeSuccess;
		BluetoothStatusChange bluetoothStatusChangeReceiver;
		/// <summary>
		/// Gate for the three Bluetooth buttons: DisableBluetooth clears it and the receiver sets
		/// it again once the adapter reports On, so clicks are ignored while the adapter is
		/// power-cycled.
		/// </summary>
		bool canUseBluetooth = true;
		/// <summary>
		/// Marks an adapter shutdown made by DisableBluetooth, so the receiver switches the adapter
		/// back on only after that shutdown and not after one made by the user.
		/// </summary>
		public bool isAutoTurnOffBluetooth = false;

		/// <summary>
		/// When the adapter is on, turns it off and sets both flags so the receiver can restart it;
		/// exceptions from the adapter calls are swallowed.
		/// </summary>
		public void DisableBluetooth () {
			if (BluetoothAdapter.DefaultAdapter.IsEnabled) {
				try {
					BluetoothAdapter.DefaultAdapter.Disable ();
					canUseBluetooth = false;
					isAutoTurnOffBluetooth = true;
				} catch (Exception ex) {
				}
			} else {
				try {
					BluetoothAdapter.DefaultAdapter.Enable ();
				} catch (Exception ex) {
				}
			}
		}

		/// <summary>
		/// Turns the adapter on if it is off; called by the receiver after an Off state that
		/// DisableBluetooth caused.
		/// </summary>
		public void EnableBluetooth () {
			try {
				if (!BluetoothAdapter.DefaultAdapter.IsEnabled) {
					BluetoothAdapter.DefaultAdapter.Enable ();
				}
			} catch (Exception ex) {
			}
		}

		/// <summary>
		/// Used only to delay resuming the band search by 1000 ms after the user answers NO.
		/// </summary>
		Handler mHandler = new Handler ();

		/// <summary>
		/// The switch handlers are attached before any code sets the switches, so a later fill from
		/// preferences also writes those same values back through the handlers.
		/// </summary>
		protected override void OnCreate (Bundle bundle) {
			base.OnCreate (bundle);
			AndHUD.Shared.Dismiss ();
			SetContentView (Resource.Layout.SettingLayout);
			ActionBar.SetCustomView (Resource.Layout.SimpleActionBar);
			ActionBar.SetDisplayOptions (ActionBarDisplayOptions.ShowCustom, ActionBarDisplayOptions.ShowCustom);
			ActionBar.SetDisplayHomeAsUpEnabled (true);
			FindViewById<TextView> (Resource.Id.PageTitle).Text = "Settings";
			isDailyNotificationSwitch = FindViewById<Switch> (Resource.Id.notificationSwitch);
			isDailyWeightNotificationSwitch = FindViewById<Switch> (Resource.Id.notificationWeightSwitch);
			isSyncSaveNotificationSwitch = FindViewById<Switch> (Resource.Id.notificationSyncSaveSwitch);
			isCoachingNotificationSwitch = FindViewById<Switch> (Resource.Id.notificationCoachingSwitch);
			isDailyNotificationSwitch.CheckedChange += OnDailySwitchCheckedChange;
			isDailyWeightNotificationSwitch.CheckedChange += OnDailyWeightSwitchCheckedChange;
			isSyncSaveNotificationSwitch.CheckedChange += OnSyncSaveSwitchCheckedChange;
			isCoachingNotificationSwitch.CheckedChange += OnCoachingSwitchCheckedChange;
			SetUpVariables ();
			// The receiver gets its activity reference before registration, so OnReceive can reach
			// the flags as soon as a state change arrives.
			bluetoothStatusChangeReceiver = new BluetoothStatusChange ();
			bluetoothStatusChangeReceiver._activity = this;
			InitBluetoothBroadcastReceiver ();
			// Offline, nothing is loaded and UpdateLayoutOnCurrentData is not called from here, so
			// the switches keep their layout state; the unit radio is still set from preferences
			// in SetUpVariables.
			if (HelperMethods.IsNetworkConnectionOn (this, false)) {
				AndHUD.Shared.Show (this, "Loading notification settings...", -1, MaskType.Clear);
				ThreadPool.QueueUserWorkItem (o => GetNotificationsFromServer ());
			}
			GoogleAnalyticsHelper.SendAppView (this);
		}

		private void InitBluetoothBroadcastReceiver () {
			IntentFilter filter = new IntentFilter (BluetoothAdapter.ActionStateChanged);
			this.RegisterReceiver (bluetoothStatusChangeReceiver, filter);
		}

		/// <summary>
		/// Runs on a thread-pool thread. A failed or null server reply leaves the stored
		/// preferences untouched, but the UI is still refreshed from them and the loading HUD is
		/// always dismissed.
		/// </summary>
		public void GetNotificationsFromServer () {
			NotificationSetting notificationSettings = null;
			try {
				notificationSettings = ServiceHandler.Instance.GetNotificationsSetting (GlobalBundle.session.SessionId);
			} catch {
			}
			if (notificationSettings != null) {
				// The server's UnitSystemType 1 maps to "Imperial" and any other value to
				// "Metric", the reverse of the mapping SaveNotifications sends.
				UserDefaultsHelper.SetMeasurementUnit (notificationSettings.UnitSystemType == 1 ? "Imperial" : "Metric");
				UserDefaultsHelper.SetIsDailyHydrationNotification (notificationSettings.IsHydration ? "true" : "false");
				UserDefaultsHelper.SetIsDailyWeightNotification (notificationSettings.IsWeight ? "true" : "false");
				UserDefaultsHelper.SetIsSyncSaveNotification (notificationSettings.IsSyncNSave ? "true" : "false");
				UserDefaultsHelper.SetIsCoachingNotification (notificationSettings.IsCoaching ? "true" : "false");
			}
			RunOnUiThread (() => {
				UpdateLayoutOnCurrentData ();
				AndHUD.Shared.Dismiss ();
			});
		}

		/// <summary>
		/// Posts all work to the UI thread, so a caller on a worker thread does not wait for it.
		/// Only the first scale in the device list gets the settings, because of the break.
		/// </summary>
		public void SetSettingforScale () {
			RunOnUiThread (() => {
				List<Device> devices = GlobalBundle.loginReturn.User.Devices;
				if (devices != null && devices.Count > 0) {
					foreach (Device device in devices) {
						if (device != null && device.DeviceTypeId == (int)DBEnums.DeviceType.Scale) {
							User user = GlobalBundle.localUser;
							int age = 1;
							if (!string.IsNullOrEmpty (user.DateOfBirth)) {
								DateTime dob;
								DateTime.TryParse (user.DateOfBirth, out dob);
								if (dob.Year > 1) {
									age = HelperMethods.GetAge(dob);
								}
							}
							// A birthday later this year is not counted yet. Someone born in December
							// 1990 is 33 until then in 2024. When the date of birth is missing or cannot be
							// parsed, age stays 1. A failed TryParse leaves DateTime.MinValue,
							// whose Year is 1.
							bool isMetric = UserDefaultsHelper.GetMeasurementUnit () != "Imperial";
							// Height is truncated to an int, for example 175.6 becomes 175, and
							// the local database user's height replaces it when that height is
							// above zero.
							int height = (int)user.HeightMetric;
							// Weight is sent scaled by 100 and truncated, for example 72.53
							// becomes 7253. A result of 0 falls back to the login user's weight
							// scaled the same way.
							int weight = (int)(DatabaseHelper.GetLastWeightForDate (DateTime.Now).Value * 100);
							if (weight == 0) {
								weight = (int)(GlobalBundle.loginReturn.User.WeightMetric * 100);
							}
							DBUser curUser = DatabaseHelper.GetCurrentUser ();
							if (curUser != null && curUser.Height > 0) {
								height = (int)curUser.Height;
							}
							var data = CommonBusiness.GetDataToSetupScale ((int)user.UserId, height, user.Gender.Value, age, 90, 90, weight, isMetric);
							BluetoothHelper.GlobalBandBluetoothManager.DeviceId = device.DeviceCode;
							BluetoothHelper.GlobalBandBluetoothManager.SetSettingOnScale (data, null);
							break;
						}
					}
				}
			});
		}

		/// <summary>
		/// Runs on a thread-pool thread from SaveButtonClickEvent. It builds the settings from the
		/// controls, sends them to the server, and then re-arms the alarm only if the save
		/// succeeded.
		/// </summary>
		public void SaveNotifications () {
			NotificationSetting notificationSettings = new NotificationSetting ();
			// Imperial is sent as 1 and Metric as 2.
			if (imperialRadioButton.Checked) {
				notificationSettings.UnitSystemType = 1;
			} else {
				notificationSettings.UnitSystemType = 2;
			}
			notificationSettings.IsHydration = isDailyNotificationSwitch.Checked;
			notificationSettings.IsWeight = isDailyWeightNotificationSwitch.Checked;
			notificationSettings.IsSyncNSave = isSyncSaveNotificationSwitch.Checked;
			notificationSettings.IsCoaching = isCoachingNotificationSwitch.Checked;
			notificationSettings.NotificationSettingID = 0;
			notificationSettings.FitnessProfileID = 0;
			SetSettingforScale ();
			bool resultSaveNotificationSettings = ServiceHandler.Instance.SaveNotificationsSetting (GlobalBundle.session.SessionId, notificationSettings);
			if (resultSaveNotificationSettings) {
				// The four branches read the preferences, not the switches. This works because
				// each switch handler writes its preference as soon as it is toggled.
				if (MainScreenActivity.alarmManager != null) {
					// With both daily notifications off, the alarm is cancelled and no option is
					// stored.
					if (UserDefaultsHelper.GetIsDailyHydrationNotification () == "false" && UserDefaultsHelper.GetIsDailyWeightNotification () == "false") {
						MainScreenActivity.alarmManager.Cancel (MainScreenActivity.pendingIntent);
					} else if (UserDefaultsHelper.GetIsDailyHydrationNotification () == "false" && UserDefaultsHelper.GetIsDailyWeightNotification () == "true") {
						UserDefaultsHelper.SetNotificationOption (101.ToString ());
						MainScreenActivity.UpdatePendingIntent ();
						if (UserDefaultsHelper.GetIsFirstNotification () == "false") {
							MainScreenActivity.alarmManager.SetRepeating (AlarmType.RtcWakeup, UserDefaultsHelper.GetTriggerTimeNextDayNotification ().TimeInMillis, 86400000, MainScreenActivity.pendingIntent);
						} else {
							MainScreenActivity.alarmManager.SetRepeating (AlarmType.RtcWakeup, UserDefaultsHelper.GetTriggerTimeNotification ().TimeInMillis, 86400000, MainScreenActivity.pendingIntent);
						}

					} else if (UserDefaultsHelper.GetIsDailyHydrationNotification () == "true" && UserDefaultsHelper.GetIsDailyWeightNotification () == "false") {
						UserDefaultsHelper.SetNotificationOption (100.ToString ());
						MainScreenActivity.UpdatePendingIntent ();
						if (UserDefaultsHelper.GetIsFirstNotification () == "false") {
							MainScreenActivity.alarmManager.SetRepeating (AlarmType.RtcWakeup, UserDefaultsHelper.GetTriggerTimeNextDayNotification ().TimeInMillis, 86400000, MainScreenActivity.pendingIntent);
						} else {
							MainScreenActivity.alarmManager.SetRepeating (AlarmType.RtcWakeup, UserDefaultsHelper.GetTriggerTimeNotification ().TimeInMillis, 86400000, MainScreenActivity.pendingIntent);
						}
					} else if (UserDefaultsHelper.GetIsDailyHydrationNotification () == "true" && UserDefaultsHelper.GetIsDailyWeightNotification () == "true") {
						UserDefaultsHelper.SetNotificationOption (102.ToString ());
						MainScreenActivity.UpdatePendingIntent ();
						if (UserDefaultsHelper.GetIsFirstNotification () == "false") {
							MainScreenActivity.alarmManager.SetRepeating (AlarmType.RtcWakeup, UserDefaultsHelper.GetTriggerTimeNextDayNotification ().TimeInMillis, 86400000, MainScreenActivity.pendingIntent);
						} else {
							MainScreenActivity.alarmManager.SetRepeating (AlarmType.RtcWakeup, UserDefaultsHelper.GetTriggerTimeNotification ().TimeInMillis, 86400000, MainScreenActivity.pendingIntent);
						}
					}
				}
				RunOnUiThread (() => {
					AndHUD.Shared.Dismiss ();
					Toast.MakeText (this, "Notification settings successfully saved", ToastLength.Long).Show ();
				});
			} else {
				RunOnUiThread (() => {
					AndHUD.Shared.Dismiss ();
					Toast.MakeText (this, "Can not save notification settings", ToastLength.Long).Show ();
				});
			}
		}

		/// <summary>
		/// Setting Checked fires the CheckedChange handlers, which write the same values straight
		/// back to preferences.
		/// </summary>
		public void UpdateLayoutOnCurrentData () {
			if (UserDefaultsHelper.GetMeasurementUnit () == "Imperial")
				imperialRadioButton.Checked = true;
			else
				metricRadioButton.Checked = true;
			isDailyNotificationSwitch.Checked = UserDefaultsHelper.GetIsDailyHydrationNotification () == "true" ? true : false;
			isDailyWeightNotificationSwitch.Checked = UserDefaultsHelper.GetIsDailyWeightNotification () == "true" ? true : false;
			isSyncSaveNotificationSwitch.Checked = UserDefaultsHelper.GetIsSyncSaveNotification () == "true" ? true : false;
			isCoachingNotificationSwitch.Checked = UserDefaultsHelper.GetIsCoachingNotification () == "true" ? true : false;
		}

		/// <summary>
		/// Clearing deviceCodeString on pause means a band rejected before pausing can be offered
		/// again by a later search.
		/// </summary>
		protected override void OnPause () {
			base.OnPause ();
			AndHUD.Shared.Dismiss ();
			deviceCodeString = string.Empty;
			try {
				if (findingBand2Replace) {
					BluetoothHelper.GlobalBandBluetoothManager.StopSearchAndKeepConnection ();
				}
			} catch (Exception ex) {
				Console.WriteLine (ex.ToString ());
			}
		}

		/// <summary>
		/// The button states are rebuilt on every resume, so they reflect the device list after
		/// returning from another screen.
		/// </summary>
		protected override void OnResume () {
			base.OnResume ();
			RefreshView ();
		}

		/// <summary>
		/// If several devices share a type, the last one in the list sets the MAC. Reset-time is
		/// enabled only when a band exists, and replaceBandButton, which is wired to ResetScale,
		/// only when a scale exists.
		/// </summary>
		void RefreshView () {
			String scaleMac = null, trackerMac = null;
			if (GlobalBundle.loginReturn.User != null && GlobalBundle.loginReturn.User.Devices.Count > 0) {
				List<Device> devices = GlobalBundle.loginReturn.User.Devices;
				for (int i = 0; i < devices.Count; i++) {
					Device device = devices [i];
					if (device.DeviceTypeId == (int)DBEnums.DeviceType.Scale) {
						scaleMac = device.DeviceCode;
					}
					if (device.DeviceTypeId == (int)DBEnums.DeviceType.Band) {
						trackerMac = device.DeviceCode;
					}
				}
			}
			if (trackerMac == null) {
				resetTimeButton.Enabled = false;
				resetTimeButton.SetTextColor (Color.Gray);
			} else {
				resetTimeButton.Enabled = true;
				resetTimeButton.SetTextColor (this.Resources.GetColor (Resource.Color.hashedButtonColor));
			}
			if (scaleMac == null) {
				replaceBandButton.Enabled = false;
				replaceBandButton.SetTextColor (Color.Gray);
			} else {
				replaceBandButton.Enabled = true;
				replaceBandButton.SetTextColor (this.Resources.GetColor (Resource.Color.hashedButtonColor));
			}
		}

		protected override void OnStart () {
			base.OnStart ();
			Android.Gms.Analytics.GoogleAnalytics.GetInstance (this).ReportActivityStart (this);
		}

		protected override void OnStop () {
			base.OnStop ();
			Android.Gms.Analytics.GoogleAnalytics.GetInstance (this).ReportActivityStop (this);
		}

		/// <summary>
		/// Undoes the RegisterReceiver call made in OnCreate; a failure here is only logged.
		/// </summary>
		protected override void OnDestroy () {
			base.OnDestroy ();
			try {
				if (bluetoothStatusChangeReceiver != null)
					this.UnregisterReceiver (bluetoothStatusChangeReceiver);
			} catch (Exception ex) {
				Console.WriteLine (ex.ToString ());
			}
		}

		public override bool OnCreateOptionsMenu (IMenu menu) {
			MenuInflater.Inflate (Resource.Menu.MenuAccount, menu);
			return true;
		}

		/// <summary>
		/// Any item other than save, including the home/up arrow, closes the screen.
		/// </summary>
		public override bool OnOptionsItemSelected (IMenuItem item) {
			if (item.ItemId == Resource.Id.action_save) {
				SaveButtonClickEvent ();
			} else {
				Finish ();
			}
			return true;
		}

		/// <summary>
		/// Shows the HUD on the UI thread and hands the network save to the thread pool; offline it
		/// only shows an alert.
		/// </summary>
		public void SaveButtonClickEvent () {
			if (HelperMethods.IsNetworkConnectionOn (this, false)) {
				AndHUD.Shared.Show (this, "Saving notification settings...", -1, MaskType.Clear);
				ThreadPool.QueueUserWorkItem (o => SaveNotifications ());
			} else {
				RunOnUiThread (() => {
					AlertDialog.Builder builder = new AlertDialog.Builder (this);
					builder.SetTitle ("No Internet connection");
					builder.SetIcon (Android.Resource.Drawable.IcDialogAlert);
					builder.SetMessage ("Please check your connection and try again");
					builder.SetPositiveButton ("OK", delegate(object ss, DialogClickEventArgs ee) {
					});
					builder.Show ();
				});
			}
		}

		/// <summary>
		/// Binds the controls and click handlers and selects the unit radio button from
		/// preferences. replaceBandButton is bound to ResetScale, and the replaceMyBandButton view
		/// is bound to the band-replacement flow.
		/// </summary>
		private void SetUpVariables () {
			imperialRadioButton = FindViewById<RadioButton> (Resource.Id.imperialRadioButton);
			metricRadioButton = FindViewById<RadioButton> (Resource.Id.metricRadioButton);
			radioGroup = FindViewById<RadioGroup> (Resource.Id.radioButtonGroup);
			resetTimeButton = FindViewById<Button> (Resource.Id.resetTimeButton);
			deleteAccountButton = FindViewById<Button> (Resource.Id.deleteAccountButton);
			replaceBandButton = FindViewById<Button> (Resource.Id.replaceBandButton);
			imperialRadioButton.Click += ImperialRadioButtonClick;
			metricRadioButton.Click += MetricRadioButtonClick;
			resetTimeButton.Click += ResetTimeButtonClick;
			deleteAccountButton.Click += DeleteAccountClick;
			replaceBandButton.Click += ResetScale;
			FindViewById<Button> (Resource.Id.replaceMyBandButton).Click += ReplaceBandButtonClick;
			if (UserDefaultsHelper.GetMeasurementUnit () == "Imperial")
				imperialRadioButton.Checked = true;
			else
				metricRadioButton.Checked = true;
		}

		/// <summary>
		/// The unit changes locally at once and the shared refresh flag is set. The server gets the
		/// new unit only on the next save.
		/// </summary>
		void ImperialRadioButtonClick (object sender, EventArgs e) {
			UserDefaultsHelper.SetMeasurementUnit ("Imperial");
			GlobalBundle.shouldBeRefreshed = true;
		}

		void MetricRadioButtonClick (object sender, EventArgs e) {
			UserDefaultsHelper.SetMeasurementUnit ("Metric");
			GlobalBundle.shouldBeRefreshed = true;
		}

		/// <summary>
		/// Handles band time-reset progress. STATE_CHANGE shows a "Resetting time" HUD again after
		/// the first dismiss, and any other status only dismisses the HUD.
		/// </summary>
		private void ResultCallback (BluetoothResponse response) {
			RunOnUiThread (delegate() {
				AndHUD.Shared.Dismiss ();
				switch (response.StatusCode) {
				case BluetoothConstant.BluetoothStatus.SUCCESS:
					Toast.MakeText (this, "Time successufully reset!", ToastLength.Long).Show ();
					break;
				case BluetoothConstant.BluetoothStatus.FAILED:
					Toast.MakeText (this, "No band found. Please try again.", ToastLength.Long).Show ();
					break;
				case BluetoothConstant.BluetoothStatus.STATE_CHANGE:
					AndHUD.Shared.Show (this, "Resetting time...", -1, MaskType.Clear);
					break;
				}
			});
		}

		/// <summary>
		/// Uses the first band in the device list, taking its code and Bluetooth address. An empty
		/// list clears ownDeviceCode, so OK in the dialog then does nothing.
		/// </summary>
		private void ResetTimeButtonClick (object sender, EventArgs e) {
			if (!canUseBluetooth) {
				return;
			}

			isShowToastResetTimeSuccess = true;
			var devices = GlobalBundle.loginReturn.User.Devices;
			string deviceMac = string.Empty;
			if (devices != null && devices.Count > 0) {
				for (int i = 0; i < devices.Count; i++) {
					if (devices [i].DeviceTypeId == (int)DBEnums.DeviceType.Band) {
						ownDeviceCode = devices [i].DeviceCode;
						deviceMac = devices [i].bluetoothAddress;
						break;
					}
				}
			} else
				ownDeviceCode = string.Empty;
			var mBluetoothAdapter = BluetoothAdapter.DefaultAdapter;
			if (mBluetoothAdapter == null)
				Toast.MakeText (this, "Bluetooth is not available", ToastLength.Long).Show ();
			else {
				Action action = () => {
					AlertDialog.Builder builder = new AlertDialog.Builder (this);
					builder.SetTitle ("Reset time on band");
					builder.SetIcon (Android.Resource.Drawable.IcDialogAlert);
					builder.SetMessage ("Are you sure you want to reset time on band?");
					builder.SetNeutralButton ("OK", delegate(object ss, DialogClickEventArgs ee) {
						if (!String.IsNullOrEmpty (ownDeviceCode)) {
							isResetTimeOnBand = true;
							AndHUD.Shared.Show (this, "Scanning for device", -1, MaskType.Clear);
							try {
								BluetoothHelper.GlobalBandBluetoothManager.DeviceId = ownDeviceCode;
								BluetoothHelper.GlobalBandBluetoothManager.BluetoothId = deviceMac;
								BluetoothHelper.GlobalBandBluetoothManager.ResetTimeOnDevice (UserDefaultsHelper.GetSettingsArray (false), UserDefaultsHelper.GetUnitsArray (this), ResultCallback);
							} catch (Exception ex) {
								Console.WriteLine (ex.Message);
							}
						}
					});
					builder.SetNegativeButton ("Cancel", delegate(object ss, DialogClickEventArgs ee) {
						BluetoothHelper.GlobalBandBluetoothManager.StopSearchAndKeepConnection ();
					});
					builder.Show ();
				};
				// When the adapter is off, this click only asks the system to enable it, and the
				// confirmation dialog is not shown.
				if (!mBluetoothAdapter.IsEnabled) {
					var enableBtIntent = new Intent (BluetoothAdapter.ActionRequestEnable);
					StartActivityForResult (enableBtIntent, REQUEST_ENABLE_BT);
				} else
					RunOnUiThread (action);
				GoogleAnalyticsHelper.SendUXClickEvent (this, "ResetTimeButtonClick");
			}
		}

		/// <summary>
		/// Each switch writes its preference as "true" or "false" on every change, including
		/// changes made by code.
		/// </summary>
		private void OnDailySwitchCheckedChange (object sender, CompoundButton.CheckedChangeEventArgs e) {
			var switchbtn = (Switch)sender;
			UserDefaultsHelper.SetIsDailyHydrationNotification (switchbtn.Checked ? "true" : "false");
			Console.WriteLine ("UserDefaultsHelper " + UserDefaultsHelper.GetIsDailyHydrationNotification ());
		}

		private void OnDailyWeightSwitchCheckedChange (object sender, CompoundButton.CheckedChangeEventArgs e) {
			var switchbtn = (Switch)sender;
			UserDefaultsHelper.SetIsDailyWeightNotification (switchbtn.Checked ? "true" : "false");
			Console.WriteLine ("UserDefaultsHelper " + UserDefaultsHelper.GetIsDailyWeightNotification ());
		}

		private void OnSyncSaveSwitchCheckedChange (object sender, CompoundButton.CheckedChangeEventArgs e) {
			var switchbtn = (Switch)sender;
			UserDefaultsHelper.SetIsSyncSaveNotification (switchbtn.Checked ? "true" : "false");
			Console.WriteLine ("UserDefaultsHelper " + UserDefaultsHelper.GetIsSyncSaveNotification ());
		}

		private void OnCoachingSwitchCheckedChange (object sender, CompoundButton.CheckedChangeEventArgs e) {
			var switchbtn = (Switch)sender;
			UserDefaultsHelper.SetIsCoachingNotification (switchbtn.Checked ? "true" : "false");
			Console.WriteLine ("UserDefaultsHelper " + UserDefaultsHelper.GetIsCoachingNotification ());
		}

		/// <summary>
		/// Local data is wiped only after the server delete returns without an exception. On an
		/// exception, the message is shown and the session and database are kept.
		/// </summary>
		void DeleteAccountClick (object sender, EventArgs e) {
			RunOnUiThread (delegate {
				AlertDialog.Builder builder = new AlertDialog.Builder (this);
				builder.SetTitle ("Delete account");
				builder.SetIcon (Android.Resource.Drawable.IcDialogAlert);
				builder.SetMessage ("Are you sure you want to delete your ObbeTec account?");
				builder.SetPositiveButton ("OK", delegate(object ss, DialogClickEventArgs ee) {
					AndHUD.Shared.Show (this, "Loading...", -1, MaskType.Clear);
					try {
						var thread = new Thread (delegate() {
							try {
								ServiceHandler.Instance.DeleteUser (GlobalBundle.session.SessionId);
							} catch (Exception exception) {
								RunOnUiThread (() => {
									AndHUD.Shared.Dismiss ();
									AlertDialog.Builder builderDelete = new AlertDialog.Builder (this);
									builderDelete.SetTitle ("Error");
									builderDelete.SetIcon (Android.Resource.Drawable.IcDialogAlert);
									builderDelete.SetMessage (exception.Message);
									builderDelete.SetPositiveButton ("OK", (ssDelete, eeDelete) => {
									});
									builderDelete.Show ();
								});
								return;
							}
							GlobalBundle.session = null;
							GlobalBundle.deviceType = DBEnums.DeviceType.None;
							GlobalBundle.newUser = null;
							GlobalBundle.localUser = null;
							// The database is deleted before it is recreated empty and the
							// defaults are reset, so the MainActivity started next sees a fresh
							// install state.
							DatabaseHelper.DeleteDatabaseIfItAlreadyExists ();
							UserDefaultsHelper.ResetAllDefaults ();
							DatabaseHelper.CreateDatabase ();
							var intent = new Intent (this, typeof(MainActivity));
							StartActivity (intent);
							AndHUD.Shared.Dismiss ();
						});
						thread.Start ();
					} catch (Exception ex) {
						Console.WriteLine (ex.Message);
					}
				});
				builder.SetNegativeButton ("Cancel", delegate(object ss, DialogClickEventArgs ee) {
				});
				builder.Show ();
			});
		}

		/// <summary>
		/// Resets isResetTimeOnBand so a later write completion shows no time-reset toast, and
		/// clears deviceCodeString so the first band found is always offered.
		/// </summary>
		private void ReplaceBandButtonClick (object sender, EventArgs e) {
			if (!canUseBluetooth) {
				return;
			}

			isShowToastResetTimeSuccess = false;
			deviceCodeString = string.Empty;
			var mBluetoothAdapter = BluetoothAdapter.DefaultAdapter;
			if (mBluetoothAdapter == null)
				Toast.MakeText (this, "Bluetooth is not available", ToastLength.Long).Show ();
			else {
				if (!mBluetoothAdapter.IsEnabled) {
					var enableBtIntent = new Intent (BluetoothAdapter.ActionRequestEnable);
					StartActivityForResult (enableBtIntent, REQUEST_ENABLE_BT);
				} else {
					isResetTimeOnBand = false;
					ReplaceBand ();
				}
				GoogleAnalyticsHelper.SendUXClickEvent (this, "ReplaceBandButtonClickEvent");
			}
		}

		private void ReplaceBand () {
			var devices = GlobalBundle.loginReturn.User.Devices;
			if (devices != null && devices.Count > 0) {
				// Takes the last band in the list, unlike time reset, which takes the first, so
				// that band is excluded from the search.
				var lastOrDefaultBand = devices.LastOrDefault (i => i.DeviceTypeId == (int)DBEnums.DeviceType.Band);
				if (lastOrDefaultBand != null) {
					ownDeviceCode = lastOrDefaultBand.DeviceCode;
				}
			} else
				ownDeviceCode = string.Empty;
			AndHUD.Shared.Show (this, "Scanning for device", -1, MaskType.Clear);
			try {
				SearchAndKeepConnection ();
			} catch (Exception ex) {
				Console.WriteLine (ex.Message);
			}
		}

		/// <summary>
		/// The excluded id keeps the user's current band from being offered as its replacement; an
		/// empty code excludes nothing.
		/// </summary>
		void SearchAndKeepConnection () {
			var excludeDeviceIds = new List<string> ();
			if (!string.IsNullOrEmpty (ownDeviceCode))
				excludeDeviceIds.Add (ownDeviceCode);
			RunOnUiThread (delegate() {
				try {
					findingBand2Replace = true;
					BluetoothHelper.GlobalBandBluetoothManager.SearchAndKeepConnection (excludeDeviceIds, OnDeviceFound, BluetoothConstant.DeviceType.BAND);
				} catch (Exception ex) {
					Console.WriteLine (ex.Message);
				}
			});
		}

		/// <summary>
		/// Only SUCCESS and FAILED are handled; other statuses are ignored.
		/// </summary>
		public void OnDeviceFound (BluetoothResponse responseData) {
			switch (responseData.StatusCode) {
			case BluetoothConstant.BluetoothStatus.SUCCESS:
				Console.WriteLine ("Found device:" + responseData.BluetoothId + "  -- " + responseData.DeviceId);
				FoundDevice (responseData.BluetoothId, responseData.DeviceId);
				break;
			case BluetoothConstant.BluetoothStatus.FAILED:
				RunOnUiThread (() => {
					AndHUD.Shared.Dismiss ();
					Toast.MakeText (this, "No band found. Please try again.", ToastLength.Long).Show ();
					BluetoothHelper.GlobalBandBluetoothManager.StopSearchAndKeepConnection ();
					findingBand2Replace = false;
				});
				break;
			}
		}

		/// <summary>
		/// deviceCodeString is cleared after the extras are copied, so a later report of the same
		/// band is no longer treated as a duplicate.
		/// </summary>
		public void MoveToReplaceBandActivity () {
			var intent = new Intent (this, typeof(ReplaceBandActivity));
			intent.PutExtra ("deviceCodeString", deviceCodeString);
			intent.PutExtra ("bluetoothAddressString", bluetoothAddressString);
			StartActivity (intent);
			deviceCodeString = string.Empty;
		}

		/// <summary>
		/// An empty system id counts as a failure toward the adapter restart. For example, with a
		/// limit of 3, three failures raise the counter to 3 and the fourth resets it to 0 and
		/// calls DisableBluetooth.
		/// </summary>
		public void FoundDevice (string alternativeAddress, string systemId) {
			Console.WriteLine ("Device sysid 1:" + systemId);
			if (string.IsNullOrEmpty (systemId)) {
				RunOnUiThread (() => {
					Toast.MakeText (this, "No band found. Please try again.", ToastLength.Long).Show ();
					AndHUD.Shared.Dismiss ();
					BluetoothHelper.GlobalBandBluetoothManager.StopSearchAndKeepConnection ();
					findingBand2Replace = false;
					deviceCodeString = string.Empty;
				});
				if (restartBluetoothCount < UserDefaultsHelper.BLUETOOTH_RESTART_MAX_TRY_COUNT) {
					restartBluetoothCount++;
				} else {
					restartBluetoothCount = 0;
					DisableBluetooth ();
				}
				return;
			}
			// A report of the user's own band resumes the search without showing any dialog.
			if (ownDeviceCode == systemId) {
				Console.WriteLine ("Device continue:" + systemId);
				ContinueFindBand ();
				return;
			}
			Console.WriteLine ("Device deviceCodeString:" + deviceCodeString);
			// Ignores repeat reports of the band already shown or just rejected, so one band
			// cannot open a second dialog.
			if (systemId == deviceCodeString)
				return;
			deviceCodeString = systemId;
			RunOnUiThread (delegate() {
				AndHUD.Shared.Dismiss ();
				bluetoothAddressString = alternativeAddress;
				AlertDialog.Builder builder = new AlertDialog.Builder (this);
				builder.SetTitle ("Band Verification");
				builder.SetIcon (Android.Resource.Drawable.IcDialogAlert);
				builder.SetMessage ("Please tap the button on your band and confirm Yes if you see the bluetooth icon on your Band. If not, please select No so that we will look for another Band or Cancel to go back to Settings screen?");
				// The button labels do not match their dialog roles: the negative button is Yes,
				// the neutral one is NO and the positive one is Cancel.
				builder.SetNegativeButton ("Yes", (ss, ee) => {
					bluetoothAddressString = alternativeAddress;
					if (BluetoothHelper.GlobalBandBluetoothManager != null) {
						findingBand2Replace = false;
						try {
							// DeviceId is set back to the user's own band code before the
							// keep-connection is stopped with a time reset, and only then does the
							// replacement screen open.
							BluetoothHelper.GlobalBandBluetoothManager.DeviceId = ownDeviceCode;
							BluetoothHelper.GlobalBandBluetoothManager.StopKeepConnectionAndResetTime (UserDefaultsHelper.GetSettingsArray (false), UserDefaultsHelper.GetUnitsArray (this));
							MoveToReplaceBandActivity ();
						} catch (Exception ex) {
							Console.WriteLine (ex.ToString ());
							BluetoothHelper.GlobalBandBluetoothManager.StopSearchAndKeepConnection ();
						}
					}
				});
				builder.SetNeutralButton ("NO", (ss, ee) => {
					// After NO, deviceCodeString still holds the rejected id, so the resumed
					// search skips that band.
					mHandler.PostDelayed (() => {
						ContinueFindBand ();
					}, 1000);
					AndHUD.Shared.Show (this, "Scanning for device", -1, MaskType.Clear);
				});
				builder.SetPositiveButton ("Cancel", delegate(object ss, DialogClickEventArgs ee) {
					deviceCodeString = string.Empty;
					bluetoothAddressString = string.Empty;
					findingBand2Replace = false;
					BluetoothHelper.GlobalBandBluetoothManager.StopSearchAndKeepConnection ();
				});
				builder.Show ();
			});
		}

		/// <summary>
		/// Clears the pending address and resumes the search on the UI thread; exceptions are only
		/// logged.
		/// </summary>
		void ContinueFindBand () {
			bluetoothAddressString = string.Empty;
			RunOnUiThread (() => {
				try {
					BluetoothHelper.GlobalBandBluetoothManager.ResumeSearchAndKeepConnection ();
				} catch (Exception ex) {
					Console.WriteLine (ex.Message);
				}
			});
		}

		/// <summary>
		/// Writes each byte as two lowercase hex digits, for example {0x0A, 0xFF} gives "0aff".
		/// Null input returns null and an empty array returns "".
		/// </summary>
		public static string ByteArrayToString (byte[] ba) {
			if (ba != null) {
				StringBuilder hex = new StringBuilder (ba.Length * 2);
				foreach (byte b in ba)
					hex.AppendFormat ("{0:x2}", b);
				return hex.ToString ();
			} else
				return null;
		}

		public void WriteFailed () {
			RunOnUiThread (() => {
				AndHUD.Shared.Dismiss ();
				Toast.MakeText (this, "Can not reset time on band!", ToastLength.Long).Show ();
			});
			if (BluetoothHelper.GlobalBandBluetoothManager != null) {
				try {
					BluetoothHelper.GlobalBandBluetoothManager.StopSearchAndKeepConnection ();
				} catch (Exception ex) {
					Console.WriteLine (ex.ToString ());
				}
			}
		}

		public void WriteDoneAction () {
			RunOnUiThread (() => {
				AndHUD.Shared.Dismiss ();
				// Only show this message with the sub function: ResetTime on Band
				if (isResetTimeOnBand) {
					Toast.MakeText (this, "Time successufully reset!", ToastLength.Long).Show ();
				}
			});
			BluetoothHelper.GlobalBandBluetoothManager.StopSearchAndKeepConnection ();
		}

		/// <summary>
		/// Counts the timeout toward the adapter restart in the same way as an empty system id in
		/// FoundDevice.
		/// </summary>
		public void ScanBandTimedOut () {
			RunOnUiThread (() => {
				Toast.MakeText (this, "No band found. Please try again.", ToastLength.Long).Show ();
				AndHUD.Shared.Dismiss ();
				try {
					BluetoothHelper.GlobalBandBluetoothManager.StopSearchAndKeepConnection ();
					if (restartBluetoothCount < UserDefaultsHelper.BLUETOOTH_RESTART_MAX_TRY_COUNT) {
						restartBluetoothCount++;
					} else {
						restartBluetoothCount = 0;
						DisableBluetooth ();
					}
				} catch (Exception ex) {
					Console.WriteLine (ex.ToString ());
				}
			});
		}

		/// <summary>
		/// Uses the first scale's code. The adapter checks happen before the dialog, so with
		/// Bluetooth off, only the enable request is made.
		/// </summary>
		private void ResetScale (object sender, EventArgs e) {
			if (!canUseBluetooth) {
				return;
			}

			isShowToastResetTimeSuccess = true;
			var devices = GlobalBundle.loginReturn.User.Devices;
			string scaleMac = string.Empty;
			if (devices != null && devices.Count > 0) {
				for (int i = 0; i < devices.Count; i++) {
					if (devices [i].DeviceTypeId == (int)DBEnums.DeviceType.Scale) {
						ownDeviceCode = devices [i].DeviceCode;
						scaleMac = devices [i].DeviceCode;
						break;
					}
				}
			} else
				ownDeviceCode = string.Empty;
			var mBluetoothAdapter = BluetoothAdapter.DefaultAdapter;
			if (mBluetoothAdapter == null)
				Toast.MakeText (this, "Bluetooth is not available", ToastLength.Long).Show ();
			else if (!mBluetoothAdapter.IsEnabled) {
				var enableBtIntent = new Intent (BluetoothAdapter.ActionRequestEnable);
				StartActivityForResult (enableBtIntent, REQUEST_ENABLE_BT);
			} else {
				Action action = () => {
					AlertDialog.Builder builder = new AlertDialog.Builder (this);
					builder.SetTitle ("Reset Scale");
					builder.SetIcon (Android.Resource.Drawable.IcDialogAlert);
					builder.SetMessage ("Are you sure you want to reset your scale?");
					builder.SetNeutralButton ("OK", delegate(object ss, DialogClickEventArgs ee) {
						if (!String.IsNullOrEmpty (ownDeviceCode)) {
							AndHUD.Shared.Show (this, "Scanning for device", -1, MaskType.Clear);
							try {
								var data = CommonBusiness.GetDataToRestScale ();
								BluetoothHelper.GlobalBandBluetoothManager.DeviceId = ownDeviceCode;
								BluetoothHelper.GlobalBandBluetoothManager.SetSettingOnScale (data, ResetScalseCallback);
							} catch (Exception ex) {
								Console.WriteLine (ex.Message);
							}
						}
					});
					builder.SetNegativeButton ("Cancel", delegate(object ss, DialogClickEventArgs ee) {
						BluetoothHelper.GlobalBandBluetoothManager.StopSearchAndKeepConnection ();
					});
					builder.Show ();
				};
				RunOnUiThread (action);
			}
		}

		/// <summary>
		/// STATE_CHANGE swaps the scanning HUD for a "Found device" HUD. Failure, Bluetooth off and
		/// success each end with a dismissable alert.
		/// </summary>
		void ResetScalseCallback (BluetoothResponse response) {
			switch (response.StatusCode) {
			case BluetoothConstant.BluetoothStatus.FAILED:
				RunOnUiThread (() => {
					AndHUD.Shared.Dismiss ();
					AlertDialog.Builder builder1 = new AlertDialog.Builder (this);
					builder1.SetTitle ("Reset Scale");
					builder1.SetIcon (Android.Resource.Drawable.IcDialogAlert);
					builder1.SetMessage ("Reset scale failed, please try again");
					builder1.SetPositiveButton ("OK", delegate(object ss, DialogClickEventArgs ee) {
					});
					builder1.Show ();
				});
				break;
			case BluetoothConstant.BluetoothStatus.STATE_CHANGE:
				RunOnUiThread (() => {
					AndHUD.Shared.Dismiss ();
					AndHUD.Shared.Show (this, "Found device", -1, MaskType.Clear);
				});
				break;
			case BluetoothConstant.BluetoothStatus.BLUETOOTH_OFF:
				RunOnUiThread (() => {
					AndHUD.Shared.Dismiss ();
					AlertDialog.Builder builder2 = new AlertDialog.Builder (this);
					builder2.SetTitle ("Reset scale");
					builder2.SetIcon (Android.Resource.Drawable.IcDialogAlert);
					builder2.SetMessage ("Please turn on your Bluetooth.");
					builder2.SetPositiveButton ("OK", delegate(object ss, DialogClickEventArgs ee) {
					});
					builder2.Show ();
				});
				break;
			case BluetoothConstant.BluetoothStatus.SUCCESS:
				RunOnUiThread (() => {
					AndHUD.Shared.Dismiss ();
					AlertDialog.Builder builder3 = new AlertDialog.Builder (this);
					builder3.SetTitle ("Reset scale");
					builder3.SetIcon (Android.Resource.Drawable.IcDialogAlert);
					builder3.SetMessage ("Reset scale was successful!");
					builder3.SetPositiveButton ("OK", delegate(object ss, DialogClickEventArgs ee) {
					});
					builder3.Show ();
				});
				break;
			}
		}

		/// <summary>
		/// Registered at runtime for adapter state changes. OnReceive acts only on that action, so
		/// other broadcasts are ignored.
		/// </summary>
		[IntentFilter (new string[] { "android.intent.action.BOOT_COMPLETED" })]
		[BroadcastReceiver (Enabled = true)]
		public class BluetoothStatusChange : BroadcastReceiver
		{
			public SettingsActivity _activity;

			public override void OnReceive (Context context, Intent intent) {
				if (intent.Action == BluetoothAdapter.ActionStateChanged) {
					// A missing extra yields -1, which is neither On nor Off, so nothing happens.
					int stateValue = intent.GetIntExtra (BluetoothAdapter.ExtraState, -1);
					Android.Bluetooth.State state = (Android.Bluetooth.State)stateValue;
					if (state == Android.Bluetooth.State.On) {
						if (_activity != null)
							_activity.canUseBluetooth = true;
					} else if (state == Android.Bluetooth.State.Off) {
						// Restarts the adapter only after a shutdown that DisableBluetooth made,
						// and clears the flag so a later manual shutdown is left alone.
						if (_activity.isAutoTurnOffBluetooth) {
							_activity.EnableBluetooth ();
							_activity.isAutoTurnOffBluetooth = false;
						}
					}
				}
			}
		}
    }
}
