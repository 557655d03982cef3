/*
 * Lets the user link one scale and one band to their account, and unlink them. The add buttons
 * start a search on the shared BluetoothHelper manager, and ScanningResult is passed to it as the
 * callback for every result. A found device goes to FoundScaleDevice or FoundBandDevice, which ask
 * the user to confirm it and then register it with ServiceHandler on a background task. After that
 * they update both cached device lists in GlobalBundle and the local database. All screen changes
 * are posted through mHandler as ScaleStatus or BandStatus snapshots, which HandleMessage applies
 * on the UI thread. deviceCode and the two scanning flags are shared by UI callbacks and
 * background tasks; a persisted retry count restarts Bluetooth after too many failed finds.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Android.App;
using Android.Bluetooth;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using Android.Util;
using Android.Gms.Analytics;
using GalriVel;
using Pivotal.Core;
using Pivotal.Core.Droid.Common;
using System.Threading.Tasks;
using Android.Content.PM;
using System.Threading;


namespace DalveTia.Activities
{
    /// <summary>
    /// Implements Handler.ICallback so that its own HandleMessage receives every status message
    /// posted through mHandler.
    /// </summary>
    [Activity (Label = "DeviceManagerActivity",Theme = "@style/NoActionBar",ScreenOrientation = ScreenOrientation.Portrait)]            
    public class DeviceManagerActivity : BaseActivity, Handler.ICallback
	{
        /// <summary>
        /// Message codes for HandleMessage. A scale code must carry a ScaleStatus in Obj and a band
        /// code a BandStatus, because HandleMessage casts Obj to the type that matches the code.
        /// </summary>
        const int MSG_UPDATE_STATUS_SCALE = 1000;
        const int MSG_UPDATE_STATUS_BAND = 1001;

        /// <summary>
        /// System id of the device most recently reported by a search. FoundScaleDevice and
        /// FoundBandDevice ignore a report whose id equals it, and they register the confirmed
        /// device under it. ScanDevices and ResetDeviceValue set it back to empty.
        /// </summary>
        string deviceCode;
        string address;      
        List<Device> listDevice;
        /// <summary>
        /// Request code sent with the system prompt that asks the user to turn Bluetooth on. Both
        /// add buttons use it.
        /// </summary>
        const int REQUEST_ENABLE_BT = 2;
        private bool canUseBluetooth = true;
        /// <summary>
        /// Set by DisableBluetooth when it turns the adapter off. The receiver can then tell this
        /// switch-off from one made by the user, and turns the adapter back on only in this case.
        /// </summary>
        private bool isAutoTurnOffBluetooth = false;
        /// <summary>
        /// Registered in OnCreate and unregistered in OnDestroy, so it receives adapter state
        /// changes only while the activity exists.
        /// </summary>
        private BluetoothStatusChange bluetoothStatusStatusChangeReceiver;
        /// <summary>
        /// True from the start of a band search until that search ends in success, failure or
        /// Cancel. While it is true the add-scale button does nothing, and an INVALID result is
        /// reported as "Band not found".
        /// </summary>
        private bool isScaningBand = false;
        /// <summary>
        /// Scale counterpart of isScaningBand. While it is true the add-band button does nothing,
        /// and an INVALID result is reported as "Scale not found".
        /// </summary>
        private bool isScanningScale = false;
        /// <summary>
        /// Local copy of the retry count stored by UserDefaultsHelper. Every failure path reads the
        /// stored value first, so what this field held between calls never matters.
        /// </summary>
        private int restartBluetoothCount = 0;

        /// <summary>
        /// Created in OnCreate on the UI thread. Messages obtained from it, including those sent
        /// from background tasks, are therefore handled by HandleMessage on the UI thread.
        /// </summary>
        Handler mHandler;


        ImageButton addBandButton;
        ImageButton addScaleButton;
        ImageButton removeScaleButton;
        ImageButton removeBandButton;

        /// <summary>
        /// The scale and band panels are switched as a group by HandlerMessageForScaleStates and
        /// HandlerMessageForBandStates. The add handlers are the only place that shows the
        /// stand-on-scale and press-button panels directly.
        /// </summary>
        RelativeLayout stateStandOnScale;
        RelativeLayout stateSyncingScale;
        RelativeLayout stateScaleNotAdded;
        RelativeLayout stateScaleAdded;

        RelativeLayout stateBandNotAdd;
        RelativeLayout stateSyncingBand;
        RelativeLayout statePressButtonOnBand;



        /// <summary>
        /// Device built for the latest registration attempt. It is written inside a background task
        /// and then copied into the cached lists and the database.
        /// </summary>
        Device device;

        /// <summary>
        /// Back button. A "title" extra may replace its label in OnCreate, and clicking it finishes
        /// the activity.
        /// </summary>
        private Button backToDashboard;

        public DeviceManagerActivity()
            : base()
        {
            listDevice = new List<Device>();
        }

        /// <summary>
        /// When the adapter is on, turns it off and sets isAutoTurnOffBluetooth, so the receiver's
        /// Off case turns it on again and the whole call acts as a restart. canUseBluetooth stays
        /// false until the receiver sees On. When the adapter is already off, it only asks the
        /// adapter to turn on. Exceptions from the adapter are logged and swallowed, so a failing
        /// Disable leaves both flags as they were.
        /// </summary>
        public void DisableBluetooth()
        {
            if (Android.Bluetooth.BluetoothAdapter.DefaultAdapter.IsEnabled)
            {
                try
                {
                    Android.Bluetooth.BluetoothAdapter.DefaultAdapter.Disable();
                    canUseBluetooth = false;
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
                    Android.Bluetooth.BluetoothAdapter.DefaultAdapter.Enable();
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.ToString());
                }
            }
        }

        /// <summary>
        /// Turns the adapter on only if it is off. The receiver calls it after an automatic
        /// switch-off. Exceptions are written to the console and not rethrown.
        /// </summary>
        public void EnableBluetooth()
        {
            try
            {
                if (!Android.Bluetooth.BluetoothAdapter.DefaultAdapter.IsEnabled)
                {
                    Android.Bluetooth.BluetoothAdapter.DefaultAdapter.Enable();
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
        }

        /// <summary>
        /// The handler is created first, because OnResume posts status messages right after this
        /// method returns. The receiver gets its back reference to this activity before
        /// InitBluetoothBroadcastReceiver registers it.
        /// </summary>
        protected override void OnCreate (Bundle bundle)
		{
			base.OnCreate (bundle);
            mHandler = new Handler(this);
            SetContentView (Resource.Layout.ActivityDeviceManager);

            addBandButton = FindViewById<ImageButton>(Resource.Id.add_band_button);
            removeBandButton = FindViewById<ImageButton>(Resource.Id.remove_band_button);
            addScaleButton = FindViewById<ImageButton>(Resource.Id.add_scale_button);
            removeScaleButton = FindViewById<ImageButton>(Resource.Id.remove_scale_button);

            stateStandOnScale = FindViewById<RelativeLayout>(Resource.Id.stand_on_scale);
            stateSyncingScale = FindViewById<RelativeLayout>(Resource.Id.syncing_scale_state);
            stateScaleNotAdded = FindViewById<RelativeLayout>(Resource.Id.scale_not_add_state);
            stateScaleAdded = FindViewById<RelativeLayout>(Resource.Id.scale_add_state);

            stateBandNotAdd = FindViewById<RelativeLayout>(Resource.Id.band_not_add_state);
            stateSyncingBand = FindViewById<RelativeLayout>(Resource.Id.syncing_band);
            statePressButtonOnBand = FindViewById<RelativeLayout>(Resource.Id.press_button_band);

            backToDashboard = (Button)FindViewById(Resource.Id.deviceManagerButton);

            // A non-empty "title" extra replaces the back button's label. A missing or empty one
            // keeps the text from the layout.
            String toolbarTitle = Intent.GetStringExtra("title");
            if (!string.IsNullOrEmpty(toolbarTitle))
            {
                backToDashboard.Text = toolbarTitle;
            }

            addBandButton.Click += OnAddBandButtonClicked;
            addScaleButton.Click += OnAddScaleButtonClicked;
            removeScaleButton.Click += OnRemoveScaleButton_Click;
            removeBandButton.Click += OnRemoveBandClick;
            backToDashboard.Click += BackToDashboard;

            // The receiver holds this activity so that OnReceive can read and change the Bluetooth
            // flags and call EnableBluetooth.
            bluetoothStatusStatusChangeReceiver = new BluetoothStatusChange()
            {
                Activity = this
            };

            InitBluetoothBroadcastReceiver();

            GoogleAnalyticsHelper.SendAppView(this);
        }



        /// <summary>
        /// Checks the network, disables the scale's remove button while the question is open, and
        /// on Yes unregisters the band on a background task. The band leaves the database and both
        /// cached lists only after the server reports success. The band area then switches to its
        /// add button.
        /// </summary>
        private void OnRemoveBandClick(object sender, EventArgs e)
        {
            // CheckInternetConnectionOn returns true when there is no connection, after it has
            // queued its own dialog, so nothing else happens while offline.
            if (CheckInternetConnectionOn())
                return;

            // Stays disabled until the server call ends or the user picks No. Both paths enable it
            // again.
            removeScaleButton.Enabled = false;
            RunOnUiThread(() =>
            {
                AndroidHUD.AndHUD.Shared.Dismiss(null);
                AlertDialog.Builder builder = new AlertDialog.Builder(this);
                builder.SetTitle("Remove Band Verification");
                builder.SetIcon(Android.Resource.Drawable.IcDialogAlert);
                builder.SetMessage("Do you want to remove Band?");

                // The Yes label uses the negative button slot, No the neutral slot and, elsewhere,
                // Cancel the positive slot. The labels, not the slot names, tell what each button
                // does.
                builder.SetNegativeButton("Yes", (ss, ee) => 
                {
                    // The server call runs off the UI thread, and its result is applied back on
                    // the UI thread through RunOnUiThread.
                    Task.Factory.StartNew(() =>
                    {
                        string deviceCode = "";
                        // The band to remove is looked up in the login response's list. If that
                        // list has no band, the code stays empty and is still sent to
                        // UnRegisterDevice.
                        Device myDevice = GlobalBundle.loginReturn.User.Devices.FirstOrDefault(i => i.DeviceTypeId == PivotalCoreConstant.BAND_DEVICE_TYPE);
                        if (myDevice != null)
                        {
                            deviceCode = myDevice.DeviceCode;
                        }

                        bool removeResult = ServiceHandler.Instance.UnRegisterDevice(GlobalBundle.session.SessionId, deviceCode);
                        RunOnUiThread(() =>
                        {
                            if (removeResult)
                            {
                                // Only ShowAddBandButton is set, so HandlerMessageForBandStates
                                // hides every other band panel and the remove button.
                                DeviceManagerActivity.BandStatus bandStatus = new DeviceManagerActivity.BandStatus()
                                {
                                    ShowAddBandButton = true
                                };

                                mHandler.ObtainMessage(MSG_UPDATE_STATUS_BAND, bandStatus).SendToTarget();
                                Toast.MakeText(this, "Remove Band successfully!", ToastLength.Long).Show();

                                // Local data changes only after the server reports success, so a
                                // failed call leaves the database and both lists as they were.
                                DbDevice removeDevice = Converter.ToDBContract(myDevice);
                                DatabaseHelper.DeleteDevice(removeDevice);

                                // Removed from both cached lists, so a later OnResume, which reads
                                // the login response's list, no longer shows the band's remove
                                // button.
                                GlobalBundle.localUser.Devices.Remove(myDevice);

                                if (GlobalBundle.loginReturn != null && GlobalBundle.loginReturn.User != null)
                                {
                                    GlobalBundle.loginReturn.User.Devices.Remove(myDevice);
                                }
                            }
                            else
                            {
                                builder.Dispose();
                                Toast.MakeText(this, "Remove Band fail!", ToastLength.Long).Show();
                            }

                            removeScaleButton.Enabled = true;
                        });
                    });
                });

                // No ends the removal, so the scale's button is enabled again as after a removal.
                builder.SetNeutralButton("No", delegate { removeScaleButton.Enabled = true; });

                // The dialog is shown only while the activity is not finishing, so no window is
                // attached to a screen that is closing.
                if (!IsFinishing)
                    builder.Show();
            });
        }

        private void SaveSettingCallBack(BluetoothResponse obj)
        {
               
        }

        /// <summary>
        /// Returns true when no network is available, after queuing a "No Internet connection"
        /// dialog on the UI thread, and returns false otherwise. Every caller stops when it gets
        /// true.
        /// </summary>
        private bool CheckInternetConnectionOn()
        {
            if (!HelperMethods.IsNetworkConnectionOn(this, false))
            {
                RunOnUiThread(delegate
                {
                    AlertDialog.Builder builder = new AlertDialog.Builder(this);
                    builder.SetTitle("No Internet connection");
                    builder.SetIcon(Android.Resource.Drawable.IcDialogAlert);
                    builder.SetMessage("Please check your connection and try again");

                    builder.SetPositiveButton("OK", (ss, ee) => { });
                    builder.Show();
                });

                return true;
            }
            else
                return false;
        }



        /// <summary>
        /// Closes this activity and returns to the screen below it in the back stack.
        /// </summary>
        private void BackToDashboard(object sender, EventArgs e)
        {
            this.Finish();
        }

        /// <summary>
        /// Mirror of OnRemoveBandClick for the scale. The band's remove button is disabled while
        /// the dialog and the server call run. The scale is dropped from the database and from both
        /// cached lists only after UnRegisterDevice reports success.
        /// </summary>
        private void OnRemoveScaleButton_Click(object sender, EventArgs e)
        {
            if (CheckInternetConnectionOn())
                return;

            removeBandButton.Enabled = false;

            RunOnUiThread(() =>
            {
                AndroidHUD.AndHUD.Shared.Dismiss(null);
                AlertDialog.Builder builder = new AlertDialog.Builder(this);
                builder.SetTitle("Remove Scale Verification");
                builder.SetIcon(Android.Resource.Drawable.IcDialogAlert);
                builder.SetMessage("Are you want to remove Scale?");

                builder.SetNegativeButton("Yes", (ss, ee) => 
                {
                    Task.Factory.StartNew(() =>
                    {
                        string deviceCode = "";
                        // As with the band, a missing scale leaves the code empty, and the server
                        // call is still made with it.
                        Device myDevice = GlobalBundle.loginReturn.User.Devices.FirstOrDefault(i => i.DeviceTypeId == PivotalCoreConstant.SCALE_DEVICE_TYPE);
                        if (myDevice != null)
                        {
                            deviceCode = myDevice.DeviceCode;
                        }
                        
                        bool removeResult = ServiceHandler.Instance.UnRegisterDevice(GlobalBundle.session.SessionId, deviceCode);

                        RunOnUiThread(() =>
                        {
                            if (removeResult)
                            {
                                // ShowAddScaleButton alone hides every scale panel and the remove
                                // button.
                                DeviceManagerActivity.ScaleStatus scaleStatus = new DeviceManagerActivity.ScaleStatus()
                                {
                                    ShowAddScaleButton = true
                                };

                                mHandler.ObtainMessage(MSG_UPDATE_STATUS_SCALE, scaleStatus).SendToTarget();
                                Toast.MakeText(this, "Remove scale successfully!", ToastLength.Long).Show();

                                DbDevice removeDevice = Converter.ToDBContract(myDevice);
                                DatabaseHelper.DeleteDevice(removeDevice);

                                GlobalBundle.localUser.Devices.Remove(myDevice);

                                if (GlobalBundle.loginReturn != null && GlobalBundle.loginReturn.User != null)
                                {
                                    GlobalBundle.loginReturn.User.Devices.Remove(myDevice);
                                }
                            }
                            else
                            {
                                builder.Dispose();
                                Toast.MakeText(this, "Remove scale fail!", ToastLength.Long).Show();
                            }

                            // Runs after both success and failure, so the band's remove button
                            // works again once the call has ended.
                            removeBandButton.Enabled = true;
                        });
                    });
                });

                // No only re-enables the band's remove button, because nothing has been changed
                // yet.
                builder.SetNeutralButton("No", delegate { removeBandButton.Enabled = true; });

                if (!IsFinishing)
                    builder.Show();
            });
        }
        /// <summary>
        /// This registration listens only for adapter state changes. The filter built here, not the
        /// class attribute, decides which broadcasts reach OnReceive through it.
        /// </summary>
        private void InitBluetoothBroadcastReceiver()
        {
            IntentFilter filter = new IntentFilter();
            filter.AddAction(BluetoothAdapter.ActionStateChanged);
            RegisterReceiver(bluetoothStatusStatusChangeReceiver, filter);
        }

        /// <summary>
        /// Reacts to adapter state changes for its owning activity. On sets canUseBluetooth. Off
        /// turns the adapter back on only when DisableBluetooth caused it, and clears the flag so
        /// that a later switch-off by the user is left alone. Other actions and states are ignored.
        /// </summary>
        [IntentFilter(new[] { Intent.ActionBootCompleted }), BroadcastReceiver(Enabled = true)]
        private class BluetoothStatusChange : BroadcastReceiver
        {
            public DeviceManagerActivity Activity;

            public override void OnReceive(Context context, Intent intent)
            {
                if (intent.Action == BluetoothAdapter.ActionStateChanged)
                {
                    // A missing extra gives -1, which matches no case and is ignored.
                    int blueToothState = intent.GetIntExtra(BluetoothAdapter.ExtraState, -1);
                    switch (blueToothState)
                    {
                        case (int)Android.Bluetooth.State.On:
                            if (Activity != null)
                                Activity.canUseBluetooth = true;
                            break;

                        case (int)Android.Bluetooth.State.Off:
                            //is auto turn off?
                            if (Activity.isAutoTurnOffBluetooth)
                            {
                                // Turning the adapter on again and clearing the flag completes the
                                // restart that DisableBluetooth began after too many failed finds.
                                Activity.EnableBluetooth();
                                Activity.isAutoTurnOffBluetooth = false;
                            }
                            break;

                    }
                }
            }
        }

        /// <summary>
        /// Inflates the dashboard menu. Whatever item is picked, OnOptionsItemSelected just
        /// finishes the activity.
        /// </summary>
        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            MenuInflater.Inflate(Resource.Menu.menu_dashboard, menu);
            return true;
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            this.Finish();
            return true;
        }

        /// <summary>
        /// Reports the start of the visible period to Google Analytics. OnStop reports its end.
        /// </summary>
        protected override void OnStart()
        {
            base.OnStart();
            GoogleAnalytics.GetInstance(this).ReportActivityStart(this);
        }

        protected override void OnStop()
        {
            base.OnStop();
            GoogleAnalytics.GetInstance(this).ReportActivityStop(this);
        }

        /// <summary>
        /// Unregisters the receiver that OnCreate registered. An exception from UnregisterReceiver,
        /// such as the one raised for a receiver that is not registered, is logged and ignored.
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();

            try
            {
                if (bluetoothStatusStatusChangeReceiver != null)
                {
                    UnregisterReceiver(bluetoothStatusStatusChangeReceiver);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
        }

        /// <summary>
        /// When the screen is left, the progress HUD is closed, the shared manager's search is
        /// stopped and deviceCode is cleared. A device found before the pause is therefore offered
        /// again by a new search.
        /// </summary>
        protected override void OnPause()
        {
            base.OnPause();
            AndroidHUD.AndHUD.Shared.Dismiss(null);
            HandlingSystemEvent();
            ResetDeviceValue();
        }

        /// <summary>
        /// After the base class has handled the back press, clears the remembered device code and
        /// address.
        /// </summary>
        public override void OnBackPressed()
        {
            base.OnBackPressed();
            ResetDeviceValue();
        }

        /// <summary>
        /// Stops any running search, then shows the remove button for each device type already in
        /// the login response's list. If the list holds neither type, no message is sent and the
        /// views keep their current visibility.
        /// </summary>
        protected override void OnResume()
        {
            base.OnResume();

            HandlingSystemEvent();

            if (GlobalBundle.loginReturn.User.Devices.Count > 0)
            {
                if (GlobalBundle.loginReturn.User.Devices.Any(p => p.DeviceTypeId == PivotalCoreConstant.SCALE_DEVICE_TYPE))
                {
                    // ShowRemoveScaleButton alone also hides the add button and every scale panel,
                    // for example a stand-on-scale prompt left from an earlier search.
                    DeviceManagerActivity.ScaleStatus scaleviewState = new DeviceManagerActivity.ScaleStatus()
                    {
                        ShowRemoveScaleButton = true
                    };

                    mHandler.ObtainMessage(MSG_UPDATE_STATUS_SCALE, scaleviewState).SendToTarget();
                }

                if (GlobalBundle.loginReturn.User.Devices.Any(p => p.DeviceTypeId == PivotalCoreConstant.BAND_DEVICE_TYPE))
                {
                    DeviceManagerActivity.BandStatus bandviewState = new DeviceManagerActivity.BandStatus()
                    {
                        ShowRemoveBandButton = true

                    };

                    mHandler.ObtainMessage(MSG_UPDATE_STATUS_BAND, bandviewState).SendToTarget();
                }
            }
        }

        /// <summary>
        /// Stops the shared manager's search when a manager exists. Errors are logged, not
        /// rethrown. Both OnPause and OnResume call it.
        /// </summary>
        void HandlingSystemEvent()
        {
            if (BluetoothHelper.GlobalBandBluetoothManager != null)
            {
                try
                {
                    BluetoothHelper.GlobalBandBluetoothManager.StopSearchAndKeepConnection();
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.ToString());
                }
            }
        }

        void InitializeComponents()
        {
            // Get the default adapter
            BluetoothAdapter btAdapter = BluetoothAdapter.DefaultAdapter;
            if (btAdapter == null)
            {
                Toast.MakeText(this, "Bluetooth is not available", ToastLength.Long).Show();
                Finish();
            }
            else if (!btAdapter.IsEnabled)
            {
                // Bluetooth is not enabled. Request to turn it on.
                Intent enableBtIntent = new Intent(BluetoothAdapter.ActionRequestEnable);
                StartActivityForResult(enableBtIntent, REQUEST_ENABLE_BT);
            }
        }

        /// <summary>
        /// Clears deviceCode so the first device of this search is never taken for a repeat. It
        /// then starts a search with an empty list, and ScanningResult receives every result.
        /// </summary>
        private void ScanDevices(BluetoothConstant.DeviceType deviceType)
        {
            deviceCode = string.Empty;
            BluetoothHelper.GlobalBandBluetoothManager.SearchAndKeepConnection(new List<string>(), ScanningResult, deviceType);
        }

        /// <summary>
        /// Shows a "no band" toast, stops the search and counts the failure in the persisted retry
        /// count. Below the maximum the count rises by one. At the maximum it goes back to 0 and
        /// DisableBluetooth restarts the adapter. For example, a stored count one below the maximum
        /// reaches it, and the next failure resets it and toggles Bluetooth.
        /// </summary>
        public void ScanBandTimedOut()
        {
            RunOnUiThread(() =>
                {
                    Toast.MakeText(this, "No band found. Please try again.", ToastLength.Long).Show();
                    AndroidHUD.AndHUD.Shared.Dismiss(null);
                    try
                    {
                        if (BluetoothHelper.GlobalBandBluetoothManager != null)
                        {
                            BluetoothHelper.GlobalBandBluetoothManager.StopSearchAndKeepConnection();
                        }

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
                    catch (Exception ex)
                    {
                        System.Console.WriteLine(ex.ToString());
                    }

                 });
        }

        /// <summary>
        /// Callback for every search result. SUCCESS passes the ids to FoundBandDevice or
        /// FoundScaleDevice, and FAILED shows a not-found dialog for that device type. INVALID
        /// carries no usable type, so the isScaningBand and isScanningScale flags decide which
        /// search failed; if both are set, both dialogs are shown. STATE_CHANGE and other codes are
        /// ignored.
        /// </summary>
        private void ScanningResult(BluetoothResponse response)
        {
            Action showMessageFailTextView;
            switch (response.StatusCode)
            {
                case BluetoothConstant.BluetoothStatus.SUCCESS:
                    {
                        if (response.DeviceType.Equals(BluetoothConstant.DeviceType.BAND))
                        {
                            FoundBandDevice(response.BluetoothId, response.DeviceId);
                        }
                        else if (response.DeviceType.Equals(BluetoothConstant.DeviceType.SCALE))
                        {
                            // Blocks the thread that delivered the callback for one second before
                            // the scale is handled. A band is handled at once.
                            Thread.Sleep(1000);
                            FoundScaleDevice(response.BluetoothId, response.DeviceId);
                        }
                    }
                    break;

                case BluetoothConstant.BluetoothStatus.FAILED:
                    {
                        if (response.DeviceType.Equals(BluetoothConstant.DeviceType.SCALE))
                        {
                            showMessageFailTextView = new Action(() =>
                            {
                                // The scale area goes back to its add button before the dialog
                                // appears.
                                DeviceManagerActivity.ScaleStatus scaleStatus = new DeviceManagerActivity.ScaleStatus()
                                {
                                    ShowAddScaleButton = true
                                };
                                mHandler.ObtainMessage(MSG_UPDATE_STATUS_SCALE, scaleStatus).SendToTarget();


                                AlertDialog.Builder builder = new AlertDialog.Builder(this);
                                builder.SetTitle("Scale not found");
                                builder.SetIcon(Android.Resource.Drawable.IcDialogAlert);
                                builder.SetMessage("Stand on scale to make sure the Scale is on.");
                                // ClosePopupNotFoundScale only dismisses the progress HUD; the
                                // dialog closes itself when its button is pressed.
                                builder.SetNegativeButton("Ok", (ss, ee) => ClosePopupNotFoundScale());

                                if (!IsFinishing)
                                {
                                    builder.Show();
                                }
                            });
                            RunOnUiThread(showMessageFailTextView);
                        }
                        else if (response.DeviceType.Equals(BluetoothConstant.DeviceType.BAND))
                        {
                            showMessageFailTextView = new Action(() =>
                            {
                                // For a band, only the not-added panel is shown, with both buttons
                                // hidden. The add button comes back through the
                                // ResetUIWhenAddBandFail posted below.
                                DeviceManagerActivity.BandStatus bandStatus = new DeviceManagerActivity.BandStatus()
                                {
                                    ShowBandNotAddState = true
                                };

                                mHandler.ObtainMessage(MSG_UPDATE_STATUS_BAND, bandStatus).SendToTarget();

                                AlertDialog.Builder builder = new AlertDialog.Builder(this);
                                builder.SetTitle("Add band");
                                builder.SetIcon(Android.Resource.Drawable.IcDialogAlert);
                                builder.SetMessage("Band not found.");
                                builder.SetNegativeButton("Ok", (ss, ee) => ClosePopupNotFoundScale());

                                if (!IsFinishing)
                                {
                                    builder.Show();
                                }
                            });
                            RunOnUiThread(showMessageFailTextView);

                            // After "band not found", the add button is restored five seconds
                            // later. The scan is over, so adding a scale is allowed again.
                            mHandler.PostDelayed(ResetUIWhenAddBandFail, 5000);
                            isScaningBand = false;
                        }
                        else if (response.DeviceType.Equals(BluetoothConstant.DeviceType.INVALID))
                        {
                            // Each flag is cleared after its dialog is queued, so a second INVALID
                            // result for the same search shows no dialog.
                            if (isScaningBand)
                            {
                                // Here the add button returns at once, not after the five-second
                                // delay of the FAILED path.
                                ResetUIWhenAddBandFail();
                                showMessageFailTextView = new Action(() =>
                                {
                                    AlertDialog.Builder builder = new AlertDialog.Builder(this);
                                    builder.SetTitle("Add band");
                                    builder.SetIcon(Android.Resource.Drawable.IcDialogAlert);
                                    builder.SetMessage("Band not found.");
                                    builder.SetNegativeButton("Ok", (ss, ee) => ClosePopupNotFoundScale());

                                    if (!IsFinishing)
                                    {
                                        builder.Show();
                                    }
                                });
                                RunOnUiThread(showMessageFailTextView);
                                isScaningBand = false;
                            }

                            if (isScanningScale)
                            {
                                ResetUIWhenAddScaleFail();
                                showMessageFailTextView = new Action(() =>
                                {
                                    AlertDialog.Builder builder = new AlertDialog.Builder(this);
                                    builder.SetTitle("Add scale");
                                    builder.SetIcon(Android.Resource.Drawable.IcDialogAlert);
                                    builder.SetMessage("Scale not found.");
                                    builder.SetNegativeButton("Ok", (ss, ee) => ClosePopupNotFoundScale());

                                    if (!IsFinishing)
                                    {
                                        builder.Show();
                                    }
                                });
                                RunOnUiThread(showMessageFailTextView);
                                isScanningScale = false;
                            }

                        }
                    }
                    break;
                case BluetoothConstant.BluetoothStatus.STATE_CHANGE:
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// An empty system id counts as a failed find. The add button returns, the search stops,
        /// and the persisted retry count rises, or at its maximum resets to 0 and restarts
        /// Bluetooth. A non-empty id that differs from deviceCode is remembered and opens a
        /// verification dialog. Yes registers the scale, No resumes the search a second later, and
        /// Cancel stops the search and returns to the add button.
        /// </summary>
        private void FoundScaleDevice(string alternativeAddress, string systemId)
        {
            Action actionRestartBluetooth;
            if (string.IsNullOrEmpty(systemId))
            {
                actionRestartBluetooth = new Action(() =>
                {
                    DeviceManagerActivity.ScaleStatus viewState = new DeviceManagerActivity.ScaleStatus()
                    {
                        ShowAddScaleButton = true
                    };
                    mHandler.ObtainMessage(MSG_UPDATE_STATUS_SCALE, viewState).SendToTarget();

                    // reset current scan
                    if (BluetoothHelper.GlobalBandBluetoothManager != null)
                    {
                        BluetoothHelper.GlobalBandBluetoothManager.StopSearchAndKeepConnection();
                        deviceCode = string.Empty;
                    }
                });
                RunOnUiThread(actionRestartBluetooth);

                // The retry count is handled on the calling thread, right after the UI reset has
                // been queued.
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
            else
            {
                // A device reported again while its dialog is open, or after No, is ignored. After
                // No, this makes the resumed search move on to a different scale.
                if (systemId == deviceCode)
                    return;

                deviceCode = systemId;

                RunOnUiThread(() =>
                {
                    AndroidHUD.AndHUD.Shared.Dismiss(null);
                    AlertDialog.Builder builder = new AlertDialog.Builder(this);
                    builder.SetTitle("Scale Verification");
                    builder.SetIcon(Android.Resource.Drawable.IcDialogAlert);
                    builder.SetMessage("Do you see the bluetooth icon on your scale?");
                    builder.SetNegativeButton("Yes", (ss, ee) =>
                    {
                        DeviceManagerActivity.ScaleStatus viewState = new DeviceManagerActivity.ScaleStatus()
                        {
                            ShowSyncingScaleState = true
                        };

                        // The syncing panel is shown and the search is stopped before the server
                        // call begins.
                        mHandler.ObtainMessage(MSG_UPDATE_STATUS_SCALE, viewState).SendToTarget();

                        if (BluetoothHelper.GlobalBandBluetoothManager != null)
                        {
                            BluetoothHelper.GlobalBandBluetoothManager.StopScanForDevice();
                        }

                        Task.Factory.StartNew(() =>
                        {
                            try
                            {
                                // A new Device with id 0 and the found code. Only the result of
                                // the server call decides whether the local lists change.
                                device = new Device()
                                {
                                    DeviceId = 0,
                                    DeviceCode = deviceCode,
                                    DeviceTypeId = PivotalCoreConstant.SCALE_DEVICE_TYPE
                                };
                                bool registerResult = ServiceHandler.Instance.RegisterDevice(GlobalBundle.session.SessionId, device);
                                if (registerResult)
                                {
                                    viewState = new DeviceManagerActivity.ScaleStatus()
                                    {
                                        ShowScaleAddedState = true
                                    };

                                    // On success the added panel stays for two seconds, then the
                                    // remove button appears. The sleep runs on the background
                                    // task, not on the UI thread.
                                    mHandler.ObtainMessage(MSG_UPDATE_STATUS_SCALE, viewState).SendToTarget();

                                    Thread.Sleep(2000);

                                    viewState = new DeviceManagerActivity.ScaleStatus()
                                    {
                                        ShowRemoveScaleButton = true
                                    };

                                    mHandler.ObtainMessage(MSG_UPDATE_STATUS_SCALE, viewState).SendToTarget();

                                    isScanningScale = false;

                                    if (GlobalBundle.localUser != null && GlobalBundle.localUser.Devices != null)
                                    {
                                        // Any scale already in the list is filtered out before the
                                        // new one is added, so the list holds at most one scale
                                        // afterwards.
                                        if (GlobalBundle.localUser.Devices.Any(i => i.DeviceTypeId == PivotalCoreConstant.SCALE_DEVICE_TYPE))
                                        {
                                            GlobalBundle.localUser.Devices = GlobalBundle.localUser.Devices.Where(i => i.DeviceTypeId != PivotalCoreConstant.SCALE_DEVICE_TYPE).ToList();
                                            GlobalBundle.localUser.Devices.Add(device);
                                        }
                                        else
                                        {
                                            GlobalBundle.localUser.Devices.Add(device);
                                        }
                                    }
                                    // Same replacement in the login response's list, which
                                    // OnResume and the remove handlers read.
                                    if (GlobalBundle.loginReturn != null && GlobalBundle.loginReturn.User != null)
                                    {
                                        if (GlobalBundle.loginReturn.User.Devices.Any(i => i.DeviceTypeId == PivotalCoreConstant.SCALE_DEVICE_TYPE))
                                        {
                                            GlobalBundle.loginReturn.User.Devices = GlobalBundle.loginReturn.User.Devices.Where(i => i.DeviceTypeId != PivotalCoreConstant.SCALE_DEVICE_TYPE).ToList();
                                            GlobalBundle.loginReturn.User.Devices.Add(device);
                                        }
                                        else
                                        {
                                            GlobalBundle.loginReturn.User.Devices.Add(device);
                                        }
                                    }
                                    // The scale is saved to the database, then the user's profile
                                    // is sent to the scale under this device's code.
                                    DbDevice dbDevice = Converter.ToDBContract(device);
                                    DatabaseHelper.InsertOrUpdateDevice(dbDevice);
                                    SetSettingOnScale(dbDevice.DeviceCode);
                                    isScanningScale = false;
                                }
                                else
                                {
                                    // When the server refuses, the not-added panel stays for two
                                    // seconds, then the add button returns.
                                    isScanningScale = false;
                                    viewState = new DeviceManagerActivity.ScaleStatus()
                                    {
                                        ShowScaleNotAddState = true
                                    };

                                    mHandler.ObtainMessage(MSG_UPDATE_STATUS_SCALE, viewState).SendToTarget();
                                    Thread.Sleep(2000);

                                    viewState = new DeviceManagerActivity.ScaleStatus()
                                    {
                                        ShowAddScaleButton = true
                                    };

                                    mHandler.ObtainMessage(MSG_UPDATE_STATUS_SCALE, viewState).SendToTarget();
                                }
                            }
                            catch (Exception ex)
                            {
                                Console.WriteLine(ex.ToString());

                                // An exception in this task shows the not-added panel, and five
                                // seconds later HideMessageOfScanScalefailed brings the add button
                                // back. deviceCode is cleared, so the same scale can be offered
                                // again.
                                viewState = new DeviceManagerActivity.ScaleStatus()
                                {
                                    ShowScaleNotAddState = true
                                };

                                mHandler.ObtainMessage(MSG_UPDATE_STATUS_SCALE, viewState).SendToTarget();
                                mHandler.PostDelayed(HideMessageOfScanScalefailed, 5000);

                                isScanningScale = false;
                                ResetDeviceValue();
                            }
                        });
                    });

                    // No keeps deviceCode, so when ContinueFindDevice resumes the search a second
                    // later, this scale is skipped.
                    builder.SetNeutralButton("No", (ss, ee) => mHandler.PostDelayed(ContinueFindDevice, 1000));
                    // Cancel stops the search, returns the scale area to its add button and clears
                    // deviceCode and isScanningScale, which ends the scale search.
                    builder.SetPositiveButton("Cancel", (ss, ee) =>
                        {
                            RunOnUiThread(() =>
                            {
                                if (BluetoothHelper.GlobalBandBluetoothManager != null)
                                {
                                    BluetoothHelper.GlobalBandBluetoothManager.StopSearchAndKeepConnection();
                                }
                            });

                            DeviceManagerActivity.ScaleStatus viewState = new DeviceManagerActivity.ScaleStatus()
                            {
                                ShowAddScaleButton = true
                            };

                            mHandler.ObtainMessage(MSG_UPDATE_STATUS_SCALE, viewState).SendToTarget();

                            ResetDeviceValue();
                            isScanningScale = false;
                        }
                    );

                    if (!IsFinishing)
                    {
                        builder.Show();
                    }
                });
            }
        }

        /// <summary>
        /// Called directly and through PostDelayed. It queues the band add-button state on the UI
        /// thread, which hides every other band panel.
        /// </summary>
        private void ResetUIWhenAddBandFail()
        {
            RunOnUiThread(() =>
                {
                    DeviceManagerActivity.BandStatus viewState = new DeviceManagerActivity.BandStatus()
                    {
                        ShowAddBandButton = true
                    };

                    mHandler.ObtainMessage(MSG_UPDATE_STATUS_BAND, viewState).SendToTarget();
                }
            );
        }

        /// <summary>
        /// Scale counterpart of ResetUIWhenAddBandFail: queues a state that shows only the scale's
        /// add button.
        /// </summary>
        private void ResetUIWhenAddScaleFail()
        {
            RunOnUiThread(() =>
              {
                  DeviceManagerActivity.ScaleStatus viewState = new DeviceManagerActivity.ScaleStatus()
                  {
                      ShowAddScaleButton = true
                  };

                  mHandler.ObtainMessage(MSG_UPDATE_STATUS_SCALE, viewState).SendToTarget();
              }
            );
        }

        /// <summary>
        /// Runs on the UI thread, queued from the registration task. Builds the setup bytes from
        /// the cached user's id, height, gender, age and weight, points the shared manager's
        /// DeviceId at the given code and sends the bytes with no callback.
        /// </summary>
        private void SetSettingOnScale(string deviceId)
        {
            RunOnUiThread(() =>
                {
                    User globalUser = GlobalBundle.localUser;
                    // Age defaults to 1 when the birth date is empty or unparsable. A failed
                    // TryParse leaves DateTime.MinValue, whose year is 1, and the check below
                    // skips it. A birthday later this year is not counted yet, so a birth in
                    // December 1990 read in January 2020 gives 29.
                    int currentAge = 1;

                    if (!string.IsNullOrEmpty(globalUser.DateOfBirth))
                    {
                        DateTime birthday;
                        DateTime.TryParse(globalUser.DateOfBirth, out birthday);

                        if (birthday.Year > 1)
                        {
                            currentAge = HelperMethods.GetAge(birthday);
                        }
                    }

                    // Any stored unit other than exactly "Imperial", including an empty one, sends
                    // metric values.
                    bool isInMetric = UserDefaultsHelper.GetMeasurementUnit() != "Imperial";

                    // Height starts from the profile's metric height, truncated to whole units.
                    // Each .Value here throws when its nullable is empty, so the profile needs a
                    // height, a user id and a gender.
                    int userHeight = (int)globalUser.HeightMetric.Value;
                    // The scale receives weight in hundredths. A last recorded weight of 72.5
                    // becomes 7250. A weight of 0 for today falls back to the weight from the
                    // login response, again times 100, or 0 when the profile has no weight.
                    int userWeight = (int)(DatabaseHelper.GetLastWeightForDate(DateTime.Now).Value * 100);
                    if (userWeight == 0)
                    {
                        userWeight = (int)(GlobalBundle.loginReturn.User.WeightMetric.HasValue ? GlobalBundle.loginReturn.User.WeightMetric * 100 : 0).Value;
                    }

                    DBUser dbUser = DatabaseHelper.GetCurrentUser();
                    // A positive height in the database user overrides the profile's. For example,
                    // a profile height of 170.6 gives 170, but a stored height of 172 gives 172.
                    if (dbUser != null && dbUser.Height > 0)
                    {
                        userHeight = (int)dbUser.Height;
                    }

                    byte[] dataSetScale = CommonBusiness.GetDataToSetupScale(globalUser.UserId.Value, userHeight, globalUser.Gender.Value,
                               currentAge, 90, 90, userWeight, isInMetric);
                    // DeviceId is set to the code just registered before the bytes are sent.
                    BluetoothHelper.GlobalBandBluetoothManager.DeviceId = deviceId;
                    BluetoothHelper.GlobalBandBluetoothManager.SetSettingOnScale(dataSetScale, null);
                }
            );
        }

        /// <summary>
        /// Same shape as FoundScaleDevice. An empty id shows the not-added panel, brings the add
        /// button back five seconds later, stops the search and counts the failure, which may
        /// restart Bluetooth. A new id opens a dialog. Yes registers the band, No resumes the
        /// search a second later and skips this band, and Cancel stops the search and returns to
        /// the add button.
        /// </summary>
        private void FoundBandDevice(string alternativeAddress, string systemId)
        {
            Action actionRestartBluetooth;
            if (string.IsNullOrEmpty(systemId))
            {
                actionRestartBluetooth = new Action(() =>
                    {
                        DeviceManagerActivity.BandStatus viewStateBandStatus = new DeviceManagerActivity.BandStatus()
                        {
                            ShowBandNotAddState = true
                        };

                        mHandler.ObtainMessage(MSG_UPDATE_STATUS_BAND, viewStateBandStatus).SendToTarget();
                        mHandler.PostDelayed(ResetUIWhenAddBandFail, 5000);

                        // reset current scan
                        if (BluetoothHelper.GlobalBandBluetoothManager != null)
                        {
                            BluetoothHelper.GlobalBandBluetoothManager.StopSearchAndKeepConnection();
                            deviceCode = string.Empty;
                        }
                    }
                );
                RunOnUiThread(actionRestartBluetooth);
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
            else
            {
                if (systemId == deviceCode)
                    return;

                deviceCode = systemId;

                RunOnUiThread(() =>
                {
                    AndroidHUD.AndHUD.Shared.Dismiss(null);
                    AlertDialog.Builder builder = new AlertDialog.Builder(this);
                    builder.SetTitle("Band Verification");
                    builder.SetIcon(Android.Resource.Drawable.IcDialogAlert);
                    builder.SetMessage("Please tap the button on your band and confirm Yes if you see the bluetooth icon on your Band. If not, please select No so that we will look for another Band or Cancel to go back to Settings screen?");
                    builder.SetNegativeButton("Yes", (ss, ee) =>
                    {
                        DeviceManagerActivity.BandStatus viewState = new DeviceManagerActivity.BandStatus()
                        {
                            ShowSyncingBandState = true
                        };

                        mHandler.ObtainMessage(MSG_UPDATE_STATUS_BAND, viewState).SendToTarget();

                        if (BluetoothHelper.GlobalBandBluetoothManager != null)
                        {
                            // Before registration, the manager gets the stored settings array and
                            // the units array.
                            BluetoothHelper.GlobalBandBluetoothManager.StopKeepConnectionAndResetTime(UserDefaultsHelper.GetSettingsArray(false), UserDefaultsHelper.GetUnitsArray(this));
                        }

                        Task.Factory.StartNew(() =>
                        {
                            bool registerResult;
                            DbDevice myDevice;
                            try
                            {
                                device = new Device()
                                {
                                    DeviceId = 0,
                                    DeviceCode = deviceCode,
                                    DeviceTypeId = PivotalCoreConstant.BAND_DEVICE_TYPE
                                };
                                registerResult = ServiceHandler.Instance.RegisterDevice(GlobalBundle.session.SessionId, device);

                                if (registerResult)
                                {
                                    if (GlobalBundle.localUser != null && GlobalBundle.localUser.Devices != null)
                                    {
                                        if (GlobalBundle.localUser.Devices.Any(i => i.DeviceTypeId == PivotalCoreConstant.BAND_DEVICE_TYPE))
                                        {
                                            GlobalBundle.localUser.Devices = GlobalBundle.localUser.Devices.Where(i => i.DeviceTypeId != PivotalCoreConstant.BAND_DEVICE_TYPE).ToList();
                                            GlobalBundle.localUser.Devices.Add(device);
                                        }
                                        else
                                        {
                                            GlobalBundle.localUser.Devices.Add(device);
                                        }
                                    }

                                    if (GlobalBundle.loginReturn != null && GlobalBundle.loginReturn.User != null)
                                    {
                                        if (GlobalBundle.loginReturn.User.Devices.Any(i => i.DeviceTypeId == PivotalCoreConstant.BAND_DEVICE_TYPE))
                                        {
                                            GlobalBundle.loginReturn.User.Devices = GlobalBundle.loginReturn.User.Devices.Where(i => i.DeviceTypeId != PivotalCoreConstant.BAND_DEVICE_TYPE).ToList();
                                            GlobalBundle.loginReturn.User.Devices.Add(device);

                                        }
                                        else
                                        {
                                            GlobalBundle.loginReturn.User.Devices.Add(device);
                                        }
                                    }

                                    // After success, the band is saved to the database and the
                                    // stored service sync date is set to an empty string.
                                    myDevice = Converter.ToDBContract(device);
                                    DatabaseHelper.InsertOrUpdateDevice(myDevice);
                                    UserDefaultsHelper.SetServiceSyncDate("");

                                    // The remove button appears five seconds after success through
                                    // ShowUIWhenAddBandSuccess, which also clears isScaningBand.
                                    // Until then the syncing panel stays.
                                    mHandler.PostDelayed(ShowUIWhenAddBandSuccess, 5000);
                                }
                                else
                                {
                                    // When the server refuses, the not-added panel appears,
                                    // isScaningBand is cleared, and the add button returns five
                                    // seconds later.
                                    RunOnUiThread(() =>
                                    {
                                        viewState = new DeviceManagerActivity.BandStatus()
                                        {
                                            ShowBandNotAddState = true
                                        };

                                        mHandler.ObtainMessage(MSG_UPDATE_STATUS_BAND, viewState).SendToTarget();
                                    });
                                    isScaningBand = false;
                                    mHandler.PostDelayed(ResetUIWhenAddBandFail, 5000);
                                }
                            }
                            catch (Exception ex)
                            {
                                // An exception takes the same path as a refusal, and also clears
                                // deviceCode so the same band can be offered again.
                                Console.WriteLine(ex.ToString());
                                RunOnUiThread(() =>
                                {
                                    viewState = new DeviceManagerActivity.BandStatus()
                                    {
                                        ShowBandNotAddState = true
                                    };

                                    mHandler.ObtainMessage(MSG_UPDATE_STATUS_BAND, viewState).SendToTarget();
                                });
                                isScaningBand = false;
                                mHandler.PostDelayed(ResetUIWhenAddBandFail, 5000);
                                ResetDeviceValue();
                            }
                        });
                    });

                    // No keeps deviceCode, so the band just declined is skipped when the search
                    // resumes a second later.
                    builder.SetNeutralButton("No", (ss, ee) => mHandler.PostDelayed(ContinueFindDevice, 1000));
                    builder.SetPositiveButton("Cancel", (ss, ee) =>
                      {
                          RunOnUiThread(() =>
                              {
                                  if (BluetoothHelper.GlobalBandBluetoothManager != null)
                                  {
                                      BluetoothHelper.GlobalBandBluetoothManager.StopSearchAndKeepConnection();
                                  }

                                  DeviceManagerActivity.BandStatus viewStateBandStatus = new DeviceManagerActivity.BandStatus()
                                  {
                                      ShowAddBandButton = true
                                  };

                                  mHandler.ObtainMessage(MSG_UPDATE_STATUS_BAND, viewStateBandStatus).SendToTarget();
                              }
                          );

                          // Clearing the flag lets the add-scale button work again after Cancel.
                          isScaningBand = false;
                          ResetDeviceValue();
                      }
                    );

                    if (!IsFinishing)
                    {
                        builder.Show();
                    }
                });
            }
        }

        /// <summary>
        /// Posted five seconds after a band registers. It shows only the remove button and ends the
        /// band search, so a scale can be added again.
        /// </summary>
        private void ShowUIWhenAddBandSuccess()
        {
            RunOnUiThread(() =>
                {
                    DeviceManagerActivity.BandStatus bandStatus = new DeviceManagerActivity.BandStatus()
                    {
                        ShowRemoveBandButton = true
                    };

                    mHandler.ObtainMessage(MSG_UPDATE_STATUS_BAND, bandStatus).SendToTarget();
                    isScaningBand = false;
                }
            );
        }

        /// <summary>
        /// Resumes the shared manager's search on the UI thread. deviceCode is not changed, so the
        /// device just declined is still skipped.
        /// </summary>
        private void ContinueFindDevice()
        {
            RunOnUiThread(() =>
                {
                    BluetoothHelper.GlobalBandBluetoothManager.ResumeSearchAndKeepConnection();
                }
            );
        }

        /// <summary>
        /// Does nothing while a band search runs. Without an adapter it only shows a toast. With
        /// the adapter off it asks the system to turn it on and returns, so the user has to tap
        /// again afterwards. Otherwise it shows the stand-on-scale prompt, waits half a second on a
        /// background task, then marks the scale search as running and starts it on the UI thread.
        /// </summary>
        private void OnAddScaleButtonClicked(object sender, System.EventArgs e)
        {
            if (isScaningBand)
                return;

            // Get the default adapter
            BluetoothAdapter btAdapter = BluetoothAdapter.DefaultAdapter;
            if (btAdapter == null)
            {
                Toast.MakeText(this, "Bluetooth is not available", ToastLength.Long).Show();
                return;
            }

            if (!btAdapter.IsEnabled)
            {
                // Bluetooth is not enabled. Request to turn it on.
                Intent enableBtIntent = new Intent(BluetoothAdapter.ActionRequestEnable);
                StartActivityForResult(enableBtIntent, REQUEST_ENABLE_BT);
                return;
            }

            stateStandOnScale.Visibility = Android.Views.ViewStates.Visible;

            Task.Factory.StartNew(() => 
            { 
                Thread.Sleep(500);
                RunOnUiThread(() =>
                {
                    // The flag is set only here, half a second after the click, so it is still
                    // false while the wait runs.
                    isScanningScale = true;
                    ScanDevices(BluetoothConstant.DeviceType.SCALE);
                });
            });
        }

        /// <summary>
        /// Band counterpart of OnAddScaleButtonClicked. It does nothing while a scale search runs,
        /// shows the press-button prompt, and starts the band search after half a second.
        /// </summary>
        private void OnAddBandButtonClicked(object sender, System.EventArgs e)
        {
            if (isScanningScale)
                return;

            // Get the default adapter
            BluetoothAdapter btAdapter = BluetoothAdapter.DefaultAdapter;
            if (btAdapter == null)
            {
                Toast.MakeText(this, "Bluetooth is not available", ToastLength.Long).Show();
                return;
            }

            if (!btAdapter.IsEnabled)
            {                   
                Intent enableBtIntent = new Intent(BluetoothAdapter.ActionRequestEnable);
                StartActivityForResult(enableBtIntent, REQUEST_ENABLE_BT);
                return;
            }

            statePressButtonOnBand.Visibility = Android.Views.ViewStates.Visible;

            Task.Factory.StartNew(() =>
            {
                Thread.Sleep(500);
     
                RunOnUiThread(() =>
                    {
                        isScaningBand = true;
                        ScanDevices(BluetoothConstant.DeviceType.BAND);
                    }
                );
            });
        }

        /// <summary>
        /// Applies a ScaleStatus as a full snapshot. Each panel and button is Visible when its flag
        /// is set and Invisible otherwise, so any flag left unset hides its view. For example,
        /// ShowSyncingScaleState alone hides both buttons while syncing. Invisible views keep their
        /// space in the layout.
        /// </summary>
        private void HandlerMessageForScaleStates(DeviceManagerActivity.ScaleStatus scaleStatus)
        {
            stateStandOnScale.Visibility = scaleStatus.ShowStandOnScaleState ? Android.Views.ViewStates.Visible : Android.Views.ViewStates.Invisible;
            stateSyncingScale.Visibility = scaleStatus.ShowSyncingScaleState ? Android.Views.ViewStates.Visible : Android.Views.ViewStates.Invisible;
            stateScaleNotAdded.Visibility = scaleStatus.ShowScaleNotAddState ? Android.Views.ViewStates.Visible : Android.Views.ViewStates.Invisible;
            stateScaleAdded.Visibility = scaleStatus.ShowScaleAddedState ? Android.Views.ViewStates.Visible : Android.Views.ViewStates.Invisible;

            addScaleButton.Visibility = scaleStatus.ShowAddScaleButton ? Android.Views.ViewStates.Visible : Android.Views.ViewStates.Invisible;
            removeScaleButton.Visibility = scaleStatus.ShowRemoveScaleButton ? Android.Views.ViewStates.Visible : Android.Views.ViewStates.Invisible;
        }

        /// <summary>
        /// Band counterpart of HandlerMessageForScaleStates. The same rule applies: every unset
        /// flag hides its view.
        /// </summary>
        private void HandlerMessageForBandStates(DeviceManagerActivity.BandStatus bandStatus)
        {                
            statePressButtonOnBand.Visibility = bandStatus.ShowPressButtonOnBand ? Android.Views.ViewStates.Visible : Android.Views.ViewStates.Invisible;
            stateBandNotAdd.Visibility = bandStatus.ShowBandNotAddState ? Android.Views.ViewStates.Visible : Android.Views.ViewStates.Invisible;
            stateSyncingBand.Visibility = bandStatus.ShowSyncingBandState ? Android.Views.ViewStates.Visible : Android.Views.ViewStates.Invisible;

            addBandButton.Visibility = bandStatus.ShowAddBandButton ? Android.Views.ViewStates.Visible : Android.Views.ViewStates.Invisible;
            removeBandButton.Visibility = bandStatus.ShowRemoveBandButton ? Android.Views.ViewStates.Visible : Android.Views.ViewStates.Invisible;
        }

        /// <summary>
        /// Clears deviceCode so the next reported device is treated as new. The address is cleared
        /// as well.
        /// </summary>
        private void ResetDeviceValue()
        {
            deviceCode = string.Empty;
            address = string.Empty;
        }
            
        /// <summary>
        /// Queues the scale's add-button state. It is posted five seconds after an exception during
        /// scale registration.
        /// </summary>
        private void HideMessageOfScanScalefailed()
        {
            RunOnUiThread(() =>
            {
                DeviceManagerActivity.ScaleStatus scaleStatus = new DeviceManagerActivity.ScaleStatus()
                {
                    ShowAddScaleButton = true
                };
                mHandler.ObtainMessage(MSG_UPDATE_STATUS_SCALE, scaleStatus).SendToTarget();
            });
        }
        /// <summary>
        /// Used by the Ok button of every not-found dialog, band dialogs included. It only
        /// dismisses the progress HUD.
        /// </summary>
        private void ClosePopupNotFoundScale()
        {
            AndroidHUD.AndHUD.Shared.Dismiss(null);
        }

        /// <summary>
        /// Snapshot carried in Message.Obj, which must be a Java object; that is why it derives
        /// from Java.Lang.Object. Every flag defaults to false. No message built in this class sets
        /// ShowStandOnScaleState, so each scale message hides the stand-on-scale panel.
        /// </summary>
        private class ScaleStatus : Java.Lang.Object
        {
            public bool ShowStandOnScaleState;
            public bool ShowSyncingScaleState;
            public bool ShowScaleNotAddState;
            public bool ShowScaleAddedState;
            public bool ShowAddScaleButton;
            public bool ShowRemoveScaleButton;
        }

        /// <summary>
        /// Band counterpart of ScaleStatus. No message built in this class sets
        /// ShowPressButtonOnBand, so each band message hides the press-button panel that
        /// OnAddBandButtonClicked shows.
        /// </summary>
        private class BandStatus : Java.Lang.Object
        {
            public bool ShowPressButtonOnBand;
            public bool ShowSyncingBandState;
            public bool ShowBandNotAddState;
            public bool ShowAddBandButton;
            public bool ShowRemoveBandButton;
        }

        #region Handler.ICallback impementation

        /// <summary>
        /// Runs on the UI thread for every message sent through mHandler, chooses a view update by
        /// message code and casts Obj to match. Unknown codes are ignored. Returning false lets the
        /// Handler's own handleMessage run for the same message as well.
        /// </summary>
        public bool HandleMessage(Message msg)
        {
            switch (msg.What)
            {
                case MSG_UPDATE_STATUS_SCALE:
                    ScaleStatus scaleStatus = (ScaleStatus)msg.Obj;
                    HandlerMessageForScaleStates(scaleStatus);
                    break;
                case MSG_UPDATE_STATUS_BAND:
                    BandStatus bandStatus = (BandStatus)msg.Obj;
                    HandlerMessageForBandStates(bandStatus);
                    break;
            }

            return false;
        }

        #endregion Handler.ICallback implementation
    }
}
