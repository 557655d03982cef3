/*
 * Resets a password from an activity that the intent filter lets handle http links to the
 * resetpassword path. The email and temporary token are read from intent extras. The reset button
 * stays disabled until the second field matches the first. A click validates the input, calls the
 * reset service on a background task and, on success, saves the returned session, user, goals,
 * devices, friends, notifications and teams locally. It then asks the bound communication service
 * for measurements and opens the main screen. The service binder is filled in asynchronously by
 * the connection callback and is only used at the end of a successful reset.
 */
namespace DalveTia
{
	using System;
	using System.Linq;
	using Android.App;
	using Android.Content;
	using Android.Content.PM;
	using Android.Runtime;
	using Android.Views;
	using Android.Widget;
	using Android.OS;
	using DalveTia.Activities;
	using GalriVel;
	using Android.Text;
	using AndroidHUD;
	using System.Threading.Tasks;
    using Xamarin;


	[Activity (Label = "Reset Pivotal Password",
		ScreenOrientation = ScreenOrientation.Portrait,
		Theme = "@style/NoActionBar")]
	[IntentFilter(new []{Intent.ActionView},
		DataScheme= "http",
		DataHost = "www.app-site.example",
		DataPath="/resetpassword", DataPathPattern=".*",
		Categories = new[]{Intent.CategoryDefault,Intent.CategoryBrowsable})]
	public class ResetPasswordActivity:BaseActivity
	{
		string userEmail="";
		string userToken="";
		EditText newPassword;
		EditText newPassword2;
		Button resetButton;
		Button cancelButton;
		bool isBound = false;
		CommunicationServiceBinder commSvcBinder;
		CommunicationServiceConnection commServiceConnection;
		// Receives the bind callbacks for the communication service and writes the binder and
		// bound flag back into the owning activity.
		class CommunicationServiceConnection: Java.Lang.Object,IServiceConnection
		{
			readonly ResetPasswordActivity activity;
			public CommunicationServiceConnection (ResetPasswordActivity activity)
			{
				this.activity = activity;
			}

			public void OnServiceConnected (ComponentName name, Android.OS.IBinder binder)
			{
			
			
				// The as cast yields null for any other binder type, so the activity then keeps no
				// binder and isBound stays false.
				CommunicationServiceBinder serviceBinder = binder as CommunicationServiceBinder;
				if (serviceBinder != null) {
				
					this.activity.commSvcBinder = serviceBinder;
					this.activity.isBound = true;
				
				}
			}

			public void OnServiceDisconnected (ComponentName name)
			{
				this.activity.isBound = false;
			
			}

		}
		protected override void OnCreate (Bundle bundle)
		{
			base.OnCreate (bundle);
			SetContentView (Resource.Layout.ResetPasswordLayout);
			//binding layout components to variables
			InitializeVariablesAndEvents ();
			// Missing extras become empty strings; an empty email makes a later reset click stop
			// silently after validation.
			this.userEmail = Intent.GetStringExtra ("resetPasswordUserEmail") ?? "";
			this.userToken = Intent.GetStringExtra ("resetPasswordUserTempPass") ?? "";
		
		}

		void InitializeVariablesAndEvents()
		{
			this.newPassword = FindViewById<EditText> (Resource.Id.newPassword);
			this.newPassword2 = FindViewById<EditText> (Resource.Id.newPassword2);
			this.resetButton = FindViewById<Button> (Resource.Id.resetButton);
			this.cancelButton = FindViewById<Button> (Resource.Id.cancelButton);
		



			this.InitServiceConnection ();
			// The button starts disabled and only the TextChanged handler on the second field
			// turns it on.
			resetButton.Enabled = false;
			//handling password ReTyped
			newPassword2.TextChanged += TextChanged;
			//Linking reset button to reset password function
			resetButton.Click += this.OnResetButtonClick;
			//Linking cancel button
			cancelButton.Click += this.OnCancelButtonClick;
		}

		void InitServiceConnection()
		{
			var communicationServiceIntent = new Intent (this, typeof(CommunicationService));
			this.commServiceConnection = new CommunicationServiceConnection (this);
			// Starting the service as well as binding it lets it keep running as a started service
			// after this activity unbinds.
			this.StartService (communicationServiceIntent);
			this.BindService (communicationServiceIntent,
				this.commServiceConnection,
				Bind.AutoCreate);
		}

