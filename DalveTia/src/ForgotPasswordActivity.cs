/*
 * Lets the user request a password reset for an e-mail address. A send click checks for a network
 * connection, a non-empty address and a valid format, and each failed check shows an alert and
 * stops. A valid address shows a loading HUD and calls
 * ServiceHandler.Instance.ResetPasswordViaMail on a background task. Success dismisses the HUD and
 * closes the screen, while a false result or any exception is shown as an alert carrying the
 * exception's message.
 */
using System;

using Android.App;
using Android.Content.PM;
using Android.OS;

using Android.Widget;
using DalveTia.Activities;
using GalriVel;
using System.Threading.Tasks;
using Android.Content;

namespace DalveTia
{
    /// <summary>
    /// Locked to portrait, with a theme that has no action bar.
    /// </summary>
    [Activity(Label = "ForgotPasswordActivity", Theme = "@style/NoActionBar", ScreenOrientation = ScreenOrientation.Portrait)]
    public class ForgotPasswordActivity : BaseActivity
    {
        private EditText emailToSend;
        private Button sendButton;
        private Button backText;
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            SetContentView(Resource.Layout.ForgotPassword);
            InitializeVariablesAndEvents();
        }

        private void InitializeVariablesAndEvents()
        {
            emailToSend = FindViewById<EditText>(Resource.Id.emailToSend);
            sendButton = FindViewById<Button>(Resource.Id.sendButton);
            backText = FindViewById<Button>(Resource.Id.backText);

            // Back just finishes the activity without sending anything.
            backText.Click += (sender, e) => Finish();
            sendButton.Click += OnSendButtonClick;
        }
        private void OnSendButtonClick(object sender, EventArgs e)
        {
            // This check runs before the handler shows the HUD, so its branch returns without
            // dismissing it.
            if (!HelperMethods.IsNetworkConnectionOn(this))
            {
                // Click handlers already run on the UI thread, where RunOnUiThread runs the action
                // at once.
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
            // Trimming makes an address of only spaces count as empty.
            if (emailToSend.Text.Trim() == string.Empty)
            {
                RunOnUiThread(() =>
                                  {
                                      var builder = new AlertDialog.Builder(this);
                                      builder.SetTitle("Forgot password");
                                      builder.SetIcon(Android.Resource.Drawable.IcDialogAlert);
                                      builder.SetMessage("Please enter your e-mail address!");
                                      builder.SetPositiveButton("OK", (ss, ee) => { });
                                      AndroidHUD.AndHUD.Shared.Dismiss();
                                      builder.Show();
                                  });
            }
            else if (!UserDefaultsHelper.IsEmailAddress(emailToSend.Text.Trim()))
            {
                RunOnUiThread(() =>
                                  {
                                      var builder = new AlertDialog.Builder(this);
                                      builder.SetTitle("Forgot password");
                                      builder.SetIcon(Android.Resource.Drawable.IcDialogAlert);
                                      builder.SetMessage("Please enter a valid e-mail address!");
                                      builder.SetPositiveButton("OK", (ss, ee) => { });
                                      AndroidHUD.AndHUD.Shared.Dismiss();
                                      builder.Show();
                                  });
            }
            else
            {
                // The HUD stays up until the background task dismisses it, either on success or in
                // the error alert action.
                AndroidHUD.AndHUD.Shared.Show(this, "Loading...", -1, AndroidHUD.MaskType.Black);

                // The service call runs off the UI thread, so the screen is not blocked while the
                // HUD shows.
                Task.Factory.StartNew(() =>
                {
                    try
                    {
                        // Sends the raw text, not the trimmed form used by the checks above.
                        var resetStatus = ServiceHandler.Instance.ResetPasswordViaMail(emailToSend.Text, "2");
                        if (!resetStatus)
                        {
                            // A false result is turned into an exception so the catch below shows
                            // this message just like any service failure.
                            throw new Exception("We were unable to complete your request. Please check your e-mail and try again.");
                        }
                        AndroidHUD.AndHUD.Shared.Dismiss();
                        // Success closes the screen with no confirmation dialog.
                        Finish();
                    }
                    catch (Exception exception)
                    {
                        // The catch runs on the task's thread, so the alert is built and shown
                        // through the UI thread instead.
                        RunOnUiThread(() =>
                        {
                            var builder = new AlertDialog.Builder(this);
                            builder.SetTitle("We have a problem");
                            builder.SetIcon(Android.Resource.Drawable.IcDialogAlert);
                            builder.SetMessage(exception.Message);
                            builder.SetPositiveButton("OK", (ss, ee) => { });
                            AndroidHUD.AndHUD.Shared.Dismiss();
                            builder.Show();
                        });
                    }
                });
            }
        }
    }
}
