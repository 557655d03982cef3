/*
 * Screen for editing an existing team that is held in GlobalBundle.teamToEditPopulation: it fills
 * the form from that object, lets the user change the name, description, privacy switches and
 * picture, and opens other screens for goals and members. Goal settings are fetched on a
 * background thread when the screen is created, while member and goal counts are refreshed from
 * GlobalBundle each time the screen resumes. SetProfileBitmap is the single place that swaps the
 * displayed picture and keeps _bfinal and profileImageBytes in step. On Done, a Population built
 * by GetTeamFromCurrentDisplay is sent to the service in a background task, and on success the
 * picture is uploaded, the team list is rebuilt in the local database, image caches are cleared
 * and the activity finishes.
 */
using System;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;
using Pivotal.Foundation;
using System.Threading;
using System.Threading.Tasks;
using AndroidHUD;
using Android.Locations;
using Android.Graphics;
using GalriVel;
using Android.Media;
using Android.Preferences;
using System.Collections.Generic;
using System.Linq;
using DalveTia.Activities;
using System.IO;
using Java.Sql;
using Com.Nostra13.Universalimageloader.Core;
using Android.Net;
	
namespace DalveTia
{
	[Activity (Label = "EditTeamActivity")]			
	public class EditTeamActivity :  BaseActivity
	{
		/// <summary>
		/// The view fields stay null until SetVariablesAndEvents runs, which is why OnResume checks
		/// them before use.
		/// </summary>
		ImageView editTeamPicture;
        ImageView editTeamPictureLayover;
		EditText teamName;
		TextView createdOn;
        EditText teamDescription;
        RelativeLayout teamGoalsRelativeLayout;
        TextView teamGoalsTextView;
        RelativeLayout editMembersRelativeLayout;
        TextView editMembersTextView;
        Switch teamIsPrivate;
        Switch msgBoardLocked;
        Switch approveNewUsers;
        ImageView rotateLeftImage, rotateRightImage;
        /// <summary>
        /// Full-size working bitmap behind the round preview; rotations start from it, and
        /// SetProfileBitmap disposes the previous one when replacing it.
        /// </summary>
        Bitmap _bfinal;

		/// <summary>
		/// Request code that OnActivityResult matches to recognise a result from the image chooser.
		/// </summary>
		public static readonly int PickImageId = 1000;
        /// <summary>
        /// JPEG bytes of _bfinal that Done uploads; SetProfileBitmap also fills this for the team's
        /// existing picture, so that picture is sent again on Done even if the user never changed
        /// it.
        /// </summary>
        byte[] profileImageBytes = null;
        /// <summary>
        /// Set by a pick or a rotation; IsSettingsChanged treats it as a change without comparing
        /// any fields.
        /// </summary>
        bool isImageChanged = false;

		protected override void OnCreate(Bundle bundle)
		{
			base.OnCreate (bundle);
            SetContentView(Resource.Layout.edit_team_layout);

            this.ActionBar.SetCustomView(Resource.Layout.action_bar_default_left_right);
            this.ActionBar.SetDisplayOptions(ActionBarDisplayOptions.ShowCustom, ActionBarDisplayOptions.ShowCustom | ActionBarDisplayOptions.ShowHome);

            FindViewById<TextView>(Resource.Id.titlebar_title).Text = "Edit Team";

            AndHUD.Shared.Show(this, "Loading...", -1, MaskType.Clear, null, null);
            // The goal settings call blocks, so it runs on a plain thread and posts the count text
            // back to the UI thread; any failure is swallowed and the label keeps its layout text.
            Thread goalSettingThread = new Thread(new ThreadStart(() =>
            {
                try
                {
                GlobalBundle.editTeamGoalSettings = ServiceHandler.Instance.GetPopulationsGoalSettings(GlobalBundle.session.SessionId, GlobalBundle.teamToEditPopulation.PopulationId.ToString());
                this.RunOnUiThread((() =>
                {
                    teamGoalsTextView.Text = GlobalBundle.editTeamGoalSettings.Count.ToString() + " selected";
                }));
                }
                catch { }
            }));
            goalSettingThread.Start();
            // OnCreate already runs on the UI thread, so this action runs at once: the HUD is
            // dismissed and the views are bound before OnCreate returns, while the label update
            // posted from the background thread is queued and runs later, after teamGoalsTextView
            // is assigned.
            this.RunOnUiThread((() =>
            {
                AndHUD.Shared.Dismiss(null);
                SetVariablesAndEvents();
            }));         			
		}

