/*
 * Shows the signed-in user's profile (name, location, about text, picture, privacy state and app
 * version) and routes taps to goal settings, profile editing, settings, logout, support and the
 * privacy policy page. OnCreateView inflates the layout and calls InitializeEvents. That first
 * binds and fills the views through InitializeComponents, then attaches click handlers to the
 * bound fields. The same fill step runs again when a background user fetch completes, and on
 * resume when GlobalBundle.isProfileChanged is set. Logout clears the shared GlobalBundle session
 * state and the stored credentials before returning to the main activity.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;

using System;
using System.Threading.Tasks;

using DalveTia.Activities;
using GalriVel;
using Pivotal.Core;

using Newtonsoft.Json;

using Android.Graphics;
using Android.Provider;
using Android.Database;
using Java.Lang;
using AndroidHUD;
using Uri = Android.Net.Uri;
using System.Net.NetworkInformation;
using Android.Net;


namespace DalveTia
{
	public class ProfileFragment : Fragment
	{
		ImageView userPictureImageView;

		Button goalSettingsButton;
		Button editProfileButton;
		Button settingsButton;
		Button logoutButton;

		TextView UserFullName;
		TextView UserLocation;
		TextView UserPrivacy;
		TextView versionNumberInProfile;
		ImageView UserPrivacyImage;
		TextView UserAbout;

		LinearLayout userDescLayout;
		RelativeLayout editProfileLayout;
		RelativeLayout editGoalsLayout;
		RelativeLayout settingsLayout;

		Button supportButton;
		Button privacyPolicyButton;

		View rootView;
		byte[] profileImageBytes = null;

		public override View OnCreateView (LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			// When no user is cached, it is fetched in the background. The views built below are
			// filled in again on the UI thread once the fetch finishes.
			if (GlobalBundle.localUser == null) {
				if (GlobalBundle.session != null) {
					// The fetch runs off the UI thread and stores the user in GlobalBundle. A
					// failure is only written to the console, and the screen keeps what it already
					// shows.
					Task.Factory.StartNew (() => {
						try {
							User tempUser = ServiceHandler.Instance.GetUser (GlobalBundle.session.SessionId);
							GlobalBundle.localUser = tempUser;
							// Activity is read once and checked, since the fragment may be
							// detached by the time the fetch returns.
							Activity activity = Activity;
							if (activity != null) {
								activity.RunOnUiThread (() => {
									// The fill is skipped if the layout is not inflated yet;
									// rootView is assigned only after this task starts.
									if (rootView != null)
										InitializeComponents ();
								});
							}
						} catch (System.Exception) {
							Console.WriteLine ("ProfileFragment OnCreateView GetUser failed ");
						}
					});
				}
			}
			rootView = inflater.Inflate(Resource.Layout.Profilescreen, container, false);
			InitializeEvents();
			return rootView;
		}


		/// <summary>
		/// Looks up every view again and refills it from GlobalBundle.localUser, so it can be
		/// called repeatedly. With no user, only the version number is set.
		/// </summary>
		private void InitializeComponents ()
		{
			goalSettingsButton = (Button) rootView.FindViewById(Resource.Id.editGoalsButton);
			editProfileButton = (Button) rootView.FindViewById(Resource.Id.editProfileButton);
			settingsButton = (Button) rootView.FindViewById(Resource.Id.settingsButton);
			logoutButton = (Button) rootView.FindViewById(Resource.Id.logoutButton);

			UserFullName = rootView.FindViewById<TextView>(Resource.Id.UserFullName);
			UserLocation = rootView.FindViewById<TextView>(Resource.Id.UserLocation);
			UserPrivacy = rootView.FindViewById<TextView>(Resource.Id.UserPrivacy);
			UserPrivacyImage = rootView.FindViewById<ImageView>(Resource.Id.UserPrivacyImage);
			UserAbout = rootView.FindViewById<TextView>(Resource.Id.UserAbout);
			userPictureImageView = rootView.FindViewById<ImageView>(Resource.Id.userPictureImageView);
			userDescLayout = rootView.FindViewById<LinearLayout> (Resource.Id.userAbout);

			editProfileLayout = rootView.FindViewById<RelativeLayout> (Resource.Id.editProfileLayout);
			editGoalsLayout = rootView.FindViewById<RelativeLayout> (Resource.Id.editGoalsLayout);
			settingsLayout = rootView.FindViewById<RelativeLayout> (Resource.Id.settingsLayout);

			supportButton = rootView.FindViewById<Button> (Resource.Id.contactSupportButton);
			privacyPolicyButton = rootView.FindViewById<Button> (Resource.Id.privacyPolicyButton);

			versionNumberInProfile = rootView.FindViewById<TextView> (Resource.Id.versionValue);


			versionNumberInProfile.Text = UserDefaultsHelper.GetVersionNumber ();


			if (GlobalBundle.localUser != null) {

				UserFullName.Text = GlobalBundle.localUser.ProfileName;
				// Location is shown only when both city and state are non-empty and non-null, e.g.
				// "Springfield, IL"; otherwise it reads "Not set". Comparing a null string with
				// string.Empty does not throw, so the check order is harmless.
				if ((GlobalBundle.localUser.City != string.Empty) && (GlobalBundle.localUser.State != string.Empty) && GlobalBundle.localUser.City != null && GlobalBundle.localUser.State != null)
					UserLocation.Text = GlobalBundle.localUser.City + ", " + GlobalBundle.localUser.State;
				else
					UserLocation.Text = "Not set";
				// An empty or null About hides the whole about block instead of showing a blank
				// one.
				if (GlobalBundle.localUser.About == null || GlobalBundle.localUser.About == string.Empty) {
					userDescLayout.Visibility = ViewStates.Gone;
				} else {
					userDescLayout.Visibility = ViewStates.Visible;
					UserAbout.Text = GlobalBundle.localUser.About;
				}

				HelperMethods.DisplayImage (GlobalBundle.localUser.UserPic, userPictureImageView, false);

				// A null IsPublic is shown as Private; both states are set, because OnResume
				// refills the same views.
				if(GlobalBundle.localUser.IsPublic.HasValue && GlobalBundle.localUser.IsPublic.Value ){
					UserPrivacy.Text = "Public";
					UserPrivacyImage.SetImageResource(Resource.Drawable.public_icon);
				} else {
					UserPrivacy.Text = "Private";
					UserPrivacyImage.SetImageResource(Resource.Drawable.Private);
				}
			}

		}


		public override void OnResume()
		{
			base.OnResume ();
			// The views are refilled once per change, and the flag is cleared so later resumes
			// skip the refill.
			if (GlobalBundle.isProfileChanged) {
				InitializeComponents ();
				GlobalBundle.isProfileChanged = false;
			}
		}

		private void InitializeEvents ()
		{
			// Must run first, because the handlers below are attached to fields this call assigns.
			InitializeComponents ();

			// Each row and its button share a handler, so the whole row is tappable.
			editGoalsLayout.Click += GoalSettingsButtonOnClickEvent;
			goalSettingsButton.Click += GoalSettingsButtonOnClickEvent;

			editProfileLayout.Click += EditProfileButtonOnClickEvent;
			editProfileButton.Click += EditProfileButtonOnClickEvent;

			settingsLayout.Click += SettingsButtonOnClickEvent;
			settingsButton.Click += SettingsButtonOnClickEvent;

			logoutButton.Click += LogoutButtonOnClickEvent;

			supportButton.Click += OnSupportLinkClick;
			privacyPolicyButton.Click += OnPrivacyPolicyLinkClick;
		}



		private void GoalSettingsButtonOnClickEvent(object sender, EventArgs e)
		{
			Intent activityIntent = new Intent(Activity, typeof(GoalSettingsActivity));
			StartActivity(activityIntent);
			GoogleAnalyticsHelper.SendUXClickEvent (Activity, "GoalSettingsButtonOnClickEvent");
		}

		private void EditProfileButtonOnClickEvent(object sender, EventArgs e)
		{
			// The loading HUD is shown before launching and is not dismissed here.
			AndHUD.Shared.Show(Activity, "Loading...");
			Intent activityIntent = new Intent(Activity, typeof(EditProfileActivity));
			StartActivity(activityIntent);
			// Set right after starting the activity, through a static field on
			// EditProfileActivity.
			EditProfileActivity.isShowing = true;
			GoogleAnalyticsHelper.SendUXClickEvent (Activity, "EditProfileButtonOnClickEvent");
		}

		private void SettingsButtonOnClickEvent(object sender, EventArgs e)
		{
			AndHUD.Shared.Show(Activity, "Loading...");
			Intent activityIntent = new Intent(Activity, typeof(SettingsActivity));
			StartActivity(activityIntent);
			GoogleAnalyticsHelper.SendUXClickEvent (Activity, "SettingsButtonOnClickEvent");
		}

		private void LogoutButtonOnClickEvent(object sender, EventArgs e)
		{
			// Clears the shared session state; setting datePickerCurrentPosition to -1 makes the
			// dashboard jump to its latest week on its next resume.
			GlobalBundle.session = null;
			GlobalBundle.deviceType = DBEnums.DeviceType.None;
			GlobalBundle.newUser = null;
			GlobalBundle.localUser = null;
			GlobalBundle.datePickerCurrentPosition = -1;

			// Stored email and password are blanked, so no saved login remains.
			UserDefaultsHelper.SetUserEmail ("");
			UserDefaultsHelper.SetUserPassword ("");
			UserDefaultsHelper.SetRestartBluetoothCountRegisterUser (0);

			Intent activityIntent = new Intent(Activity, typeof(MainActivity));
			// ReorderToFront brings an existing MainActivity instance forward instead of starting
			// a new one, and this activity is then finished.
			activityIntent.SetFlags (ActivityFlags.ReorderToFront);
			StartActivity(activityIntent);
			GoogleAnalyticsHelper.SendUXClickEvent (Activity, "LogoutButtonOnClickEvent");
			Activity.Finish ();
		}

		private void DeviceManagerButtonOnClickEvent(object sender, EventArgs e)
		{
			Intent activityIntent = new Intent(Activity, typeof(DeviceManagerActivity));
			StartActivity(activityIntent);
			GoogleAnalyticsHelper.SendUXClickEvent (Activity, "DeviceManagerButtonOnClickEvent");
		}

		private void OnSupportLinkClick (object sender, EventArgs e)
		{
			// Without a connection, an alert with an OK button that only dismisses it is shown,
			// and nothing is opened.
			if(!HelperMethods.IsNetworkConnectionOn(Activity, false)){
				Activity.RunOnUiThread (() => {
					AlertDialog.Builder builder=new AlertDialog.Builder(Activity);
					builder.SetTitle("No Internet connection");
					builder.SetIcon(Android.Resource.Drawable.IcDialogAlert);
					builder.SetMessage("Please check your connection and try again");
					builder.SetPositiveButton("OK", (ss,ee) => {
						//no action
					});
					builder.Show();
				});

			} else { 
				// Opening the link needs an app that handles ACTION_VIEW. If StartActivity throws,
				// the error is logged and an alert names the link.
				try{
					Uri uri = Uri.Parse(Global.ObbeTecSupportLink);
					Intent intent = new Intent(Intent.ActionView, uri);
					StartActivity(intent);
				}catch(System.Exception ex){
					Console.WriteLine (ex.ToString ());
					Activity.RunOnUiThread (() => {
						AlertDialog.Builder builder=new AlertDialog.Builder(Activity);
						builder.SetTitle("Can not open url");
						builder.SetIcon(Android.Resource.Drawable.IcDialogAlert);
						builder.SetMessage("Can not open url " + Global.ObbeTecSupportLink);
						builder.SetPositiveButton("OK", (ss,ee) => {
							//no action
						});
						builder.Show();
					});
				}
			}


		}
		private void OnPrivacyPolicyLinkClick (object sender, EventArgs e)
		{
			// Same flow as the support link, with a fixed privacy policy address; here the
			// exception is not logged before the alert.
			if(!HelperMethods.IsNetworkConnectionOn(Activity, false)){
				Activity.RunOnUiThread (() => {
					
					AlertDialog.Builder builder=new AlertDialog.Builder(Activity);
					builder.SetTitle("No Internet connection");
					builder.SetIcon(Android.Resource.Drawable.IcDialogAlert);
					builder.SetMessage("Please check your connection and try again");
					builder.SetPositiveButton("OK", (ss,ee) => {
						//no action
					});
					builder.Show();
				});

			} else { 
				try{
					Uri uri = Uri.Parse("http://www.vendor.example/#!privacy-policy/cyu5");
					Intent intent = new Intent(Intent.ActionView, uri);
					StartActivity(intent);
				}catch(System.Exception ex){
					Activity.RunOnUiThread (() => {
						
						AlertDialog.Builder builder=new AlertDialog.Builder(Activity);
						builder.SetTitle("Can not open url");
						builder.SetIcon(Android.Resource.Drawable.IcDialogAlert);
						builder.SetMessage("Can not open url http://www.vendor.example/#!privacy-policy/cyu5");
						builder.SetPositiveButton("OK", (ss,ee) => {
							//no action
						});
						builder.Show();
					});
				}
			}
		}
	}
}
