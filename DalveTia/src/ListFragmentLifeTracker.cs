/*
 * Drives a band-sync screen: it shows band status, reads step, sleep and calorie data from a
 * Bluetooth band, and uploads it. A tap on the sync button checks Bluetooth and internet, marks
 * the activity as syncing, and asks the shared band manager to sync from the last sync date.
 * SyncBandCallback hands good data to SynDataToServer, which builds measurements, then SyncDone
 * and SaveSyncDate upload them and HandleSync shows the result. Status changes go as
 * MSG_UPDATE_STATUS_BAND messages through mHandler to HandleMessage, which toggles four status
 * layouts. Failures are counted in user defaults; past the limit Bluetooth is switched off, and
 * the nested receiver turns it back on.
 */
using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;
using GalriVel;
using System.Collections.Generic;
using System;
using Android.Util;
using Android.Content;
using Android.Bluetooth;
using System.Threading.Tasks;
using Pivotal.Core;
using Android.Runtime;
using System.Linq;

namespace DalveTia
{
	/// <summary>
	/// Implements Handler.ICallback so that mHandler, built with this instance in OnAttach,
	/// delivers its messages to HandleMessage below.
	/// </summary>
	public class ListFragmentLifeTracker : Android.App.Fragment, Android.OS.Handler.ICallback
	{		
		/// <summary>
		/// The only message code HandleMessage acts on; its Obj must be a MsgSynBand.
		/// </summary>
		private const int MSG_UPDATE_STATUS_BAND = 1000;
		/// <summary>
		/// Request code passed to StartActivityForResult when the user is asked to turn Bluetooth
		/// on.
		/// </summary>
		private const int REQUEST_ENABLE_BT = 2;
		DateTime dayOfWeek;
		public FlowerProgress Progress;
		DatePickerFragment fragment;
		TextView lifeTrackerListLabel;
        ImageButton synBandButton;
		/// <summary>
		/// Set only after DisableBluetooth switches the adapter off; the receiver reads it on the
		/// Off state to switch Bluetooth back on once, then clears it.
		/// </summary>
		bool isAutoTurnOffBluetooth = false;
		/// <summary>
		/// Outcome of the upload in SaveSyncDate; HandleSync reads it to choose the synced or
		/// failed display and then resets it to false.
		/// </summary>
		bool isSuccess = false;
		int restartBluetoothCount = 0;
		RelativeLayout statePressButtonOnBand;
		RelativeLayout stateFoundAndSyncingBand;
        RelativeLayout stateBandNotSyn;
        RelativeLayout stateBandSynced;
        RelativeLayout linearLayoutLifeTrackerLine;
		/// <summary>
		/// Collects measurements across syncs; it is cleared only after the server accepts an
		/// upload, so data from a failed upload is sent again with the next sync.
		/// </summary>
		List<DbMeasurement> listMeasurements;
		Android.OS.Handler mHandler;
		Android.App.Activity mActivity;
		BatteryView batteryView;
		BluetoothStatusChange bluetoothStatusChangeReceiver;

		/// <summary>
		/// Payload for MSG_UPDATE_STATUS_BAND: each true flag makes its layout visible and every
		/// false one hides its layout, so an instance with no flags set hides all four. It derives
		/// from Java.Lang.Object so it can travel as Message.Obj.
		/// </summary>
		private class MsgSynBand:Java.Lang.Object
		{
			public bool ShowPressButtonOnBand = false;
			public bool ShowFoundBandAndSyncingNow = false;
			public bool ShowBandSynced = false;
			public bool ShowBandNotSyn = false;
		}

