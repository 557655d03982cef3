/*
 * Collects a support request (email, subject, free text, and a band's device code and Bluetooth
 * address) and sends it through ServiceHandler. OnCreate pre-fills the device code from the first
 * stored pedometer device. The scan button instead starts a PivotalTrackerIdentifier scan, watched
 * by a one-second timer that retries twice before giving up. When FoundDevice is called, the
 * scanner is closed and the fields are filled on the UI thread. The done menu item validates the
 * fields and posts the request on a background task, showing any failure in an alert built from
 * the exception message.
 */
using Android.App;
using Android.Bluetooth;
using Android.Content;
using Android.OS;
using Android.Widget;
using DalveTia.Activities;
using System;
using GalriVel;
using Com.Obbetec.Android.Ble;
using System.Timers;
using System.Linq;
using Android.Views;
using System.Collections.Generic;
using Android.Gms.Analytics;
using System.Threading.Tasks;

namespace DalveTia
{
    [Activity(Label = "SupportRequestActivity", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    public class SupportRequestActivity : BaseActivity
    {
        /// <summary>
        /// Timer ticks, one per second, that a scan window may run without a result before
        /// OnTimedEvent treats it as timed out, so 20 ticks is about 20 seconds.
        /// </summary>
        private const int timeOut = 20;
        /// <summary>
        /// Request code passed with the enable-Bluetooth intent in OnScanButtonClick.
        /// </summary>
        private const int REQUEST_ENABLE_BT = 2;
        /// <summary>
        /// Ticks counted in the current scan window; reset on each retry, on success and when a new
        /// scan starts.
        /// </summary>
        private int pivotalTrackerTimeCount = 0;
        /// <summary>
        /// Set by FoundDevice and read by OnTimedEvent, which stops the timer on the next tick once
        /// it is true.
        /// </summary>
        private bool isPivotalTrackerConnected = false;
        /// <summary>
        /// Timeouts already retried in this scan; a timeout that finds it at 2 ends the scan.
        /// </summary>
        private int retryCount = 0;
        /// <summary>
        /// Code sent with the request. It changes only when the spinner's selected text is a key of
        /// REQUEST_SUPPORT_DICT, so otherwise it keeps its last value, starting at 0.
        /// </summary>
        private int requestType;

        /// <summary>
        /// Maps the spinner's displayed item text to the request code sent to the service; the
        /// lookup uses the exact string, so any item text that is not a key leaves requestType
        /// unchanged.
        /// </summary>
        System.Collections.Generic.Dictionary<string, int> REQUEST_SUPPORT_DICT = new System.Collections.Generic.Dictionary<string, int>()
        {
            {"Other", 4},
            {"Forgot registered email", 5}
        };

        private EditText emailField;
        private EditText requestField;
        private EditText deviceCodeField;
        private EditText bluetoothAddressField;
        private Spinner requestSubjectSpinner;
        private Button scanButton;

        /// <summary>
        /// Scanner that is live only while a scan runs; every path that stops and closes it also
        /// sets it to null, which the other handlers test to see whether a scan is in progress.
        /// </summary>
        PivotalTrackerIdentifier pivotalTrackerIdentifier;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            SetContentView(Resource.Layout.SupportRequestLayout);

            // Clears any progress HUD still showing when this screen opens.
            AndroidHUD.AndHUD.Shared.Dismiss(null);

            ActionBar.SetCustomView(Resource.Layout.SupportHeaderTitle);
            ActionBar.SetDisplayOptions(ActionBarDisplayOptions.ShowCustom, ActionBarDisplayOptions.ShowCustom);
            ActionBar.SetDisplayHomeAsUpEnabled(true);
            FindViewById<TextView>(Resource.Id.title).Text = "Support Request";

            deviceCodeField = FindViewById<EditText>(Resource.Id.deviceCode);
            bluetoothAddressField = FindViewById<EditText>(Resource.Id.bluetoothAddressField);
            emailField = FindViewById<EditText>(Resource.Id.emailEntryField);
            requestField = FindViewById<EditText>(Resource.Id.request);
            scanButton = FindViewById<Button>(Resource.Id.scanButton);
            requestSubjectSpinner = FindViewById<Spinner>(Resource.Id.spinner);
            scanButton.Click += OnScanButtonClick;
            requestSubjectSpinner.ItemSelected += spinner_ItemSelected;
            var adapter = ArrayAdapter.CreateFromResource(
                   this, Resource.Array.supportRequestReasons, Android.Resource.Layout.SimpleSpinnerItem);

            adapter.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);
            requestSubjectSpinner.Adapter = adapter;
            requestSubjectSpinner.SetSelection(0, true);
            // Only the first pedometer device pre-fills the code; the Bluetooth address stays
            // empty until a scan fills it.
            List<DbDevice> devices = DatabaseHelper.GetPedometerDevices();
            if (devices != null && devices.Count > 0)
            {
                DbDevice device = devices.FirstOrDefault();
                if (device != null)
                {
                    deviceCodeField.Text = device.DeviceCode;
                }
            }

            //Android reference
            //  https://developer.android.com/training/keyboard-input/visibility.html
            // When the window of our activity has input focus, our soft input area will be hidden if
            //that would be useful for whatever actions the user can perform.
            //If the user navigates forward to our actvity (not using the back button), we will hide the screen initially
            Window.SetSoftInputMode(SoftInput.StateAlwaysHidden);
            GoogleAnalyticsHelper.SendAppView(this);
        }
      
        private void spinner_ItemSelected(object sender, AdapterView.ItemSelectedEventArgs e)
        {
            // The selected item's text is the dictionary key.
            if (REQUEST_SUPPORT_DICT.ContainsKey(((Spinner)sender).SelectedItem.ToString()))
            {
                requestType = REQUEST_SUPPORT_DICT[((Spinner)sender).SelectedItem.ToString()];
            }
        }

        #region "life cycle"
        /// <summary>
        /// Pausing ends any scan and disposes the timeout timer, so no retry toast or HUD appears
        /// once the screen is left.
        /// </summary>
        protected override void OnPause()
        {
            base.OnPause();
            if (pivotalTrackerIdentifier != null)
            {
                pivotalTrackerIdentifier.StopScanning();
                pivotalTrackerIdentifier.Close();
                pivotalTrackerIdentifier = null;
                AndroidHUD.AndHUD.Shared.Dismiss(null);
            }
            if (timer != null)
            {
                timer.Dispose();
                timer = null;
            }
        }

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

        public override bool OnCreateOptionsMenu(IMenu menu)
        {

            MenuInflater.Inflate(Resource.Menu.FitnessActionbar, menu);
            return true;
        }
        #endregion

        #region PivotalTracker Connect Manage
        private System.Timers.Timer timer;

        /// <summary>
        /// Starts a fresh timeout watch for a new scan. Any earlier timer is disposed first, so two
        /// timers never advance the same counters. Then the tick count and connected flag are reset
        /// before the new timer is enabled.
        /// </summary>
        private void handelPivotalTracker()
        {
            if (timer != null)
            {
                timer.Dispose();
                timer = null;
            }
            pivotalTrackerTimeCount = 0;
            isPivotalTrackerConnected = false;

            timer = new System.Timers.Timer();
            timer.Interval = 1000;
            timer.Elapsed += new ElapsedEventHandler(OnTimedEvent);
            timer.Enabled = true;

            retryCount = 0;
        }

        /// <summary>
        /// System.Timers raises Elapsed on a thread-pool thread, so all UI work here goes through
        /// RunOnUiThread. Example with timeOut 20: tick 20 with no device shows a toast and
        /// restarts the count (retryCount 1), tick 40 does the same (retryCount 2), and tick 60
        /// disposes the timer and closes the scanner, so a scan lasts about 60 seconds at most.
        /// </summary>
        private void OnTimedEvent(object sender, System.Timers.ElapsedEventArgs e)
        {
            pivotalTrackerTimeCount++;

            // Success seen on this tick: the timer stops itself, and the scanner was already
            // closed in FoundDevice.
            if (isPivotalTrackerConnected)
            {
                retryCount = 0;
                timer.Dispose();
                timer = null;
                pivotalTrackerTimeCount = 0;
            }
            else
            {
                if (pivotalTrackerTimeCount >= timeOut)
                {
                    System.Console.WriteLine("timed out ");
                    AndroidHUD.AndHUD.Shared.Dismiss(null);
                    if (pivotalTrackerIdentifier != null)
                    {
                        System.Console.WriteLine(" close pivotalTrackerIdentifier");

                        // A retry keeps the same scan running; only the count restarts, and the
                        // user is told to press the band's button.
                        if (retryCount < 2)
                        {

                            retryCount++;
                            pivotalTrackerTimeCount = 0;

                            RunOnUiThread(() =>
                            {
                                Toast.MakeText(this, "No band found! Please check if your band is turned ON by pushing on the button in the band.", ToastLength.Long).Show();
                                AndroidHUD.AndHUD.Shared.Show(this, "Scanning for device");
                            });
                        }
                        else
                        {
                            retryCount = 0;
                            timer.Dispose();
                            timer = null;

                            // Close errors are only logged, so the failure toast is still shown.
                            try
                            {
                                pivotalTrackerIdentifier.StopScanning();
                                pivotalTrackerIdentifier.Close();
                                pivotalTrackerIdentifier = null;
                            }
                            catch (Exception ex) { System.Console.WriteLine(ex.ToString()); }


                            RunOnUiThread(() =>
                             Toast.MakeText(this, "No band found. Please try again.", ToastLength.Long).Show());
                        }
                    }
                }
            }
            System.Console.WriteLine("OnTimedEvent " + pivotalTrackerTimeCount);
        }
        #endregion

        /// <summary>
        /// Three cases. With no adapter, a toast is shown. With the adapter off, the system is
        /// asked to enable it and no scan starts. With the adapter on, a new scanner is created,
        /// and scanning begins only if Initialize returns true.
        /// </summary>
        private void OnScanButtonClick(object sender, EventArgs e)
        {
            var mBluetoothAdapter = BluetoothAdapter.DefaultAdapter;

            if (mBluetoothAdapter == null)
            {
                Toast.MakeText(this, "Bluetooth is not available", ToastLength.Long).Show();
            }
            else if (!mBluetoothAdapter.IsEnabled)
            {
                var enableBTIntent = new Intent(BluetoothAdapter.ActionRequestEnable);
                StartActivityForResult(enableBTIntent, REQUEST_ENABLE_BT);
            }
            else
            {
                // The callback object is given this activity.
                TrackerIdentifierCallbackMain trackerIdentifierCallback = new TrackerIdentifierCallbackMain(this);
                try
                {
                    pivotalTrackerIdentifier = new PivotalTrackerIdentifier(this, trackerIdentifierCallback, null);
                    if (pivotalTrackerIdentifier.Initialize())
                    {
                        // The timeout timer starts before scanning, so its window covers the whole
                        // scan.
                        handelPivotalTracker();
                        AndroidHUD.AndHUD.Shared.Show(this, "Scanning for device");
                        RunOnUiThread(() => { pivotalTrackerIdentifier.StartScanning(); });
                    }
                    else
                    {
                        RunOnUiThread(() =>
                        {
                            Toast.MakeText(this, "Unexpected error! Please try again.", ToastLength.Long).Show();
                        });
                    }
                }
                catch (Exception)
                {

                    RunOnUiThread(() =>
                    {
                        Toast.MakeText(this, "Unexpected error! Please make sure your bluetood is turning on and try again.", ToastLength.Long).Show();
                    });
                }
            }
        }

        #region implicite methods
        /// <summary>
        /// Marks success first, so the next timer tick stops the timer even when the result is
        /// empty, then stops and closes the scanner. Both arguments null are reported as a
        /// connection failure. Otherwise systemId fills the device code and alternativeAddress
        /// fills the Bluetooth address, replacing any pre-filled code.
        /// </summary>
        public void FoundDevice(string alternativeAddress, string systemId)
        {
            isPivotalTrackerConnected = true;
            if (pivotalTrackerIdentifier != null)
            {
                try
                {
                    pivotalTrackerIdentifier.StopScanning();
                    pivotalTrackerIdentifier.Close();
                    pivotalTrackerIdentifier = null;
                }
                catch (Exception ex) { System.Console.WriteLine(ex.ToString()); }
            }
            if (alternativeAddress == null && systemId == null)
            {
                RunOnUiThread(() =>
                {
                    AndroidHUD.AndHUD.Shared.Dismiss(null);
                    Toast.MakeText(this, UserDefaultsHelper.COULD_NOT_CONNECT_TO_DEVICE, ToastLength.Long).Show();
                });
            }
            else
                RunOnUiThread(() =>
                {
                    this.deviceCodeField.Text = systemId;
                    this.bluetoothAddressField.Text = alternativeAddress;
                    AndroidHUD.AndHUD.Shared.Dismiss(null);
                });
        }

        /// <summary>
        /// The done item saves; any other item, including home/up, closes the screen. Every item is
        /// reported as handled.
        /// </summary>
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == Resource.Id.done)
                SaveButtonClickEvent();
            else
            {
                this.Finish();// go back to the previous page
            }
            return true;
        }

        /// <summary>
        /// Reports problems by throwing, and SaveButtonClickEvent shows the message in its alert,
        /// so this returns true or throws and never returns false. Checks run in order (device code
        /// present, email present, trimmed email format), and only the first failure is reported.
        /// The Bluetooth address and request text are not checked.
        /// </summary>
        bool IsValidEntry()
        {
            if (deviceCodeField.Text == string.Empty)
            {
                throw new Exception("Please enter Device code and Bluetooth address by tapping on 'Scan for device code' button!");
            }
            else if (emailField.Text == string.Empty)
            {
                throw new Exception("Please enter your e-mail address!");
            }
            else if (!UserDefaultsHelper.IsEmailAddress(emailField.Text.Trim()))
            {
                throw new Exception("Please enter a valid e-mail address!");
            }
            return true;
        }

        /// <summary>
        /// Validation and the service call run on a background task, so toasts and the alert are
        /// posted with RunOnUiThread. A false result from SupportRequest is turned into an
        /// exception so it reaches the same alert as validation errors. The request text is passed
        /// through HelperMethods.encode, and the email is sent untrimmed. On success the screen
        /// closes after the confirmation toast is queued.
        /// </summary>
        private void SaveButtonClickEvent()
        {
            Task.Factory.StartNew(() =>
            {
                try
                {
                    if (IsValidEntry())
                    {
                        AndroidHUD.AndHUD.Shared.Show(this, "Loading...");
                        bool result = ServiceHandler.Instance.SupportRequest(deviceCodeField.Text, bluetoothAddressField.Text, emailField.Text, requestType, HelperMethods.encode(requestField.Text));

                        if (!result)
                        {
                            throw new Exception("Service error, please try again.");
                        }
                        else
                        {
                            AndroidHUD.AndHUD.Shared.Dismiss(null);
                            RunOnUiThread(() => Toast.MakeText(this, "Your request has been sent!", ToastLength.Long).Show());
                            this.Finish();
                        }
                    }
                }
                catch (Exception ex)
                {
                    RunOnUiThread(() =>
                       {
                           var alert = new AlertDialog.Builder(this);
                           alert.SetTitle("Unable to send data");
                           alert.SetIcon(Android.Resource.Drawable.IcDialogAlert);
                           //return the message sent by our exception explaining the origin of the error
                           alert.SetMessage(ex.Message);
                           alert.SetPositiveButton("OK", (ss, ee) => { });
                           // The HUD is dismissed here so that one shown before a service failure
                           // is cleared along with the alert.
                           AndroidHUD.AndHUD.Shared.Dismiss(null);

                           alert.Show();
                       });
                }
            });
        }

        #endregion
    }
}
