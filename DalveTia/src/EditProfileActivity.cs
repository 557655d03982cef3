/*
 * Loads the current user's profile from the local database into six text fields. On Save, the
 * trimmed fields are read on the UI thread and a background task is started. The task clones the
 * cached or fetched service user, applies the edits and, only when something differs, sends the
 * update, then caches the result in GlobalBundle and writes the same fields to the local row.
 * Success closes the screen and any failure shows its message in an alert; both happen on the UI
 * thread after the HUD is dismissed.
 */
using System;
using System.Threading.Tasks;

using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Widget;

using AndroidHUD;
using DalveTia.Activities;
using GalriVel;

namespace DalveTia
{
    /// <summary>
    /// Edits the logged-in user's profile fields. Save sends the changed profile to the service,
    /// stores it locally and closes the screen.
    /// </summary>
    [Activity(Label = "Edit Profile", ScreenOrientation = ScreenOrientation.Portrait)]
    public class EditProfileActivity : BaseActivity
    {
        /// <summary>
        /// True while this screen is open; MainScreenActivity reads it when it pauses.
        /// </summary>
        public static bool isShowing;

        private EditText usernameEditText;
        private EditText firstNameEditText;
        private EditText lastNameEditText;
        private EditText aboutEditText;
        private EditText cityEditText;
        private EditText stateEditText;
        private Button saveButton;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            // The profile tab leaves its loading HUD up for this screen to dismiss.
            AndHUD.Shared.Dismiss();
            // This is set before the layout loads and cleared only in OnDestroy, so it stays true
            // while the activity is paused or stopped.
            isShowing = true;
            SetContentView(Resource.Layout.EditProfile);

            usernameEditText = FindViewById<EditText>(Resource.Id.usernameEditText);
            firstNameEditText = FindViewById<EditText>(Resource.Id.firstNameEditText);
            lastNameEditText = FindViewById<EditText>(Resource.Id.lastNameEditText);
            aboutEditText = FindViewById<EditText>(Resource.Id.aboutEditText);
            cityEditText = FindViewById<EditText>(Resource.Id.cityEditText);
            stateEditText = FindViewById<EditText>(Resource.Id.stateEditText);
            saveButton = FindViewById<Button>(Resource.Id.saveProfileButton);

            // The fields show the local database copy, while Save compares against the service
            // user, so a field the user left alone counts as changed when the two copies differ.
            DBUser user = DatabaseHelper.GetCurrentUser();
            usernameEditText.Text = user.ProfileName;
            firstNameEditText.Text = user.FirstName;
            lastNameEditText.Text = user.LastName;
            aboutEditText.Text = user.About;
            cityEditText.Text = user.City;
            stateEditText.Text = user.State;

            saveButton.Click += OnSaveButtonClick;
        }

        protected override void OnDestroy()
        {
            isShowing = false;
            base.OnDestroy();
        }

        private void OnSaveButtonClick(object sender, EventArgs e)
        {
            // The fields are read here on the UI thread because the task below touches no views;
            // Trim turns " Bob " into "Bob".
            string username = usernameEditText.Text.Trim();
            string firstName = firstNameEditText.Text.Trim();
            string lastName = lastNameEditText.Text.Trim();
            string about = aboutEditText.Text.Trim();
            string city = cityEditText.Text.Trim();
            string state = stateEditText.Text.Trim();

            // The HUD stays up until one of the two UI-thread callbacks below dismisses it.
            AndHUD.Shared.Show(this, "Saving...", -1, MaskType.Black);
            Task.Factory.StartNew(() =>
            {
                try
                {
                    // Uses the cached user when there is one and otherwise fetches it with the
                    // session; the clone takes the edits so that current stays the base for the
                    // comparison.
                    User current = GlobalBundle.localUser ?? ServiceHandler.Instance.GetUser(GlobalBundle.session.SessionId);
                    User edited = current.Clone();
                    edited.ProfileName = username;
                    edited.FirstName = firstName;
                    edited.LastName = lastName;
                    edited.About = about;
                    edited.City = city;
                    edited.State = state;

                    // Nothing is sent when no field changed.
                    if (!edited.IsEqualEditProfile(current))
                    {
                        int result = ServiceHandler.Instance.UpdateProfile(GlobalBundle.session.SessionId, edited);
                        // 409 gets the name-taken message and 403 or -1 get a generic one; any
                        // other code is treated as saved.
                        if (result == 409)
                            throw new Exception(GetString(Resource.String.usernameTakenMessage));
                        if (result == 403 || result == -1)
                            throw new Exception("Couldn't save your profile. Please try again.");

                        // The cache, the changed flag and the local row are updated only after the
                        // service accepts the update, so a thrown status leaves all three as they
                        // were.
                        GlobalBundle.localUser = edited;
                        GlobalBundle.isProfileChanged = true;
                        DBUser dbUser = DatabaseHelper.GetCurrentUser();
                        dbUser.ProfileName = username;
                        dbUser.FirstName = firstName;
                        dbUser.LastName = lastName;
                        dbUser.About = about;
                        dbUser.City = city;
                        dbUser.State = state;
                        DatabaseHelper.InsertOrUpdateUser(dbUser);
                    }

                    RunOnUiThread(() =>
                    {
                        AndHUD.Shared.Dismiss();
                        Finish();
                    });
                }
                catch (Exception exception)
                {
                    // Both the status messages thrown above and any service or database error land
                    // here; the screen stays open so the user can try again.
                    RunOnUiThread(() =>
                    {
                        AndHUD.Shared.Dismiss();
                        var builder = new AlertDialog.Builder(this);
                        builder.SetTitle("We have a problem");
                        builder.SetIcon(Android.Resource.Drawable.IcDialogAlert);
                        builder.SetMessage(exception.Message);
                        builder.SetPositiveButton("OK", (ss, ee) => { });
                        builder.Show();
                    });
                }
            });
        }
    }
}