		public override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			// The fragment instance and its fields survive activity recreation; OnAttach then
			// stores the new activity and builds a new handler.
			RetainInstance = true;
			listMeasurements = new List<DbMeasurement>();
		}

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			View view = inflater.Inflate(Resource.Layout.ListFragmentLifeTracker, container, false);
			lifeTrackerListLabel = view.FindViewById<TextView>(Resource.Id.LifeTrackerListLabel);
			statePressButtonOnBand = view.FindViewById<RelativeLayout>(Resource.Id.stateButtonOnBand);
			stateFoundAndSyncingBand = view.FindViewById<RelativeLayout>(Resource.Id.stateSyncingBand);
            stateBandNotSyn = view.FindViewById<RelativeLayout>(Resource.Id.stateBandNotSyn);
            stateBandSynced = view.FindViewById<RelativeLayout>(Resource.Id.stateBandSynced);
            synBandButton = view.FindViewById<ImageButton> (Resource.Id.SynBandButton);
			linearLayoutLifeTrackerLine = view.FindViewById<RelativeLayout>(Resource.Id.LinearLayoutLifeTrackerLine);
			batteryView = view.FindViewById<BatteryView>(Resource.Id.battery_view);
            synBandButton.Click += SynBandClick;
			view.Click += LayoutOnClick;
			SetValues();		

