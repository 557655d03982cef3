/*
 * Collects an email address typed twice, validates it locally, checks for a network connection,
 * then asks the service on a background task whether the address is already taken. If the address
 * is free, it is stored on the shared GlobalBundle.newUser along with the email provider id, and
 * SaveUserActivity is started with the incoming "address" extra passed on. While that check runs,
 * the isLoading flag makes further Next taps do nothing. Analytics reporting of start and stop is
 * paired across OnStart and OnStop.
 */
using System;
using System.Threading.Tasks;
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Widget;
using GalriVel;
using Android.Content;
using Xamarin;
using Pivotal.Core.Droid;
using DalveTia.Activities;
using AndroidHUD;
using Android.Gms.Analytics;

namespace DalveTia
{
    /// <summary>
    /// The screen is locked to portrait orientation.
    /// </summary>
    [Activity(Label = "CreateProfilActivity", ScreenOrientation = ScreenOrientation.Portrait)]
    public class CreateProfileActivity : BaseActivity
    {
        Button nextButton;
        TextView emailTextView;
        TextView retypeEmailTextView;
        /// <summary>
        /// Comes from the launching intent's "address" extra and may be null; it is passed on to
        /// SaveUserActivity only when it is non-null.
        /// </summary>
        private string address;
        /// <summary>
        /// Set to true just before the background check starts and back to false once it ends,
        /// whether the address was free, taken or the call threw; taps in between are ignored.
        /// </summary>
        private bool isLoading = false;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate (bundle);

            address = this.Intent.GetStringExtra ("address");

            SetContentView(Resource.Layout.CreateProfile);
            ActionBar.SetCustomView (Resource.Layout.BackToActionBar);
            ActionBar.SetDisplayOptions (ActionBarDisplayOptions.ShowCustom, ActionBarDisplayOptions.ShowCustom);
            ActionBar.SetDisplayHomeAsUpEnabled (true);
            FindViewById<TextView>(Resource.Id.backActionView).Text = "Set Up Your Profile";
            
            // InitializeEvents looks up the views before subscribing, so nextButton is assigned
            // before its Click handler is attached.
            InitializeEvents();

            GoogleAnalyticsHelper.SendAppView (this);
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

        private void InitializeComponents()
        {
            nextButton = FindViewById<Button>(Resource.Id.nextButton);
            // The fields are typed as TextView but hold the EditText views from the layout; only
            // their Text is used.
            emailTextView = FindViewById<EditText>(Resource.Id.emailEditText);
            retypeEmailTextView = FindViewById<EditText>(Resource.Id.retypEmailEditText);
        }

        private void InitializeEvents()
        {
            InitializeComponents();

            nextButton.Click += NextButtonOnClickEvent;
        }

        public override bool OnCreateOptionsMenu(Android.Views.IMenu menu)
        {
            // Inflates the NoMenu resource, and returning true lets the menu be shown.
            MenuInflater.Inflate(Resource.Menu.NoMenu, menu);
            return true;
        }

        public override bool OnOptionsItemSelected(Android.Views.IMenuItem item)
        {
            // Every options item, including the home/up arrow enabled in OnCreate, just closes
            // this screen.
            Finish();
            return true;
        }

