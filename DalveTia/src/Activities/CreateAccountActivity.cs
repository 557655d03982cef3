/*
 * Runs the device-pairing step of account creation, where the user can link a band, a scale, or
 * both before moving on to CreateProfileActivity. Tapping an add button starts a background search
 * on the shared BluetoothHelper.GlobalBandBluetoothManager, and results come back through
 * ScanningResult. ScanningResult either opens a confirmation dialog in FoundBandDevice or
 * FoundScaleDevice, or shows a failure state. Every visible state change is sent as a ScaleStatus
 * or BandStatus message through mHandler to HandleMessage, which switches the layouts. Confirmed
 * devices are kept in listDevice with at most one entry per type, and the Next button saves them
 * to the database. Searches that keep finding nothing raise a persisted restart counter; at its
 * limit DisableBluetooth turns Bluetooth off, and the nested receiver turns it back on.
 */
namespace DalveTia.Activities
{
    using Android.App;
    using Android.Bluetooth;
    using Android.Content;
    using Android.Gms.Analytics;
    using Android.OS;
    using Android.Views;
    using Android.Widget;
    using Pivotal.Core;
    using BluetoothHelper = DalveTia.BluetoothHelper;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using AndroidHUD;

    /// <summary>
    /// Create account activity.
    /// </summary>
    [ActivityAttribute(Label = "CreateAccountActivity", Theme ="@style/NoActionBar", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    public class CreateAccountActivity: BaseActivity, Handler.ICallback
    {
        /// <summary>
        /// The message id update status scale.
        /// </summary>
        private  const int MSG_UPDATE_STATUS_SCALE = 1000;

        /// <summary>
        /// The message id update status band.
        /// </summary>
        private const int MSG_UPDATE_STATUS_BAND = 1001;

        /// <summary>
        /// The message cancel alert dialog.
        /// </summary>
        private const int MSG_CANCEL_ALERT_DIALOG = 1002;

        /// <summary>
        /// The request enable bt.
        /// </summary>
        private const int REQUEST_ENABLE_BT = 2;

        /// <summary>
        /// The device code.
        /// </summary>
        private string deviceCode;

        /// <summary>
        /// The address.
        /// </summary>
        private string address;

        /// <summary>
        /// The list device.
        /// </summary>
        private List<GalriVel.Device> listDevice;

        /// <summary>
        /// The bluetooth status change receiver.
        /// </summary>
        private BluetoothStatusChange bluetoothStatusChangeReceiver;

        /// <summary>
        /// The m handler.
        /// </summary>
        private Handler mHandler;

        /// <summary>
        /// The can use bluetooth.
        /// </summary>
        private bool canUseBluetooth = true;

        /// <summary>
        /// The is auto turn off bluetooth.
        /// </summary>
        private bool isAutoTurnOffBluetooth = false;

        /// <summary>
        /// The is found band.
        /// </summary>
        private bool isFoundBand = false;
        
        /// <summary>
        /// The is found scale.
        /// </summary>
        private bool isFoundScale = false;
       
        /// <summary>
        /// The is scanning scale.
        /// </summary>
        private bool isScanningScale = false;

        /// <summary>
        /// The is scanning band.
        /// </summary>
        private bool isScanningBand = false;

        /// <summary>
        /// The restart bluetooth count.
        /// </summary>
        private int restartBluetoothCount = 0;

        /// <summary>
        /// The add band button.
        /// </summary>
        private ImageButton addBandButton;

        /// <summary>
        /// The add scale button.
        /// </summary>
        private ImageButton addScaleButton;

        /// <summary>
        /// The next button.
        /// </summary>
        private ImageView nextButton;

        /// <summary>
        /// The back button.
        /// </summary>
        private ImageView backButton;

        /// <summary>
        /// The state stand on scale.
        /// </summary>
        private RelativeLayout stateStandOnScale;

        /// <summary>
        /// The state syncing scale.
        /// </summary>
        private RelativeLayout stateSyncingScale;
   
        /// <summary>
        /// The state scale not added.
        /// </summary>
        private RelativeLayout stateScaleNotAdded;

        /// <summary>
        /// The state scale added.
        /// </summary>
        private RelativeLayout stateScaleAdded;

        /// <summary>
        /// The layout of band.
        /// </summary>
        private RelativeLayout layoutOfBand;
        
        /// <summary>
        /// The layout of scale.
        /// </summary>
        private RelativeLayout layoutOfScale;

        /// <summary>
        /// The state band not add.
        /// </summary>
        private RelativeLayout stateBandNotAdd;

        /// <summary>
        /// The state band added.
        /// </summary>
        private RelativeLayout stateBandAdded;

        /// <summary>
        /// The state press button on band.
        /// </summary>
        private RelativeLayout statePressButtonOnBand;

        /// <summary>
        /// The bluetooth adapter.
        /// </summary>
        private readonly BluetoothAdapter adapt = BluetoothAdapter.DefaultAdapter;

        /// <summary>
        /// The alert dialog.
        /// </summary>
        private AlertDialog alertDialog;

        /// <summary>
        /// Initializes a new instance of the <see cref="DalveTia.Activities.CreateAccountActivity"/> class.
        /// </summary>
        public CreateAccountActivity()
        {
            // The list is created here so it exists before any callback runs. The Yes handlers in
            // the confirmation dialogs replace any entry of the same type, which keeps at most one
            // band and one scale in it.
            this.listDevice = new List<GalriVel.Device>();
        }

        #region Overrides Activity

        /// <summary>
        /// Raises the create event.
        /// </summary>
        /// <param name="bundle">Bundle.</param>
        protected override void OnCreate(Bundle bundle)
        {
            // The base call has to come first, before any views are touched.
            base.OnCreate(bundle);

            // The handler is given the activity as its callback, so every message posted to it is
            // routed to HandleMessage. It is created on the UI thread here, so it delivers on the
            // UI looper, and OnPause, OnStop and every status update depend on that.
            this.mHandler = new Handler(this);

            // Set our view from the "createaccount" layout resource
            this.SetContentView(Resource.Layout.CreateAccountLayout);

            // Each layout field must be assigned here. HandlerMessageForScaleStates and
            // HandlerMessageForBandStates dereference all of them on every status message, so a
            // wrong resource id would show up later as a null reference.
            this.nextButton = this.FindViewById<ImageView>(Resource.Id.BntNext);

            this.addBandButton = this.FindViewById<ImageButton>(Resource.Id.buttonAddBracelet);
            this.addScaleButton = this.FindViewById<ImageButton>(Resource.Id.buttonAddScale);
            this.stateStandOnScale = this.FindViewById<RelativeLayout>(Resource.Id.layoutScaleStandOnState);
            this.stateSyncingScale = this.FindViewById<RelativeLayout>(Resource.Id.layoutScaleSyncingState);
            this.stateScaleNotAdded = this.FindViewById<RelativeLayout>(Resource.Id.layoutScaleNotAddedState);
            this.stateScaleAdded = this.FindViewById<RelativeLayout>(Resource.Id.layoutScaleAddedState);
            this.stateBandAdded = this.FindViewById<RelativeLayout>(Resource.Id.layoutBandAddedState);
            this.stateBandNotAdd = this.FindViewById<RelativeLayout>(Resource.Id.layoutBandNotAddedState);
            this.layoutOfBand = this.FindViewById<RelativeLayout>(Resource.Id.layoutOfBandState);
            this.layoutOfScale = this.FindViewById<RelativeLayout>(Resource.Id.layoutOfScaleState);

            // The toolbar back image finishes the activity directly; it does not go through the
            // reset steps in OnBackPressed.
            this.backButton = this.FindViewById<ImageView>(Resource.Id.BntBack); 
            this.backButton.Click += this.OnBackButtonClick;
            this.statePressButtonOnBand = this.FindViewById<RelativeLayout>(Resource.Id.layoutPressButtonOnBand);

            this.nextButton.Click += this.OnNextButtonClick;
            this.addBandButton.Click += this.OnAddBandButtonClicked;
            this.addScaleButton.Click += this.OnAddScaleButtonClicked;

            // The receiver keeps a reference back to this activity so it can change
            // canUseBluetooth and isAutoTurnOffBluetooth when the adapter state changes.
            this.bluetoothStatusChangeReceiver = new BluetoothStatusChange() { Activity = this };

            // The receiver is registered once here and unregistered in OnDestroy, so it listens
            // for the whole lifetime of the activity, including while it is stopped.
            this.InitBluetoothBroadcastReceiver();

            // GoogleAnalyticsHelper is given the activity itself, so it reports this screen once
            // per creation.
            GoogleAnalyticsHelper.SendAppView(this);
        }

        /// <summary>
        /// Raises the broadcast receiver.
        /// </summary>
        private void InitBluetoothBroadcastReceiver()
        {
            // Only adapter state changes are subscribed to, which matches the single action that
            // BluetoothStatusChange.OnReceive checks for.
            IntentFilter filter = new IntentFilter();
            filter.AddAction(BluetoothAdapter.ActionStateChanged);
            // Registering the receiver at runtime delivers broadcasts to this particular instance,
            // whose Activity field is set. A copy created by the system from the class attributes
            // would have no Activity.
            this.RegisterReceiver(this.bluetoothStatusChangeReceiver, filter);
        }

        /// <summary>
        /// Raises the create options menu event.
        /// </summary>
        /// <param name="menu">Menu.</param>
        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            // The navigation menu is inflated on every call, and returning true makes it visible.
            this.MenuInflater.Inflate(Resource.Menu.NavigationMenu, menu);
            return true;
        }

        /// <summary>
        /// Raises the options item selected event.
        /// </summary>
        /// <param name="item">Item.</param>
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            // Every menu item closes the activity in the same way; the item is never inspected.
            // Returning true marks the selection as handled.
            this.Finish();
            return true;
        }
       
        /// <summary>
        /// Raises the start event.
        /// </summary>
        protected override void OnStart()
        {
            base.OnStart();

            // Google Analytics
            GoogleAnalytics.GetInstance(this).ReportActivityStart(this);
        }

        /// <summary>
        /// Raises the stop event.
        /// </summary>
        protected override void OnStop()
        {
            base.OnStop();

            // Cancelling the dialog is posted instead of called directly, so it runs on the UI
            // looper after the current lifecycle callback. A dialog left open after the activity
            // is stopped is closed this way.
            this.mHandler.SendEmptyMessage(MSG_CANCEL_ALERT_DIALOG);
            // Stops the Bluetooth search and hides the progress HUD, so no scan results arrive
            // while the screen is not visible.
            this.HandlingSystemEvent();

            // Google Analytics
            GoogleAnalytics.GetInstance(this).ReportActivityStop(this);

        }

        /// <summary>
        /// Raises the destroy event.
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();
            // UnregisterReceiver throws if the receiver is no longer registered. The exception is
            // caught and logged so that destruction still completes.
            try
            {
                if (this.bluetoothStatusChangeReceiver != null)
                {
                    this.UnregisterReceiver(this.bluetoothStatusChangeReceiver);
                }
            }
            catch (System.Exception e)
            {
                Console.WriteLine(e.ToString());
            }
        }

