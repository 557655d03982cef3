/*
 * Collects a new user's account and profile details, validates them, registers the user with the
 * service and seeds local storage before opening RegistrationDoneActivity. OnCreate reads a device
 * address from the launching intent, binds the views through InitializeEvents and wires picture
 * picking and rotation; the chosen picture is kept both as a Bitmap and as JPEG bytes. The Next
 * menu item runs CheckDataValid and a network check. A background task then checks the username,
 * registers, stores devices, session and picture, and posts database work and navigation back to
 * the UI thread. GlobalBundle carries the new user in and the login result out, SetSettingforScale
 * uses that result to configure a paired scale, and a nested adapter feeds the state spinner.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Net;
using Android.OS;
using Android.Provider;
using Android.Runtime;
using Android.Text;
using Android.Views;
using Android.Widget;
using GalriVel;
using AndroidHUD;
using Pivotal.Core;
using DalveTia.Activities;

namespace DalveTia
{
	[ Activity(
		Label = "CreateProfileDataActivity",
		ScreenOrientation = ScreenOrientation.Portrait)]
	public class CreateProfileDataActivity : BaseActivity
	{
		/// <summary>
		/// View fields are all bound in InitializeComponents and stay null until OnCreate has run
		/// it.
		/// </summary>
		EditText usernameEditText, 
		emailEditBox, 
		passwordEditBox, 
		retypeEditBox, 
		firstNameProfileDataEditText, 
		lastNameProfileDataEditText, 
		cityProfileDataEditText;
		
		ImageView profilePictureButton;
		RadioButton maleRadioButton, 
		femaleRadioButton;

		/// <summary>
		/// URI of the last image returned by the picker.
		/// </summary>
		Android.Net.Uri profilePicUri;
		/// <summary>
		/// Device address from the "address" intent extra; after registration it is stored under
		/// the primary device code and passed to each device insert.
		/// </summary>
		string address;

		ImageView rotateLeftImage, rotateRightImage;

		Spinner statesProfileDataDropdown;
		/// <summary>
		/// JPEG bytes of the current picture, rebuilt on every SetProfileBitmap; null until a
		/// picture is chosen, and only then copied to GlobalBundle.userImageTemp for upload.
		/// </summary>
		byte[] profileImageBytes = null;
		/// <summary>
		/// Full-size current picture, the source for every rotation; it is disposed when a new one
		/// replaces it.
		/// </summary>
		Bitmap _bfinal;
		SpinnerAdapter statesAdapter;

		protected override void OnCreate(Bundle bundle)
		{
			base.OnCreate(bundle);

			//get the addess passed from the previous activity
			this.address = this.Intent.GetStringExtra("address");

			// The layout must be set before InitializeEvents looks up views, or every FindViewById
			// returns null.
			SetContentView(Resource.Layout.CreateProfileDataLayout);

			// The title label set below lives in this custom action bar view, so it can only be
			// found after this call.
			this.ActionBar.SetCustomView(Resource.Layout.ActionBarWithTwoLabels);
			this.ActionBar.SetDisplayOptions (ActionBarDisplayOptions.ShowCustom, ActionBarDisplayOptions.ShowCustom);
			this.ActionBar.SetDisplayHomeAsUpEnabled(true);

			FindViewById<TextView>(Resource.Id.label_ActionBarTitle).Text = "Create Profile";
			Window.SetSoftInputMode(SoftInput.StateAlwaysHidden);
			// Binds the views first and then attaches the click handlers.
			InitializeEvents();

			GoogleAnalyticsHelper.SendAppView(this);
		}

		protected override void OnStart ()
		{
			base.OnStart();

			// Paired with ReportActivityStop in OnStop so analytics sees the visible period of
			// this screen.
			Android.Gms.Analytics.GoogleAnalytics.GetInstance(this).ReportActivityStart(this);
		}

		protected override void OnStop ()
		{
			base.OnStop();

			Android.Gms.Analytics.GoogleAnalytics.GetInstance(this).ReportActivityStop(this);
		}

		/// <summary>
		/// Requires GlobalBundle.newUser to be set by the previous screen, since its email fills
		/// the locked email box and is reported to analytics.
		/// </summary>
		void InitializeComponents()
		{
			usernameEditText = FindViewById<EditText>(Resource.Id.editText_accountDataUsername);
			emailEditBox = FindViewById<EditText>(Resource.Id.editText_accountDataEmail);
			passwordEditBox = FindViewById<EditText>(Resource.Id.editText_accountDataPassword);
			retypeEditBox = FindViewById<EditText>(Resource.Id.editText_accountDataRetypePassword);
			maleRadioButton = FindViewById<RadioButton>(Resource.Id.RadioButton_accountDataMale);
			femaleRadioButton = FindViewById<RadioButton>(Resource.Id.RadioButton_accountDataFemale);
			profilePictureButton = FindViewById<ImageView>(Resource.Id.Button_accountDataPicture);
			
			firstNameProfileDataEditText = FindViewById<EditText>(Resource.Id.editText_profileDataFirstName);
			lastNameProfileDataEditText = FindViewById<EditText>(Resource.Id.editText_profileDataLastName);
			
			cityProfileDataEditText = FindViewById<EditText>(Resource.Id.editText_profileDataCity);
			statesProfileDataDropdown = (Spinner) FindViewById<Spinner>(Resource.Id.spinner_profileDataState);
			// The state list is copied, so the adapter's swap of element 0 does not change
			// UserDefaultsHelper.stateList; the empty default text is what the closed spinner
			// shows first.
			statesAdapter = new SpinnerAdapter(this, new List<string>(UserDefaultsHelper.stateList), "");
			statesProfileDataDropdown.Adapter = statesAdapter;
			statesProfileDataDropdown.SetSelection(0);

			// Removing the key listener and disabling the box makes the prefilled email read-only.
			emailEditBox.KeyListener = null;
			emailEditBox.Enabled = false;
			emailEditBox.Text = GlobalBundle.newUser.Email;

			rotateLeftImage = FindViewById<ImageView>(Resource.Id.button_rotateLeft);
			rotateRightImage = FindViewById<ImageView>(Resource.Id.button_rotateRight);

			// Rotation buttons stay hidden until OnActivityResult receives a picture.
			rotateLeftImage.Visibility = ViewStates.Invisible;
			rotateRightImage.Visibility = ViewStates.Invisible;

			GoogleAnalyticsHelper.SendUserRegisteredEmail(this, GlobalBundle.newUser.Email);
		}

		void InitializeEvents()
		{
			// Must run before the handlers below are attached, because it assigns the views they
			// hang on.
			InitializeComponents();

			profilePictureButton.Click += ProfilePictureButtonOnClickEvent;//profile picture picker
			rotateLeftImage.Click += rotateLeftImage_Click;
			rotateRightImage.Click += rotateRightImage_Click;
		}

		void rotateRightImage_Click(object sender, EventArgs e)
		{
			// Before a picture is loaded there is nothing to rotate, so the click does nothing.
			if (_bfinal != null)
			{
				// BitmapHelper.rotate builds a new bitmap from _bfinal; SetProfileBitmap then
				// disposes the old one. The left handler passes -90 instead.
				Bitmap rotatedBitmap = BitmapHelper.rotate(_bfinal, 90);
				SetProfileBitmap(rotatedBitmap);
			}
		}

		void rotateLeftImage_Click(object sender, EventArgs e)
		{
			if (_bfinal != null)
			{
				Bitmap rotatedBitmap = BitmapHelper.rotate(_bfinal, -90);
				SetProfileBitmap(rotatedBitmap);
			}
		}
			
		public override bool OnCreateOptionsMenu(IMenu menu)
		{
			//setting menu for action bar
			this.MenuInflater.Inflate (Resource.Menu.PageMenu, menu);
			return true;
		}

		public override bool OnOptionsItemSelected (IMenuItem item)
		{

 			// Any other item, including the home/up button, closes the activity.
 			if (item.ItemId == Resource.Id.MenuNext) { // Next button
				this.NextButtonOnClickEvent ();
			} else { //if the up button was pressed, go back
				this.Finish ();
			}
			return true;
		}

		/// <summary>
		/// Final guard run inside the background task. It compares passwords exactly, while
		/// CheckDataValid trims and lowercases them: "Abc " and "abc" pass CheckDataValid, fail
		/// here, and end in the outer catch's dialog.
		/// </summary>
		bool IsValidEntry()
		{
			// validate username and password length
			if (this.usernameEditText.Text != string.Empty &&
				this.passwordEditBox.Text != string.Empty &&
				this.retypeEditBox.Text != string.Empty &&
				this.retypeEditBox.Text == this.passwordEditBox.Text /*validate whether the two entered passwords match*/ && 
				(this.maleRadioButton.Checked || this.femaleRadioButton.Checked))
			{
				return true;
			}
			return false;
		}

		// Choose your fitness photo event
		private void ProfilePictureButtonOnClickEvent (object sender, EventArgs e)
		{
			// Asks any content provider for an image through a chooser; the request code 0 is not
			// checked in OnActivityResult.
			Intent intent = new Intent ();
			intent.SetType ("image/*");
			intent.SetAction(Intent.ActionGetContent);
			StartActivityForResult(Intent.CreateChooser(intent, "Select photo"), 0);
		}

		protected override void OnActivityResult (int requestCode, Result resultCode, Intent data)
		{
			base.OnActivityResult(requestCode, resultCode, data);

			// A cancelled pick leaves the current picture and the rotate buttons unchanged.
			if(resultCode == Result.Ok)
			{
				profilePicUri = data.Data;

				// Decodes the picked image at full resolution through MediaStore.
				var bitmap = MediaStore.Images.Media.GetBitmap (ContentResolver, profilePicUri);
				SetProfileBitmap(bitmap);
				rotateLeftImage.Visibility = ViewStates.Visible;
				rotateRightImage.Visibility = ViewStates.Visible;
			}
		}

		private void SetProfileBitmap(Bitmap newImageBitmap)
		{
			// The previous bitmap is no longer needed, because rotations have already built the
			// new one from it.
			if(_bfinal != null) _bfinal.Dispose();
			_bfinal = newImageBitmap;
			//converting Bitmap to Byte array
			using (var ms = new System.IO.MemoryStream())
			{
				// Quality 100 JPEG; these bytes, not the preview, are what gets uploaded.
				_bfinal.Compress(Bitmap.CompressFormat.Jpeg, 100, ms);
				profileImageBytes = ms.ToArray();
			}

			// A 150x150 rounded copy is only for display; _bfinal keeps the full image for later
			// rotations.
			var bitmap = BitmapHelper.getRoundedShape(_bfinal, 150, 150);
			profilePictureButton.SetImageBitmap(bitmap);
		}

		/// <summary>
		/// Checks run in a fixed order and only the first failure is shown, as one dialog, before
		/// returning false. City and state are not checked. Length limits are inclusive: 50
		/// characters pass, 51 fail.
		/// </summary>
		bool CheckDataValid()
		{
			// validate username length
			if (usernameEditText.Text == string.Empty)
			{
				var alert = new AlertDialog.Builder(this);
				alert.SetTitle("Empty field");
				alert.SetIcon(Android.Resource.Drawable.IcDialogInfo);
				alert.SetMessage("Please enter username");
				alert.SetPositiveButton("OK", (ss, ee) => { });
				alert.Show();
				return false;
			}
			// validate max username length
			else if (usernameEditText.Text.Length > 50)
			{
				var alert = new AlertDialog.Builder(this);
				alert.SetTitle("Invalid username");
				alert.SetIcon(Android.Resource.Drawable.IcDialogInfo);
				alert.SetMessage("Username cannot exceed 50 characters.");
				alert.SetPositiveButton("OK", (ss, ee) => { });
				alert.Show();
				return false;
			}
			//validate user gender
			else if (!maleRadioButton.Checked && !femaleRadioButton.Checked)
			{
				var alert = new AlertDialog.Builder(this);
				alert.SetTitle("Empty field");
				alert.SetIcon(Android.Resource.Drawable.IcDialogInfo);
				alert.SetMessage("Please choose gender");
				alert.SetPositiveButton("OK", (ss, ee) => { });
				alert.Show();
				return false;
			}
			// validate password
			else if (passwordEditBox.Text == string.Empty)
			{
				var alert = new AlertDialog.Builder(this);
				alert.SetTitle("Empty field");
				alert.SetIcon(Android.Resource.Drawable.IcDialogInfo);
				alert.SetMessage("Please enter password");
				alert.SetPositiveButton("OK", (ss, ee) => { });
				alert.Show();
				return false;
			}
			// validate retype password
			else if (retypeEditBox.Text == string.Empty)
			{
				var alert = new AlertDialog.Builder(this);
				alert.SetTitle("Empty field");
				alert.SetIcon(Android.Resource.Drawable.IcDialogInfo);
				alert.SetMessage("Please retype password");
				alert.SetPositiveButton("OK", (ss, ee) => { });
				alert.Show();
				return false;
			}
			// check to make sure that password entered matches for the user
			else if (!(passwordEditBox.Text.Trim().ToLower().Equals(retypeEditBox.Text.Trim().ToLower())))
			{
				var alert = new AlertDialog.Builder(this);
				alert.SetTitle("Warning");
				alert.SetIcon(Android.Resource.Drawable.IcDialogInfo);
				alert.SetMessage("Your password do not match. Please try again!");
				alert.SetPositiveButton("OK", (ss, ee) => { });
				alert.Show();
				return false;
			}
			// validate first name length
			else if (firstNameProfileDataEditText.Text == string.Empty)
			{
				var alert = new AlertDialog.Builder(this);
				alert.SetTitle("Empty field");
				alert.SetIcon(Android.Resource.Drawable.IcDialogInfo);
				alert.SetMessage("Please enter first name");
				alert.SetPositiveButton("OK", (ss, ee) => { });
				alert.Show();
				return false;
			}
			// validate max length of first name
			else if (firstNameProfileDataEditText.Text.Length > 50)
			{
				var alert = new AlertDialog.Builder(this);
				alert.SetTitle("Invalid first name");
				alert.SetIcon(Android.Resource.Drawable.IcDialogInfo);
				alert.SetMessage("First name cannot exceed 50 characters.");
				alert.SetPositiveButton("OK", (ss, ee) => { });
				alert.Show();
				return false;
			}
			//validate first name regex
			else if (!UserDefaultsHelper.CheckValidName (firstNameProfileDataEditText.Text.Trim ())) {
				var alert = new AlertDialog.Builder(this);
				alert.SetTitle("Invalid first name");
				alert.SetIcon(Android.Resource.Drawable.IcDialogInfo);
				alert.SetMessage("Your first name may not contain certain special characters such as $, %, \", @. Please retype your first name.");
				alert.SetPositiveButton("OK", (ss, ee) => { });
				alert.Show();
				return false;
			}
			// validate last name length
			else if (lastNameProfileDataEditText.Text == string.Empty)
			{
				var alert = new AlertDialog.Builder(this);
				alert.SetTitle("Empty field");
				alert.SetIcon(Android.Resource.Drawable.IcDialogInfo);
				alert.SetMessage("Please enter last name");
				alert.SetPositiveButton("OK", (ss, ee) => { });
				alert.Show();
				return false;
			}
			// validate max length of last name
			else if (lastNameProfileDataEditText.Text.Length > 50)
			{
				var alert = new AlertDialog.Builder(this);
				alert.SetTitle("Invalid last name");
				alert.SetIcon(Android.Resource.Drawable.IcDialogInfo);
				alert.SetMessage("Last name cannot exceed 50 characters.");
				alert.SetPositiveButton("OK", (ss, ee) => { });
				alert.Show();
				return false;
			}
			//validate last name regex
			else if (!UserDefaultsHelper.CheckValidName (lastNameProfileDataEditText.Text.Trim ())) {
				var alert = new AlertDialog.Builder(this);
				alert.SetTitle("Invalid last name");
				alert.SetIcon(Android.Resource.Drawable.IcDialogInfo);
				alert.SetMessage("Your last name may not contain certain special characters such as $, %, \", @. Please retype your last name.");
				alert.SetPositiveButton("OK", (ss, ee) => { });
				alert.Show();
				return false;
			}

			return true;
		}

		// push initial data up to the scale
		public void SetSettingforScale() {
			// The whole lookup and the Bluetooth call run on the UI thread, even when called from
			// the background registration task.
			RunOnUiThread (() => {
				List<GalriVel.Device> devices = GlobalBundle.loginReturn.User.Devices;

				//find scale device
				if (devices != null && devices.Count > 0) {
					foreach (GalriVel.Device device in devices) {
						// Only the first scale in the list is configured; the break below ends the
						// loop.
						if(device != null && device.DeviceTypeId == (int)DBEnums.DeviceType.Scale) {
							//setting needed value
							GalriVel.User user = GlobalBundle.localUser;
							// Age stays 1 when there is no birth date or it cannot be parsed.
							int userAge = 1;
							if(!String.IsNullOrEmpty(user.DateOfBirth)) {
								DateTime dateOfBirth = new DateTime(1, 1, 1);
								// On failure TryParse sets dateOfBirth to DateTime.MinValue, year
								// 1, which the Year > 1 check filters out.
								DateTime.TryParse(user.DateOfBirth, out dateOfBirth);
								if(dateOfBirth.Year > 1) {
									userAge = HelperMethods.GetAge(dateOfBirth);
								}
							}

							// use the height number of the registration process
							int height = (int)user.HeightMetric.Value;
							// Weight is scaled by 100 and truncated: 72.456 becomes 7245.
							int weight = (int)(DatabaseHelper.GetLastWeightForDate(DateTime.Now).Value*100);

							// if there is no local weight, send last weight recorded from service call
							if (weight == 0) {
								weight = (Int32)((GlobalBundle.loginReturn.User.WeightMetric)*100);
							}

							// if there is local data, then choose the local height for setting up the scale.
							var dataUser = DatabaseHelper.GetCurrentUser();
							// A positive height in the local database takes precedence over the
							// registration height.
							if (dataUser != null && dataUser.Height > 0) {
								height = (Int32)dataUser.Height;
							}

							// User id, gender and age come from GlobalBundle.localUser, which must
							// already hold the registered user.
							byte[] bytes = GalriVel.CommonBusiness.GetDataToSetupScale(user.UserId.Value, height, user.Gender.Value, userAge, 90, 90, weight, false);
							// The manager's DeviceId is set first so the settings go to this
							// scale.
							BluetoothHelper.GlobalBandBluetoothManager.DeviceId = device.DeviceCode;
							BluetoothHelper.GlobalBandBluetoothManager.SetSettingOnScale(bytes, null);

							break;
						}
					}
				} 
			});
		}

		/// <summary>
		/// Validation and the network check run on the UI thread; the service calls run in a task,
		/// and each UI change is posted back with RunOnUiThread.
		/// </summary>
		private void NextButtonOnClickEvent()
		{
			//Send Data to server
			//Store Data in local database

			if (!CheckDataValid())
			{
				return;
			}

			// When offline, only a dialog is shown; no HUD has been opened yet.
			if (!HelperMethods.IsNetworkConnectionOn(this, false))
			{
				var networkAlert = new AlertDialog.Builder(this);
				networkAlert.SetTitle (Resource.String.warningLabel);
				networkAlert.SetIcon (Android.Resource.Drawable.IcDialogInfo);
				networkAlert.SetMessage (Resource.String.internetConnectionProblemMessage);
				networkAlert.SetPositiveButton (Resource.String.okButtonLabel, (ss, ee) => {  });
				networkAlert.Show ();
				return;
			}

			// From here on every exit path dismisses this HUD.
			AndHUD.Shared.Show(this, "Loading...", -1, MaskType.Clear, null, null);

			string username = usernameEditText.Text;
			// Cleared first so a token from an earlier attempt is not kept when none is stored
			// now.
			GlobalBundle.newUser.AppAccessDeviceToken = null;
			string deviceToken = UserDefaultsHelper.GetDeviceToken();
			if (deviceToken != String.Empty)
			{
				GlobalBundle.newUser.AppAccessDeviceToken = deviceToken;
			}
			GlobalBundle.newUser.AppAccessDeviceType = (byte)2;

			// Work runs off the UI thread; any exception thrown inside reaches the outer catch and
			// its message is shown.
			Task.Factory.StartNew(() =>
			{
				try
				{
					// A taken username only shows a dialog; no state has been changed at this
					// point.
					if (ServiceHandler.Instance.IsUsernameTaken(username, GlobalBundle.CallerApp))
					{
						this.RunOnUiThread(() =>
						{
							// display error dialog that username is already taken
							AndHUD.Shared.Dismiss(null);
							AndHUD.Shared.Dismiss(null);

							var alert = new AlertDialog.Builder(this);
							alert.SetTitle(Resource.String.warningLabel);
							alert.SetIcon(Android.Resource.Drawable.IcDialogInfo);
							alert.SetMessage(Resource.String.usernameTakenMessage);
							alert.SetPositiveButton("OK", (ss, ee) => { });
							alert.Show();
						});
					}
					else
					{
						LoginReturn loginReturn;

						// Throwing here skips all registration work and shows this message through
						// the outer catch.
						if (!IsValidEntry())
						{
							AndHUD.Shared.Dismiss(null);
							throw new Exception("Plase enter valid data!");
						}

						//--clear all exist local data when register new user (before the new user's values are stored)
						UserDefaultsHelper.ResetAllDefaults ();

						//if the weight is not null, save it locally
						if (GlobalBundle.newUser.WeightImperial != null)
							UserDefaultsHelper.SetInitialWeight (((Single)GlobalBundle.newUser.WeightImperial).ToString("#.#"));

						//save user entered data in global bundle
						GlobalBundle.newUser.Password = passwordEditBox.Text;
						GlobalBundle.newUser.ProfileName = usernameEditText.Text;
						// Gender is true for male and false for female.
						GlobalBundle.newUser.Gender = maleRadioButton.Checked;
						GlobalBundle.newUser.UserTypeId = Global.User;
						GlobalBundle.newUser.FirstName = firstNameProfileDataEditText.Text.Trim();
						GlobalBundle.newUser.LastName = lastNameProfileDataEditText.Text.Trim();
						GlobalBundle.newUser.City = cityProfileDataEditText.Text.Trim();
						// Until the drop-down has been opened once, element 0 still holds the
						// adapter's default text, so that text is saved as the state.
						GlobalBundle.newUser.State = statesProfileDataDropdown.SelectedItem.ToString().Trim();

						//if user has set her profile picture then save it in global variable
						if (profileImageBytes != null)
						{
							// userImageTemp is only overwritten when a picture was chosen on this
							// screen.
							GlobalBundle.userImageTemp = profileImageBytes;
						}

						try
						{
							loginReturn = ServiceHandler.Instance.RegisterUserDevice(GlobalBundle.newUser, GlobalBundle.CallerApp);
							// Throwing here is caught by the catch below, so the user sees the
							// registration-failed message instead.
							if (loginReturn == null)
							{
								AndHUD.Shared.Dismiss(null);
								throw new Exception("Service error, please check the data again!");
							}

							//insert user devices
							DatabaseHelper.DeleteAllDevices();

							// The devices table was just emptied, so only the returned devices
							// remain.
							if (loginReturn.User != null && loginReturn.User.Devices != null)
							{
								var devices = loginReturn.User.Devices;
								foreach (DbDevice dbDevice in devices.Select(device => device.ToDBContract()))
								{
									DatabaseHelper.InsertOrUpdateDevice (dbDevice);
								}

								//when user register, the primary device will    be the last devices that user has pair with the device.
								GalriVel.Device primaryDevice = devices.Last ();
								UserDefaultsHelper.SetStringForKey (primaryDevice.DeviceCode, this.address);
							}

						}
						catch (Exception e)
						{
							AndHUD.Shared.Dismiss(null);
							// Any failure in this block is replaced by this message; the original
							// exception is dropped.
							throw new Exception("User registration failed. Please check internet connection and try again!");
						}

						// These globals are read later by the picture upload, the database writes
						// and SetSettingforScale.
						GlobalBundle.loginReturn = loginReturn;

						GlobalBundle.session = loginReturn.Session;
						GlobalBundle.localUser = loginReturn.User;
						// The password typed on this screen is kept on the local user.
						GlobalBundle.localUser.Password = GlobalBundle.newUser.Password;
						GlobalBundle.goalSettings = loginReturn.GoalSettings;

						//save weight
						if (GlobalBundle.IsGetWeightAuto) {
							Console.WriteLine ("true");
							HelperMethods.SaveAutoWeightScaleToServer ();
						} else {
							Console.WriteLine ("false");
						}

						// Stays empty when there is no picture or the upload fails; an upload
						// failure is only logged and registration continues.
						string imageGuid = "";
						if (GlobalBundle.userImageTemp != null)
						{
							try
							{
								//profile image service call to store image on the server
								imageGuid = ServiceHandler.Instance.SetPicture(GlobalBundle.session.SessionId, GlobalBundle.userImageTemp);
							}
							catch (Exception ex)
							{
								// for some reason if our service is not running we can at least proceed with the app.
								Console.WriteLine (ex.ToString ());
							}
						}

						//########## SET DEFAULT HANDLER ##########

						RunOnUiThread(() =>
						{
							// Stored credentials and the hydration notification flag are written
							// on the UI thread.
							UserDefaultsHelper.SetUserEmail(GlobalBundle.newUser.Email);
							UserDefaultsHelper.SetUserPassword(GlobalBundle.newUser.Password);
							UserDefaultsHelper.SetIsDailyHydrationNotification("true");

							//registration data should be save in the database (if user is registered)
							GlobalBundle.localUser = loginReturn.User;
							GlobalBundle.localUser.UserPic = imageGuid;
							// The database is dropped and rebuilt, which discards the device rows
							// written above; the devices are inserted again below, this time with
							// the address.
							DatabaseHelper.DeleteDatabaseIfItAlreadyExists();
							DatabaseHelper.CreateDatabase();

							//inser new user local data
							DBUser dbUser = loginReturn.User.ToDBContract();
							dbUser.Password = GlobalBundle.newUser.Password;
							DatabaseHelper.InsertOrUpdateUser(dbUser);
							// A null device list is treated as empty.
							List<GalriVel.Device> devices = loginReturn.User.Devices ?? new List<GalriVel.Device>();
							foreach (GalriVel.Device device in devices)
							{
								DbDevice dbDevice = device.ToDBContract();
								DatabaseHelper.InsertOrUpdateDevice(dbDevice, address);
							}
						});

						// Posted after the database block from the same thread, so it runs after
						// it.
						RunOnUiThread(() =>
						{
							try
							{
								AndHUD.Shared.Dismiss(null);
								AndHUD.Shared.Show(this, "Loading...", -1, MaskType.Clear, null, null);
								// This activity is not finished, so it stays on the back stack.
								StartActivity(typeof (RegistrationDoneActivity));
								AndHUD.Shared.Dismiss(null);
							}
							catch (Exception e)
							{
								AndHUD.Shared.Dismiss(null);
								var alert = new AlertDialog.Builder(this);
								alert.SetTitle(Resource.String.warningLabel);
								alert.SetIcon(Android.Resource.Drawable.IcDialogInfo);
								alert.SetMessage(e.Message);
								alert.SetPositiveButton("OK", (ss, ee) => { });
								alert.Show();
								return;
							}
						});

						// Called from the background thread; it posts its own UI-thread work,
						// queued behind the navigation.
						SetSettingforScale();
					}
				}
				//when service call is unsuccessful, SERVICEHANDLER WRAPPER will throw exception.
				catch (Exception e)
				{
					// Every exception from the task ends here: the HUD is closed and the
					// exception's message is shown.
					RunOnUiThread(() =>
					{
						AndHUD.Shared.Dismiss(null);
						var alert = new AlertDialog.Builder(this);
						alert.SetTitle(Resource.String.warningLabel);
						alert.SetIcon(Android.Resource.Drawable.IcDialogInfo);
						alert.SetMessage(e.Message);
						alert.SetPositiveButton("OK", (ss, ee) => { });
						alert.Show();
					});
				}
			});
		}

		/// <summary>
		/// Shows a default text in slot 0 until the drop-down is first opened, then shows the real
		/// first item.
		/// </summary>
		public class SpinnerAdapter : BaseAdapter<string> {
			List<string> listItem;
			Activity context;
			string firstElement;
			bool isFirstTime;

			public SpinnerAdapter(Activity ctx, List<string> objects, string defaultText)
			{
				// The list is held by reference and its element 0 is rewritten, so it must have at
				// least one element.
				listItem = objects;
				context = ctx;
				isFirstTime = true;
				SetDefaultText (defaultText);
			}

			public void SetDefaultText (string defaultText) {
				// The real first element is saved so GetDropDownView can put it back.
				firstElement = listItem [0];
				listItem [0] = defaultText;
			}

			public override View GetDropDownView (int position, View convertView, ViewGroup parent) {
				// The first opening of the drop-down restores the real first item; from then on
				// the closed spinner shows it too.
				if (isFirstTime) {
					listItem [0] = firstElement;
					isFirstTime = false;
				}
				return GetCustomView (position, convertView, parent);
			}

			public View GetCustomView (int position, View convertView, ViewGroup parent)
			{
				var item = listItem [position];
				var view = convertView;

				// A recycled view is reused and only its text is replaced.
				if (view == null)
					view = context.LayoutInflater.Inflate (Resource.Layout.CustomSpinnerLayout, null);

				var title = view.FindViewById<TextView> (Resource.Id.firstRowTitleTextView);
				title.Text = item;

				return view;
			}

			/// <summary>
			/// The position doubles as the item id.
			/// </summary>
			public override long GetItemId (int position) {
				return position;
			}

			public override string this [int position] {
				get { return listItem [position]; }
			}

			public override int Count {
				get { return listItem.Count; }
			}

			/// <summary>
			/// Used for the closed spinner; it shares GetCustomView with the drop-down rows.
			/// </summary>
			public override View GetView (int position, View convertView, ViewGroup parent)
			{
				NotifyDataSetChanged ();
				return GetCustomView (position, convertView, parent);
			}
		}
	}
}