			//Receive bluetooth broadcast
			bluetoothStatusChangeReceiver = new BluetoothStatusChange();
			bluetoothStatusChangeReceiver.fragmentLifeTracker = this;
			// Registration uses mActivity, which OnAttach sets before OnCreateView runs; OnDestroy
			// unregisters the receiver.
			InitBluetoothBroadcastReceiver();
			return view;
        }

		void InitBluetoothBroadcastReceiver()
		{
			IntentFilter filter = new IntentFilter();
			filter.AddAction(BluetoothAdapter.ActionStateChanged);
			mActivity.RegisterReceiver(bluetoothStatusChangeReceiver, filter);
		}

		public override void OnResume()
		{			
			base.OnResume();
			//Switch the Bluetooth status to listening.
			if (!(mActivity is MainScreenActivity) || !((MainScreenActivity)mActivity).isSyncing)
			{
				// Skipped while a sync is running, so an active sync keeps its connection and
				// status display when the screen comes back.
				BluetoothHelper.GlobalBandBluetoothManager.StopSearchAndKeepConnection();
				ResetDefaultUI();
			}
            // The sync button is disabled and drawn at half opacity when the logged-in user has no
            // device of the Band type.
            if(!HasBand())
            {
                synBandButton.Enabled = false;
                synBandButton.Alpha = 0.5f;
				lifeTrackerListLabel.Text = "No Band";
			}
            else
            {
                synBandButton.Enabled = true;
                synBandButton.Alpha = 1f;
				lifeTrackerListLabel.Text = "Band";
			}
        }
		

		/// <summary>
		/// Fills the fields directly on a new instance; ResetValues changes them later on an
		/// attached fragment.
		/// </summary>
		public static ListFragmentLifeTracker NewInstance(DateTime day, FlowerProgress prog, DatePickerFragment frag)
		{
			var fragmentDemo = new ListFragmentLifeTracker 
			{				
				dayOfWeek = day,
				Progress = prog,
				fragment = frag
			};
			return fragmentDemo;
		}

		public void ResetValues(DateTime day, FlowerProgress prog, DatePickerFragment frag)
		{
			// Ignored while the fragment is not attached to an activity.
			if (!IsAdded)
				return;
			this.dayOfWeek = day;
			this.Progress = prog;
			this.fragment = frag;
			SetValues();
		}

		public override void OnAttach(Android.App.Activity activity)
		{			
			base.OnAttach (activity);
			mActivity = activity;
			mHandler = new Android.OS.Handler(this);
        }

		/// <summary>
		/// If mActivity is not a MainScreenActivity the cast throws, the empty catch swallows it,
		/// and the click goes on as if no sync were running.
		/// </summary>
		private void LayoutOnClick(object sender, EventArgs e)
		{
			try
			{
				if(mActivity != null)
				{
					if (((MainScreenActivity)mActivity).isSyncing)
					{
						return;
					}
				}
			}
			catch (Exception)
			{
				
			}

			if (GlobalBundle.loginReturn.User.Devices.Count(s => s.DeviceTypeId == (int) DBEnums.DeviceType.Band) > 0)
			{						
				Intent intent = new Intent(Activity, typeof(LifeTrackerActivity));
				StartActivity (intent);
			}          
        }		

		public void SetValues()
		{
			if(UserDefaultsHelper.GetServiceSyncDate() != null && UserDefaultsHelper.GetServiceSyncDate() != string.Empty)
			{				
				try
				{
					Convert.ToDateTime(UserDefaultsHelper.GetServiceSyncDate()).ToString("MM/dd hh:mm tt");
				}
				catch (Exception ex)
				{
					Console.WriteLine(ex.ToString());
				}
			}
		}

		/// <summary>
		/// Does nothing while a sync is running; otherwise it moves the dashboard to today, then
		/// goes through the Bluetooth and internet checks before starting the sync.
		/// </summary>
		private void SynBandClick(object sender, EventArgs e)
		{
			//set gound refresh from strat of dashboard
			try
			{
				if(mActivity != null)
				{
					if (((MainScreenActivity)mActivity).isSyncing)
					{
						return;
					}
				}
			}
			catch (Exception ex)
			{
				
			}             
			MeasurementsHelper.selectingDate = DateTime.Now;
			DashboardFragment dFrag = (DashboardFragment)mActivity.FragmentManager.FindFragmentByTag("DashboardFragment");
			if(dFrag != null)
			{
				// The last pager page holds the current week; with numberOfWeeks 10 the pager
				// moves to position 9 and that page is refreshed with today.
				int position = dFrag.dpAdapter.numberOfWeeks-1;
				dFrag._viewPager.SetCurrentItem(position, true);
				GlobalBundle.datePickerCurrentPosition = position;
				DatePickerFragment dpFragment = dFrag.dpAdapter.getFragment(position);
				if(dpFragment != null)
				{
					dpFragment.refreshWithDate(DateTime.Now);
				}
			}

			//will enable bluetooth when trigger the sync
			if(!CheckBluetoothEnable())
			{
				// CheckBluetoothEnable also returns false right after it asks the user to turn
				// Bluetooth on, so the user has to tap again once it is on.
				return;
			}

			//if no internet: alert no internet and stop the process
			//if has internet, continue the process
			if(!CheckInternetConnection())
			{
				return;
			}

			// The flag blocks further taps and the reset in OnResume until ResetDefaultUI clears
			// it.
			try
			{
				if (mActivity != null)
				{
					((MainScreenActivity)mActivity).isSyncing = true;
				}
            }
            catch (Exception ex)
            {
				
			}

			linearLayoutLifeTrackerLine.Enabled = false;

			mActivity.RunOnUiThread(() => 
			{
				statePressButtonOnBand.Visibility = ViewStates.Visible;
			});

			// The task at once posts its work back to the UI thread, so SyncData is called on the
			// UI thread.
			Task.Factory.StartNew(() =>
			{					
				mActivity.RunOnUiThread(() => 
				{
					List<Device> devices = GlobalBundle.loginReturn.User.Devices;
					// The last Band-type device in the user's device list is the one synced.
					Device device = devices.LastOrDefault(c => c.DeviceTypeId == (int)DBEnums.DeviceType.Band);
					if (device != null)
					{
						BluetoothHelper.GlobalBandBluetoothManager.DeviceId = device.DeviceCode;
						// The band manager reports progress and results through SyncBandCallback;
						// GetLastSyncDate sets the point from which data is read.
						BluetoothHelper.GlobalBandBluetoothManager.SyncData(SyncBandCallback, GetLastSyncDate());
					}					
				});				
			});
		}
		

		private bool CheckInternetConnection()
		{
			// if no internet: alert no internet and stop the process
			// if has internet: continue process			
			if(!HelperMethods.IsNetworkConnectionOn(Activity, false))
			{
				mActivity.RunOnUiThread(() => 
				{
					AlertDialog.Builder alert = new AlertDialog.Builder (Activity);
					alert.SetTitle ("No Internet connection");				 
					alert.SetIcon (Android.Resource.Drawable.IcDialogAlert);	
					alert.SetMessage ("Please check your connection and try again");
					alert.SetPositiveButton ("OK", delegate(object ss, DialogClickEventArgs ee) {
					});
					alert.Show ();
				});
				return false;
			}
			else
			{
				return true;
			}
		}

		/// <summary>
		/// Returns true only for a present, enabled adapter; a missing adapter shows a toast and a
		/// disabled one starts the system enable request, both returning false.
		/// </summary>
		private bool CheckBluetoothEnable()
		{
			Android.Bluetooth.BluetoothAdapter adap = Android.Bluetooth.BluetoothAdapter.DefaultAdapter;
			//enable bluetooth
			if(adap == null)
			{
				Toast.MakeText(Activity, "Bluetooth is not available", ToastLength.Long).Show();
				return false;
			}
			else if(!adap.IsEnabled)
			{
				Intent enableBtIntent = new Intent(BluetoothAdapter.ActionRequestEnable);
				StartActivityForResult(enableBtIntent, REQUEST_ENABLE_BT);
				return false;
			}
			else if(adap.IsEnabled)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// With no stored date the sync starts at midnight today; a stored time that parses to
		/// 14:37:52 becomes 14:37:00 on its own day, dropping the seconds.
		/// </summary>
		private DateTime GetLastSyncDate()
		{
			var lastSyncDateString = UserDefaultsHelper.GetServiceSyncDate();
			DateTime lastSyncDate = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 0, 0, 0);
			if(!string.IsNullOrEmpty(lastSyncDateString))
			{
				DateTime dt = HelperMethods.ParseDateTimeForSync(lastSyncDateString);
				lastSyncDate = new DateTime(dt.Year, dt.Month, dt.Day, dt.Hour, dt.Minute, 0);
			}

			return lastSyncDate;
		}
		/// <summary>
		/// A SUCCESS response without measurement data is treated like FAILED.
		/// </summary>
		private void SyncBandCallback(BluetoothResponse response)
		{
			switch (response.StatusCode)
			{
				case BluetoothConstant.BluetoothStatus.SUCCESS:
					if (response.MeasurementData != null)
					{
						SynDataToServer(response.MeasurementData);
						BluetoothHelper.GlobalBandBluetoothManager.StopSearchAndKeepConnection();
					}
					else
					{
						SyncDataFailed();
					}
                    break;

				case BluetoothConstant.BluetoothStatus.FAILED:
					SyncDataFailed();
					break;

				case BluetoothConstant.BluetoothStatus.STATE_CHANGE:
					{
						// Only the exact message text "Reading measurement" switches the display
						// to the syncing state.
						if (response.StringMessage == "Reading measurement")
						{
							//show status found band and sycning now
							mActivity.RunOnUiThread(() => 
							{
								MsgSynBand msgSynBand = new MsgSynBand {
									ShowFoundBandAndSyncingNow = true
								};
								mHandler.ObtainMessage(MSG_UPDATE_STATUS_BAND, msgSynBand).SendToTarget();
							});
							// Blocks whichever thread runs the callback for one second after
							// posting the status.
							System.Threading.Thread.Sleep(1000);
						}
					}
					break;
			}
		}

		/// <summary>
		/// Each record can produce up to three measurements, and any that the helpers return as
		/// null are skipped. Last throws if the user has no Band-type device.
		/// </summary>
		void SynDataToServer(IEnumerable<MeasurementRecord> measurementData)
		{
			List<Device> users = GlobalBundle.loginReturn.User.Devices;
			Device device = users.Last(c => c.DeviceTypeId == (int)DBEnums.DeviceType.Band);
			int currentUserId = GlobalBundle.loginReturn.Session.UserId;
			var battery = 0;
			foreach (MeasurementRecord item in measurementData) {
				DbMeasurement measStep = MeasurementsHelper.CreateMeasurementSteps (item.steps, item.start, item.end, currentUserId, device.DeviceCode, device.DeviceId);
				if (measStep != null) {
					listMeasurements.Add (measStep);
				}

				DbMeasurement measMove = MeasurementsHelper.CreateSleepMovements (item.sleeps, item.start, item.end, currentUserId, device.DeviceCode, device.DeviceId);
				if (measMove != null) {
					listMeasurements.Add (measMove);
				}

				DbMeasurement measCal = MeasurementsHelper.CreateCalories (item.calories, item.start, item.end, currentUserId, device.DeviceCode, device.DeviceId);
				if (measCal != null) {
					listMeasurements.Add (measCal);	
				}

				//get battery when isEnd is true
				if (item.isEnd) {
					battery = item.battery;
				}
			}
			mActivity.RunOnUiThread(() => SyncDone(battery));
		}

		/// <summary>
		/// Runs on the UI thread. If SaveSyncDate throws, HandleSync reports with the current
		/// isSuccess, and in every case the band manager stops searching; the time zone is stored
		/// after that.
		/// </summary>
		private void SyncDone(int battery)
		{
			//save last battery level
			UserDefaultsHelper.SetBatteryLevel(Convert.ToString (battery));
			//reset variable force sync servicSync into dashboard and Life Tracker
			GlobalBundle.isFirstSync = true;		 

			try
			{
				//sending sync data to server in background.
				SaveSyncDate(DateTime.Now.ToString(UserDefaultsHelper.DATA_FORMAT_IN_DASHBOADD));

			}
			catch (Exception ex)
			{
				HandleSync ();
				Console.WriteLine(ex.ToString());
				//ignore and move to final block
			}
			finally
			{
				BluetoothHelper.GlobalBandBluetoothManager.StopSearchAndKeepConnection();
			}
			UserDefaultsHelper.SetLastSyncTimeZone(TimeZone.CurrentTimeZone.StandardName);
		}

		/// <summary>
		/// Shows the not-synced state, hides it after 5 seconds, and counts the failure. With a
		/// limit of 3, stored counts go 1, 2, 3, and the fourth failure stores 0 and calls
		/// DisableBluetooth.
		/// </summary>
		private void SyncDataFailed()
		{
			mActivity.RunOnUiThread(() => 
			{
				MsgSynBand msgSynBand = new MsgSynBand {
					ShowBandNotSyn = true
				};
				mHandler.ObtainMessage(MSG_UPDATE_STATUS_BAND, msgSynBand).SendToTarget();
				mHandler.PostDelayed(ResetDefaultUI, 5000);
			});

			BluetoothHelper.GlobalBandBluetoothManager.StopSearchAndKeepConnection();

			//stop switch bluetooth
			restartBluetoothCount = UserDefaultsHelper.GetRestartBluetoothCountRegisterUser();
			if (restartBluetoothCount < UserDefaultsHelper.BLUETOOTH_RESTART_MAX_TRY_COUNT)
			{
				restartBluetoothCount++;
				UserDefaultsHelper.SetRestartBluetoothCountRegisterUser(restartBluetoothCount);
			}
			else
			{
				restartBluetoothCount = 0;
				UserDefaultsHelper.SetRestartBluetoothCountRegisterUser(restartBluetoothCount);
				DisableBluetooth();
			}
		}

		public void EnableBluetooth()
		{
			try
			{
				if (!BluetoothAdapter.DefaultAdapter.IsEnabled)
				{
					BluetoothAdapter.DefaultAdapter.Enable();
				}
			}
			catch (Exception ex)
			{
				Console.WriteLine(ex.ToString());
			}
		}

		/// <summary>
		/// When Bluetooth is on it is switched off and the flag is set, so the receiver switches it
		/// on again when the Off state arrives. When it is already off it is only switched on.
		/// </summary>
		public void DisableBluetooth()
		{
			if (BluetoothAdapter.DefaultAdapter.IsEnabled)
			{
				try
				{
					BluetoothAdapter.DefaultAdapter.Disable();
					isAutoTurnOffBluetooth = true;
				}
				catch (Exception ex)
				{
					Console.WriteLine(ex.ToString());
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
					Console.WriteLine(ex.ToString());
				}
            }
        }

		/// <summary>
		/// Stores the sync time as the auto sync date first. With no session it logs in again with
		/// the stored user and rebuilds the local device table. It then uploads in a background
		/// task, and HandleSync always runs at the end.
		/// </summary>
		private void SaveSyncDate(string date)
		{
			UserDefaultsHelper.SetAutoServiceSyncDate (date);
			var contractMeasurements = MeasurementsHelper.GetMeasurementsFromLaseSyncDate (listMeasurements);

			if (GlobalBundle.session == null)
			{
				var localUser = DatabaseHelper.GetCurrentUser();
				Login login = new Login
				{
					Email = localUser.Email,
					OtherTruth = localUser.Password,
					CallerApp = 1.ToString(),
					//for gcm register
					AppAccessDeviceType = (byte)2
				};

				//for gcm register
				if (UserDefaultsHelper.GetDeviceToken() != string.Empty)
				{
					login.AppAccessDeviceToken = UserDefaultsHelper.GetDeviceToken();
				}
				LoginReturn loginReturn = null;
				try
				{
					Log.Warn("PivotalTest", "MainScreenActivity:1092 this is a warning message");
					loginReturn = ServiceHandler.Instance.Login(login);
				}
				catch (Exception ex)
				{
					mActivity.RunOnUiThread(() => {
						AlertDialog.Builder alert = new AlertDialog.Builder (Activity);
						alert.SetTitle ("Login failed");
						alert.SetIcon (Android.Resource.Drawable.IcDialogAlert);
						alert.SetMessage (ex.Message);
						alert.SetPositiveButton ("OK", delegate(object ss, DialogClickEventArgs ee) {
						});
						alert.Show ();
					});
				}

				// If the login failed, GlobalBundle.session stays null; reading its SessionId
				// inside the upload task then throws within its try, so the sync ends as failed.
				if (loginReturn != null)
				{
					GalriVel.Session session = loginReturn.Session;
					if (session != null)
					{
						GlobalBundle.session = session;
						//get all devices
						if (loginReturn.User != null)
						{
							var devices = loginReturn.User.Devices;
							// All local devices are deleted and the server's list inserted, so the
							// table mirrors the server even when that list is empty.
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
				}
			}

			if (contractMeasurements != null && contractMeasurements.Count > 0) {
				Task.Factory.StartNew (() => {
					try {
						//Send to server
						if (ServiceHandler.Instance.RegisterMultipleMeasurements (GlobalBundle.session.SessionId, contractMeasurements)) {
							//Save to database
							if (DatabaseHelper.InsertMeasurements (listMeasurements)) {
								// The service sync date moves forward only when both the server
								// and the local database accept the data, so a later
								// GetLastSyncDate starts from the older point otherwise.
								UserDefaultsHelper.SetServiceSyncDate (date);
							}
							listMeasurements.Clear ();
							//All transactions with the server is done here now and it worked so reset offline booleans.
							mActivity.RunOnUiThread (() => UserDefaultsHelper.SetAutoServiceSyncDate (string.Empty));
							isSuccess = true;
						} else {
							isSuccess = false;
						}
					} catch (Exception ex) {
						isSuccess = false;
						Console.WriteLine (ex.Message);
					} finally {
						HandleSync ();
					}
				});
			} else {
				// With nothing to upload the sync counts as a success.
				isSuccess = true;
				mActivity.RunOnUiThread (() => UserDefaultsHelper.SetAutoServiceSyncDate (string.Empty));
				HandleSync ();
			}
        }


		/// <summary>
		/// Can run on the upload task's thread, so all UI work goes through RunOnUiThread. On
		/// success it shows the synced state, redraws the battery view and refreshes the date
		/// picker page now shown; otherwise it goes through SyncDataFailed. Both paths reset the UI
		/// 5 seconds later.
		/// </summary>
		void HandleSync()
		{
			//update UI
            if (isSuccess)
            {
				mActivity.RunOnUiThread(() => 
				{
					MsgSynBand msgSynBand = new MsgSynBand {
						ShowBandSynced = true
					};
					mHandler.ObtainMessage(MSG_UPDATE_STATUS_BAND, msgSynBand).SendToTarget();
					batteryView.PostInvalidate();

					//force refresh today when sync done
					DatePickerFragment dpFragment;
					DashboardFragment dFrag = (DashboardFragment)mActivity.FragmentManager.FindFragmentByTag("DashboardFragment");
					if(dFrag != null)
					{
						int position = dFrag._viewPager.CurrentItem;
						dpFragment = dFrag.dpAdapter.getFragment(position);
						if(dpFragment != null)
						{
								dpFragment.refreshWithDate(DateTime.Now); 
			            }
					}
                });
            }
            else
            {
				SyncDataFailed();
			}

			isSuccess = false;
			BluetoothHelper.GlobalBandBluetoothManager.StopSearchAndKeepConnection();
			mActivity.RunOnUiThread(() => mHandler.PostDelayed(ResetDefaultUI, 5000));
		}

		/// <summary>
		/// Runs from OnResume and from handler delays on the UI thread; the message with no flags
		/// set hides all four status layouts.
		/// </summary>
		private void ResetDefaultUI()
		{
			try
			{
				if (mActivity != null)
				{
					((MainScreenActivity)mActivity).isSyncing = false;
				}
			}
			catch (Exception ex)
			{

			}
			linearLayoutLifeTrackerLine.Enabled = true;

			MsgSynBand msgSynBand = new MsgSynBand();
			mHandler.ObtainMessage(MSG_UPDATE_STATUS_BAND, msgSynBand).SendToTarget();
        }

		private void HandlerMessageForBandStates(MsgSynBand bandStatus)
		{
			statePressButtonOnBand.Visibility = bandStatus.ShowPressButtonOnBand ? ViewStates.Visible : ViewStates.Invisible;
			stateFoundAndSyncingBand.Visibility = bandStatus.ShowFoundBandAndSyncingNow ? ViewStates.Visible : ViewStates.Invisible;

            stateBandNotSyn.Visibility = bandStatus.ShowBandNotSyn ? ViewStates.Visible : ViewStates.Invisible;
            stateBandSynced.Visibility = bandStatus.ShowBandSynced ? ViewStates.Visible : ViewStates.Invisible;
		}

		private bool HasBand()
		{
			List<Device> owneddevices = GlobalBundle.loginReturn.User.Devices;
			return owneddevices.Any(device => device.DeviceTypeId == (int)DBEnums.DeviceType.Band);
		}

		public override void OnDestroy()
		{
			base.OnDestroy();
			try
			{
				if(bluetoothStatusChangeReceiver != null)
				{
					mActivity.UnregisterReceiver(bluetoothStatusChangeReceiver);
				}
			}
			catch (Exception ex)
			{
				Console.WriteLine(ex.ToString());
			}
		}

		/// <summary>
		/// Returning false lets the Handler go on to its own HandleMessage, which does nothing on a
		/// plain Handler.
		/// </summary>
		public bool HandleMessage(Android.OS.Message msg)
		{
			int what = msg.What;
			switch (what)
			{
				case MSG_UPDATE_STATUS_BAND:
					{
						MsgSynBand msgSynBand = (MsgSynBand)msg.Obj;
						HandlerMessageForBandStates(msgSynBand);
					}
					break;
			}
			return false;
		}

		/// <summary>
		/// The manifest entry also delivers boot-completed broadcasts; those fail the action check
		/// in OnReceive, so the unset fragmentLifeTracker is never read for them.
		/// </summary>
		[BroadcastReceiver(Enabled = true)]
		[IntentFilter(new[] { Intent.ActionBootCompleted })]
		public class BluetoothStatusChange : BroadcastReceiver
		{
			public ListFragmentLifeTracker fragmentLifeTracker;
			public override void OnReceive(Context context, Intent intent)
			{
				if (intent.Action == BluetoothAdapter.ActionStateChanged)
				{
					// A missing extra gives -1; only the Off state triggers any action.
					int state = intent.GetIntExtra(BluetoothAdapter.ExtraState, -1);
					Android.Bluetooth.State btState = (Android.Bluetooth.State)state;
					switch (btState)
					{
						case Android.Bluetooth.State.Off:
							{
								if (fragmentLifeTracker.isAutoTurnOffBluetooth)
								{
									fragmentLifeTracker.EnableBluetooth();
									fragmentLifeTracker.isAutoTurnOffBluetooth = false;
								}
							}
							break;
					}
				}
			}
		}
	}
}