        /// <summary>
        /// Binds every view, copies the team's current values into them and wires the click
        /// handlers; it reads GlobalBundle.teamToEditPopulation, so that must be set before this
        /// activity starts.
        /// </summary>
        private void SetVariablesAndEvents()
        {
            editTeamPicture = FindViewById<ImageView>(Resource.Id.editProfileImageView);
            editTeamPictureLayover = FindViewById<ImageView>(Resource.Id.editProfileImageViewLayover);
            teamName = FindViewById<EditText>(Resource.Id.editTeamTeamName);
			createdOn = FindViewById <TextView>(Resource.Id.editTeam_createdOn);
            teamDescription = FindViewById<EditText>(Resource.Id.editTeamDescription);
            teamGoalsRelativeLayout = FindViewById<RelativeLayout>(Resource.Id.teamGoalsRelativeLayout);
            teamGoalsTextView = FindViewById<TextView>(Resource.Id.teamGoalsTextView);
            editMembersRelativeLayout = FindViewById<RelativeLayout>(Resource.Id.editMembersRelativeLayout);
            editMembersTextView = FindViewById<TextView>(Resource.Id.editMemberTextView);
            teamIsPrivate = FindViewById<Switch>(Resource.Id.editTeam_privateSwithc);
            msgBoardLocked = FindViewById<Switch>(Resource.Id.editTeam_lockMsgBoardSwithc);
            approveNewUsers = FindViewById<Switch> (Resource.Id.editTeam_newUsersSwitch);

			teamName.Text = GlobalBundle.teamToEditPopulation.Name;
            // DateCreated is parsed with Convert.ToDateTime and shown with the pattern "MMM d,
            // yyyy", that is short month name, day without padding and four-digit year.
            createdOn.Text = "Created on " + Convert.ToDateTime(GlobalBundle.teamToEditPopulation.DateCreated).ToString("MMM d, yyyy");
            teamDescription.Text = GlobalBundle.teamToEditPopulation.Description == null ? "" : GlobalBundle.teamToEditPopulation.Description;
            // A null member list shows "0 members"; a list of 3 entries shows "3 members".
            editMembersTextView.Text = GlobalBundle.teamToEditUserGoalMiniStat != null ? GlobalBundle.teamToEditUserGoalMiniStat.Count.ToString() + " members" : "0 members";
            // The switch shows privacy while the model stores public visibility, so the value is
            // inverted here and inverted back in GetTeamFromCurrentDisplay.
            teamIsPrivate.Checked = !GlobalBundle.teamToEditPopulation.IsPublic;
            msgBoardLocked.Checked = GlobalBundle.teamToEditPopulation.MsgBoardLocked;
            approveNewUsers.Checked = GlobalBundle.teamToEditPopulation.ApproveMembers;

            editTeamPictureLayover.Click += ProfileImageOnClick;
            teamGoalsRelativeLayout.Click += OnTeamGoalsClick;
            editMembersRelativeLayout.Click += OnEditMembersClick;
            var btnCancel = FindViewById<Button>(Resource.Id.button_cancel);
            btnCancel.Click += OnCancelClick;
            var btnDone = FindViewById<ImageView>(Resource.Id.button_next);
            btnDone.Click += OnDoneClick;

            rotateLeftImage = FindViewById<ImageView>(Resource.Id.editTeamPictureRotateLeftIV);
            rotateRightImage = FindViewById<ImageView>(Resource.Id.editTeamPictureRotateRightIV);
            // The rotate buttons start hidden and appear only once a bitmap is loaded, either the
            // existing team picture below or one picked in OnActivityResult.
            rotateLeftImage.Visibility = ViewStates.Invisible;
            rotateRightImage.Visibility = ViewStates.Invisible;
            rotateLeftImage.Click += rotateLeftImage_Click;
            rotateRightImage.Click += rotateRightImage_Click;

            // Only a non-empty picture name is loaded; loading it sets _bfinal and
            // profileImageBytes but not isImageChanged.
            if (GlobalBundle.teamToEditPopulation.PopulationPic != string.Empty && GlobalBundle.teamToEditPopulation.PopulationPic != null)
            {
                Bitmap newImageBitmap = HelperMethods.GetBitmap(GlobalBundle.teamToEditPopulation.PopulationPic);
                SetProfileBitmap(newImageBitmap);
				rotateLeftImage.Visibility = ViewStates.Visible;
				rotateRightImage.Visibility = ViewStates.Visible;
            }
        }

