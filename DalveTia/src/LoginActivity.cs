/*
 * Drives the login screen: it checks the typed e-mail and password, then either reuses a valid
 * login or calls GalriVel.ServiceHandler.Instance.Login on a background task before opening
 * MainScreenActivity. A successful server login fills shared GlobalBundle fields (session, reply,
 * user, goals) and writes the user, devices, notifications and teams into the local database
 * through DatabaseHelper, then starts a measurement sync. There are two server paths. One runs
 * when the typed credentials match the stored current user and resets the database only if the
 * shared GlobalBundle.isLastUser flag is false. The other runs for any other user and always
 * rebuilds the database. The activity also starts and binds CommunicationService in OnCreate and
 * unbinds it in OnStop or OnDestroy, with IsBound tracking the binding that the nested connection
 * class reports.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Widget;
using AndroidHUD;
using GalriVel;
using System.Threading.Tasks;
using System.Globalization;
using Android.Gms.Analytics;
using System.Threading;
using System.Collections.Generic;
using System.Linq;
using Android.Content.PM;
using DalveTia.Activities;

namespace DalveTia
{
    /// <summary>
    /// Registered with Android as a portrait-only activity without an action bar. It closes itself
    /// when the user reaches the main screen or the reset-password screen, or presses cancel.
    /// </summary>
    [Activity(Label = "LoginActivity",
        ScreenOrientation = ScreenOrientation.Portrait,
        Theme = "@style/NoActionBar")]
    public class LoginActivity : BaseActivity
    {
        /// <summary>
        /// View references filled by InitializeComponents during OnCreate; they stay null until the
        /// layout is set and the lookups have run.
        /// </summary>
        Button loginButton;
        EditText emailEditText, passwordEditText;
        Button forgotPasswordButton, supportRequest;
        TextView versionNumber;

        /// <summary>
        /// Set by CommunicationServiceConnection.OnServiceConnected when the service hands back a
        /// binder of the expected type.
        /// </summary>
        CommunicationServiceBinder commSvcBinder;
        /// <summary>
        /// Created once in InitServiceConnection and passed to both BindService and UnbindService;
        /// Android requires the same instance for unbinding.
        /// </summary>
        CommunicationServiceConnection commServiceConnection;


        /// <summary>
        /// True only between an accepted OnServiceConnected and the next unbind or disconnect.
        /// OnStop and OnDestroy check it so UnbindService is not called on an unbound connection,
        /// which Android rejects with an exception.
        /// </summary>
        public bool IsBound { get; set; } = false;


        /// <summary>
        /// Order matters here: the layout must be set before InitializeEvents looks up views, or
        /// FindViewById returns null and attaching the click handlers throws.
        /// </summary>
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            SetContentView(Resource.Layout.Login);

            InitServiceConnection();
            InitializeEvents();

            GoogleAnalyticsHelper.SendAppView(this);

            // Both shared values are reset each time this screen is created, so the shared
            // selection restarts at the current time.
            MeasurementsHelper.selectingDate = DateTime.Now;
            GlobalBundle.datePickerCurrentPosition = -1;
        }

        protected override void OnStart()
        {
            base.OnStart();
            // Paired with ReportActivityStop in OnStop so the Google Analytics library can track
            // the span in which this activity is visible.
            GoogleAnalytics.GetInstance(this).ReportActivityStart(this);
        }

        protected override void OnStop()
        {
            base.OnStop();
            GoogleAnalytics.GetInstance(this).ReportActivityStop(this);
            // InitServiceConnection runs only from OnCreate, so after this unbind the binding is
            // not restored if the activity restarts without being recreated.
            if (IsBound)
            {
                UnbindService(commServiceConnection);
                IsBound = false;
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            // After OnStop has unbound, IsBound is false and this block does nothing; it only acts
            // if the activity is destroyed while still bound.
            if (IsBound)
            {
                UnbindService(commServiceConnection);
                IsBound = false;
            }
        }

        protected override void OnResume()
        {
            base.OnResume();

            //clear Culture cache to obtain system changes
            CultureInfo.CurrentCulture.ClearCachedData();

            // A stored non-empty device MAC address causes every stored device code address to be
            // deleted on each resume; a null or empty address leaves them untouched.
            string deviceMACAddress = DatabaseHelper.GetDeviceMacAddress();
            if (deviceMACAddress != null && deviceMACAddress.Length > 0)
                DatabaseHelper.DeleteAllDeviceCodeAddress();
        }

        /// <summary>
        /// Looks up every view the handlers use and prefills the e-mail box from the stored current
        /// user, so a returning user only needs the password. It must run before handlers are
        /// attached.
        /// </summary>
        void InitializeComponents()
        {
            loginButton = FindViewById<Button>(Resource.Id.loginButton);
            emailEditText = FindViewById<EditText>(Resource.Id.emailEditText);
            passwordEditText = FindViewById<EditText>(Resource.Id.passwordEditText);
            forgotPasswordButton = FindViewById<Button>(Resource.Id.forgotPasswordButton);
            supportRequest = FindViewById<Button>(Resource.Id.supportRequestButton);

            // Cancel has no other handler; it only closes this activity.
            FindViewById<Button>(Resource.Id.cancelButton).Click += (sender, e) => { Finish(); };

            versionNumber = FindViewById<TextView>(Resource.Id.txtVersionNumber);
            versionNumber.Text = UserDefaultsHelper.GetVersionNumber();

            // Prefill happens only for a stored user with a non-empty e-mail; otherwise the box
            // keeps whatever the layout gives it.
            DBUser dbUser = DatabaseHelper.GetCurrentUser();
            if (dbUser != null && dbUser.Email != null && dbUser.Email.Length > 0)
                emailEditText.Text = dbUser.Email;
        }

        /// <summary>
        /// StartService runs before BindService, so the service stays started even after OnStop
        /// unbinds; Bind.AutoCreate creates it if needed. The connection reports back
        /// asynchronously through OnServiceConnected, so IsBound is still false when this method
        /// returns.
        /// </summary>
        void InitServiceConnection()
        {
            //create connection to service
            Intent communicationIntent = new Intent(this, typeof(CommunicationService));
            commServiceConnection = new CommunicationServiceConnection(this);

            ComponentName communicationComponentName = StartService(communicationIntent);
            BindService(communicationIntent, commServiceConnection, Bind.AutoCreate);
        }

        void InitializeEvents()
        {
            // Must come first, because the button fields wired below are null until
            // InitializeComponents has run.
            InitializeComponents();

            loginButton.Click += LoginButtonOnClickEvent;
            forgotPasswordButton.Click += OnForgotPasswordButtonClick;
            supportRequest.Click += OnSupportRequestButtonClick;
        }
       
        /// <summary>
        /// Runs on the UI thread. After synchronous input checks it takes one of three routes. An
        /// existing valid login goes straight to MainScreenActivity. Credentials matching the
        /// stored user take the last-user server path. Anything else takes the new-user path that
        /// rebuilds the local database. Both server paths run inside a Task, so the network call
        /// does not block the UI, and they post dialogs back with RunOnUiThread.
        /// </summary>
        void LoginButtonOnClickEvent(object sender, EventArgs e)
        {

            if (!HelperMethods.IsNetworkConnectionOn(this, false))
            {
                // Still on the UI thread at this point, so RunOnUiThread runs the dialog code at
                // once.
                RunOnUiThread(() =>
                {
                    var builder = new AlertDialog.Builder(this);
                    builder.SetTitle("No Internet connection");
                    builder.SetIcon(Android.Resource.Drawable.IcDialogAlert);
                    builder.SetMessage("Please check your connection and try again");
                    builder.SetPositiveButton("OK", (ss, ee) => { });
                    builder.Show();
                });
                return;
            }

            bool isLastUser = false;

            string userEmail = emailEditText.Text.Trim().ToLower();
            if (!UserDefaultsHelper.IsEmailAddress(userEmail))
            {
                RunOnUiThread(() =>
                {
                    var builder = new AlertDialog.Builder(this);
                    builder.SetTitle("Login failed");
                    builder.SetIcon(Android.Resource.Drawable.IcDialogAlert);
                    builder.SetMessage("Please enter a valid e-mail address!");
                    builder.SetPositiveButton("OK", (ss, ee) => { });
                    AndHUD.Shared.Dismiss();
                    builder.Show();
                });
                return;
            }

            // Compares the raw text without trimming, so a password made only of spaces passes
            // this check.
            if (emailEditText.Text == string.Empty || passwordEditText.Text == string.Empty)
            {
                RunOnUiThread(() =>
                {
                    var builder = new AlertDialog.Builder(this);
                    builder.SetTitle("Login failed");
                    builder.SetIcon(Android.Resource.Drawable.IcDialogAlert);
                    builder.SetMessage("Please enter credentials!");
                    builder.SetPositiveButton("OK", (ss, ee) => { });
                    AndHUD.Shared.Dismiss();
                    builder.Show();
                });

                return;
            }

            // The progress overlay stays up until one of the AndHUD.Shared.Dismiss calls below
            // runs.
            AndHUD.Shared.Show(this, "Loading...", -1, MaskType.Clear);
            MeasurementsHelper.selectingDate = DateTime.Now;

            // Sends the normalised e-mail, the password exactly as typed in OtherTruth, and the
            // caller app as the text of its integer value; a CallerApp of 3, for example, is sent
            // as "3".
            GalriVel.Login login = new GalriVel.Login()
            {
                Email = emailEditText.Text.Trim().ToLower(),
                OtherTruth = passwordEditText.Text,
                CallerApp = Convert.ToString((Int32)GlobalBundle.CallerApp),
                AppAccessDeviceType = GlobalBundle.AccessDeviceType,
            };

            // Any stored token other than the empty string is attached, so a null token is
            // assigned as null.
            var tokenDevice = UserDefaultsHelper.GetDeviceToken();
            if (tokenDevice != string.Empty)
                login.AppAccessDeviceToken = tokenDevice;

            // A match needs the stored e-mail to equal the normalised one and the stored password
            // to equal the untrimmed text. The match is also copied into GlobalBundle.isLastUser,
            // which this method only ever sets to true.
            var dbUser = DatabaseHelper.GetCurrentUser();
            if (dbUser != null)
            {
                if (dbUser.Email == login.Email && dbUser.Password == login.OtherTruth)
                {
                    GlobalBundle.isLastUser = true;
                    isLastUser = true;
                }
            }

            // When LoginHelper reports a valid login, no server login is made. Goals are loaded
            // from the local database, notifications are fetched in the background if online, and
            // the main screen opens. GlobalBundle.login is not updated on this route.
            if (LoginHelper.ValidLoginExists())
            {
                if (HelperMethods.IsNetworkConnectionOn(this, false))
                    ThreadPool.QueueUserWorkItem(o => UserDefaultsHelper.GetNotificationsFromServer());

                GlobalBundle.dbAllGoalSettings = DatabaseHelper.GetGoalSettings();
                GlobalBundle.dbAllGoals = DatabaseHelper.GetAllGoals();

                var intent = new Intent(this, typeof(MainScreenActivity));
                AndHUD.Shared.Dismiss();

                if (GlobalBundle.localUser != null)
                    GoogleAnalyticsHelper.SendUserEmail(this, "Success", GlobalBundle.localUser.Email);

                // Finishing removes this screen from the back stack, so Back from the main screen
                // does not return to login.
                Finish();
                StartActivity(intent);
            }
            else
            {
                // Published before either server path so the background task can read
                // GlobalBundle.login.Email and OtherTruth later.
                GlobalBundle.login = login;

                if (isLastUser)
                {
                    // This check runs on the UI thread before any Task starts, so its dialog is
                    // shown directly without RunOnUiThread.
                    if (!HelperMethods.IsNetworkConnectionOn(this, false))
                    {
                        AndHUD.Shared.Dismiss();
                        var builder = new AlertDialog.Builder(this);
                        builder.SetTitle("No Internet connection");
                        builder.SetIcon(Android.Resource.Drawable.IcDialogAlert);
                        builder.SetMessage("Please check your connection and try again");
                        builder.SetPositiveButton("OK", (ss, ee) => { });
                        GoogleAnalyticsHelper.SendUserEmail(this, "Fail", userEmail);
                        GoogleAnalyticsHelper.SendAppView(this);
                        builder.Show();
                        return;
                    }

                    // Sets GlobalBundle.localUser to a User that has only the stored registration
                    // date, formatted with DATE_FORMAT_FROM_SERVER, before the server call. A
                    // successful reply replaces it further down.
                    GlobalBundle.localUser = new GalriVel.User()
                    {
                        RegistrationDate = dbUser.RegistrationDate.ToString(UserDefaultsHelper.DATE_FORMAT_FROM_SERVER)
                    };

                    // The body runs on a thread-pool thread, which is why its dialogs are posted
                    // through RunOnUiThread.
                    Task.Factory.StartNew(() =>
                    {
                        GalriVel.LoginReturn loginReturn = null;
                        try
                        {
                            // On an exception its message is shown in a dialog, but execution
                            // continues with loginReturn still null, so the null check below also
                            // runs.
                            loginReturn = GalriVel.ServiceHandler.Instance.Login(login);
                        }
                        catch (Exception ex)
                        {
                            RunOnUiThread(() =>
                            {
                                var builder = new AlertDialog.Builder(this);
                                builder.SetTitle("Login failed");
                                builder.SetIcon(Android.Resource.Drawable.IcDialogAlert);
                                builder.SetMessage(ex.Message);
                                builder.SetPositiveButton("OK", (ss, ee) => { });
                                AndHUD.Shared.Dismiss();
                                builder.Show();
                            });
                        }

                        if (loginReturn == null)
                        {
                            RunOnUiThread(() =>
                            {
                                var builder = new AlertDialog.Builder(this);
                                builder.SetTitle("Login failed");
                                builder.SetIcon(Android.Resource.Drawable.IcDialogAlert);
                                builder.SetMessage("The username or password is not correct.");
                                builder.SetPositiveButton("OK", (ss, ee) => { });
                                AndHUD.Shared.Dismiss();
                                builder.Show();
                            });
                            return;
                        }

                        var session = loginReturn.Session;
                        var user = loginReturn.User;
                        // A reply missing the session, the session id or the user is treated as
                        // wrong credentials: a Fail event is sent and the overlay dismissed before
                        // the exception is thrown.
                        if (session == null || session.SessionId == null || user == null)
                        {
                            GoogleAnalyticsHelper.SendUserEmail(this, "Fail", userEmail);
                            GoogleAnalyticsHelper.SendAppView(this);
                            AndHUD.Shared.Dismiss();
                            throw new Exception("Please check that you typed your username and password correctly");
                        }

                        // Shared state is published before the database work so the main screen
                        // can read the new session, reply and user. The password on the user
                        // object comes from the text box.
                        GlobalBundle.session = session;
                        GlobalBundle.loginReturn = loginReturn;

                        GlobalBundle.localUser = user;
                        GlobalBundle.localUser.Password = passwordEditText.Text;

                        UserDefaultsHelper.SetUserEmail(emailEditText.Text.Trim().ToLower());
                        UserDefaultsHelper.SetUserPassword(passwordEditText.Text);

                        //if not last user and last user different from current user (or complete account deletion has been made)
                        if (!GlobalBundle.isLastUser)
                        {
                            // Runs only when the shared GlobalBundle.isLastUser flag is false, and
                            // the credential match above sets it true. When it does run, it
                            // recreates the database, clears the sync date and sets the three
                            // dialog flags to "true".
                            DatabaseHelper.DeleteDatabaseIfItAlreadyExists();
                            DatabaseHelper.CreateDatabase();

                            UserDefaultsHelper.SetServiceSyncDate("");

                            UserDefaultsHelper.SetStringForKey(UserDefaultsHelper.NeedToShowActivityDialog, "true");
                            UserDefaultsHelper.SetStringForKey(UserDefaultsHelper.NeedToShowSleepDialog, "true");
                            UserDefaultsHelper.SetStringForKey(UserDefaultsHelper.NeedToShowWeightDialog, "true");
                        }

                        // Server goal settings replace local ones only when the local goals are
                        // not flagged dirty, so local goal edits not yet sent are kept.
                        DBDirtyFlags dbDirty = DatabaseHelper.GetDirtyFlags();
                        if (loginReturn.GoalSettings != null && !dbDirty.IsGoalDirty)
                        {
                            MeasurementsHelper.SaveGoals(loginReturn.GoalSettings);
                            GlobalBundle.goalSettings = loginReturn.GoalSettings;
                        }

                        // The stored password is taken from GlobalBundle.login.OtherTruth, the
                        // same untrimmed text that matched the stored user above.
                        DBUser dbUser2 = Converter.ToDBContract(user);
                        dbUser2.Password = GlobalBundle.login.OtherTruth;
                        DatabaseHelper.InsertOrUpdateUser(dbUser2);

                        List<GalriVel.Device> devices = user.Devices;

                        // Devices from the reply are upserted one by one. Stored devices missing
                        // from the reply are not removed on this path, unlike the new-user path.
                        if (devices != null && devices.Count > 0)
                            foreach (GalriVel.Device device in devices)
                            {
                                DbDevice dbDevice = Converter.ToDBContract(device);
                                DatabaseHelper.InsertOrUpdateDevice(dbDevice);
                            }

                        // Repeats the e-mail and password saves made above, now read from
                        // GlobalBundle.login; both carry the same normalised e-mail and untrimmed
                        // password.
                        UserDefaultsHelper.SetUserEmail(GlobalBundle.login.Email);
                        UserDefaultsHelper.SetUserPassword(GlobalBundle.login.OtherTruth);

                        GlobalBundle.dbAllGoalSettings = DatabaseHelper.GetGoalSettings();
                        GlobalBundle.dbAllGoals = DatabaseHelper.GetAllGoals();

                        if (HelperMethods.IsNetworkConnectionOn(this, false))
                            ThreadPool.QueueUserWorkItem(o => UserDefaultsHelper.GetNotificationsFromServer());

                        List<GalriVel.Notification> notifications = loginReturn.Notifications;
                        // The delete runs before the insert, so only the reply's notifications
                        // remain stored.
                        DatabaseHelper.DeleteNotifications();
                        List<DbNotification> dbNotifications = notifications
                                                                    .Select(not => Converter.ToDbNotification(not))
                                                                    .ToList();
                        DatabaseHelper.InsertNotifications(dbNotifications);


                        var intent = new Intent(this, typeof(MainScreenActivity));
                        AndHUD.Shared.Dismiss();
                        // The main screen starts before the teams are fetched and the sync is set
                        // up. Finish at the end of the try runs only if nothing in it throws, and
                        // the empty catch hides any such error.
                        StartActivity(intent);
                        List<GalriVel.MiniGroup> result = new List<GalriVel.MiniGroup>();
                        List<DbMiniGroup> myTeams = new List<DbMiniGroup>();
                        try
                        {
                            result = GalriVel.ServiceHandler.Instance.GetMyGroups(GlobalBundle.session.SessionId);
                            foreach (var item in result)
                                myTeams.Add(Converter.ToDbContract(item));

                            // Teams are replaced in a single call here, while the new-user path
                            // deletes and inserts them in two calls.
                            DatabaseHelper.DeleteAndInsertTeamsInDB(myTeams);

                            string syncStatus = UserDefaultsHelper.GetMeasurementSyncStatus();
                            // Any status other than the exact string "True" starts a sync. With
                            // enableLoadBackground on, SyncDataWithServer runs on a further task
                            // from the current date; otherwise the local-DB sync runs on this
                            // task.
                            if (syncStatus != "True")
                            {
                                if (UserDefaultsHelper.enableLoadBackground == true)
                                {
                                    Task.Factory.StartNew(() =>
                                    {
                                        MeasurementsHelper.selectingDate = DateTime.Now;
                                        MeasurementsHelper.SyncDataWithServer(this, DateTime.Now, true);
                                    });
                                }
                                else
                                    MeasurementsHelper.SyncMeasurementsWithLocalDB(this);
                            }
                            Finish();
                        }
                        catch { }
                    });
                }
                else
                {
                    // On this path isLastUser is always false, so the database reset below always
                    // runs and all stored devices are cleared before the reply's devices are
                    // inserted.
                    Task.Factory.StartNew(() =>
                    {
                        try
                        {
                            // The network is checked again inside the task. This offline dialog
                            // takes its texts from string resources, unlike the literal texts of
                            // the other dialogs.
                            if (!HelperMethods.IsNetworkConnectionOn(this, false))
                            {
                                RunOnUiThread(() =>
                                {
                                    AndHUD.Shared.Dismiss();
                                    var builder = new AlertDialog.Builder(this);
                                    builder.SetTitle(Resource.String.manual_sync_offline_title);
                                    builder.SetIcon(Android.Resource.Drawable.IcDialogAlert);
                                    builder.SetMessage(Resource.String.manual_sync_offline);
                                    builder.SetPositiveButton(Resource.String.config_common_alert_ok, (ss, ee) => { });
                                    GoogleAnalyticsHelper.SendUserEmail(this, "Fail", userEmail);
                                    GoogleAnalyticsHelper.SendAppView(this);
                                    builder.Show();
                                });

                                return;
                            }

                            GalriVel.LoginReturn loginReturn = null;
                            try
                            {
                                loginReturn = GalriVel.ServiceHandler.Instance.Login(login);
                                // A reply flagged IsSucessWithTempPassword ends the login here.
                                // The normalised e-mail and the trimmed password go to
                                // ResetPasswordActivity as extras, and this screen closes. The
                                // Login request itself used the untrimmed password. If Login
                                // returns null, reading the flag throws and the catch below shows
                                // that exception's message.
                                if (loginReturn.IsSucessWithTempPassword)
                                {
                                    var intentReset = new Intent(this, typeof(ResetPasswordActivity));
                                    intentReset.PutExtra("resetPasswordUserEmail", emailEditText.Text.Trim().ToLower());
                                    intentReset.PutExtra("resetPasswordUserTempPass", passwordEditText.Text.Trim());
                                    AndHUD.Shared.Dismiss();
                                    Finish();
                                    StartActivity(intentReset);
                                    return;
                                }
                            }
                            catch (Exception ex)
                            {
                                // This catch does not return, so after a failed call the null
                                // check below runs too, with loginReturn still null.
                                RunOnUiThread(() =>
                                {
                                    var builder = new AlertDialog.Builder(this);
                                    builder.SetTitle("Login failed");
                                    builder.SetIcon(Android.Resource.Drawable.IcDialogAlert);
                                    builder.SetMessage(ex.Message);
                                    builder.SetPositiveButton("OK", (ss, ee) => { });
                                    AndHUD.Shared.Dismiss();
                                    builder.Show();
                                });
                            }

                            if (loginReturn == null)
                            {
                                RunOnUiThread(() =>
                                {
                                    var builder = new AlertDialog.Builder(this);
                                    builder.SetTitle("Login failed");
                                    builder.SetIcon(Android.Resource.Drawable.IcDialogAlert);
                                    builder.SetMessage("Please check that you typed your username and password correctly");
                                    builder.SetPositiveButton("OK", (ss, ee) => { });
                                    AndHUD.Shared.Dismiss();
                                    builder.Show();
                                });
                                return;
                            }

                            var session = loginReturn.Session;
                            var user = loginReturn.User;
                            // The thrown exception is caught by the outer catch at the end of this
                            // task, which shows its message in a Login failed dialog.
                            if (session == null || session.SessionId == null || user == null)
                            {
                                GoogleAnalyticsHelper.SendUserEmail(this, "Fail", userEmail);
                                GoogleAnalyticsHelper.SendAppView(this);
                                AndHUD.Shared.Dismiss();
                                throw new Exception("Please check that you typed your username and password correctly");
                            }

                            GlobalBundle.session = session;
                            GlobalBundle.loginReturn = loginReturn;

                            GlobalBundle.localUser = user;
                            GlobalBundle.localUser.Password = passwordEditText.Text;

                            UserDefaultsHelper.SetUserEmail(emailEditText.Text.Trim().ToLower());
                            UserDefaultsHelper.SetUserPassword(passwordEditText.Text);


                            //if not last user and last user different from current user (or complete account deletion has been made)
                            if (!isLastUser)
                            {
                                // Deletion must come before CreateDatabase, and both before every
                                // insert below, or the new user's rows would be wiped along with
                                // the old ones.
                                DatabaseHelper.DeleteDatabaseIfItAlreadyExists();
                                DatabaseHelper.CreateDatabase();

                                UserDefaultsHelper.SetServiceSyncDate("");

                                UserDefaultsHelper.SetStringForKey(UserDefaultsHelper.NeedToShowActivityDialog, "true");
                                UserDefaultsHelper.SetStringForKey(UserDefaultsHelper.NeedToShowSleepDialog, "true");
                                UserDefaultsHelper.SetStringForKey(UserDefaultsHelper.NeedToShowWeightDialog, "true");
                            }

                            DBDirtyFlags dbDirty = DatabaseHelper.GetDirtyFlags();
                            if (loginReturn.GoalSettings != null && !dbDirty.IsGoalDirty)
                            {
                                MeasurementsHelper.SaveGoals(loginReturn.GoalSettings);
                                GlobalBundle.goalSettings = loginReturn.GoalSettings;
                            }

                            DBUser dbUser2 = Converter.ToDBContract(user);
                            dbUser2.Password = passwordEditText.Text;
                            DatabaseHelper.InsertOrUpdateUser(dbUser2);


                            List<GalriVel.Device> devices = user.Devices;

                            // All stored devices are cleared first, so the table ends up holding
                            // exactly the reply's devices; a null or empty list leaves it empty.
                            DatabaseHelper.DeleteAllDevices();
                            if (devices != null && devices.Count > 0)
                                foreach (DbDevice device in devices.Select(device => Converter.ToDBContract(device)))
                                    DatabaseHelper.InsertOrUpdateDevice(device);

                            List<GalriVel.Notification> notifications = loginReturn.Notifications;
                            DatabaseHelper.DeleteNotifications();
                            // A null Notifications list makes Select throw. The outer catch then
                            // reports it in a Login failed dialog, after the database has already
                            // been rebuilt.
                            List<DbNotification> dbNotifications = notifications
                                                                        .Select(not => Converter.ToDbNotification(not))
                                                                        .ToList();
                            DatabaseHelper.InsertNotifications(dbNotifications);


                            GlobalBundle.dbAllGoalSettings = DatabaseHelper.GetGoalSettings();
                            GlobalBundle.dbAllGoals = DatabaseHelper.GetAllGoals();

                            if (HelperMethods.IsNetworkConnectionOn(this, false))
                                ThreadPool.QueueUserWorkItem(o => UserDefaultsHelper.GetNotificationsFromServer());

                            // Team fetch failures are ignored so the login still completes. The
                            // old team rows are deleted only if GetMyGroups and the conversion
                            // succeed, because the delete comes after them.
                            try
                            {
                                List<GalriVel.MiniGroup> myTeams = GalriVel.ServiceHandler.Instance.GetMyGroups(GlobalBundle.session.SessionId);
                                var dbMyTeams = myTeams.Select(team => Converter.ToDbContract(team)).ToList();

                                DatabaseHelper.DeleteTeams();
                                DatabaseHelper.InsertTeams(dbMyTeams);
                            }
                            catch { }

                            // The same background notification fetch is queued again here after
                            // the teams are stored, so an online login can queue it twice.
                            if (HelperMethods.IsNetworkConnectionOn(this, false))
                                ThreadPool.QueueUserWorkItem(o => UserDefaultsHelper.GetNotificationsFromServer());


                            // Writes the sync status as "False" and the battery level as "50"
                            // before reading the status back for the sync decision below.
                            UserDefaultsHelper.SetMeasurementSyncStatus("False");
                            UserDefaultsHelper.SetBatteryLevel("50");


                            //measurement syncronization with service
                            string syncStatus = UserDefaultsHelper.GetMeasurementSyncStatus();
                            if (syncStatus != "True")
                            {
                                if (UserDefaultsHelper.enableLoadBackground == true)
                                {
                                    Task.Factory.StartNew(() =>
                                    {
                                        MeasurementsHelper.selectingDate = DateTime.Now;
                                        MeasurementsHelper.SyncDataWithServer(this, DateTime.Now, true);
                                    });
                                }
                                else
                                    MeasurementsHelper.SyncMeasurementsWithLocalDB(this);
                            }



                            // StartActivity comes before Finish here, the reverse of the
                            // valid-login route; either way this screen leaves the back stack.
                            var intent = new Intent(this, typeof(MainScreenActivity));
                            AndHUD.Shared.Dismiss();
                            StartActivity(intent);
                            Finish();

                            // Success is reported after navigation, using the e-mail on the user
                            // object from the server reply.
                            GoogleAnalyticsHelper.SendUserEmail(this, "Success", GlobalBundle.localUser.Email);
                        }
                        catch (Exception ex)
                        {
                            // Catches any failure on this path, including the session check and
                            // database errors, and shows its message; the overlay is dismissed
                            // inside the posted action.
                            RunOnUiThread(() =>
                            {
                                var builder = new AlertDialog.Builder(this);
                                builder.SetTitle("Login failed");
                                builder.SetIcon(Android.Resource.Drawable.IcDialogAlert);
                                builder.SetMessage(ex.Message);
                                builder.SetPositiveButton("OK", (ss, ee) => { });
                                AndHUD.Shared.Dismiss();
                                builder.Show();
                            });
                        }
                    });
                }
            }
        }


        /// <summary>
        /// Offline, only a dialog is shown. Online, the password box is cleared before
        /// ForgotPasswordActivity opens, so it is empty when the user returns here.
        /// </summary>
        void OnForgotPasswordButtonClick(object sender, EventArgs e)
        {

            if (!HelperMethods.IsNetworkConnectionOn(this, false))
            {
                RunOnUiThread(() =>
                {
                    var builder = new AlertDialog.Builder(this);
                    builder.SetTitle("No Internet connection");
                    builder.SetIcon(Android.Resource.Drawable.IcDialogAlert);
                    builder.SetMessage("Please check your connection and try again");
                    builder.SetPositiveButton("OK", (ss, ee) => { });
                    builder.Show();
                });
                return;
            }

            passwordEditText.Text = "";
            var intent = new Intent(this, typeof(ForgotPasswordActivity));
            StartActivity(intent);
        }

        /// <summary>
        /// Same network guard as the other buttons; online, it opens SupportRequestActivity without
        /// touching the input fields.
        /// </summary>
        void OnSupportRequestButtonClick(object sender, EventArgs e)
        {

            if (!HelperMethods.IsNetworkConnectionOn(this, false))
            {
                RunOnUiThread(() =>
                {
                    var builder = new AlertDialog.Builder(this);
                    builder.SetTitle("No Internet connection");
                    builder.SetIcon(Android.Resource.Drawable.IcDialogAlert);
                    builder.SetMessage("Please check your connection and try again");
                    builder.SetPositiveButton("OK", (ss, ee) => { });
                    builder.Show();
                });
                return;
            }

            var intent = new Intent(this, typeof(SupportRequestActivity));
            StartActivity(intent);
        }

        /// <summary>
        /// Receives bind callbacks from Android on the main thread and writes the outcome into the
        /// owning activity's binder field and IsBound.
        /// </summary>
        class CommunicationServiceConnection : Java.Lang.Object, IServiceConnection
        {
            readonly LoginActivity activity;
            public CommunicationServiceConnection(LoginActivity activity)
            {
                this.activity = activity;
            }

            /// <summary>
            /// The binder is accepted only if it is a CommunicationServiceBinder. Any other binder
            /// leaves IsBound false, so OnStop and OnDestroy skip UnbindService.
            /// </summary>
            public void OnServiceConnected(ComponentName name, IBinder binder)
            {
                CommunicationServiceBinder commSvcBinder = binder as CommunicationServiceBinder;
                if (commSvcBinder == null)
                    return;

                activity.commSvcBinder = commSvcBinder;
                activity.IsBound = true;
            }

            /// <summary>
            /// Android calls this when the service's process ends unexpectedly, not after
            /// UnbindService. Clearing IsBound here makes the later lifecycle methods skip
            /// unbinding.
            /// </summary>
            public void OnServiceDisconnected(ComponentName name)
            {
                activity.IsBound = false;
            }
        }
    }
}
