/*
 * Lets the signed-in user swap their band: a Bluetooth scan fills in the new band's device code
 * and address, and confirming sends the code to the server and rewrites the locally stored
 * devices. Scanning uses a PivotalTrackerIdentifier created on demand and released in OnPause,
 * while a one-second timer counts toward a timeout with retries. FoundDevice stops the scan and
 * asks the user to confirm the band, remembering rejected ids. Confirmation runs on a background
 * task, posting every dialog and toast back to the UI thread.
 */
using System;
using Android.App;
using Android.Content;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.OS;
using Android.Graphics;
using Android.Gms.Analytics;
using System.Collections.Generic;
using System.Runtime;
using System.Timers;
using Com.Obbetec.Android.Ble;
using AndroidHUD;
using GalriVel;
using System.Threading.Tasks;
using System.Linq;
using DalveTia.Activities;
using Android.Bluetooth;

namespace DalveTia
{
	[Activity (Label = "ReplaceBandActivity",ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]			
	public class ReplaceBandActivity :BaseActivity
	{
		/// <summary>
		/// Counted in ticks of the one-second timer, so one scan attempt waits about 20 seconds
		/// before OnTimedEvent treats it as timed out.
		/// </summary>
		private const int timeOut = 20;
		private const int REQUEST_ENABLE_BT = 2;

		private EditText emailField;
		private EditText deviceCodeField;
		private EditText bluetoothAddressField;
		private Button scanButton;
		private Button confirmReplaceButton;
		private PivotalTrackerIdentifier pivotalTrackerIdentifier;

		private int pivotalTrackerTimeCount = 0;
		private bool isPivotalTrackerConnected = false;
		private Timer timer;
		private int requestType;
		/// <summary>
		/// Number of timeouts already retried for the current scan; reset to 0 whenever a scan
		/// starts, succeeds or is given up.
		/// </summary>
		private int retryCount = 0;
		/// <summary>
		/// System ids the user answered NO for; FoundDevice skips any id in this list and scans
		/// again, and the Yes and Cancel answers empty it.
		/// </summary>
		private List<string> listOfWrongDevices = new List<string>();

		private ProgressDialog progressDialog;

        protected override void OnCreate (Bundle bundle) 
		{
			base.OnCreate (bundle);

			this.SetContentView (Resource.Layout.ReplaceBand);
			AndroidHUD.AndHUD.Shared.Dismiss ();
			this.ActionBar.SetCustomView (Resource.Layout.customactionbar);
			this.ActionBar.SetDisplayOptions (ActionBarDisplayOptions.ShowCustom, ActionBarDisplayOptions.ShowCustom);
			this.ActionBar.SetDisplayHomeAsUpEnabled (true);
			this.FindViewById<TextView> (Resource.Id.movetext).Text = "Replace Band";

			this.deviceCodeField = FindViewById<EditText> (Resource.Id.activitybandcodefield);
			bluetoothAddressField = FindViewById<EditText> (Resource.Id.bluetoothaddressfield);
			this.emailField = FindViewById<EditText> (Resource.Id.emailaddress);
			scanButton = FindViewById<Button> (Resource.Id.scanbutton);
			scanButton.Click += OnScanButtonClick;

			this.confirmReplaceButton = FindViewById<Button> (Resource.Id.confirmbutton);
			confirmReplaceButton.Click += OnConfirmReplaceButtonClick;

			var currentUser = DatabaseHelper.GetCurrentUser();

			this.emailField.Text = currentUser.Email ?? "";
			this.deviceCodeField.Text = this.Intent.GetStringExtra ("deviceCodeString") ?? "";
			this.bluetoothAddressField.Text = this.Intent.GetStringExtra ("bluetoothAddressString") ?? "";
			scanButton.Visibility = ViewStates.Gone;
			this.Window.SetSoftInputMode (SoftInput.StateAlwaysHidden);
			GoogleAnalyticsHelper.SendAppView (this);
		}

		protected override void OnPause ()
		{
			base.OnPause ();
			// Releasing the identifier here and setting it to null makes the next ScanningDevice
			// build and initialize a fresh one.
			if (pivotalTrackerIdentifier != null) {
				pivotalTrackerIdentifier.StopScanning ();
				pivotalTrackerIdentifier.Close ();
				pivotalTrackerIdentifier = null;
				AndroidHUD.AndHUD.Shared.Dismiss ();
			}
		}

		protected override void OnStart ()
		{
			base.OnStart ();
			GoogleAnalytics.GetInstance (this).ReportActivityStart (this);
		}

		protected override void OnStop ()
		{
			base.OnStop ();
			GoogleAnalytics.GetInstance (this).ReportActivityStop (this);
		}

		public override bool OnCreateOptionsMenu (IMenu menu)
		{

			MenuInflater.Inflate (Resource.Menu.SignInMenu, menu);
			
			return true;
		}

		/// <summary>
		/// Disposes any earlier timer first so only one timer ticks, then resets the count,
		/// connected flag and retries before starting a new one-second timer.
		/// </summary>
		void handelPivotalTracker ()
		{
			if (timer != null) {
				timer.Dispose ();
				timer = null;
			}

			pivotalTrackerTimeCount = 0;
			isPivotalTrackerConnected = false;
			timer = new System.Timers.Timer ();
			timer.Interval = 1000; // 1000ms = 1s
			timer.Elapsed += OnTimedEvent; // Everytime timer ticks, OnTimedEvent will be called
			timer.Enabled = true;
			retryCount = 0;
		}

		/// <summary>
		/// Runs on a timer thread, so UI work goes through RunOnUiThread. Example with no device
		/// found: tick 20 starts retry 1 with the count back at 0, tick 40 starts retry 2, and tick
		/// 60 finds retryCount at 2, stops the timer and shuts the scan down, about 60 seconds in
		/// all.
		/// </summary>
		private void OnTimedEvent (object sender, ElapsedEventArgs e)
		{
			pivotalTrackerTimeCount += 1;
			if (isPivotalTrackerConnected) {
				retryCount = 0;
				timer.Dispose ();
				timer = null;
				pivotalTrackerTimeCount = 0;
			} else {
				if (pivotalTrackerTimeCount >= timeOut) {
					Console.WriteLine ("timed out ");
					AndroidHUD.AndHUD.Shared.Dismiss ();
					if (pivotalTrackerIdentifier != null) {
						Console.WriteLine (" close pivotalTrackerIdentifier");
						if (retryCount < 2) {
							retryCount++;
							pivotalTrackerTimeCount = 0;
							// A retry does not restart the scan; it only warns the user and shows
							// the scanning HUD again, which was dismissed just above.
							RunOnUiThread (() => {
								Toast.MakeText (this, "No band found! Please check if your band is turned ON by pushing on the button in the band.", ToastLength.Long).Show ();
								AndroidHUD.AndHUD.Shared.Show (this, "Scanning for device", -1, MaskType.Clear, null);
							});
						} else {
							retryCount = 0;
							timer.Dispose ();
							timer = null;
							// Errors while shutting down the identifier are only logged, so the
							// final toast still appears.
							try {
								pivotalTrackerIdentifier.StopScanning ();
								pivotalTrackerIdentifier.Disconnect ();
								pivotalTrackerIdentifier.Close ();
							} catch (Exception exx) {
								Console.WriteLine (exx.ToString ());
							}
							RunOnUiThread (() => Toast.MakeText (this, "No band found. Please try again.", ToastLength.Long).Show ());
						}
					}
				}
			}
			Console.WriteLine ("OnTimedEvent " + pivotalTrackerTimeCount);
		}

		/// <summary>
		/// Without an adapter the scan is refused; with Bluetooth off the system is asked to enable
		/// it and no scan starts now; otherwise scanning begins.
		/// </summary>
		private void OnScanButtonClick (object sender, EventArgs e)
		{
			var adapter = BluetoothAdapter.DefaultAdapter;
			if (adapter == null) {
				// Device does not support Bluetooth
				Toast.MakeText (this, "Bluetooth is not available", ToastLength.Long).Show ();
			} else if (!adapter.IsEnabled) {
				Intent enableBtIntent = new Intent (BluetoothAdapter.ActionRequestEnable);
				StartActivityForResult (enableBtIntent, REQUEST_ENABLE_BT);
			} else {
				this.ScanningDevice ();
			}
		}

		private void ScanningDevice ()
		{
			try {
				// The first scan creates and initializes the identifier with a callback bound to
				// this activity; later scans reuse it. The timer starts before StartScanning,
				// which is posted to the UI thread.
				if (pivotalTrackerIdentifier == null) {
					var callback = new TrackerIdentifierCallbackMain (this);

					pivotalTrackerIdentifier = new PivotalTrackerIdentifier (this, callback, null);
					if (pivotalTrackerIdentifier.Initialize ()) {
						handelPivotalTracker ();
						pivotalTrackerIdentifier.SetAutoDisconnect (false);
						AndroidHUD.AndHUD.Shared.Show (this, "Scanning for device", -1, MaskType.Clear, null);
						this.RunOnUiThread (() => pivotalTrackerIdentifier.StartScanning ());

					} else {
						this.RunOnUiThread (() => {
							Toast.MakeText (this, "Unexpected error! Please try again.", ToastLength.Long).Show ();
						});

					}
				} else {
					handelPivotalTracker ();
					AndroidHUD.AndHUD.Shared.Show (this, "Scanning for device", -1, MaskType.Clear, null);
					this.RunOnUiThread (() => pivotalTrackerIdentifier.StartScanning ());					
				}
			} catch (Exception ex) {
				this.RunOnUiThread (() => {
					Toast.MakeText (this, "Unexpected error! Please make sure your bluetood is turning on and try again.", ToastLength.Long).Show ();
				});
			}
		}

		/// <summary>
		/// For an id not rejected before, sets the connected flag so the timer stops, halts
		/// scanning and asks the user whether the band has a Bluetooth connection; for a rejected
		/// id it closes the identifier and scans again.
		/// </summary>
		public void FoundDevice (string alternativeAddress, string systemId)
		{
			if (!listOfWrongDevices.Contains(systemId)) {
				isPivotalTrackerConnected = true;
				if (timer != null)
					timer.Dispose ();
				if (pivotalTrackerIdentifier != null) {
					try {
						pivotalTrackerIdentifier.StopScanning ();
					} catch (Exception ex) {
						Console.WriteLine (ex.ToString ());
					}
				}
			
				// Both values null means the device could not be read, so the HUD is closed and an
				// error message shown without any dialog.
				if (alternativeAddress == null && systemId == null) {
					RunOnUiThread (() => {
						AndroidHUD.AndHUD.Shared.Dismiss ();
						Toast.MakeText (this, UserDefaultsHelper.COULD_NOT_CONNECT_TO_DEVICE, ToastLength.Long).Show ();
					});
					return;
				}

				RunOnUiThread (() => {
					AndroidHUD.AndHUD.Shared.Dismiss ();

					this.deviceCodeField.Text = systemId;
					this.bluetoothAddressField.Text = alternativeAddress;

					// Button roles do not match the labels: Yes is the negative button, NO the
					// neutral one and Cancel the positive one.
					AlertDialog.Builder alert = new AlertDialog.Builder (this);
					alert.SetTitle ("Replace band");
					alert.SetIcon (Android.Resource.Drawable.IcDialogAlert);
					alert.SetMessage ("Please checking your new band if it has bluetooth connection. Does it have bluetooth connection?");
					// Yes keeps the new band's code and address in the fields for
					// OnConfirmReplaceButtonClick to send.
					alert.SetNegativeButton ("Yes", (ss, ee) => {
						this.deviceCodeField.Text = systemId;
						this.bluetoothAddressField.Text = alternativeAddress;
						this.pivotalTrackerIdentifier.Disconnect ();
						this.pivotalTrackerIdentifier.Close ();
						this.listOfWrongDevices.Clear();
					});
					// NO clears the fields, remembers this id so it is skipped, and starts another
					// scan.
					alert.SetNeutralButton ("NO", (ss, ee) => {
						this.deviceCodeField.Text = "";
						this.bluetoothAddressField.Text = "";
						this.pivotalTrackerIdentifier.Disconnect ();
						this.pivotalTrackerIdentifier.Close ();
						this.listOfWrongDevices.Add(systemId);
						this.ScanningDevice();
					});
					alert.SetPositiveButton ("Cancel", (ss, ee) => { 
						// Cacel scaning
						this.deviceCodeField.Text = "";
						this.bluetoothAddressField.Text = "";
						this.pivotalTrackerIdentifier.Disconnect ();
						this.pivotalTrackerIdentifier.Close ();
						this.listOfWrongDevices.Clear();
					});

					alert.Show ();
				});
			} else {
				if (timer != null)
					timer.Dispose ();
				if (pivotalTrackerIdentifier != null) {
					try {
						pivotalTrackerIdentifier.StopScanning ();
						pivotalTrackerIdentifier.Disconnect ();
						pivotalTrackerIdentifier.Close ();
						this.ScanningDevice ();
					} catch (Exception ex) {
						Console.WriteLine (ex.ToString ());
					}
				}
			}
		}

		public override bool OnOptionsItemSelected (IMenuItem item)
		{
			
			Finish ();
			
			return true;
           
		}

		/// <summary>
		/// Never returns false: a missing device code or email throws, and the exception message
		/// becomes the text of the error alert in OnConfirmReplaceButtonClick.
		/// </summary>
		bool IsValidEntry ()
		{
			if (deviceCodeField.Text == string.Empty) {
				throw new Exception ("Device code and Bluetooth address should not empty. Please try again.");
			}
			if (emailField.Text == string.Empty) {
				throw new Exception ("Please enter email!");
			}
			return true;
		}

		private void OnConfirmReplaceButtonClick (object sender, EventArgs e)
		{
			if (!HelperMethods.IsNetworkConnectionOn (this)) {
				RunOnUiThread (() => {
					AlertDialog.Builder alert = new AlertDialog.Builder (this);
					alert.SetTitle ("No Internet connection");
					alert.SetIcon (Android.Resource.Drawable.IcDialogAlert);
					alert.SetMessage ("Please turn on your connection and try again");
					alert.SetPositiveButton ("OK", (ss, ee) => { });
					alert.Show ();
				});
				return;
			}
			// The server call and database work run on a background task; the progress dialog and
			// every alert are posted to the UI thread.
			Task.Factory.StartNew (() => {
				try {
					if (IsValidEntry ()) {
						RunOnUiThread (() => {
							progressDialog = new ProgressDialog (this);
							progressDialog.SetProgressStyle (ProgressDialogStyle.Spinner);
							progressDialog.SetCanceledOnTouchOutside (false);
							progressDialog.SetMessage ("Processing...");
							progressDialog.SetCancelable (false);
							progressDialog.Show ();
						});

						// The server is told the new device code; a false result shows an error
						// alert whose OK closes the activity, and local data is left as it was.
						var result = ServiceHandler.Instance.ReplaceMyBand (GlobalBundle.session.SessionId, deviceCodeField.Text);

						if (!result) {
							RunOnUiThread (() => {
								AlertDialog.Builder alert = new AlertDialog.Builder (this);
								alert.SetTitle ("Band Replacement");
								alert.SetIcon (Android.Resource.Drawable.IcDialogAlert);
								alert.SetMessage ("Unexpected error! Please try again.");
								alert.SetPositiveButton ("OK", (ss, ee) => { 
									Finish();
								});
								alert.Show ();

								RunOnUiThread(() => {
									if (progressDialog != null) {
										progressDialog.Dismiss ();
										progressDialog = null;
									}
								});
							});
						} else {
							// Every band-type device is deleted from the database and the user's
							// device list becomes the scale-type devices plus the new band; for
							// example, a band and a scale give the scale followed by the new band.
							var newDevice = new Device () {
								DeviceId = 0,
								DeviceCode = this.deviceCodeField.Text,
								bluetoothAddress = this.bluetoothAddressField.Text,
								DeviceTypeId = 1,
								IsActive = true
							};

							foreach (var oldBand in GlobalBundle.localUser.Devices.Where (i => i.DeviceTypeId == (int)DBEnums.DeviceType.Band).ToList ())
								DatabaseHelper.DeleteDevice (Converter.ToDBContract (oldBand));
							List<Device> devices = GlobalBundle.localUser.Devices.Where (i => i.DeviceTypeId == (int)DBEnums.DeviceType.Scale).ToList ();
							if (devices == null) {
								devices = new List<Device> ();
							}
							devices.Add (newDevice);
							GlobalBundle.localUser.Devices = devices;

							if (GlobalBundle.loginReturn != null && GlobalBundle.loginReturn.User != null)
								GlobalBundle.loginReturn.User.Devices = devices;

							var deviceDbContract = Converter.ToDBContract (newDevice);
							// The Bluetooth address is also kept in user defaults with the device
							// code as key.
							UserDefaultsHelper.SetStringForKey (deviceDbContract.DeviceCode, bluetoothAddressField.Text);

							DatabaseHelper.InsertOrUpdateDevice (deviceDbContract);

							GlobalBundle.isFirstSync = false;


							DatabaseHelper.DeleteAllLifeTracker ();
							DatabaseHelper.DeleteAllLifeTrackerSettings ();

							// The profile is refetched only when still online, so a dropped
							// connection still ends with the success alert.
							if (HelperMethods.IsNetworkConnectionOn (this)) {
								GetProfileData ();
							}

							RunOnUiThread (() => {
								var alert = new AlertDialog.Builder (this);
								alert.SetTitle ("Band Replacement");
								alert.SetMessage ("Your Band is replaced successful!\n Wake-up alarm/Activity reminder should be reset after replacing band.");
								alert.SetPositiveButton ("OK", (ss, ee) => {
									Finish ();
								});
								alert.Show ();
							});
						}

						// Reached after either branch, so the progress dialog closes whether or
						// not the server accepted the replacement.
						RunOnUiThread (() => {
							if (progressDialog != null) {
								progressDialog.Dismiss ();
								progressDialog = null;
							}
						});
					}
				} catch (Exception ex) {
					this.RunOnUiThread (() => {
						var alert = new AlertDialog.Builder (this);
						alert.SetTitle ("Unable to send data");
						alert.SetIcon (Android.Resource.Drawable.IcDialogAlert);
						alert.SetMessage (ex.Message);
						alert.SetPositiveButton ("OK", (ss, ee) => { });
						// Dismisses the HUD and any progress dialog opened before the exception.
						AndroidHUD.AndHUD.Shared.Dismiss ();
						if (progressDialog != null) {
							progressDialog.Dismiss ();
							progressDialog = null;
						}
						alert.Show ();
					});
				}
			});
		}

		/// <summary>
		/// A missing UserId is sent as an empty string; a returned user replaces the global and
		/// stored user, while a null reply leaves both unchanged.
		/// </summary>
		public void GetProfileData ()
		{
			var userid = GlobalBundle.localUser.UserId.HasValue ? GlobalBundle.localUser.UserId.ToString () : "";
			var user = ServiceHandler.Instance.GetProfileData (GlobalBundle.session.SessionId, userid);
			if (user != null) {
				GlobalBundle.localUser = user;
				var userDBContract = Converter.ToDBContract (user);
				DatabaseHelper.InsertOrUpdateUser (userDBContract);
			}
		}
	}
}