        /// <summary>
        /// Raises the pause event.
        /// </summary>
        protected override void OnPause()
        {
            base.OnPause();

            // OnPause repeats the OnStop cleanup, so the dialog and the search are also ended when
            // another activity only partly covers this one.
            this.mHandler.SendEmptyMessage(MSG_CANCEL_ALERT_DIALOG);
            this.HandlingSystemEvent();
            // Clearing deviceCode means that when the user comes back, the first report of an
            // already seen device is treated as new and opens the dialog again.
            this.ResetDeviceValue();
        }

        /// <summary>
        /// Raises the back pressed event.
        /// </summary>
        public override void OnBackPressed()
        {
            // The base implementation finishes the activity. The reset steps that follow then
            // clear the UI, stop the search and drop the scan flags and device values.
            base.OnBackPressed();

            this.ResetUiDefault();
            // This call has no null check, unlike the call in HandlingSystemEvent.
            BluetoothHelper.GlobalBandBluetoothManager.StopSearchAndKeepConnection();
            this.ResetValueOfScanning();
            this.ResetDeviceValue();
        }

        /// <summary>
        ///  Raises the resume event.
        /// </summary>
        protected override void OnResume()
        {
            base.OnResume();
            // Only the layouts and buttons are reset on resume. The scanning and found flags and
            // listDevice keep their values, so a device confirmed before leaving still lets Next
            // proceed.
            this.ResetUiDefault();
        }

        #endregion

        #region HandlingSystemEvent

        /// <summary>
        /// Method handles when the bluetooth is OFF.
        /// </summary>
        private void HandlingSystemEvent()
        {
            // Shared cleanup for lifecycle exits and for the band write callbacks. It hides the
            // HUD whether or not one is showing, then stops the search while keeping any
            // connection.
            AndHUD.Shared.Dismiss(null);

            if (BluetoothHelper.GlobalBandBluetoothManager != null)
            {
                // Any failure while stopping the search is only logged, so lifecycle callbacks
                // never throw from here.
                try
                {
                    BluetoothHelper.GlobalBandBluetoothManager.StopSearchAndKeepConnection();
                }
                catch (System.Exception e)
                {
                    Console.WriteLine(e.ToString());
                }
            }
        }

        #endregion

        #region Bluetooth Method