		void OnResetButtonClick(object sender, EventArgs e)
		{
		

			// Checks run in order: mismatch, then empty fields, then network; two empty fields are
			// equal, so they reach the empty-fields dialog.
			if (this.newPassword.Text != this.newPassword2.Text) {
				RunOnUiThread (() => {
					var builder = new AlertDialog.Builder (this);
					builder.SetTitle ("Passwords do not match");
					builder.SetIcon (Android.Resource.Drawable.IcDialogAlert);
					builder.SetMessage ("Please check and retype passwords");
					builder.SetPositiveButton ("OK", (ss, ee) => {
					
						//Do nothing;
					});
					builder.Show ();
				});
			    return;
			} else if (this.newPassword.Text == string.Empty || this.newPassword2.Text == string.Empty) {
				RunOnUiThread (() => {
					var builder = new AlertDialog.Builder (this);
					builder.SetTitle ("Passwords can not be empty");
					builder.SetIcon (Android.Resource.Drawable.IcDialogAlert);
					builder.SetMessage ("Please fill both fields");
					builder.SetPositiveButton ("OK", (ss, ee) => {
					
						//Do nothing;
					});
					builder.Show ();
				});
				return;
			}
			     
			if (!this.IsNetworkConnectionOn ()) {
				RunOnUiThread (() => {
					var builder = new AlertDialog.Builder (this);
					builder.SetTitle ("No Internet connection");
					builder.SetIcon (Android.Resource.Drawable.IcDialogAlert);
					builder.SetMessage ("Please check your connection and try again");
					builder.SetPositiveButton ("OK", (ss, ee) => {
					
						//Do nothing;
					});
					builder.Show ();
				});
			} else {
				// With no email from the intent, nothing happens and no dialog is shown.
				if (userEmail != string.Empty) {
					AndHUD.Shared.Show (this, "Loading...");
					// Service and database work runs off the UI thread, so every dialog and HUD
					// change below is posted through RunOnUiThread.
					Task.Factory.StartNew (() => {
						try {
							// The server receives the trimmed password, while the stored copies
							// below use the field text as typed.
							LoginReturn loginResponse = ServiceHandler.Instance.ResetPassword (this.userEmail, this.userToken, this.newPassword.Text.Trim(), ((int)GlobalBundle.CallerApp).ToString (), UserDefaultsHelper.GetDeviceToken (), "2");

							// A missing response or session is treated as failure: the HUD is
							// dismissed and a non-cancelable dialog is shown.
							if (loginResponse == null || loginResponse.Session == null) {
								RunOnUiThread (() => {
									var builder = new AlertDialog.Builder (this);
									builder.SetTitle ("Reset password");
									builder.SetIcon (Android.Resource.Drawable.IcDialogAlert);
									builder.SetMessage ("Unexpected result: Device code cannot identified.");
									builder.SetCancelable (false);
									builder.SetPositiveButton ("OK", (ss, ee) => {
									});
										
									AndHUD.Shared.Dismiss ();
									builder.Show ();
								});
								return;
							}

							var loginDetail = new Login () {
								Email = this.userEmail,
								OtherTruth = this.newPassword.Text,
								CallerApp = ((int)GlobalBundle.CallerApp).ToString (),
								AppAccessDeviceType = (byte)2
							};

							// Only when the stored current user has the same email is the local
							// database kept; otherwise it is deleted, recreated and the sync date
							// cleared.
							var isLastUser = false;

							var localUser = DatabaseHelper.GetCurrentUser ();
							if (localUser != null && localUser.Email == loginDetail.Email) {
								GlobalBundle.isLastUser = true;
								isLastUser = true;
							}


							//updating static object for current session
							GlobalBundle.session = loginResponse.Session;

							//saving login retrun on global variable
							GlobalBundle.loginReturn=loginResponse;

							GlobalBundle.localUser = loginResponse.User;

							//saving email in user defauls
							UserDefaultsHelper.SetUserEmail (this.userEmail);
							//saving password in user defauls
							UserDefaultsHelper.SetUserPassword (this.newPassword.Text);
							if (!isLastUser) {
								DatabaseHelper.DeleteDatabaseIfItAlreadyExists ();
								DatabaseHelper.CreateDatabase ();
								UserDefaultsHelper.SetServiceSyncDate("");
							}

							// Server goals are saved only when the local goals are not flagged
							// dirty, so local goal changes not yet synced are not overwritten.
							var dirtyFlags = DatabaseHelper.GetDirtyFlags ();
							//save goals
							if (loginResponse.GoalSettings != null && !dirtyFlags.IsGoalDirty) {
								MeasurementsHelper.SaveGoals (loginResponse.GoalSettings);
								GlobalBundle.goalSettings = loginResponse.GoalSettings;
							}

							GlobalBundle.dbAllGoalSettings = DatabaseHelper.GetGoalSettings ();

							GlobalBundle.dbAllGoals = DatabaseHelper.GetAllGoals ();

							//save user 
							var user = Converter.ToDBContract (loginResponse.User);
							user.Password = this.newPassword.Text;
							DatabaseHelper.InsertOrUpdateUser (user);

							//save devices
							var devices = loginResponse.User.Devices;
							// Each device of the returned user is converted and inserted or
							// updated one by one.
							foreach (var device in devices.Select(device => Converter.ToDBContract(device))) {
								DatabaseHelper.InsertOrUpdateDevice (device);
							}

							//save friends 
							var friends = ServiceHandler.Instance.GetFriends (loginResponse.Session.SessionId).Select (friend => new DbFriend () {
								UserId = friend.UserId,
								ProfileName = friend.ProfileName,
								UserPicThumbnail = friend.UserPicThumbnail,
								About = friend.About,
								Score = friend.Score,
								RelationshipToUser=friend.RelationshipToUser
							}).ToList();

							// The friend list is fetched with a separate call using the new
							// session id and replaces the stored friends in one step.
							DatabaseHelper.DeleteAndInsertFriendsInDB (friends);
							
                            var notifications = loginResponse.Notifications;
                            // Stored notifications are cleared and replaced with those from the
                            // reset response.
                            DatabaseHelper.DeleteNotifications();
                            var dbNotifications = notifications.Select(not => Converter.ToDbNotification(not)).ToList();
							DatabaseHelper.InsertNotifications(dbNotifications);
							
							//save Team 
							try {
							   // Team loading is wrapped in its own try with an empty catch, so a
							   // failure here still lets the reset finish successfully.
							   var teams = ServiceHandler.Instance.GetMyGroups (GlobalBundle.session.SessionId).Select (team => Converter.ToDbContract(team)).ToList();
							   DatabaseHelper.DeleteTeams();
							   DatabaseHelper.InsertTeams(teams);
							}catch {

							}
							
							var hasNetwork = this.IsNetworkConnectionOn ();

							if (hasNetwork) {
								// Notifications are fetched from the server on a thread-pool
								// thread that is not awaited.
								System.Threading.ThreadPool.QueueUserWorkItem (o => UserDefaultsHelper.GetNotificationsFromServer ());
							}

							UserDefaultsHelper.SetMeasurementSyncStatus ("False");
							UserDefaultsHelper.SetBatteryLevel ("50");

							// Uses the binder set by the service connection; a user id of null is
							// sent as 0.
							commSvcBinder.Service.GetMeasurements (loginResponse.User.UserId ?? 0, loginResponse.Session.SessionId);
							GoogleAnalyticsHelper.SendUserEmail (this, "Success", GlobalBundle.localUser.Email);

							RunOnUiThread(() => AndHUD.Shared.Dismiss());
							var userActivity = new Intent (this, typeof(MainScreenActivity));

							RunOnUiThread (() => {
								var builder = new AlertDialog.Builder (this);
								builder.SetTitle ("Reset password");
								builder.SetIcon (Android.Resource.Drawable.IcDialogAlert);
								builder.SetMessage ("Reset password successful!");
								builder.SetCancelable (false);
								builder.SetPositiveButton ("OK", (ss, ee) => {
									// The main screen is opened only after the user confirms the
									// success dialog, and this activity is finished first.
									this.Finish ();
									this.StartActivity (userActivity);
								});
										
								AndHUD.Shared.Dismiss ();
								builder.Show ();
							});

						} catch (Exception ex) {
							// Any exception in the reset flow shows its message and reports a
							// failure event carrying that message.
							RunOnUiThread (() => {
								var builder = new AlertDialog.Builder (this);
								builder.SetTitle ("We have a problem");
								builder.SetIcon (Android.Resource.Drawable.IcDialogAlert);
								builder.SetMessage (ex.Message);
								builder.SetPositiveButton ("OK", (ss, ee) => {
								});
								AndHUD.Shared.Dismiss ();
								builder.Show ();
								GoogleAnalyticsHelper.SendUserEmail (this, "Fail", ex.Message);
							});
						}
					});
				} 
			}
		}

		void OnCancelButtonClick(object sender, EventArgs e)
		{
			// Returns to MainActivity without finishing this activity.
			var cancelActivity = new Intent (this, typeof(MainActivity)); 
			this.StartActivity (cancelActivity);
		}
		// e.Text holds the second field's new text; the button is enabled only when both trimmed
		// values are non-empty and equal, for example "abc" in both fields.
		void TextChanged (object sender, Android.Text.TextChangedEventArgs e)
		{
			if (this.newPassword.Text.Trim() == string.Empty || e.Text.ToString().Trim() == string.Empty || this.newPassword.Text.Trim() != e.Text.ToString().Trim()) {
				resetButton.Enabled = false;
			} else {
				resetButton.Enabled = true;
			}
		}
	}
}
