/*
 * Runs an Android screen for creating a team. It collects a name, a description, three switches
 * and an optional picture, then registers the team with the remote service on a background task. A
 * picked picture arrives in OnActivityResult and goes through SetProfileBitmap, which keeps the
 * full bitmap in _bfinal and its JPEG bytes in profileImageBytes; the rotate buttons go through
 * the same method. Goals are read from GlobalBundle.teamGoalSettings, which this screen clears on
 * cancel and after a successful save. On success the picture and goals are uploaded, the team is
 * inserted into the local database, and the activity finishes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Net;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidHUD;

using GalriVel;
using DalveTia.Activities;

namespace DalveTia
{
	[Activity (Label = "CreateTeamActivity", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]			
	public class CreateTeamActivity : BaseActivity
	{
		ImageView profileImage;
		EditText teamName;
		ImageView rotateLeftImage;
		ImageView rotateRightImage;
		/// <summary>
		/// Request code for the image chooser; OnActivityResult acts only on results that carry
		/// this code.
		/// </summary>
		public static readonly int PickImageId = 1000;
		/// <summary>
		/// Current full-size, unrounded picture. Rotations start from it, and SetProfileBitmap
		/// disposes it when a new bitmap replaces it.
		/// </summary>
		Bitmap _bfinal;
		/// <summary>
		/// JPEG bytes of _bfinal at quality 100. They stay null until an image is picked, and while
		/// null no picture upload is made.
		/// </summary>
		byte[] profileImageBytes = null;

		protected override void OnCreate (Bundle bundle)
		{
			base.OnCreate (bundle);
			SetContentView (Resource.Layout.CreateTeamPage);
			ActionBar.SetCustomView (Resource.Layout.ActionBarWithLogo);
			ActionBar.SetDisplayOptions (ActionBarDisplayOptions.ShowCustom, ActionBarDisplayOptions.ShowCustom | ActionBarDisplayOptions.ShowTitle | ActionBarDisplayOptions.ShowHome);
			FindViewById<TextView> (Resource.Id.pageNameTextView).Text = "Create Team";
			teamName = FindViewById<EditText> (Resource.Id.teamName);
			SetVariablesAndEvents ();

			GoogleAnalyticsHelper.SendAppView(this);
		}

		protected override void OnStart ()
		{
			base.OnStart ();
			Android.Gms.Analytics.GoogleAnalytics.GetInstance(this).ReportActivityStart(this);
		}

		protected override void OnStop ()
		{
			base.OnStop ();
			Android.Gms.Analytics.GoogleAnalytics.GetInstance(this).ReportActivityStop(this);
		}

		protected override void OnResume ()
		{
			base.OnResume ();
			// Flag not declared in this class; it is true only between OnResume and OnPause.
			isVisible = true;
		}

		protected override void OnPause ()
		{
			base.OnPause ();
			isVisible = false;
		}

		void SetVariablesAndEvents()
		{
			profileImage = FindViewById<ImageView> (Resource.Id.teamProfilePicture);
			profileImage.Click += ProfileImageOnClick;
			// Uses the device's local date at the moment the screen opens, not a value from the
			// service.
			FindViewById<TextView> (Resource.Id.date).Text = "Created on " + DateTime.Now.ToString ("yyyy-MM-dd");
			FindViewById<Button> (Resource.Id.cancelButton).Click += OnCancelClick;
			FindViewById<ImageView> (Resource.Id.saveButton).Click += OnDoneClick;
			// Both the goals list and the objectives layout open the same goal-setting screen.
			FindViewById<RelativeLayout> (Resource.Id.goalsListLayout).Click += OnGoalsSelectedClick;
			FindViewById<RelativeLayout> (Resource.Id.objectivesLayout).Click += OnGoalsSelectedClick;
			rotateLeftImage = FindViewById<ImageView> (Resource.Id.rotateLeftImage);
			rotateRightImage = FindViewById<ImageView> (Resource.Id.rotateRightImage);
			// Hidden until an image is picked; OnActivityResult shows them.
			rotateLeftImage.Visibility = ViewStates.Invisible;
			rotateRightImage.Visibility = ViewStates.Invisible;
			rotateLeftImage.Click += rotateLeftImage_Click;
			rotateRightImage.Click += rotateRightImage_Click;
		}

		void rotateRightImage_Click (object sender, EventArgs e)
		{
			// Does nothing until an image exists. Right turns by 90 degrees and left by -90, and
			// both go through SetProfileBitmap, so the preview and the upload bytes follow the
			// rotation.
			if (_bfinal != null) 
			{
				Bitmap newbfinal = BitmapHelper.rotate(_bfinal, 90);
				SetProfileBitmap(newbfinal);
			}
		}

		void rotateLeftImage_Click (object sender, EventArgs e)
		{
			if (_bfinal != null) 
			{
				Bitmap newbfinal = BitmapHelper.rotate(_bfinal, -90);
				SetProfileBitmap(newbfinal);
			}
		}

		void OnCancelClick (object sender, EventArgs e)
		{
			// Empties both shared goal lists, so no goal picked on this screen remains in
			// GlobalBundle after cancelling.
			if (GlobalBundle.editTeamGoalSettings != null)
				GlobalBundle.editTeamGoalSettings.Clear ();
			if (GlobalBundle.teamGoalSettings != null)
				GlobalBundle.teamGoalSettings.Clear ();
			Finish ();
		}

		void OnDoneClick (object sender, EventArgs e)
		{
			// Checks run in order: a blank or whitespace-only name first, then the network. Only
			// when both pass is the overlay shown and the save started.
			if (teamName.Text.Trim() == "") 
			{
				base.RunOnUiThread (() => {
					var builder = new AlertDialog.Builder (this);
					builder.SetIcon (Android.Resource.Drawable.IcDialogAlert);
					builder.SetMessage ("Please enter team name!");
					builder.SetPositiveButton ("OK", (ss, ee) => {
					});
					builder.Show ();
				});
			}
			else if (!HelperMethods.IsNetworkConnectionOn (this)) 
			{
				base.RunOnUiThread (() =>
				{
					var builder = new AlertDialog.Builder (this);
					builder.SetTitle ("No Internet connection");
					builder.SetIcon (Android.Resource.Drawable.IcDialogAlert);
					builder.SetMessage ("Please check your connection and try again");
					builder.SetPositiveButton ("OK", (ss, ee) => {
					});
					builder.Show ();
				});
			}
			else 
			{

				AndHUD.Shared.Show (this, "Loading...");
				// The whole save runs off the UI thread, so every dialog and every overlay
				// dismissal below is posted through RunOnUiThread.
				Task.Factory.StartNew (() => {
					try {
						// IsPublic is the inverse of the private switch, so a checked private
						// switch gives IsPublic false. PopulationAppId is always 1.
						Population population = new Population {
							Name = FindViewById<EditText> (Resource.Id.teamName).Text,
							PopulationAppId = 1,
							Description = FindViewById<EditText> (Resource.Id.description).Text.ToString (),
							IsPublic = !FindViewById<Switch> (Resource.Id.privateSwitch).Checked,
							ApproveMembers = FindViewById<Switch> (Resource.Id.approveSwitch).Checked,
							MsgBoardLocked = FindViewById<Switch> (Resource.Id.lockSwitch).Checked
						};
						// The return value doubles as an id and a status: -1 is treated as
						// failure, 409 as a name clash. 403 falls through both branches, because
						// the session-expired handler has already dismissed the overlay and told
						// the user.
						int populationID = ServiceHandler.Instance.RegisterGroup (GlobalBundle.session.SessionId, population);
						if (populationID == -1) {
							// Caught below and shown as the dialog message, so the screen stays
							// open.
							throw new Exception ("Service error, team can not saved!");
						}
						if (populationID == 409) 
						{
							//team name already exists
							RunOnUiThread (() => {
								var builder = new AlertDialog.Builder (this);
								builder.SetIcon (Android.Resource.Drawable.IcDialogAlert);
								builder.SetTitle ("We have a problem");
								builder.SetMessage ("That team name is already taken!");
								builder.SetPositiveButton ("OK", (ss, ee) => {
								});
								builder.Show ();
							});
							RunOnUiThread (() => {
								AndHUD.Shared.Dismiss ();
							});
							return; 
						}
						else if (populationID != 403 && populationID != 409) 
						{
							// Stays empty when no image was picked. Otherwise it holds the string
							// returned by the picture upload, which is stored locally as
							// GroupPicThumbnail.
							string populationPic = "";
							if (profileImageBytes != null) 
							{
								populationPic = ServiceHandler.Instance.SetPopulationPicture (GlobalBundle.session.SessionId, populationID, profileImageBytes);
							}
							// Runs before the shared goal list is read and cleared below, because
							// SaveGoals iterates the same list. Its exception, if any, reaches the
							// catch below.
							SaveGoals (populationID);
							List<byte> goalList = new List<byte> ();
							// Joins the goal type ids with commas and drops the trailing comma.
							// For example, ids 1, 3 and 5 build "1,3,5," and end as "1,3,5"; with
							// no goals the string stays empty.
							foreach (GoalSettings goal in GlobalBundle.teamGoalSettings)
								goalList.Add (goal.GoalTypeID);
							string goalType = "";
							foreach (byte goal in goalList)
								goalType += goal.ToString () + ",";
							if (goalType != String.Empty)
								goalType = goalType.Substring (0, goalType.Length - 1);
							
							if (GlobalBundle.teamGoalSettings != null)
								GlobalBundle.teamGoalSettings.Clear ();
							if (GlobalBundle.editTeamGoalSettings != null)
								GlobalBundle.editTeamGoalSettings.Clear ();
							
							// The local insert reads the view fields from a plain thread, not the
							// UI thread; Finish waits for it, so My teams lists the new team.
							Thread t1 = new Thread (() => {
								DatabaseHelper.InsertTeam (new DbMiniGroup {
									GroupId = populationID,
									AdminId = GlobalBundle.localUser.UserId.Value,
									Name = FindViewById<EditText> (Resource.Id.teamName).Text,
									MembersCount = 1,
									GroupPicThumbnail = populationPic,
									GoalTypes = goalType,
									IsMsgBoardLocked = FindViewById<Switch> (Resource.Id.lockSwitch).Checked
								});
							});
							t1.Start ();
							// Join blocks only this background task, not the UI thread.
							t1.Join ();

							RunOnUiThread (() => {
								AndHUD.Shared.Dismiss ();
							});
							Finish ();
						}
					} catch (Exception ex) {
						RunOnUiThread(()=>
						{
							var builder = new AlertDialog.Builder (this);
							builder.SetTitle ("Could not complete team creating");
							builder.SetIcon (Android.Resource.Drawable.IcDialogAlert);
							// A null-reference message is replaced with a unique-name prompt; any
							// other exception message is shown as it is.
							if (ex.Message == "Object reference not set to an instance of an object")
								builder.SetMessage ("Please enter unique team name");
							else
								builder.SetMessage(ex.Message);
							builder.SetPositiveButton ("OK", (ss, ee) => {
							});
							// Dismisses the overlay before the error dialog appears, so the two
							// never show together.
							AndHUD.Shared.Dismiss();
							builder.Show();
						});
					}
				});
			}
		}

		void OnGoalsSelectedClick (object sender, EventArgs e)
		{
			Intent intent = new Intent (this, typeof(SettingTeamGoalsActivity));
			StartActivity (intent);
		}

		/// <summary>
		/// Called from the background save. When offline it shows a dialog and returns without
		/// throwing, so the save carries on with no goals registered. Any failure inside the loop
		/// is rethrown as a single "Couldn't save team goals." exception, which OnDoneClick
		/// displays.
		/// </summary>
		void SaveGoals(int populationID)
		{
			if (!HelperMethods.IsNetworkConnectionOn (this)) 
			{
				base.RunOnUiThread (() =>
				{
					var builder = new AlertDialog.Builder (this);
					builder.SetTitle ("No Internet connection");
					builder.SetIcon (Android.Resource.Drawable.IcDialogAlert);
					builder.SetMessage ("Please check your connection and try again");
					builder.SetPositiveButton ("OK", (ss, ee) => {
					});
					builder.Show ();
				});
			}
			else {
				try {
					foreach (GoalSettings item in GlobalBundle.teamGoalSettings) {
						Goal goal = new Goal ();
						goal.GoalTypeId = (int)item.GoalTypeID;
						goal.GoalTrackingStart = item.GoalTrackingStart;
						goal.IsDaySpecific = item.IsDaySpecific;
						goal.PopulationId = populationID;

						// For goal type id 5 the first ValMetric value is sent with the
						// registration itself, and no value update follows. Every other type is
						// registered first and then updated with its values.
						if (goal.GoalTypeId == 5) {
							goal.ValueMetric = item.ValMetric [0];
						}  

						GoalSettings goalSetting = ServiceHandler.Instance.RegisterGoal (GlobalBundle.session.SessionId, goal);

						if (goal.GoalTypeId != 5) {
							// Day-specific goals send seven values, ValMetric[0] through [6], in
							// that order. A shorter array throws and ends up as the generic goal
							// error.
							if (item.IsDaySpecific) {
								List<string> valueList = new List<string> ();
								valueList.Add (item.ValMetric [0].ToString ());
								valueList.Add (item.ValMetric [1].ToString ());
								valueList.Add (item.ValMetric [2].ToString ());
								valueList.Add (item.ValMetric [3].ToString ());
								valueList.Add (item.ValMetric [4].ToString ());
								valueList.Add (item.ValMetric [5].ToString ());
								valueList.Add (item.ValMetric [6].ToString ());
								// A null GoalsDefaultID from the registration is sent as 0.
								ServiceHandler.Instance.UpdateGoalValuePerDay (GlobalBundle.session.SessionId, goalSetting.GoalsDefaultID != null ? goalSetting.GoalsDefaultID.GetValueOrDefault () : 0, null, valueList, item.GoalTrackingStart);
							} else {
								// A goal that is not day-specific sends only ValMetric[0] as its
								// value, with "0" passed as the preceding argument.
								ServiceHandler.Instance.UpdateGoalValueAllDays (GlobalBundle.session.SessionId, goalSetting.GoalsDefaultID != null ? goalSetting.GoalsDefaultID.GetValueOrDefault () : 0, "0", item.ValMetric [0].ToString (), item.GoalTrackingStart);
							}
						}
					}
				} catch (Exception ex) {
					throw new Exception ("Couldn't save team goals.");
				}
			}
		}

		void ProfileImageOnClick (object sender, EventArgs eventArgs)
		{
			// Assigns the activity's own Intent property rather than a local, then wraps it in a
			// chooser. The result returns to OnActivityResult under PickImageId.
			Intent = new Intent ();
			Intent.SetType ("image/*");
			Intent.SetAction (Intent.ActionGetContent);
			StartActivityForResult (Intent.CreateChooser (Intent, "Select Picture"), PickImageId);
		}

		protected override void OnActivityResult (int requestCode, Result resultCode, Intent data)
		{
			// A cancelled pick, an empty result or another request code leaves the current image
			// and the rotate buttons unchanged.
			if ((requestCode == PickImageId) && (resultCode == Result.Ok) && (data != null)) {
				Android.Net.Uri uri = data.Data;
				// The picked image is decoded subsampled and then resized to the 1200 limit.
				Bitmap m_bitmap = HelperMethods.DecodeSubsampled (ContentResolver, uri, 1200);
				m_bitmap = HelperMethods.getResizedBitmap (m_bitmap, 1200);

				SetProfileBitmap (m_bitmap);
				// Rotation becomes available only after a successful pick.
				rotateLeftImage.Visibility = ViewStates.Visible;
				rotateRightImage.Visibility = ViewStates.Visible;
			}
		}


		/// <summary>
		/// Takes over the given bitmap and disposes the previous one. It re-encodes the full-size
		/// bitmap into profileImageBytes, so the upload always matches the latest rotation. The
		/// preview is a separate 150x150 rounded copy, while _bfinal stays full-size for further
		/// rotations.
		/// </summary>
		private void SetProfileBitmap(Bitmap newImageBitmap)
		{
			if (_bfinal != null)
				_bfinal.Dispose ();
			_bfinal = newImageBitmap;
			using (MemoryStream mem = new MemoryStream())
			{
				_bfinal.Compress(Bitmap.CompressFormat.Jpeg, 100, mem);
				profileImageBytes = mem.ToArray();
			}
			Bitmap rounded = BitmapHelper.getRoundedShape(_bfinal, 150, 150);
			profileImage.SetImageBitmap (rounded);
		}
	}
}