        /// <summary>
        /// Method Check/Init Bluetooth On Phone.
        /// </summary>
        private void InitializeBluetoothComponents()
        {
            // The add button handlers only reach this when the adapter is missing or disabled. A
            // null DefaultAdapter means the phone has no Bluetooth, so the screen is closed after
            // the toast.
            if (this.adapt == null)
            {
                Toast.MakeText(this, "Bluetooth is not available", ToastLength.Long).Show();
                this.Finish();
            }
            else 
            if (!this.adapt.IsEnabled)
            {
                // Asks the system to turn Bluetooth on. No scan starts from this tap, so the user
                // has to press the add button again once Bluetooth is enabled.
                Intent enableBtIntent = new Intent(BluetoothAdapter.ActionRequestEnable);
                this.StartActivityForResult(enableBtIntent, REQUEST_ENABLE_BT);
            }
        }

        #endregion

        /// <summary>
        /// Method Scan Device By Device Type.
        /// </summary>
        /// <param name="deviceType">Device type.</param>
        private void ScanDevices(BluetoothConstant.DeviceType deviceType)
        {
            // The search is started on a thread-pool task so the UI thread is not blocked.
            // ScanningResult may therefore run off the UI thread, which is why its UI work is
            // wrapped in RunOnUiThread or sent through mHandler.
            Task task = Task.Factory.StartNew(() =>
                {
                      // An empty list is passed as the first argument. Each report is delivered to
                      // ScanningResult, tagged with the requested device type.
                      BluetoothHelper.GlobalBandBluetoothManager.SearchAndKeepConnection(new List<string>(), ScanningResult, deviceType);
                });
        }

        /// <summary>
        /// Hangles for time out.
        /// </summary>
        public void ScanBandTimedOut()
        {
            // Every step runs on the UI thread, including the restart counter, so it cannot
            // interleave with the button handlers.
            RunOnUiThread(()=>{
                Toast.MakeText(this, "Scan time out. Please try again.", ToastLength.Long).Show();
                AndHUD.Shared.Dismiss(null);
                try
                {
                    if (BluetoothHelper.GlobalBandBluetoothManager != null)
                    {
                        BluetoothHelper.GlobalBandBluetoothManager.StopSearchAndKeepConnection();
                    }

                    // The counter is read from persistent storage, not from the field, so repeated
                    // timeouts add up across visits to this screen.
                    this.restartBluetoothCount = UserDefaultsHelper.GetRestartBluetoothCountRegisterUser();

                    // Worked example with a limit of 3: stored values 0, 1 and 2 become 1, 2 and
                    // 3. The next timeout finds 3, which is not below the limit, so it stores 0
                    // and toggles Bluetooth through DisableBluetooth.
                    if (this.restartBluetoothCount < UserDefaultsHelper.BLUETOOTH_RESTART_MAX_TRY_COUNT)
                    {
                        this.restartBluetoothCount++;

                        UserDefaultsHelper.SetRestartBluetoothCountRegisterUser(this.restartBluetoothCount);
                    }
                    else
                    {
                        this.restartBluetoothCount = 0;

                        UserDefaultsHelper.SetRestartBluetoothCountRegisterUser(this.restartBluetoothCount);

                        this.DisableBluetooth();
                    }
                }
                catch (System.Exception e)
                {
                    Console.WriteLine(e.ToString());
                }
            });
        }

        #region Scanning