        /// <summary>
        /// Each press rotates the current bitmap by 90 degrees and re-encodes it through
        /// SetProfileBitmap, so one right press followed by one left press gives the starting
        /// orientation again, although the image has still been re-compressed twice.
        /// </summary>
        void rotateRightImage_Click(object sender, EventArgs e)
        {
            if (_bfinal != null)
            {
                var rotatedBitmap = BitmapHelper.rotate(_bfinal, 90);
                SetProfileBitmap(rotatedBitmap);
                isImageChanged = true;
            }
        }

        void rotateLeftImage_Click(object sender, EventArgs e)
        {
            if (_bfinal != null)
            {
                var rotatedBitmap = BitmapHelper.rotate(_bfinal, -90);
                SetProfileBitmap(rotatedBitmap);
                isImageChanged = true;
            }
        }

        /// <summary>
        /// Refreshes both counts when returning from the goals or members screens, which report
        /// their changes through GlobalBundle rather than through an activity result.
        /// </summary>
        protected override void OnResume()
        {
            base.OnResume();            

            if(editMembersTextView!=null)
                editMembersTextView.Text = GlobalBundle.teamToEditUserGoalMiniStat != null ? GlobalBundle.teamToEditUserGoalMiniStat.Count.ToString() + " members" : "0 members";

            if (teamGoalsTextView != null && GlobalBundle.editTeamGoalSettings != null)
                teamGoalsTextView.Text = GlobalBundle.editTeamGoalSettings.Count.ToString() + " selected";

            isVisible = true;
        }

        protected override void OnPause()
        {
            base.OnPause();
            isVisible = false;
        }

        /// <summary>
        /// Clearing both goal-setting lists on every exit path, whether Cancel, Back or a
        /// successful save, keeps a later create or edit screen from seeing stale selections.
        /// </summary>
        public override void Finish()
        {
            if (GlobalBundle.teamGoalSettings != null)
                GlobalBundle.teamGoalSettings.Clear();
            if (GlobalBundle.editTeamGoalSettings != null)
                GlobalBundle.editTeamGoalSettings.Clear();
            
            base.Finish();
        }

        private void OnCancelClick(object sender, EventArgs e)
        {
            Finish();
        }

        /// <summary>
        /// Returns true when a new image was picked or rotated, or when the form differs from the
        /// stored team according to IsEqualEditTeam.
        /// </summary>
        private bool IsSettingsChanged()
        {
            if (isImageChanged)
                return true;
            
            Population newTeamState = GetTeamFromCurrentDisplay();
            if (GlobalBundle.teamToEditPopulation.IsEqualEditTeam(newTeamState))
                return false;

            return true;
        }

        /// <summary>
        /// Works on a clone so the stored team is only replaced after the service accepts the
        /// update; PopulationAppId is always set to 1 here.
        /// </summary>
        private Population GetTeamFromCurrentDisplay()
        {
            Population result = GlobalBundle.teamToEditPopulation.Clone();
            result.Name = teamName.Text;
            result.PopulationAppId = 1;
            result.Description = teamDescription.Text;
            result.IsPublic = !teamIsPrivate.Checked;
            result.ApproveMembers = approveNewUsers.Checked;
            result.MsgBoardLocked = msgBoardLocked.Checked;

            return result;
        }

