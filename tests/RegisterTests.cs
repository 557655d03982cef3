/*
 * Drives the registration screens on a phone whose devices.txt holds one band, so the pairing step
 * can find a device. The main test completes sign-up and then checks three things: the app logs in
 * again on restart with the same folder, a fresh phone shows the profile after a manual login, and
 * the service returns the entered values. The second test shows that an address already on the
 * service, typed with different letter case, is refused on the email screen.
 */
using System;
using System.IO;
using GalriVel;
using Phone;
using Xunit;

namespace Tests
{
    public class RegisterTests
    {
        // Welcome → the seven about pages → Continue → pair the stand-in band (the app goes on only with a device) → Next.
        const string ToEmailScreen = @"tap btnNotAMember
            tap rightbutton
            tap rightbutton
            tap rightbutton
            tap rightbutton
            tap rightbutton
            tap rightbutton
            tap aboutFinishButton
            tap buttonAddBracelet
            wait 3
            dialog negative
            wait 3
            tap BntNext
            wait 1";

        /// <summary>
        /// The folder and devices.txt are written before StartPhone, so the file is already there
        /// when the app scans during the pairing step in ToEmailScreen.
        /// </summary>
        static IsolatedDevice PhoneWithBand(PhoneSession session, string dir)
        {
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, "devices.txt"), "band ObbeTecBand 11:22:33:44:55:66 0102030405060708\n");
            return session.StartPhone(dir);
        }

        static string NewDir() => Path.Combine(Path.GetTempPath(), "dalvetia-test-" + Guid.NewGuid().ToString("N"));

        [Fact]
        public void ANewUserRegistersThroughTheScreensAndLogsInOnAFreshPhone()
        {
            using (var session = new PhoneSession())
            {
                string dir = NewDir();
                var phone = PhoneWithBand(session, dir);
                try
                {
                    // ToEmailScreen ends on the email screen; the lines after it fill the email
                    // twice, the three seek bars (age 40, weight 180, height 70), the account and
                    // profile fields, and state spinner position 12.
                    string done = PhoneSession.Run(phone, ToEmailScreen + @"
                        type emailEditText bob@example.com
                        type retypEmailEditText bob@example.com
                        tap nextButton
                        wait 1
                        pick ageSeekBar 40
                        pick weightSeekBar 180
                        pick heightSeekBar 70
                        menu action_save_user
                        wait 1
                        type editText_accountDataUsername bobby
                        type editText_accountDataPassword pw2
                        type editText_accountDataRetypePassword pw2
                        check RadioButton_accountDataMale on
                        type editText_profileDataFirstName Bob
                        type editText_profileDataLastName Ray
                        type editText_profileDataCity Boise
                        pick spinner_profileDataState 12
                        menu MenuNext
                        wait 2
                        screen");
                    // RegistrationDoneActivity appears only after the service accepted the new
                    // account.
                    Assert.Contains("activity: RegistrationDoneActivity", done);
                    Assert.Contains("activity: MainScreenActivity", PhoneSession.Run(phone, "tap next_Button\nwait 1\nscreen"));
                }
                finally
                {
                    phone.Stop();
                }

                // The stored email and password log the user in again when the app starts on the same phone.
                phone = session.StartPhone(dir);
                try
                {
                    Assert.Contains("activity: MainScreenActivity", PhoneSession.Run(phone, "wait 2\nscreen"));
                }
                finally
                {
                    phone.Stop();
                }

                // A new folder has no stored user, so this phone must log in by hand.
                phone = session.StartPhone();
                try
                {
                    string profile = PhoneSession.Run(phone, @"tap btnLogin
                        type emailEditText bob@example.com
                        type passwordEditText pw2
                        tap loginButton
                        wait 3
                        tap profileButton
                        wait 1
                        screen");
                    // The profile header shows the username typed at registration, and spinner
                    // position 12 is expected to show as ID in the location.
                    Assert.Contains("UserFullName TextView \"bobby\"", profile);
                    Assert.Contains("UserLocation TextView \"Boise, ID\"", profile);
                }
                finally
                {
                    phone.Stop();
                }
                var user = new ServiceHandler().Login(new Login("bob@example.com", "pw2", "1", 2)).User;
                // Each value is cast to double because the expected boxed values are doubles, and
                // equality of boxed values does not convert between numeric types; 180 and 70 are
                // the seek bar picks, and Gender true is the checked male radio button.
                Assert.Equal(new object[] { "Bob", "Ray", true, 180.0, 70.0 }, new object[] { user.FirstName, user.LastName, user.Gender, (double)user.WeightImperial, (double)user.HeightImperial });
            }
        }

        [Fact]
        public void AnEmailAlreadyRegisteredIsRefusedAndTheScreenStays()
        {
            using (var session = new PhoneSession())
            {
                session.Register("ann@example.com", "secret1", "annie");
                var phone = PhoneWithBand(session, NewDir());
                try
                {
                    // The address differs from the registered one only in its first letter's case,
                    // yet it must still be refused as already registered.
                    string screen = PhoneSession.Run(phone, ToEmailScreen + @"
                        type emailEditText Ann@example.com
                        type retypEmailEditText Ann@example.com
                        tap nextButton
                        wait 1
                        screen");
                    // The app stays on CreateProfileActivity and shows the refusal text instead of
                    // moving on.
                    Assert.Contains("activity: CreateProfileActivity", screen);
                    Assert.Contains("This e-mail address is already registered.", screen);
                }
                finally
                {
                    phone.Stop();
                }
            }
        }
    }
}