        /// <summary>
        /// Scannings the result.
        /// </summary>
        /// <param name="response">Response.</param>
        private void ScanningResult(BluetoothResponse response)
        {
            // Statuses other than SUCCESS and FAILED are ignored.
            switch (response.StatusCode)
            {
                case BluetoothConstant.BluetoothStatus.SUCCESS:
                    {
                        // Once a band has been confirmed, isFoundBand drops any later band
                        // reports, so no second dialog opens. Scale reports have no such guard;
                        // FoundScaleDevice filters them by deviceCode instead.
                        if (response.DeviceType.Equals(BluetoothConstant.DeviceType.BAND))
                        {
                            if (!this.isFoundBand)
                            {
                                this.FoundBandDevice(response.BluetoothId, response.DeviceId);
                            }

                        }
                        else if (response.DeviceType.Equals(BluetoothConstant.DeviceType.SCALE))
                        {
                            this.FoundScaleDevice(response.DeviceId);
                        }
                    }
                    break;
                // Which failure branch runs depends on which add button started the search. Scale
                // is checked first, and starting either search disables the other add button, so
                // normally only one of the flags is set.
                case BluetoothConstant.BluetoothStatus.FAILED:
                    {
                        AndHUD.Shared.Dismiss(null);
                        if (this.isScanningScale)
                        {
                            // Both flags are cleared before the dialog is shown, so Next will not
                            // proceed on the strength of this scan.
                            this.isFoundScale = false;
                            this.isScanningScale = false;
                            RunOnUiThread(() =>
                            {
                                var builder = new AlertDialog.Builder(this);
                                builder.SetTitle("Scale not found");
                                builder.SetIcon(Android.Resource.Drawable.IcDialogAlert);
                                builder.SetMessage("Stand on scale to make sure the Scale is on.");
                                builder.SetNegativeButton("Ok", (ss, ee) => this.CancelAlertDialog());

                                // The dialog is kept in alertDialog so that
                                // MSG_CANCEL_ALERT_DIALOG from OnPause or OnStop can close it.
                                this.alertDialog = builder.Show();
                                // The band button is re-enabled because OnAddScaleButtonClicked
                                // disabled it when this scale search began.
                                this.addBandButton.Enabled = true;

                                ScaleStatus scaleStatus = new ScaleStatus() { ShowRelativeLayoutOfScale = true };
                                this.mHandler.ObtainMessage(MSG_UPDATE_STATUS_SCALE, scaleStatus).SendToTarget();
                            });
                        }
                        else if (this.isScanningBand)
                        {
                            this.isScanningBand = false;
                            this.isFoundBand = false;
                            RunOnUiThread(() =>
                                {
                                    // Only ShowBandNotAddState is true, so
                                    // HandlerMessageForBandStates shows the not-added message and
                                    // hides the other three band layouts.
                                    BandStatus bandStatus = new BandStatus() { ShowBandNotAddState = true };
                                    this.mHandler.ObtainMessage(MSG_UPDATE_STATUS_BAND, bandStatus).SendToTarget();
                            });
                            // mHandler belongs to the UI looper, so the 5000 ms delay runs
                            // ResetBandUiDefault there even though this line runs on the calling
                            // thread. The not-added message stays visible for about five seconds.
                            this.mHandler.PostDelayed(this.ResetBandUiDefault, 5000);
                        }

                        // The search is stopped on both failure paths, after the flags are
                        // cleared.
                        BluetoothHelper.GlobalBandBluetoothManager.StopSearchAndKeepConnection();
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Undoes what OnAddBandButtonClicked set up: the scale button becomes usable again, and
        /// only the default band layout is shown.
        /// </summary>
        private void ResetBandUiDefault()
        {
            RunOnUiThread(() =>
                {
                    this.addScaleButton.Enabled = true;
                    BandStatus bandStatus = new BandStatus() { ShowRelativeLayoutOfBand = true };
                    this.mHandler.ObtainMessage(MSG_UPDATE_STATUS_BAND, bandStatus).SendToTarget();
                });
        }
        #endregion

        #region Scale

        /// <summary>
        /// The device found.
        /// </summary>
        /// <param name="systemId">System identifier.</param>
        private void FoundScaleDevice(string systemId)
        {
            // A null or empty id is treated as a failed search. The UI returns to the default
            // scale layout, the search stops, and the persistent restart counter advances just as
            // it does in ScanBandTimedOut.
            if (string.IsNullOrEmpty(systemId))
            {
                Action action = () =>
                {
                    ScaleStatus scaleStatus = new ScaleStatus() { ShowRelativeLayoutOfScale = true };
                    this.mHandler.ObtainMessage(MSG_UPDATE_STATUS_SCALE, scaleStatus).SendToTarget();

                    Toast.MakeText(this, "No scale found. Please try again.", ToastLength.Long).Show();
                };

                // Only the toast and the status message go through the UI thread. The HUD
                // dismissal and the counter update below run on whichever thread delivered the
                // result.
                RunOnUiThread(action);

                AndHUD.Shared.Dismiss(null);
                if (BluetoothHelper.GlobalBandBluetoothManager != null)
                {
                    BluetoothHelper.GlobalBandBluetoothManager.StopSearchAndKeepConnection();
                    // deviceCode is cleared only when the manager exists, so a following report is
                    // never mistaken for a repeat.
                    this.deviceCode = string.Empty;
                }

                this.restartBluetoothCount = UserDefaultsHelper.GetRestartBluetoothCountRegisterUser();

                if (this.restartBluetoothCount < UserDefaultsHelper.BLUETOOTH_RESTART_MAX_TRY_COUNT)
                {
                    this.restartBluetoothCount++;

                    UserDefaultsHelper.SetRestartBluetoothCountRegisterUser(this.restartBluetoothCount);
                }
                else
                {
                    this.restartBluetoothCount = 0;

                    UserDefaultsHelper.SetRestartBluetoothCountRegisterUser(this.restartBluetoothCount);

                    this.DisableBluetooth();
                }
            }
            else
            {
                // Repeat reports of the id currently being handled are dropped. Example: if scale
                // X has already opened the dialog, further reports of X return here until
                // ResetDeviceValue or an add button clears deviceCode.
                if (systemId == this.deviceCode)
                {
                    return;
                }

                // The id is stored before the dialog is queued, so reports that arrive while the
                // UI thread is busy are already filtered.
                this.deviceCode = systemId;

                RunOnUiThread(() =>
                    {
                        AndHUD.Shared.Dismiss(null);
                        // The search is stopped before the user answers, so no new results arrive
                        // while the dialog is open. Answering No resumes it.
                        BluetoothHelper.GlobalBandBluetoothManager.StopSearchAndKeepConnection();

                            AlertDialog.Builder builder = new AlertDialog.Builder(this);
                            builder.SetTitle("Scale Verification");
                            builder.SetIcon(Android.Resource.Drawable.IcDialogAlert);
                            builder.SetMessage("Do you see the bluetooth icon on your scale?");
                            // Yes is placed on the negative button slot. It marks the scale as
                            // found, locks the band button, shows the syncing state and starts
                            // reading a weight.
                            builder.SetNegativeButton("Yes", (ss, ee) =>
                                {
                                    this.isFoundScale = true;
                                    this.addBandButton.Enabled = false;
                                    ScaleStatus scaleStatus = new ScaleStatus() { ShowSyncingScaleState = true };
                                    this.mHandler.ObtainMessage(MSG_UPDATE_STATUS_SCALE, scaleStatus).SendToTarget();

                                    if (BluetoothHelper.GlobalBandBluetoothManager != null)
                                    {
                                        // The read is started before listDevice is updated. Its
                                        // callback runs later on the UI thread, after this handler
                                        // returns.
                                        this.ReadDataFromScale(systemId);
                                        try
                                        {
                                            // Any earlier scale entry is filtered out before the
                                            // new one is added. Example: [band A, scale X] becomes
                                            // [band A, scale Y]. Both branches add the same entry,
                                            // with DeviceId 0 and the code read from deviceCode at
                                            // the moment Yes is tapped.
                                            if (this.listDevice.Any(i => i.DeviceTypeId == (int)DBEnums.DeviceType.Scale))
                                            {
                                                this.listDevice = this.listDevice.Where(i => i.DeviceTypeId != (int)DBEnums.DeviceType.Scale).ToList();

                                                this.listDevice.Add(new GalriVel.Device
                                                {
                                                    DeviceId = 0,
                                                    DeviceCode = this.deviceCode,
                                                    DeviceTypeId = (int)DBEnums.DeviceType.Scale
                                                });
                                            }
                                            else
                                            {
                                                this.listDevice.Add(new GalriVel.Device
                                                {
                                                    DeviceId = 0,
                                                    DeviceCode = this.deviceCode,
                                                    DeviceTypeId = (int)DBEnums.DeviceType.Scale
                                                });
                                            }
                                        }
                                        catch (System.Exception e)
                                        {
                                            // If recording the device fails, the search is stopped
                                            // and the not-added message is shown, which returns to
                                            // the default layout after 5 s. The found flag and the
                                            // device values are also cleared.
                                            Console.WriteLine(e.ToString());

                                            BluetoothHelper.GlobalBandBluetoothManager.StopSearchAndKeepConnection();
                                            this.ShowMessageScaleNotAdded();
                                            this.isFoundScale = false;
                                            this.ResetDeviceValue();
                                        }
                                    }
                                });

                            // No waits 1000 ms and then resumes the paused search. deviceCode
                            // still holds this id, so the same scale reporting again is dropped by
                            // the check above and only a different scale opens a new dialog.
                            builder.SetNeutralButton("No", (ss, ee) => this.mHandler.PostDelayed(this.ContinueFindDevice, 1000));

                            // Cancel restores the scale area and the band button, stops the
                            // search, and clears the device values and every scanning and found
                            // flag. A band confirmed earlier is therefore no longer counted by
                            // Next.
                            builder.SetPositiveButton("Cancel", (ss, ee) =>
                                {
                                    if (BluetoothHelper.GlobalBandBluetoothManager != null)
                                    {
                                        this.RunOnUiThread(() =>
                                            {
                                                this.addBandButton.Enabled = true;
                                                ScaleStatus scaleStatus = new ScaleStatus() { ShowRelativeLayoutOfScale = true };
                                                this.mHandler.ObtainMessage(MSG_UPDATE_STATUS_SCALE, scaleStatus).SendToTarget();
                                            });

                                        BluetoothHelper.GlobalBandBluetoothManager.StopSearchAndKeepConnection();
                                    }
                                    this.ResetDeviceValue();
                                    this.ResetValueOfScanning();
                                });

                            // Only the latest dialog is kept in alertDialog; a dialog that was
                            // shown before it is no longer referenced.
                            this.alertDialog = builder.Show();
                    });
            }
        }

        /// <summary>
        /// Method reads Device Id.
        /// </summary>
        /// <param name="scaleId">Scale identifier.</param>
        private void ReadDataFromScale(string scaleId)
        {
            // Runs on a pool thread. It waits one second, sets the scale id on the shared manager
            // and then requests a reading. The sleep blocks only that pool thread.
            Task task = Task.Factory.StartNew(() =>
            {
                Java.Lang.Thread.Sleep(1000);

                BluetoothHelper.GlobalBandBluetoothManager.DeviceId = scaleId;
                // DeviceId has to be set before ReadScaleData is called, because the id is passed
                // through the manager and not as an argument.
                BluetoothHelper.GlobalBandBluetoothManager.ReadScaleData(this.ReadScaleDataCallback);
            });
        }

        /// <summary>
        /// Shows the message syncing scale added.
        /// </summary>
        private void ShowMessageScaleAdded()
        {
            // Only ShowScaleAddedState is set, so the syncing and stand-on layouts are hidden by
            // the same message.
            this.RunOnUiThread(() =>
            {
                ScaleStatus scaleStatus = new ScaleStatus() { ShowScaleAddedState = true };
                this.mHandler.ObtainMessage(MSG_UPDATE_STATUS_SCALE, scaleStatus).SendToTarget();
            });
        }

        /// <summary>
        /// Shows the message syncing scale not added.
        /// </summary>
        private void ShowMessageScaleNotAdded()
        {
            this.RunOnUiThread(() =>
            {
                    // Shows the not-added message for the scale.
                    ScaleStatus scaleStatus = new ScaleStatus() { ShowScaleNotAddState = true };
                    this.mHandler.ObtainMessage(MSG_UPDATE_STATUS_SCALE, scaleStatus).SendToTarget();
            });
            // After 5000 ms the default scale layout returns. Together with the line above, the
            // failure message shows for about five seconds.
            this.mHandler.PostDelayed(this.ShowDefaultUIFindScale, 5000);
        }

        /// <summary>
        /// Method Show Default UI of Find Scale.
        /// </summary>
        private void ShowDefaultUIFindScale()
        {
            // Shows only layoutOfScale, which is the idle layout with the add button.
            this.RunOnUiThread(() =>
            {
                ScaleStatus scaleStatus = new ScaleStatus() { ShowRelativeLayoutOfScale = true };
                this.mHandler.ObtainMessage(MSG_UPDATE_STATUS_SCALE, scaleStatus).SendToTarget();
            });
        }

        /// <summary>
        /// Method  Reads Scale Data.
        /// </summary>
        /// <param name="response">Response.</param>
        private void ReadScaleDataCallback(BluetoothResponse response)
        {
            // All the work happens on the UI thread. The band button is re-enabled first, for
            // every status, undoing the disable done when Yes was tapped.
            this.RunOnUiThread(() =>
            {
                this.addBandButton.Enabled = true;

                switch (response.StatusCode)
                {
                    case BluetoothConstant.BluetoothStatus.SUCCESS:

                        // Only the first measurement is used. If MeasurementData is empty, no
                        // weight is stored, but the scale is still shown as added.
                        var metric = response.MeasurementData.FirstOrDefault();

                        if (metric != null)
                        {
                            // GlobalBundle.localUser is created on demand, so the weight can be
                            // stored even if no earlier screen set up a user.
                            if (GlobalBundle.localUser == null)
                            {
                                GlobalBundle.localUser = new GalriVel.User();
                            }

                            // The metric value is stored as read, and the imperial value is
                            // derived from the same reading. IsGetWeightAuto records that the
                            // weight came from the scale.
                            GlobalBundle.localUser.WeightMetric = (decimal)metric.ScaleValue;
                            GlobalBundle.localUser.WeightImperial = (decimal)MeasurementsHelper.GetImperialWeightNumber((float)metric.ScaleValue);
                            GlobalBundle.IsGetWeightAuto = true;
                        }

                        // After a reading the search is stopped and the device values are cleared,
                        // so a later scan can report this scale again as new.
                        BluetoothHelper.GlobalBandBluetoothManager.StopSearchAndKeepConnection();
                        this.ResetDeviceValue();
                        this.isScanningScale = false;
                        this.ShowMessageScaleAdded();

                        break;

                    case BluetoothConstant.BluetoothStatus.FAILED:
                            
                        // A failed read still shows the added state. The scale stays in
                        // listDevice; only WeightImperial is set to 0, and WeightMetric is left as
                        // it was.
                        this.ShowMessageScaleAdded();

                        if (GlobalBundle.localUser == null)
                        {
                            GlobalBundle.localUser = new GalriVel.User();
                        }

                        GlobalBundle.localUser.WeightImperial = 0;

                        this.isScanningScale = false;
                        this.ResetDeviceValue();
                        BluetoothHelper.GlobalBandBluetoothManager.StopSearchAndKeepConnection();

                        break;

                    default:
                        break;
                }
            });
        }
    
        #endregion

        #region Band

        #region DeviceFound

        /// <summary>
        /// The device found.
        /// </summary>
        /// <param name="systemId">System identifier.</param>
        public void FoundBandDevice(string alternativeAddress, string systemId)
        {
            // Same empty-id handling as FoundScaleDevice: default band layout, a toast, stop the
            // search, and advance the restart counter until it reaches
            // BLUETOOTH_RESTART_MAX_TRY_COUNT.
            if (string.IsNullOrEmpty(systemId))
            {             
                    Action action = () =>
                    {
                        BandStatus bandStatus = new BandStatus() { ShowRelativeLayoutOfBand = true };
                        this.mHandler.ObtainMessage(MSG_UPDATE_STATUS_BAND, bandStatus).SendToTarget();

                        Toast.MakeText(this, "No band found. Please try again.", ToastLength.Long).Show();
                    };

                    RunOnUiThread(action);

                    AndHUD.Shared.Dismiss(null);
                    if (BluetoothHelper.GlobalBandBluetoothManager != null)
                    {
                        BluetoothHelper.GlobalBandBluetoothManager.StopSearchAndKeepConnection();
                        this.deviceCode = string.Empty;
                }

                // The counter is shared with the scale path and ScanBandTimedOut, so failures of
                // either device type count toward the same limit.
                this.restartBluetoothCount = UserDefaultsHelper.GetRestartBluetoothCountRegisterUser();

                if (this.restartBluetoothCount < UserDefaultsHelper.BLUETOOTH_RESTART_MAX_TRY_COUNT)
                {
                    this.restartBluetoothCount++;

                    UserDefaultsHelper.SetRestartBluetoothCountRegisterUser(this.restartBluetoothCount);
                }
                else
                {
                    this.restartBluetoothCount = 0;

                    UserDefaultsHelper.SetRestartBluetoothCountRegisterUser(this.restartBluetoothCount);

                    this.DisableBluetooth();
                }
            }
            else
            {
                // Repeat reports of the band being confirmed are dropped. Unlike the scale path,
                // the search keeps running while this dialog is open.
                if (systemId == this.deviceCode)
                {
                    return;
                }

                // The id is recorded before the dialog is queued, so the duplicate check also
                // covers reports that arrive before the dialog appears.
                this.deviceCode = systemId;

                RunOnUiThread(() =>
                        {
                            AndHUD.Shared.Dismiss(null);
                            AlertDialog.Builder builder = new AlertDialog.Builder(this);
                            builder.SetTitle("Band Verification");
                            builder.SetIcon(Android.Resource.Drawable.IcDialogAlert);
                            builder.SetMessage("Please tap the button on your band and confirm Yes if you see the bluetooth icon on your Band. If not, please select No so that we will look for another Band or Cancel to go back to Settings screen?");
                            builder.SetNegativeButton("Yes", (ss, ee) =>
                                {
                                    // Setting isFoundBand makes ScanningResult ignore all later
                                    // band reports. It also lets Next proceed even if the steps
                                    // below fail.
                                    this.isFoundBand = true;
                                    this.addScaleButton.Enabled = false;
                                    if (BluetoothHelper.GlobalBandBluetoothManager != null)
                                    {
                                        try
                                        {
                                            if (GlobalBundle.localUser == null)
                                            {
                                                GlobalBundle.localUser = new GalriVel.User();
                                            }

                                            // Any stored imperial weight is reset to 0 when a band
                                            // is confirmed.
                                            GlobalBundle.localUser.WeightImperial = 0;

                                            // BluetoothId and DeviceId must both be set before
                                            // StopKeepConnectionAndResetTime, which is passed the
                                            // stored settings and units arrays.
                                            BluetoothHelper.GlobalBandBluetoothManager.BluetoothId = alternativeAddress;
                                            BluetoothHelper.GlobalBandBluetoothManager.DeviceId = systemId;
                                            BluetoothHelper.GlobalBandBluetoothManager.StopKeepConnectionAndResetTime(UserDefaultsHelper.GetSettingsArray(false), UserDefaultsHelper.GetUnitsArray(this));

                                            BandStatus bandStatus = new BandStatus() { ShowBandAddedState = true };
                                            this.mHandler.ObtainMessage(MSG_UPDATE_STATUS_BAND, bandStatus).SendToTarget();
                                            // The scale button is re-enabled only after the
                                            // manager calls succeed. If they throw, the catch
                                            // below leaves it disabled.
                                            this.addScaleButton.Enabled = true;
                                            // The earlier band entry is replaced in the same way
                                            // as for the scale, with DeviceId 0 and the code taken
                                            // from deviceCode.
                                            if (this.listDevice.Any(i => i.DeviceTypeId == (int)DBEnums.DeviceType.Band))
                                            {
                                                this.listDevice = this.listDevice.Where(i => i.DeviceTypeId != (int)DBEnums.DeviceType.Band).ToList();

                                                this.listDevice.Add(new GalriVel.Device
                                                    {
                                                        DeviceId = 0,
                                                        DeviceCode = this.deviceCode,
                                                        DeviceTypeId = (int)DBEnums.DeviceType.Band
                                                    });
                                            }
                                            else
                                            {
                                                this.listDevice.Add(new GalriVel.Device
                                                    {
                                                        DeviceId = 0,
                                                        DeviceCode = this.deviceCode,
                                                        DeviceTypeId = (int)DBEnums.DeviceType.Band
                                                    });
                                            }
                                        }
                                        catch (System.Exception e)
                                        {
                                            Console.WriteLine(e.ToString());

                                            // On failure the search stops and the device values
                                            // are cleared, but isFoundBand stays true.
                                            BluetoothHelper.GlobalBandBluetoothManager.StopSearchAndKeepConnection();
                                            this.ResetDeviceValue();
                                        }

                                    }
                                });

                            // Same as the scale dialog: the search resumes after one second, and
                            // this band stays filtered out by deviceCode.
                            builder.SetNeutralButton("No", (ss, ee) => this.mHandler.PostDelayed(this.ContinueFindDevice, 1000));

                            builder.SetPositiveButton("Cancel",(ss,ee)=>
                            {
                                // ResetBandUiDefault does its own RunOnUiThread, so it is called
                                // here directly.
                                this.ResetBandUiDefault();
                                
                                if (BluetoothHelper.GlobalBandBluetoothManager != null)
                                {
                                    BluetoothHelper.GlobalBandBluetoothManager.StopSearchAndKeepConnection();
                                }

                                // Clears the device values and every scan and found flag, as the
                                // scale Cancel does.
                                this.ResetDeviceValue();
                                this.ResetValueOfScanning();
                            });

                            this.alertDialog = builder.Show();
                        });
            }
        }

        /// <summary>
        /// Method continues find device pop up.
        /// </summary>
        private void ContinueFindDevice()
        {
            // Called through mHandler.PostDelayed, so it runs on the UI looper one second after No
            // is tapped. It resumes the search that was paused or left running.
            BluetoothHelper.GlobalBandBluetoothManager.ResumeSearchAndKeepConnection();
        }

        #endregion

        #region HandlingAfter

        /// <summary>
        /// Write data to band side.
        /// </summary>
        private void HandlingAfterDeviceFound()
        {
            // Each confirmed device is converted to its database contract and inserted or updated,
            // so saving the same code twice updates the row instead of adding a second one.
            foreach(GalriVel.Device device in this.listDevice)
            {
                    var deviceInDb = Converter.ToDBContract(device);

                    DatabaseHelper.InsertOrUpdateDevice(deviceInDb);
            }

            // newUser.Devices holds the same list instance as listDevice at this point.
            GlobalBundle.newUser = new GalriVel.User() { Devices = this.listDevice };

            // Reset value restartCount Bluetooth 
            UserDefaultsHelper.SetRestartBluetoothCountRegisterUser(0);

            // call to Next Screen
            Intent nextIntent = new Intent(this, typeof(CreateProfileActivity));
            // The address field is passed to CreateProfileActivity as the "address" extra.
            nextIntent.PutExtra("address", this.address);
            this.StartActivity(nextIntent);
        }

        /// <summary>
        /// Method write Band done.
        /// </summary>
        public void WriteBandDoneAction()
        {
            // Called when a band write finishes. It hides the HUD and stops the search, the same
            // as on a lifecycle exit.
            this.HandlingSystemEvent();
        }

        /// <summary>
        /// writes the band failed.
        /// </summary>
        public void WriteBandFailed()
        {
            // The failure path does the same cleanup as the success path; the outcome is not
            // recorded here.
            this.HandlingSystemEvent();
        }
        #endregion

        #endregion

        #region EventsButton

        /// <summary>
        /// Raises the add scale button clicked event.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">E.</param>
        private void OnAddScaleButtonClicked(object sender, EventArgs e)
        {
            // A scan needs an adapter that is present and enabled. Otherwise the tap only leads to
            // InitializeBluetoothComponents.
            if (this.adapt != null && this.adapt.IsEnabled)
            {
                // isScanningScale tells the FAILED branch in ScanningResult which device's failure
                // UI to show.
                this.isScanningScale = true;
                // Clearing deviceCode makes the first report of any scale, even one seen before,
                // open the dialog.
                this.deviceCode = string.Empty;
                Action action = () =>
                {
                    ScaleStatus scaleStatus = new ScaleStatus() { ShowStandOnScaleState = true };
                    this.mHandler.ObtainMessage(MSG_UPDATE_STATUS_SCALE, scaleStatus).SendToTarget();
                };
                // Click handlers already run on the UI thread, so RunOnUiThread runs the action at
                // once, and the message is queued on mHandler.
                this.RunOnUiThread(action);
                // Disabling the band button keeps a band search from starting alongside the scale
                // search.
                this.addBandButton.Enabled = false;
                this.ScanDevices(BluetoothConstant.DeviceType.SCALE);
            }
            else
            {
                this.InitializeBluetoothComponents();
            }
        }

        /// <summary>
        /// Raises the add band button clicked event.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">E.</param>
        private void OnAddBandButtonClicked(object sender, EventArgs e)
        {
            if (this.adapt != null && this.adapt.IsEnabled)
            {
                // isScanningBand selects the band branch of the failure handling in
                // ScanningResult.
                this.isScanningBand = true;
                this.deviceCode = string.Empty;
                Action action = () =>
                    {
                    BandStatus bandStatus = new BandStatus() { ShowPressButtonOnBand = true };
                    this.mHandler.ObtainMessage(MSG_UPDATE_STATUS_BAND, bandStatus).SendToTarget();
                    };
                this.RunOnUiThread(action);
                // The scale button stays disabled until a confirmation, a cancel, or the failure
                // reset re-enables it.
                this.addScaleButton.Enabled = false;
                this.ScanDevices(BluetoothConstant.DeviceType.BAND);
            }
            else
            {
                this.InitializeBluetoothComponents();
            }
          }

        /// <summary>
        /// Raises the next button click event.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">E.</param>
        private void OnNextButtonClick(object sender, EventArgs e)
        {
            // Next needs at least one confirmed device. The found flags are checked, not
            // listDevice, so a confirmation that was later reset by Cancel or OnBackPressed does
            // not count.
            if (this.isFoundBand || this.isFoundScale)
            {
                // Devices are saved and the profile screen is started first. Then the UI reset is
                // delayed by 700 ms, and the device values and flags are cleared right away.
                this.HandlingAfterDeviceFound();
                this.mHandler.PostDelayed(this.ResetUiDefault, 700);
                this.ResetDeviceValue();
                this.ResetValueOfScanning();
            }
            else
            {
                Toast.MakeText(this, "Please add devices.", ToastLength.Long).Show();
            }
      }

        /// <summary>
        /// Resets the UI default.
        /// </summary>
        private void ResetUiDefault()
        {
            // Both add buttons are enabled, and both areas return to their idle layouts through
            // two separate messages.
            RunOnUiThread(() =>
                {
                    this.addBandButton.Enabled = true;
                    this.addScaleButton.Enabled = true;

                    ScaleStatus scaleStatus = new ScaleStatus() { ShowRelativeLayoutOfScale = true };
                    this.mHandler.ObtainMessage(MSG_UPDATE_STATUS_SCALE, scaleStatus).SendToTarget();

                    BandStatus bandStatus = new BandStatus() { ShowRelativeLayoutOfBand = true };
                    this.mHandler.ObtainMessage(MSG_UPDATE_STATUS_BAND, bandStatus).SendToTarget();
                });
        }
        #endregion

        #region HandlerMessage

        /// <summary>
        /// Class help Show and Hide Message Scale.
        /// </summary>
        private class ScaleStatus : Java.Lang.Object
        {
            /// <summary>
            /// The show stand on scale state.
            /// </summary>
            public bool ShowStandOnScaleState;

            /// <summary>
            /// The show syncing scale state.
            /// </summary>
            public bool ShowSyncingScaleState;

            /// <summary>
            /// The show scale not add state.
            /// </summary>
            public bool ShowScaleNotAddState;

            /// <summary>
            /// The show scale added state.
            /// </summary>
            public bool ShowScaleAddedState;

            /// <summary>
            /// The show relative layout of scale.
            /// </summary>
            public bool ShowRelativeLayoutOfScale;
        }

        /// <summary>
        /// Class help Show and Hide Message Bluetooth.
        /// </summary>
        private class BandStatus : Java.Lang.Object
        {
            /// <summary>
            /// The show press button on band.
            /// </summary>
            public bool ShowPressButtonOnBand;

            /// <summary>
            /// The show band not add state.
            /// </summary>
            public bool ShowBandNotAddState;

            /// <summary>
            /// The show band added state.
            /// </summary>
            public bool ShowBandAddedState;

            /// <summary>
            /// The show relative layout of band.
            /// </summary>
            public bool ShowRelativeLayoutOfBand;
        }

        /// <summary>
        /// Resets the device value.
        /// </summary>
        private void ResetDeviceValue()
        {
            // Clearing deviceCode switches off the duplicate filter in FoundBandDevice and
            // FoundScaleDevice. listDevice is left as it is.
            this.deviceCode = string.Empty;
            this.address = string.Empty;
        }

        /// <summary>
        /// Resets the status of device scan.
        /// </summary>
        private void ResetValueOfScanning()
        {
            // After this, Next shows "Please add devices." until a new Yes confirmation, even
            // though listDevice may still hold entries.
            this.isScanningBand = false;
            this.isScanningScale = false;
            this.isFoundScale = false;
            this.isFoundBand = false;
        }

        /// <summary>
        /// Method Cancel AlerDialog.
        /// </summary>
        private void CancelAlertDialog()
        {
            // Only the most recently shown dialog can be cancelled. A dialog that is already
            // closed or detached can throw here, so the exception is only logged.
            if (this.alertDialog != null)
            {
                try
                {
                    this.alertDialog.Cancel();
                }
                catch (System.Exception e)
                {
                    Console.WriteLine(e.ToString());
                }
            }
        }

        /// <summary>
        /// Raises the back button click event.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">E.</param>
        private void OnBackButtonClick(object sender, EventArgs e)
        {
            // Finishes the activity directly; OnPause and OnStop still stop the search and close
            // the dialog.
            this.Finish();
        }

        /// <summary>
        /// Method Handle Show And Dissmiss Dialog UI Scale+Band.
        /// </summary>
        /// <param name="msg">Message.</param>
        public bool HandleMessage(Message msg)
        {
            // Runs on the UI looper. Message.Obj holds a Java object, which is why ScaleStatus and
            // BandStatus derive from Java.Lang.Object and are cast back here.
            switch (msg.What)
            {
                case MSG_UPDATE_STATUS_SCALE:
                    // The cast only holds because every MSG_UPDATE_STATUS_SCALE message is sent
                    // with a ScaleStatus object.
                    ScaleStatus scaleStatus = (ScaleStatus)msg.Obj;
                    this.HandlerMessageForScaleStates(scaleStatus);
                    break;

                case MSG_UPDATE_STATUS_BAND:
                    BandStatus bandStatus = (BandStatus)msg.Obj;
                    this.HandlerMessageForBandStates(bandStatus);
                    break;

                // Lets OnPause and OnStop close the dialog through the message queue.
                case MSG_CANCEL_ALERT_DIALOG:
                    this.CancelAlertDialog();
                    break;
                
            }
            // Returning false means the Handler's own HandleMessage is also called after this
            // callback. Unknown ids are ignored.
            return false;
        }

        /// <summary>
        /// Method show scale states.
        /// </summary>
        private void HandlerMessageForScaleStates(ScaleStatus scaleStatus)
        {
            // Every status object sets one flag and leaves the rest at their default false.
            // Example: ShowSyncingScaleState alone makes syncing visible and the other four scale
            // layouts invisible. Invisible keeps their space in the layout.
            this.stateStandOnScale.Visibility = scaleStatus.ShowStandOnScaleState ? ViewStates.Visible : ViewStates.Invisible;
            this.stateSyncingScale.Visibility = scaleStatus.ShowSyncingScaleState ? ViewStates.Visible : ViewStates.Invisible;
            this.stateScaleNotAdded.Visibility = scaleStatus.ShowScaleNotAddState ? ViewStates.Visible : ViewStates.Invisible;
            this.stateScaleAdded.Visibility = scaleStatus.ShowScaleAddedState ? ViewStates.Visible : ViewStates.Invisible;
            this.layoutOfScale.Visibility = scaleStatus.ShowRelativeLayoutOfScale ? ViewStates.Visible : ViewStates.Invisible;
        }

        /// <summary>
        /// Method show band states.
        /// </summary>
        private void HandlerMessageForBandStates(BandStatus bandStatus)
        {
            // The band flags work the same way: the flagged layout is shown and the other three
            // are hidden, so the band area is never left without a state.
            this.stateBandNotAdd.Visibility = bandStatus.ShowBandNotAddState ? ViewStates.Visible : ViewStates.Invisible;
            this.stateBandAdded.Visibility = bandStatus.ShowBandAddedState ? ViewStates.Visible : ViewStates.Invisible;
            this.statePressButtonOnBand.Visibility = bandStatus.ShowPressButtonOnBand ? ViewStates.Visible : ViewStates.Invisible;
            this.layoutOfBand.Visibility = bandStatus.ShowRelativeLayoutOfBand ? ViewStates.Visible : ViewStates.Invisible;
        }
        #endregion

        #region HelpMethods
        
        /// <summary>
        /// Disable bluetooth
        /// </summary>
        public void DisableBluetooth()
        {
            // When the adapter is on, this turns it off and sets isAutoTurnOffBluetooth. The
            // receiver then sees State.Off and turns Bluetooth back on, so the net effect is a
            // restart. When the adapter is already off, it requests enable.
            if (BluetoothAdapter.DefaultAdapter.IsEnabled)
            {
                try
                {
                    BluetoothAdapter.DefaultAdapter.Disable();
                    // canUseBluetooth is set back to true by the receiver when the adapter reports
                    // State.On again.
                    this.canUseBluetooth = false;
                    this.isAutoTurnOffBluetooth = true;
                }
                catch (System.Exception e)
                {
                    Console.WriteLine(e.ToString());
                }
            }
            else
            {
                try
                {
                    // A failed enable request is only logged.
                    BluetoothAdapter.DefaultAdapter.Enable();
                }
                catch (System.Exception e)
                {
                    Console.WriteLine(e.ToString());
                }

            }
        }

        /// <summary>
        /// Enable Bluetooth
        /// </summary>
        public void EnableBluetooth()
        {
            try
            {
                // Enable is requested only when the adapter is off, so calling this on an adapter
                // that is already on does nothing.
                if (!BluetoothAdapter.DefaultAdapter.IsEnabled)
                {
                    BluetoothAdapter.DefaultAdapter.Enable();
                }
            }
            catch (System.Exception e)
            {
                Console.WriteLine(e.ToString());
            }
        }

        #endregion

        /// <summary>
        /// Raises the register activity event.
        /// </summary>
        [IntentFilter(new string[] { Intent.ActionBootCompleted })]
        [BroadcastReceiver(Enabled = true)]
        public class BluetoothStatusChange : BroadcastReceiver
        {
            /// <summary>
            /// The activity.
            /// </summary>
            public CreateAccountActivity Activity;

            /// <summary>
            /// Raises the receive event.
            /// </summary>
            /// <param name="context">Context.</param>
            /// <param name="intent">Intent.</param>
            public override void OnReceive(Context context, Intent intent)
            {
                // Only adapter state changes are handled. Intermediate turning-on and turning-off
                // states match neither branch and are ignored.
                if (intent.Action == BluetoothAdapter.ActionStateChanged)
                {
                    // If the extra is missing, -1 is used. That matches neither On nor Off, so
                    // nothing changes.
                    int state = intent.GetIntExtra(BluetoothAdapter.ExtraState, -1);
                    State bluetoothState = (State)state;

                    if (bluetoothState == State.On)
                    {
                        if (this.Activity != null)
                        {
                            this.Activity.canUseBluetooth = true;
                        }
                    }
                    else if (bluetoothState == State.Off)
                    {
                        // The flag is set only by DisableBluetooth, so only an Off caused by that
                        // call is undone here. An Off from the user or the system leaves Bluetooth
                        // off.
                        if (Activity.isAutoTurnOffBluetooth)
                        {
                            Activity.EnableBluetooth();
                            // The flag is cleared after the enable request, so the next Off is not
                            // reversed again unless DisableBluetooth sets it.
                            Activity.isAutoTurnOffBluetooth = false;
                        }
                    }
                }
            }
        }
    }
}
