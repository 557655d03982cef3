/*
 * Finds a fitness band over Bluetooth, asks the user to confirm it and passes it on to profile
 * creation. On resume, if no band has been accepted yet, it checks the adapter, asks for it to be
 * enabled when it is off, and otherwise starts a background search on the shared band manager
 * whose callback leads to FoundDevice. FoundDevice shows a Yes/No/Cancel dialog; Yes stores the
 * band's ids on the manager, builds GlobalBundle.newUser around the band and opens
 * CreateProfileActivity. Failed scans raise a stored retry count, and once it reaches its cap the
 * adapter is switched off; the nested receiver switches it back on when the Off state arrives.
 */
using System;
using Android.App;
using Android.Bluetooth;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidHUD;
using Pivotal.Core;
using GalriVel;
using DalveTia.Activities;

namespace DalveTia
{
    [Activity (Label = "PeripheralsActivity", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]			
    public class PeripheralsActivity : BaseActivity
    {
        /// <summary>
        /// Request code sent with the system enable-Bluetooth prompt, so that the prompt's result
        /// can be told apart from other results.
        /// </summary>
        private const int RequestEnableBt = 2;
        /// <summary>
        /// System id of the band last offered to the user. FoundDevice ignores a repeat of this id,
        /// and clearing it lets the same band be offered again.
        /// </summary>
        private string _deviceCode;
        private Handler _mHandler;
        /// <summary>
        /// Set once a band is offered or a write finishes or fails. While it is true, OnResume does
        /// not start another scan.
        /// </summary>
        private bool _isFoundDevice;
        /// <summary>
        /// Mirror of the stored retry count. It is reloaded from UserDefaultsHelper before each
        /// use, so its value between calls does not matter.
        /// </summary>
        private int _restartBluetoothCount;
        /// <summary>
        /// True only between DisableBluetooth switching the adapter off and the receiver's Off
        /// event. The receiver uses it to tell that switch-off apart from one made elsewhere, and
        /// turns the adapter back on only for this one.
        /// </summary>
        private bool _isAutoTurnOffBluetooth;
        private BluetoothStatusChange _bluetoothStatusChangeReceiver;
        private String _address;

        #region fix force turn off bluetooth
        private bool _canUseBluetooth;
        public PeripheralsActivity() : base()
        {
            _canUseBluetooth = true;
            _isAutoTurnOffBluetooth = false;
            _restartBluetoothCount = 0;
        }

        /// <summary>
        /// When the adapter is on, turns it off and arms the auto-restart flag so the receiver
        /// turns it back on. When it is already off, simply turns it on. Errors are only logged,
        /// and if Disable throws, both flags stay as they were.
        /// </summary>
        public void DisableBluetooth()
        {
            if (BluetoothAdapter.DefaultAdapter.IsEnabled)
            {
                try
                {
                    BluetoothAdapter.DefaultAdapter.Disable();
                    this._canUseBluetooth = false;
                    _isAutoTurnOffBluetooth = true;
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
        /// Turns the adapter on only when it is off; failures are logged and swallowed.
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
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
        }

        [IntentFilter(new[] { Android.Content.Intent.ActionBootCompleted})]
        [BroadcastReceiver(Enabled = true)]
        public class BluetoothStatusChange : BroadcastReceiver 
        {
            // Assigned right after construction in OnCreate; this is the link back to the activity
            // whose flags the receiver updates.
            public PeripheralsActivity Activity;

            public override void OnReceive (Context context, Intent intent)
            {
                if (intent.Action == BluetoothAdapter.ActionStateChanged)
                {
                    // -1 is the fallback when the extra is missing. It casts to no known state, so
                    // neither branch below runs.
                    var state = intent.GetIntExtra (BluetoothAdapter.ExtraState, -1);
                    var myState = (Android.Bluetooth.State)state;
                    if (myState == Android.Bluetooth.State.On) {
                        if (Activity != null)
                        {
                            Activity._canUseBluetooth = true;
                        }
                    }
                    else if (myState == Android.Bluetooth.State.Off) {
                        // Only a switch-off caused by DisableBluetooth leads to re-enabling. The
                        // flag is cleared afterwards, so a later manual switch-off is left alone.
                        if (Activity._isAutoTurnOffBluetooth) {
                            Activity.EnableBluetooth ();
                            Activity._isAutoTurnOffBluetooth = false;
                        }
                        
                    }
                }
            }
        }
        #endregion
        protected override void OnCreate (Bundle bundle)
        {
            base.OnCreate (bundle);
            SetContentView (Resource.Layout.peripherals_activity);
            ActionBar.SetCustomView (Resource.Layout.pivotal_actionbar_getstarted);
            ActionBar.SetDisplayOptions (ActionBarDisplayOptions.ShowCustom, ActionBarDisplayOptions.ShowCustom);
            ActionBar.SetDisplayHomeAsUpEnabled (true);
            FindViewById<TextView> (Resource.Id.txtTilte).Text = "Looking for Band";
            FindViewById<TextView> (Resource.Id.get_started_button).Click += OnDontHaveDeviceClick;
            // The receiver gets its activity before it is registered, because OnReceive
            // dereferences that activity on an Off event.
            _bluetoothStatusChangeReceiver = new BluetoothStatusChange ();
            _bluetoothStatusChangeReceiver.Activity = this;
            InitBluetoothBroadcastReceiver();
            GoogleAnalyticsHelper.SendAppView (this);
        }

        private void InitBluetoothBroadcastReceiver() 
        {
            var filter = new IntentFilter();
            filter.AddAction(BluetoothAdapter.ActionStateChanged);
            RegisterReceiver(_bluetoothStatusChangeReceiver, filter);
        }

        public override bool OnCreateOptionsMenu (IMenu menu)
        {   
            MenuInflater.Inflate (Resource.Menu.create_profile_menu, menu);
            return true;
        }

        protected override void OnStart ()
        {
            base.OnStart ();
            Android.Gms.Analytics.GoogleAnalytics.GetInstance (this).ReportActivityStart (this);
        }

        protected override void OnStop ()
        {
            base.OnStop ();
            Android.Gms.Analytics.GoogleAnalytics.GetInstance (this).ReportActivityStop (this);
        }

        protected override void OnDestroy ()
        {
            base.OnDestroy ();
            // UnregisterReceiver throws when the receiver is not registered, so that failure is
            // logged instead of being allowed to break teardown.
            try {
                if (_bluetoothStatusChangeReceiver != null) {
                    UnregisterReceiver (_bluetoothStatusChangeReceiver);
                }
            } catch (Exception ex) {
                Console.WriteLine (ex.ToString ());
            }
        }

        protected override void OnPause ()
        {
            base.OnPause ();
            // Clears the scanning overlay so that it does not remain after the activity leaves the
            // foreground.
            AndHUD.Shared.Dismiss ();
        }

        protected override void OnResume ()
        {
            base.OnResume ();
            // Any search already running on the shared manager is stopped first, so that a new
            // scan does not run alongside it.
            if (BluetoothHelper.GlobalBandBluetoothManager != null) {
                try {
                    BluetoothHelper.GlobalBandBluetoothManager.StopSearchAndKeepConnection ();
                } catch (Exception ex) {
                    Console.WriteLine (ex.ToString ());
                }
            }
                
            // Once a band has been offered or accepted, coming back to this screen does not scan
            // again.
            if (!_isFoundDevice) {
                RunOnUiThread (InitializeComponents);
            }

        }

        private void InitializeComponents ()
        {
            BluetoothAdapter bluetoothAdapter = BluetoothAdapter.DefaultAdapter; // Get default Android Bluetooth adapter
            // Without a Bluetooth adapter this screen cannot work, so it closes.
            if (bluetoothAdapter == null) {
                Toast.MakeText (this, "Bluetooth is not available", ToastLength.Short).Show ();
                Finish ();
                return;
            }
            // When the adapter is off, the system prompt is shown instead; scanning starts here
            // only if the adapter is already on.
            if (!bluetoothAdapter.IsEnabled) {
                Intent intent1 = new Intent (BluetoothAdapter.ActionRequestEnable);
                StartActivityForResult (intent1, RequestEnableBt);
            } else {
                ScanningProcess ();
            }
        }

        private void ScanningProcess ()
        {
            AndHUD.Shared.Show (this, "Scanning for device", -1, MaskType.Clear);
            // The search runs on a pool thread with an empty list and reports back through
            // SearchAndKeepConectionResult, so that callback can arrive off the UI thread.
            System.Threading.Tasks.Task.Factory.StartNew (() => BluetoothHelper.GlobalBandBluetoothManager.SearchAndKeepConnection (new System.Collections.Generic.List<string > (), SearchAndKeepConectionResult));
        }

        private void SearchAndKeepConectionResult (BluetoothResponse response)
        {
            // Only SUCCESS and FAILED are handled; any other status leaves the overlay showing and
            // the search running.
            if (response.StatusCode.Equals (BluetoothConstant.BluetoothStatus.SUCCESS)) {
                FoundDevice (response.BluetoothId, response.DeviceId);
            } else if (response.StatusCode.Equals (BluetoothConstant.BluetoothStatus.FAILED)) {

                RunOnUiThread (() => {
                    AndHUD.Shared.Dismiss ();
                    Toast.MakeText (this, "No band found. Please try again.", ToastLength.Short).Show ();
                    BluetoothHelper.GlobalBandBluetoothManager.StopSearchAndKeepConnection ();
                });
            }
        }

        public void SystemIdFoundEvent (string alternativeAddress, string systemId)
        {
        }

        public void FoundDevice (string alternativeAddress, string systemId)
        {
            // An empty system id counts as a failed scan, and it counts toward the Bluetooth
            // restart limit in the else branch.
            if (!string.IsNullOrEmpty (systemId)) {
                // The same id reported again while its dialog is up, or after Yes, is ignored. No
                // and Cancel clear _deviceCode so that band can be offered again.
                if (systemId != this._deviceCode) {
                    _deviceCode = systemId;
                    RunOnUiThread (() => {
                        // The flag is set as soon as a band is offered, so a resume while the
                        // dialog is open does not start a new scan.
                        _isFoundDevice = true;
                        AndHUD.Shared.Dismiss ();
                        _address = alternativeAddress;
                        new AlertDialog.Builder (this)
                            .SetTitle ("Band Verification")
                            .SetIcon (Android.Resource.Drawable.IcDialogAlert)
                            .SetMessage ("Please tap the button on your band and confirm Yes if you see the bluetooth icon on your Band. If not, please select No so that we will look for another Band or Cancel to go back to Settings screen?")
                            .SetNegativeButton ("Yes", (ss, ee) => {
                            _deviceCode = systemId;
                            _address = alternativeAddress;
                            if (BluetoothHelper.GlobalBandBluetoothManager != null) {
                                // The ids are set on the manager before
                                // StopKeepConnectionAndResetTime is called with the stored
                                // settings and units. This runs on a pool thread, and any
                                // exception stops the search instead of opening profile creation.
                                System.Threading.Tasks.Task.Factory.StartNew (() => {
                                    try {
                                        BluetoothHelper.GlobalBandBluetoothManager.BluetoothId = _address;
                                        BluetoothHelper.GlobalBandBluetoothManager.DeviceId = _deviceCode;
                                        BluetoothHelper.GlobalBandBluetoothManager.StopKeepConnectionAndResetTime (UserDefaultsHelper.GetSettingsArray (false), UserDefaultsHelper.GetUnitsArray (this));
                                        HandlingAfterCorrectBandDeviceFound ();
                                    } catch (Exception ex) {
                                        Console.WriteLine (ex.ToString ());
                                        BluetoothHelper.GlobalBandBluetoothManager.StopSearchAndKeepConnection ();
                                    }
                                });
                            }
                        })
                            .SetNeutralButton ("NO", (ss, ee) => {
                            // After No, the overlay shows again and ContinueFindBand runs one
                            // second later; it clears the offered id and resumes the search.
                            _mHandler = new Handler ();
                            _mHandler.PostDelayed (ContinueFindBand, 1000);
                            AndHUD.Shared.Show (this, "Scanning for device", -1, MaskType.Clear);
                        })
                            .SetPositiveButton ("Cancel", (ss, ee) => {
                            // Cancel forgets the offered band and stops the search, but the user
                            // stays on this screen.
                            _deviceCode = string.Empty;
                            _address = string.Empty;
                            if (BluetoothHelper.GlobalBandBluetoothManager != null) {
                                BluetoothHelper.GlobalBandBluetoothManager.StopSearchAndKeepConnection ();
                            }
                        })
                            .Show ();
                    });
                }
            } else {
                RunOnUiThread (() => {
                    Toast.MakeText (this, "No band found. Please try again.", ToastLength.Short).Show ();
                    AndHUD.Shared.Dismiss ();
                    if (BluetoothHelper.GlobalBandBluetoothManager != null) {
                        BluetoothHelper.GlobalBandBluetoothManager.StopSearchAndKeepConnection ();
                        _deviceCode = string.Empty;
                    }
                });
                // Retry example with a cap of N: successive failures raise the stored count 0→1…N,
                // and the next failure finds N, stores 0 and calls DisableBluetooth, whose Off
                // event makes the receiver switch the adapter back on. This code runs on the
                // calling thread, while the toast and the stop above are posted to the UI thread.
                _restartBluetoothCount = UserDefaultsHelper.GetRestartBluetoothCountRegisterUser ();
                if (_restartBluetoothCount < UserDefaultsHelper.BLUETOOTH_RESTART_MAX_TRY_COUNT) {
                    _restartBluetoothCount++;
                    UserDefaultsHelper.SetRestartBluetoothCountRegisterUser (_restartBluetoothCount);
                } else {
                    _restartBluetoothCount = 0;
                    UserDefaultsHelper.SetRestartBluetoothCountRegisterUser (_restartBluetoothCount);
                    DisableBluetooth ();
                }
            }
        }

        private void ContinueFindBand ()
        {
            _deviceCode = string.Empty;
            BluetoothHelper.GlobalBandBluetoothManager.ResumeSearchAndKeepConnection ();
        }

        private void HandlingAfterCorrectBandDeviceFound ()
        {
            // DeviceId is left at 0; only the code and the band type identify the device. The new
            // user replaces any earlier GlobalBundle.newUser.
            Device newDevice = new Device {
                    DeviceId = 0,
                    DeviceCode = _deviceCode,
                    DeviceTypeId = (int)DBEnums.DeviceType.Band
                };
            GlobalBundle.newUser = new User {
					Devices = new System.Collections.Generic.List<Device> { newDevice }
                };
            // A success resets the stored retry count, so later failures start counting from zero.
            UserDefaultsHelper.SetRestartBluetoothCountRegisterUser (0);
            Intent intent = new Intent (this, typeof(CreateProfileActivity));
            // The band's address goes into the intent under the key "_address".
            intent.PutExtra ("_address", _address);
            StartActivity (intent);
        }

        /// <summary>
        /// Marks the flow as done, so OnResume skips scanning, and stops the search.
        /// WriteDoneAction below does exactly the same.
        /// </summary>
        public void WriteFailed ()
        {
            _isFoundDevice = true;
            if (BluetoothHelper.GlobalBandBluetoothManager != null) {
                try {
                    BluetoothHelper.GlobalBandBluetoothManager.StopSearchAndKeepConnection ();
                } catch (Exception ex) {
                    Console.WriteLine (ex.ToString ());
                }
            }
        }

        public void WriteDoneAction ()
        {
            _isFoundDevice = true;
            if (BluetoothHelper.GlobalBandBluetoothManager != null) {
                try {
                    BluetoothHelper.GlobalBandBluetoothManager.StopSearchAndKeepConnection ();
                } catch (Exception ex) {
                    Console.WriteLine (ex.ToString ());
                }
            }
        }

        /// <summary>
        /// Uses the same retry handling as a failed FoundDevice. Here all of it runs on the UI
        /// thread and inside the try, so an error while reading or storing the count is only
        /// logged.
        /// </summary>
        public void ScanBandTimedOut ()
        {
            RunOnUiThread (() => {
                Toast.MakeText (this, "No band found. Please try again.", ToastLength.Short).Show ();
                AndHUD.Shared.Dismiss ();
                try {
                    if (BluetoothHelper.GlobalBandBluetoothManager != null) {
                        BluetoothHelper.GlobalBandBluetoothManager.StopSearchAndKeepConnection ();
                    }
                    _restartBluetoothCount = UserDefaultsHelper.GetRestartBluetoothCountRegisterUser ();
                    if (_restartBluetoothCount < UserDefaultsHelper.BLUETOOTH_RESTART_MAX_TRY_COUNT) {
                        _restartBluetoothCount++;
                        UserDefaultsHelper.SetRestartBluetoothCountRegisterUser (_restartBluetoothCount);
                    } else {
                        _restartBluetoothCount = 0;
                        UserDefaultsHelper.SetRestartBluetoothCountRegisterUser (_restartBluetoothCount);
                        DisableBluetooth ();
                    }	

                } catch (Exception ex) {
                    Console.WriteLine (ex.ToString ());
                }
            });
        }

        /// <summary>
        /// Every menu item, including the home-up arrow, closes the screen.
        /// </summary>
        public override bool OnOptionsItemSelected (IMenuItem item)
        {
            Finish ();
            return true;
        }

        private void OnDontHaveDeviceClick (object sender, EventArgs e)
        {
            #region check network connection first
            // Without a network the page is not opened; an OK-only dialog tells the user why.
            if (!HelperMethods.IsNetworkConnectionOn (this, false)) {
                RunOnUiThread (() => {
                    new AlertDialog.Builder (this)
                        .SetTitle ("No Internet connection")
                        .SetIcon (Android.Resource.Drawable.IcDialogAlert)
                        .SetMessage ("Please check your connection and try again")
                        .SetPositiveButton ("OK", (ss, ee) => {
                    }).Show ();    
                });
                return;
            }
            #endregion

            // StartActivity throws when no app can handle the view intent, and in that case an
            // error dialog is shown instead.
            try {
                var uri = Android.Net.Uri.Parse ("http://www.bandapp.example");
                var intent = new Intent (Intent.ActionView, uri);
                StartActivity (intent);
                return;
            } catch (Exception ex) {
                RunOnUiThread (() => {
                    new AlertDialog.Builder (this)
                        .SetTitle ("Can not open url")
                        .SetIcon (Android.Resource.Drawable.IcDialogAlert)
                        .SetMessage ("Can not open url http://www.bandapp.example")
                        .SetPositiveButton ("OK", (ss, ee) => {
                    }).Show ();
                });
                Console.WriteLine (ex.ToString ());

            }

        }

        /// <summary>
        /// Turns each byte into two lowercase hex digits; for example {0x0A, 0xFF} gives "0aff". An
        /// empty array gives an empty string, and null gives null.
        /// </summary>
        public static string ByteArrayToString (byte[] ba)
        {
            if (ba != null) {
                System.Text.StringBuilder hex = new System.Text.StringBuilder (ba.Length * 2);
                foreach (byte b in ba) {
                    hex.AppendFormat ("{0:x2}", b);
                }
                return hex.ToString ();
            }
            return null;
        }
    }


}