        private void OnDoneClick(object sender, EventArgs e)
        {
            // The connectivity and empty-name checks run before the HUD is shown, so failing
            // either of them leaves the form as it is and sends nothing.
            if (!HelperMethods.IsNetworkConnectionOn(this, false))
            {
                Action ShowAlert = (() =>
                {
                    var alertDiag = new AlertDialog.Builder(this);
                    alertDiag.SetTitle("No Internet connection");
                    alertDiag.SetIcon(Android.Resource.Drawable.IcDialogAlert);
                    alertDiag.SetMessage("Please check your connection and try again");
                    alertDiag.SetPositiveButton("OK", (ss, ee) => { });
                    alertDiag.Show();
                });
                this.RunOnUiThread(ShowAlert);
                return;
            }

            // Trimming means a name made only of spaces counts as empty.
            if(teamName.Text.Trim()=="")
			{
				Action ShowAlert = (() =>
                        {
							var alertDiag = new AlertDialog.Builder (this);
							alertDiag.SetIcon(Android.Resource.Drawable.IcDialogAlert);
							alertDiag.SetMessage("Please enter team name!");
							alertDiag.SetPositiveButton("OK", (ss, ee) => {
							});
							alertDiag.Show();
						});
				this.RunOnUiThread(ShowAlert);
				return;
			}
            
            AndHUD.Shared.Show(this, "Loading...", -1, MaskType.Clear, null, null);
            // The update, the picture upload and the group refresh are blocking service calls, so
            // they run off the UI thread, and every UI change made from this task is posted with
            // RunOnUiThread.
            Task.Factory.StartNew((() =>
            {
                try
                {
                    Population newPopulatuion = GetTeamFromCurrentDisplay();
                    var reply = ServiceHandler.Instance.UpdatePopulation(GlobalBundle.session.SessionId, newPopulatuion);
                    
                    // A reply of -1 is turned into an exception so that it shows up in the catch
                    // block's dialog.
                    if(reply == -1)
                    {
                        throw new Exception("Service error, team can not updated!");
                    }
                    
                    // A 409 reply means the name is already taken; the user stays on the form with
                    // their edits kept.
                    if(reply == 409)
                    {
                        Action ShowAlert = (() =>
                            {
                                var alertDiag = new AlertDialog.Builder(this);
                                alertDiag.SetIcon(Android.Resource.Drawable.IcDialogAlert);
                                alertDiag.SetTitle("We have a problem");
                                alertDiag.SetMessage("That team name is already taken!");
                                alertDiag.SetPositiveButton("OK", (ss, ee) => { });
                                alertDiag.Show();
                            });
                        this.RunOnUiThread(ShowAlert);

                        this.RunOnUiThread((() => AndHUD.Shared.Dismiss(null)));
                        return;
                    }
                    
                    // Any reply other than -1, 403 or 409 counts as success; a 403 falls through
                    // without a dialog, without dismissing the HUD and without finishing.
                    if(reply != 403 && reply != 409)
                    {
                        GlobalBundle.teamToEditPopulation = newPopulatuion;
						string newPopuPicName = "";
						if(profileImageBytes!=null)
                            newPopuPicName = ServiceHandler.Instance.SetPopulationPicture(GlobalBundle.session.SessionId, newPopulatuion.PopulationId.Value, profileImageBytes);
                        
                        // The picture name becomes whatever the upload returns, or an empty string
                        // when no image bytes are held.
                        GlobalBundle.teamToEditPopulation.PopulationPic = newPopuPicName;

                        if (GlobalBundle.teamGoalSettings != null)
                            GlobalBundle.teamGoalSettings.Clear();
                        if (GlobalBundle.editTeamGoalSettings != null)
                            GlobalBundle.editTeamGoalSettings.Clear();

                        // The team list is fetched again and the local table is replaced in full;
                        // a failure here is ignored, since the update itself has already gone
                        // through.
                        List<MiniGroup> myGroups = new List<MiniGroup>();
                        List<DbMiniGroup> dbListOfMyGroups = new List<DbMiniGroup>();
                        try
                        {
                            myGroups = ServiceHandler.Instance.GetMyGroups(GlobalBundle.session.SessionId);

                            foreach (MiniGroup item in myGroups)
                                dbListOfMyGroups.Add(Converter.ToDbContract(item));
                            
                            DatabaseHelper.DeleteAndInsertTeamsInDB(dbListOfMyGroups);
                        }
                        catch { }

                        this.RunOnUiThread(() => {                            
                            // Both caches are cleared so that screens showing team pictures load
                            // the new picture instead of a cached copy.
                            ImageLoader.Instance.ClearMemoryCache();
                            ImageLoader.Instance.ClearDiskCache();

                            AndHUD.Shared.Dismiss(null);
                        });
                        
                        Finish();
                    }
                }
                catch (Exception ex)
                {
                    this.RunOnUiThread((() =>
                            {
                                var alertDiag = new AlertDialog.Builder(this);
                                alertDiag.SetTitle("Could not complete team creating");
                                alertDiag.SetIcon(Android.Resource.Drawable.IcDialogAlert);
                                // This message text is replaced with a prompt for a unique name;
                                // any other message is shown as it is.
                                if(ex.Message == "Object reference not set to an instance of an object")
                                    alertDiag.SetMessage("Please enter unique team name");
                                else
                                    alertDiag.SetMessage(ex.Message);
							    alertDiag.SetPositiveButton("OK", (ss, ee) => { });

                                AndHUD.Shared.Dismiss(null);
							    alertDiag.Show();
						    }));
                }
            }));
        }

