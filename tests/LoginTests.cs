/*
 * End-to-end checks of the app's login paths, each inside one PhoneSession whose backend runs in
 * this process. A test registers accounts through ServiceHandler, drives an IsolatedDevice with
 * text commands and checks the screen dump that the last command prints. When a test must look
 * inside the app's SQLite database, it starts the phone on a folder from NewDir so that Db can
 * open that folder's pivotal.db afterwards. To get a mailed temporary password, a test swaps
 * Console.Out for a StringWriter and pulls the password out with a regex. Each phone is stopped in
 * a finally block inside the session's using, so it stops before the backend does.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using GalriVel;
using Phone;
using SQLite;
using Xunit;

namespace Tests
{
    public class LoginTests
    {
        /// <summary>
        /// The one account email used by every test here, and the fixed email inside Credentials.
        /// </summary>
        const string Ann = "ann@example.com";

        /// <summary>
        /// Only builds the path; the "N" format gives 32 hex digits without dashes, so each call
        /// yields a new folder name under the temp directory.
        /// </summary>
        static string NewDir() => Path.Combine(Path.GetTempPath(), "dalvetia-test-" + Guid.NewGuid().ToString("N"));

        /// <summary>
        /// PhoneSession.Run returns only what the last command printed, so the result is the screen
        /// dump taken after the two-second wait. Email and password are pasted in as they are; an
        /// empty value leaves a bare "type field" line once Run trims it.
        /// </summary>
        static string LogIn(IsolatedDevice phone, string email, string password) =>
            PhoneSession.Run(phone, "tap btnLogin\ntype emailEditText " + email + "\ntype passwordEditText " + password + "\ntap loginButton\nwait 2\nscreen");

        // Reads the app's own database in the phone's data folder.
        static T Db<T>(string dir, string sql)
        {
            // Opens a new connection on each call and disposes it after the one scalar, so the
            // file is not held open while the phone keeps running.
            using (var db = new SQLiteConnection(Path.Combine(dir, "Documents", "pivotal.db")))
                return db.ExecuteScalar<T>(sql);
        }

        /// <summary>
        /// Lets a test log in on the service directly, bypassing the phone, with the same CallerApp
        /// and device type values each time.
        /// </summary>
        static Login Credentials(string password) => new Login { Email = Ann, OtherTruth = password, CallerApp = "1", AppAccessDeviceType = 2 };

        [Fact]
        public void LogInStoresUserDevicesAndNotificationsAndOpensTheDashboard()
        {
            using (var session = new PhoneSession())
            {
                var ann = session.Register(Ann, "secret1", "ann");
                var handler = new ServiceHandler();
                // Gives the account a device on the service before the phone first logs in, so the
                // login can copy it into DbDevice.
                handler.RegisterDevice(ann.Session.SessionId, new GalriVel.Device { DeviceCode = "C0:FF:EE:00:00:01", DeviceTypeId = 1 });
                // A second account sends a friend request to the first by user id; the single
                // DbNotification row checked below is expected to come from it.
                handler.AddFriend(session.Register("bob@example.com", "secret2", "bob").Session.SessionId, ann.User.UserId.ToString());
                string dir = NewDir();
                var phone = session.StartPhone(dir);
                try
                {
                    // Only after this assertion has the login run, so the database queries below
                    // see the stored user, device and notification.
                    Assert.Contains("activity: MainScreenActivity", LogIn(phone, Ann, "secret1"));
                    Assert.Equal(Ann, Db<string>(dir, "select Email from DBUser"));
                    Assert.Equal("C0:FF:EE:00:00:01", Db<string>(dir, "select DeviceCode from DbDevice"));
                    Assert.Equal(1, Db<int>(dir, "select count(*) from DbNotification"));
                }
                finally
                {
                    // Runs even when an assertion fails, so the phone is stopped before the using
                    // block stops the backend.
                    phone.Stop();
                }
            }
        }

        [Fact]
        public void WrongOrMissingCredentialsShowTheAppsMessageAndStayOnTheLoginScreen()
        {
            using (var session = new PhoneSession())
            {
                session.Register(Ann, "secret1", "ann");
                var phone = session.StartPhone();
                try
                {
                    // Opens the login screen once; every case below types into the same fields and
                    // must leave the app on LoginActivity.
                    phone.Run("tap btnLogin");
                    // Cases: a wrong password reaches the service and fails there, an empty email
                    // and an email without a dot in its domain part fail the address check, and an
                    // empty password fails the credentials check.
                    foreach (var (email, password, message) in new[]
                    {
                        (Ann, "wrong", "User Login failed!"),
                        ("", "secret1", "Please enter a valid e-mail address!"),
                        ("ann@example", "secret1", "Please enter a valid e-mail address!"),
                        (Ann, "", "Please enter credentials!")
                    })
                    {
                        string screen = PhoneSession.Run(phone, "type emailEditText " + email + "\ntype passwordEditText " + password + "\ntap loginButton\nwait 1\nscreen");
                        Assert.Contains("activity: LoginActivity", screen);
                        Assert.Contains("message: " + message, screen);
                        // Confirms the message dialog so that the next case types into the login
                        // fields again.
                        PhoneSession.Run(phone, "dialog positive\ndialog positive");
                    }
                }
                finally
                {
                    phone.Stop();
                }
            }
        }

        [Fact]
        public void ForgotPasswordMailsATemporaryPasswordAndClosesOrShowsTheFailure()
        {
            using (var session = new PhoneSession())
            {
                session.Register(Ann, "secret1", "ann");
                var phone = session.StartPhone();
                // Keeps the real writer so the finally block can put it back; the temporary
                // password mail is read from the captured console text.
                var console = Console.Out;
                var mail = new StringWriter();
                Console.SetOut(mail);
                try
                {
                    // An unknown address keeps the app on ForgotPasswordActivity and shows the
                    // failure dialog.
                    string failed = PhoneSession.Run(phone, "tap btnLogin\ntap forgotPasswordButton\ntype emailToSend nobody@example.com\ntap sendButton\nwait 1\nscreen");
                    Assert.Contains("activity: ForgotPasswordActivity", failed);
                    Assert.Contains("dialog: AlertDialog \"We have a problem\"", failed);
                    // Dismisses the failure dialog and retries with the registered address;
                    // success closes the screen and returns to LoginActivity.
                    string sent = PhoneSession.Run(phone, "dialog positive\ntype emailToSend " + Ann + "\ntap sendButton\nwait 1\nscreen");
                    Assert.Contains("activity: LoginActivity", sent);
                    string temp = Regex.Match(mail.ToString(), "To " + Ann + ": your temporary password is (\\S+)").Groups[1].Value;
                    // Proves the mailed password is live by logging in on the service, not on the
                    // phone.
                    Assert.True(new ServiceHandler().Login(Credentials(temp)).IsSucessWithTempPassword);
                }
                finally
                {
                    Console.SetOut(console);
                    phone.Stop();
                }
            }
        }

        [Fact]
        public void TemporaryPasswordLeadsToResetAndTheNewPasswordReplacesTheOld()
        {
            using (var session = new PhoneSession())
            {
                session.Register(Ann, "secret1", "ann");
                var console = Console.Out;
                var mail = new StringWriter();
                Console.SetOut(mail);
                var handler = new ServiceHandler();
                // Requests the mail directly on the service; the console is restored right after,
                // so the capture holds only this mail.
                handler.ResetPasswordViaMail(Ann, "2");
                Console.SetOut(console);
                string temp = Regex.Match(mail.ToString(), "temporary password is (\\S+)").Groups[1].Value;
                var phone = session.StartPhone();
                try
                {
                    // Logging in with the temporary password opens ResetPasswordActivity instead
                    // of the dashboard.
                    Assert.Contains("activity: ResetPasswordActivity", LogIn(phone, Ann, temp));
                    string done = PhoneSession.Run(phone, "type newPassword secret9\ntype newPassword2 secret9\ntap resetButton\nwait 2\nscreen");
                    Assert.Contains("message: Reset password successful!", done);
                    Assert.Contains("activity: MainScreenActivity", PhoneSession.Run(phone, "dialog positive\nwait 1\nscreen"));
                    Assert.NotNull(handler.Login(Credentials("secret9")).Session);
                    // Assert.Throws demands exactly System.Exception, so the old password must be
                    // refused with that type.
                    Assert.Throws<Exception>(() => handler.Login(Credentials("secret1")));
                }
                finally
                {
                    phone.Stop();
                }
            }
        }

        [Fact]
        public void ResettingThePasswordOfThePhonesLastUserKeepsTheLocalData()
        {
            using (var session = new PhoneSession())
            {
                session.Register(Ann, "secret1", "ann");
                string dir = NewDir();
                var phone = session.StartPhone(dir);
                try
                {
                    LogIn(phone, Ann, "secret1");
                    // Logs out first, so the reset below is a fresh login of the user last stored
                    // on this phone.
                    PhoneSession.Run(phone, "wait 2\ntap profileButton\ntap logoutButton\nwait");
                    // The steps the phone itself counted are kept only in its database.
                    Db<int>(dir, "insert into DbStepEntry (StepEntryId, Steps, Date) values (1, 4200, '" + DateTime.Today.AddDays(-1).ToString("yyyy-MM-ddTHH:mm:ss") + "')");
                    var console = Console.Out;
                    var mail = new StringWriter();
                    Console.SetOut(mail);
                    new ServiceHandler().ResetPasswordViaMail(Ann, "2");
                    Console.SetOut(console);
                    string temp = Regex.Match(mail.ToString(), "temporary password is (\\S+)").Groups[1].Value;
                    Assert.Contains("activity: ResetPasswordActivity", LogIn(phone, Ann, temp));
                    PhoneSession.Run(phone, "type newPassword secret9\ntype newPassword2 secret9\ntap resetButton\nwait 2\ndialog positive\nwait 1");
                    // The sum is still 4200 after the reset and new login, so the local step row
                    // survived.
                    Assert.Equal(4200, Db<int>(dir, "select sum(Steps) from DbStepEntry"));
                }
                finally
                {
                    phone.Stop();
                }
            }
        }

        [Fact]
        public void StartingAgainLogsTheStoredUserInThroughTheCommunicationService()
        {
            using (var session = new PhoneSession())
            {
                var ann = session.Register(Ann, "secret1", "ann");
                string dir = NewDir();
                var phone = session.StartPhone(dir);
                try
                {
                    Assert.Contains("activity: MainScreenActivity", LogIn(phone, Ann, "secret1"));
                }
                finally
                {
                    phone.Stop();
                }
                // A change on the service reaches the database only through CommunicationService.Login.
                ann.User.FirstName = "Annie";
                // Changes the first name on the service while the phone is stopped.
                new ServiceHandler().UpdateProfile(ann.Session.SessionId, ann.User);
                // Reuses the same folder, so the app starts with the credentials it stored on the
                // first run.
                phone = session.StartPhone(dir);
                try
                {
                    // No login commands are sent; reaching MainScreenActivity shows that the
                    // stored user was logged in by itself.
                    Assert.Contains("activity: MainScreenActivity", PhoneSession.Run(phone, "wait 2\nscreen"));
                    Assert.Equal("Annie", Db<string>(dir, "select FirstName from DBUser"));
                }
                finally
                {
                    phone.Stop();
                }
            }
        }
    }
}
