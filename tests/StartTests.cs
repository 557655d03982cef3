/*
 * Starts a phone, checks the welcome screen's two buttons, taps login to reach the login screen,
 * then goes back to the welcome screen.
 */
using Xunit;

namespace Tests
{
    public class StartTests
    {
        [Fact]
        public void WelcomeScreenShowsItsButtonsAndLoginOpensTheLoginScreen()
        {
            using (var session = new PhoneSession())
            {
                var phone = session.StartPhone();
                try
                {
                    string welcome = phone.Run("screen");
                    Assert.Contains("activity: MainActivity", welcome);
                    Assert.Contains("btnLogin Button", welcome);
                    Assert.Contains("btnNotAMember Button", welcome);

                    // The static Run takes newline-separated commands in one call, so the screen
                    // command reads the screen after the tap.
                    string login = PhoneSession.Run(phone, "tap btnLogin\nscreen");
                    Assert.Contains("activity: LoginActivity", login);
                    Assert.Contains("emailEditText EditText", login);
                    Assert.Contains("activity: MainActivity", PhoneSession.Run(phone, "back\nscreen"));
                }
                finally
                {
                    // Runs in finally so a failed assertion still stops the phone before the
                    // session is disposed.
                    phone.Stop();
                }
            }
        }
    }
}