        private void NextButtonOnClickEvent(object sender, EventArgs e)
        {
            if (isLoading)
                    return;
            // An empty result means every check passed; otherwise it is the message of the first
            // check that failed.
            string fail = CheckEmailIsValid();
            if(!String.IsNullOrEmpty(fail))
            {
                var alert = new AlertDialog.Builder(this);
                alert.SetTitle(Resource.String.errorLabel);
                alert.SetIcon(Android.Resource.Drawable.IcDialogAlert);
                alert.SetMessage(fail);
                alert.SetPositiveButton("OK", (ss, ee) =>
                {
                    //Currently not in used.
                });
                alert.Show();
                return;
            }
            else if(!HelperMethods.IsNetworkConnectionOn(this))
            {
                var alert = new AlertDialog.Builder(this);
                alert.SetTitle(Resource.String.offLineTitle);
                alert.SetIcon(Android.Resource.Drawable.IcDialogAlert);
                alert.SetMessage(Resource.String.onLineMessage);
                alert.SetPositiveButton("OK", (ss, ee) =>
                {
                    //Currently not in used.
                });
                alert.Show();
                return;
            }
            
            // newUser is shared state that this screen creates on demand; later screens read the
            // same instance.
            if(GlobalBundle.newUser == null)
            {
                GlobalBundle.newUser = new User();
            }

            GlobalBundle.newUser.ProviderId = (byte)Global.EmailProviderId;

            // The address is stored trimmed but in the case it was typed, while the validation
            // compared the two fields in lowercase.
            var email = emailTextView.Text.Trim();
            
            // The HUD stays up until one of the RunOnUiThread branches below dismisses it, and
            // there is one such branch for each outcome.
            AndroidHUD.AndHUD.Shared.Show (this, "Loading...", -1, maskType: MaskType.Clear);

            isLoading = true;
            // The service call runs off the UI thread, so every dialog, HUD change and activity
            // start is sent back through RunOnUiThread.
            Task.Factory.StartNew(()=>
                                  {
                try
                    {
                    var alreadyTaken = ServiceHandler.Instance.IsEmailTaken(email, GlobalBundle.CallerApp);
                    if (alreadyTaken)
                    {
                        RunOnUiThread(()=>
                                      {
                        AndroidHUD.AndHUD.Shared.Dismiss ();
                        var alert = new AlertDialog.Builder(this);
                        alert.SetTitle(Resource.String.errorLabel);
                        alert.SetIcon(Android.Resource.Drawable.IcDialogAlert);
                        alert.SetMessage(Resource.String.emailTakenErrorString);
                        alert.SetPositiveButton("OK", (ss, ee) =>
                        {
                            //Currently not in used.
                        });
                        alert.Show();
                                      });
                    } 
                    else 
                    {
                        // Email is written to the shared user only when the service reports the
                        // address as free.
                        GlobalBundle.newUser.Email = email;
                    
                        RunOnUiThread(()=>{
                            AndroidHUD.AndHUD.Shared.Dismiss ();
                            Intent intent = new Intent(this, typeof(SaveUserActivity));
                            if(address != null)
                                intent.PutExtra("address", address);
                          
                            StartActivity(intent);
                        });
                    }

                    isLoading = false;
                    }
                    catch (Exception ex)
                    {
                        // Any exception from the service call is shown to the user with its own
                        // message, and the flag is cleared so the user can try again.
                        RunOnUiThread(()=>{
                            AndroidHUD.AndHUD.Shared.Dismiss ();
                            var alert = new AlertDialog.Builder(this);
                            alert.SetTitle(Resource.String.errorLabel);
                            alert.SetIcon(Android.Resource.Drawable.IcDialogAlert);
                            alert.SetMessage(ex.Message);
                            alert.SetPositiveButton("OK", (ss, ee) =>
                                                    {
                                //Currently not in used.
                            });
                            alert.Show();
                        });
                        isLoading = false;
                    }
                                  });
        }

        private string CheckEmailIsValid()
        {
            string check = "";
            if(String.IsNullOrEmpty(emailTextView.Text.Trim().ToLower()))
            {
                check = GetString(Resource.String.emptyEmailErrorString);
                return check;
            }
            else if (String.IsNullOrEmpty(retypeEmailTextView.Text.Trim().ToLower()))
            {
                check = GetString(Resource.String.emptyRetypeEmailErrorString);
                return check;
            }
            else if (!emailTextView.Text.Trim().ToLower().Equals(retypeEmailTextView.Text.Trim().ToLower()))
            {
                check = GetString(Resource.String.matchEmailErrorString);
                return check;
            }
            else if(!UserDefaultsHelper.IsEmailAddress(emailTextView.Text.Trim().ToLower()))
            {
                // This message is a literal string, unlike the other messages, which come from
                // string resources.
                check = "Please enter a valid e-mail address!";
                return check;
            }
            
            return check;
        }
    }
}
