/*
 * Exercises the settings, about and support screens end to end against an in-process backend. Most
 * tests log in the fixed account through LoggedIn on a phone whose folder holds a devices.txt.
 * They then check results on the screen, in the app's SQLite file and shared preferences, on the
 * service through ServiceHandler, and, for device resets, in the packets recorded by the Devices
 * assembly. The mailed support text is read from a captured Console.Out.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Loader;
using DalveTia;
using GalriVel;
using Phone;
using SQLite;
using Xunit;

namespace Tests
{
    /// <summary>Settings, about pages and support request, through the app's screens.</summary>
    public class SettingsTests
    {
        /// <summary>
        /// Used both to register and to log in, so the two always agree.
        /// </summary>
        const string Email = "sue@example.com", Password = "secret1";
        /// <summary>
        /// Typed on a phone at the welcome screen; the wait gives the login time to reach the
        /// dashboard.
        /// </summary>
        const string LogIn = "tap btnLogin\ntype emailEditText " + Email + "\ntype passwordEditText " + Password + "\ntap loginButton\nwait 4";
        /// <summary>
        /// Entry 7 of right_drawer opens the settings screen.
        /// </summary>
        const string OpenSettings = "tap drawer\nitem right_drawer 7\nwait 2";

        static string NewDir() => Path.Combine(Path.GetTempPath(), "dalvetia-test-" + Guid.NewGuid().ToString("N"));

        /// <summary>Registers the account (80 kg) with the given devices, writes the readings file and logs in on a new phone.</summary>
        static IsolatedDevice LoggedIn(PhoneSession session, string dir, string readings = "", params GalriVel.Device[] devices)
        {
            // Registered with PhoneSession.Register's default 80 kg weight, which later tests
            // expect on the dashboard.
            var login = session.Register(Email, Password, "sue");
            // Each device must be accepted by the service before the phone logs in, so the login
            // can load it.
            foreach (var d in devices)
                Assert.True(new ServiceHandler().RegisterDevice(login.Session.SessionId, d));
            Directory.CreateDirectory(dir);
            // Written even when empty, so the file always exists when the phone starts on the
            // folder.
            File.WriteAllText(Path.Combine(dir, "devices.txt"), readings);
            var phone = session.StartPhone(dir);
            PhoneSession.Run(phone, LogIn);
            return phone;
        }

        static T Db<T>(string dir, string sql)
        {
            // Opened with false, like NutritionTests, and closed after the single scalar.
            using (var db = new SQLiteConnection(Path.Combine(dir, "Documents", "pivotal.db"), false))
                return db.ExecuteScalar<T>(sql);
        }

        /// <summary>The packets the stand-in device with that MAC received, from the phone's load context.</summary>
        static IReadOnlyList<byte[]> Received(string mac)
        {
            // Searches every AssemblyLoadContext for an assembly named Devices and calls the
            // static Find of Devices.StandInDevices with the MAC. It returns the Received list of
            // the first device found, or null when no loaded context has one.
            foreach (var devices in AssemblyLoadContext.All.SelectMany(c => c.Assemblies).Where(a => a.GetName().Name == "Devices"))
            {
                var d = devices.GetType("Devices.StandInDevices").GetMethod("Find").Invoke(null, new object[] { mac });
                if (d != null)
                    return (IReadOnlyList<byte[]>)d.GetType().GetProperty("Received").GetValue(d);
            }
            return null;
        }

        [Fact]
        public void RemindersAndUnitsAreSavedToTheServiceShownOnAnotherPhoneAndArmOrCancelTheDailyAlarm()
        {
            using (var session = new PhoneSession())
            {
                var phone = LoggedIn(session, NewDir());
                var other = session.StartPhone();
                try
                {
                    // No alarm fires before the notification settings are saved.
                    Assert.Equal("fired 0", PhoneSession.Run(phone, "alarm all"));
                    // Switches to metric and turns on two notification switches, then saves
                    // through the menu; the toast confirms the service accepted it.
                    string saved = PhoneSession.Run(phone, OpenSettings + "\ntap metricRadioButton\ncheck notificationSwitch on\ncheck notificationCoachingSwitch on\nmenu action_save\nwait 2\nscreen");
                    Assert.Contains("toast: Notification settings successfully saved", saved);
                    // Saving with notifications on armed the daily alarm, so "alarm all" fires it
                    // once and the hydration notification then shows.
                    Assert.Equal("fired 1", PhoneSession.Run(phone, "alarm all"));
                    Assert.Contains("Hydration Notification", PhoneSession.Run(phone, "wait\nscreen"));

                    // A second phone that never changed anything shows the saved switches and
                    // units, so they came from the service; the weight switch was never set and
                    // stays off.
                    string shown = PhoneSession.Run(other, LogIn + "\n" + OpenSettings + "\nscreen");
                    Assert.Contains("notificationSwitch Switch [x]", shown);
                    Assert.Contains("notificationWeightSwitch Switch [ ]", shown);
                    Assert.Contains("notificationCoachingSwitch Switch [x]", shown);
                    Assert.Contains("metricRadioButton RadioButton [x]", shown);

                    // Turning the main switch off and saving again cancels the alarm, so nothing
                    // fires.
                    PhoneSession.Run(phone, "check notificationSwitch off\nmenu action_save\nwait 2");
                    Assert.Equal("fired 0", PhoneSession.Run(phone, "alarm all"));
                }
                finally
                {
                    phone.Stop();
                    other.Stop();
                }
            }
        }

        [Fact]
        public void SwitchingToMetricShowsTheDashboardsAndChartsWeightAndWaterInKgAndMl()
        {
            using (var session = new PhoneSession())
            {
                var login = session.Register(Email, Password, "sue");
                string now = DateTime.Today.ToString("yyyy-MM-ddTHH:mm:ss");
                // A type 2 measurement of 355 is stored for today; in imperial units it shows as
                // 12 oz (355 / 29.57 ≈ 12.0), and the 80 kg weight shows as 176.4 lbs (80 ×
                // 2.20462 ≈ 176.37).
                new ServiceHandler().RegisterMultipleMeasurements(login.Session.SessionId, new List<Measurement>
                    { new Measurement { MeasurementTypeId = 2, ValueMetric = 355, MeasurementStart = now, MeasurementEnd = now } });
                var phone = session.StartPhone();
                try
                {
                    string imperial = PhoneSession.Run(phone, LogIn + "\nscreen");
                    Assert.Contains("hydration_list_number TextView \"12 oz\"", imperial);
                    Assert.Contains("wght_list_number TextView \"176.4 lbs\"", imperial);
                    // Going back without the save menu is enough for the dashboard to switch to ml
                    // and kg.
                    string metric = PhoneSession.Run(phone, OpenSettings + "\ntap metricRadioButton\nback\nwait 2\nscreen");
                    Assert.Contains("hydration_list_number TextView \"355 ml\"", metric);
                    Assert.Contains("wght_list_number TextView \"80.0 kg\"", metric);
                    // The weight chart's lowest value also uses kg.
                    Assert.Contains("lowestWeightBottomValue TextView \"80 kg\"", PhoneSession.Run(phone, "tap progress_bar_weight\nwait 2\nscreen"));
                }
                finally
                {
                    phone.Stop();
                }
            }
        }

        [Fact]
        public void DeletingTheAccountRemovesItFromTheServiceWipesTheAppAndReturnsToTheWelcomeScreen()
        {
            using (var session = new PhoneSession())
            {
                string dir = NewDir();
                var phone = LoggedIn(session, dir);
                try
                {
                    // Confirming the delete dialog returns to the welcome screen's MainActivity.
                    string welcome = PhoneSession.Run(phone, OpenSettings + "\ntap deleteAccountButton\ndialog positive\nwait 2\nscreen");
                    Assert.Contains("activity: MainActivity", welcome);
                    Assert.Equal(0, Db<int>(dir, "select count(*) from DBUser"));
                    Assert.DoesNotContain(Email, File.ReadAllText(Path.Combine(dir, "shared_prefs", "ObbeTec.xml")));
                    // ThrowsAny accepts any exception type, since the service refuses a deleted
                    // account's login.
                    Assert.ThrowsAny<Exception>(() => new ServiceHandler().Login(new Login(Email, Password, "1", 2)));
                }
                finally
                {
                    phone.Stop();
                }
            }
        }

        [Fact]
        public void AFailedDeleteKeepsTheAppsData()
        {
            // Not wrapped in using, because the test disposes the session itself partway through.
            var session = new PhoneSession();
            string dir = NewDir();
            var phone = LoggedIn(session, dir);
            try
            {
                // Stopping the backend first makes the delete request fail on the phone.
                session.Dispose();
                string failed = PhoneSession.Run(phone, OpenSettings + "\ntap deleteAccountButton\ndialog positive\nwait 2\nscreen");
                Assert.Contains("message: Unable to deactivate!", failed);
                // After the failure the local user row and stored email are both still there.
                Assert.Equal(1, Db<int>(dir, "select count(*) from DBUser"));
                Assert.Contains(Email, File.ReadAllText(Path.Combine(dir, "shared_prefs", "ObbeTec.xml")));
            }
            finally
            {
                phone.Stop();
            }
        }

        [Fact]
        public void ResettingTheBandsTimeAndTheScaleSendsTheirPackets()
        {
            using (var session = new PhoneSession())
            {
                // The band line's last field and the scale's MAC match the device codes registered
                // on the service, so the app can link each reading to an account device.
                var phone = LoggedIn(session, NewDir(), "band LifeTracker1 B1:00:00:00:00:01 b1b2c3d4\nscale PL Smart Scale B1:00:00:00:00:02\n",
                    new GalriVel.Device { DeviceCode = "b1b2c3d4", DeviceTypeId = 1 }, new GalriVel.Device { DeviceCode = "B1:00:00:00:00:02", DeviceTypeId = 2 });
                try
                {
                    Assert.Contains("toast: Time successufully reset!", PhoneSession.Run(phone, OpenSettings + "\ntap resetTimeButton\ndialog neutral\nwait 6\nscreen"));
                    var band = Received("B1:00:00:00:00:01");
                    // The band must receive at least two packets; the second carries today's year
                    // minus 2000, then the month and day, in bytes 2 to 4.
                    Assert.Equal(new byte[] { 0xAA, 0xD1 }, band[0].Take(2));
                    Assert.Equal(new byte[] { 0xAA, 0x00, (byte)(DateTime.Now.Year - 2000), (byte)DateTime.Now.Month, (byte)DateTime.Now.Day }, band[1].Take(5));
                    Assert.Contains("message: Reset scale was successful!", PhoneSession.Run(phone, "tap replaceBandButton\ndialog neutral\nwait 4\nscreen"));
                    // The scale's last packet must be exactly these two bytes.
                    Assert.Equal(new byte[] { 0x02, 0x95 }, Received("B1:00:00:00:00:02").Last());
                }
                finally
                {
                    phone.Stop();
                }
            }
        }

        [Fact]
        public void AboutPagesPageThroughSevenPagesAndContinueToRegistration()
        {
            using (var session = new PhoneSession())
            {
                var phone = session.StartPhone();
                try
                {
                    // A left swipe moves from page 1 to page 2, five right taps then reach page 7,
                    // and the last page has no right button.
                    string page = PhoneSession.Run(phone, "tap btnNotAMember\nswipe viewPager left\nscreen");
                    Assert.Contains("\"About ObbeTec, page 2 of 7\"", page);
                    page = PhoneSession.Run(phone, "tap rightbutton\ntap rightbutton\ntap rightbutton\ntap rightbutton\ntap rightbutton\nscreen");
                    Assert.Contains("\"About ObbeTec, page 7 of 7\"", page);
                    Assert.DoesNotContain("rightbutton", page);
                    Assert.Contains("activity: CreateAccountActivity", PhoneSession.Run(phone, "tap aboutFinishButton\nwait 1\nscreen"));
                }
                finally
                {
                    phone.Stop();
                }
            }
        }

        [Fact]
        public void SupportRequestScansTheBandRefusesAnEmptyEmailAndSendsTheRequest()
        {
            using (var session = new PhoneSession())
            {
                string dir = NewDir();
                Directory.CreateDirectory(dir);
                // No account is registered; the support request is sent from the login screen.
                File.WriteAllText(Path.Combine(dir, "devices.txt"), "band ObbeTecBand B2:00:00:00:00:01 b2b2c3d4\n");
                var phone = session.StartPhone(dir);
                var console = Console.Out;
                var mail = new StringWriter();
                Console.SetOut(mail);
                try
                {
                    // Scanning fills the device code and Bluetooth address from the devices.txt
                    // line.
                    string scanned = PhoneSession.Run(phone, "tap btnLogin\ntap supportRequestButton\npick spinner Other\ntap scanButton\nwait 3\nscreen");
                    Assert.Contains("deviceCode EditText \"b2b2c3d4\"", scanned);
                    Assert.Contains("bluetoothAddressField EditText \"B2:00:00:00:00:01\"", scanned);
                    // Sending without an email is refused with a message dialog.
                    string refused = PhoneSession.Run(phone, "type request My band stopped\nmenu done\nwait 1\nscreen");
                    Assert.Contains("message: Please enter your e-mail address!", refused);
                    string sent = PhoneSession.Run(phone, "dialog positive\ntype emailEntryField " + Email + "\nmenu done\nwait 2\nscreen");
                    Assert.Contains("activity: LoginActivity", sent);
                    Assert.Contains("toast: Your request has been sent!", sent);
                    // The mail in the captured console text names request type 4 for the "Other"
                    // choice and puts the typed text on the next line.
                    Assert.Contains("Support request (type 4) from " + Email + ", device b2b2c3d4, bluetooth B2:00:00:00:00:01:" + Environment.NewLine + "My band stopped", mail.ToString());
                }
                finally
                {
                    Console.SetOut(console);
                    phone.Stop();
                }
            }
        }
    }
}