        /// <summary>
        /// Replaces the activity's Intent property with a GET_CONTENT request for any image type
        /// and shows it in a chooser; the result comes back in OnActivityResult with PickImageId.
        /// </summary>
        private void ProfileImageOnClick(object sender, EventArgs eventArgs)
        {
            Intent = new Intent();
            Intent.SetType("image/*");
            Intent.SetAction(Intent.ActionGetContent);
            StartActivityForResult(Intent.CreateChooser(Intent, "Select Picture"), PickImageId);
        }

        private void OnTeamGoalsClick(object sender, EventArgs e)
        {
            Intent add = new Intent(this, typeof(SettingTeamGoalsActivity));
            add.PutExtra("editTeam", true);
            this.StartActivity(add);
        }

        /// <summary>
        /// Sends the team id and the user ids of the current members so the friends screen can work
        /// in removal mode; a null member list sends an empty list.
        /// </summary>
        private void OnEditMembersClick(object sender, EventArgs e)
        {
            List<Java.Lang.Integer> membersList = new List<Java.Lang.Integer>();

            if(GlobalBundle.teamToEditUserGoalMiniStat!=null)
                membersList = GlobalBundle.teamToEditUserGoalMiniStat.Select(member => (Java.Lang.Integer)member.User.UserId).ToList();

            Intent addFriendsActivityIntent = new Intent(this, typeof(AddFriendsToTeam));
            addFriendsActivityIntent.PutExtra("groupId", GlobalBundle.teamToEditPopulation.PopulationId.Value);
            addFriendsActivityIntent.PutIntegerArrayListExtra("membersList", membersList);
            addFriendsActivityIntent.PutExtra("isRemoveFriends", true);
            this.StartActivity(addFriendsActivityIntent);
        }

        /// <summary>
        /// Ignores results from other requests, a cancelled pick and a missing intent. A picked
        /// image is decoded with 1200 as the size argument and resized with 1200 before it is
        /// shown, and then the overlay that opens the chooser is hidden.
        /// </summary>
        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            if (requestCode != PickImageId || resultCode != Result.Ok || data == null )
                return;
            Android.Net.Uri uri = data.Data;
            Bitmap newImageBitmap = HelperMethods.DecodeSubsampled(ContentResolver, uri, 1200);
			newImageBitmap = HelperMethods.getResizedBitmap(newImageBitmap, 1200);
            SetProfileBitmap(newImageBitmap);
            isImageChanged = true;
            editTeamPictureLayover.Visibility = ViewStates.Gone;
			rotateLeftImage.Visibility = ViewStates.Visible;
			rotateRightImage.Visibility = ViewStates.Visible;
        }

        /// <summary>
        /// The old bitmap is disposed before the new one is stored, so callers must not use the old
        /// bitmap afterwards; the rotate handlers pass a new bitmap and are not affected.
        /// </summary>
        private void SetProfileBitmap(Bitmap newImageBitmap)
        {
            if (_bfinal != null)
                _bfinal.Dispose();

            _bfinal = newImageBitmap;                        

            using (var stream = new MemoryStream())
            {
                // Quality 100 is the highest JPEG setting, and these are the exact bytes that Done
                // uploads.
                _bfinal.Compress(Bitmap.CompressFormat.Jpeg, 100, stream);
                profileImageBytes = stream.ToArray();
            }
            
            // Only the round 150 by 150 copy is displayed, while _bfinal keeps the full image for
            // later rotations and encoding.
            Bitmap profileImage = BitmapHelper.getRoundedShape(_bfinal, 150, 150);

            editTeamPicture.SetImageBitmap(profileImage);
        }
    }
}
