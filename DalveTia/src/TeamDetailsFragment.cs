/*
 * Shows a team's details screen and, depending on the user's membership status, lets the user join
 * the team, accept an invitation to it, leave it, delete it or copy its goals. NewInstance stores
 * the team id, status and public flag, then at once starts background fetches of the team record
 * and, for members or public teams, of its goal list. OnCreate fetches member scores and waits for
 * the goals, and OnCreateView waits for the team record before it hides member-only rows. OnResume
 * fills the labels from the team record shared in GlobalBundle and shows a flower chart of the
 * team goals inside rootFrame. Button handlers run service calls off the UI thread, mirror the
 * results in the local database, and send dialogs and view changes back through
 * Activity.RunOnUiThread.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Linq;

using Android.OS;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;

using GalriVel;
using AndroidHUD;
using GoalType = DBEnums.GoalType;

namespace DalveTia
{	
	public class TeamDetailsFragment: Fragment
	{
		View rootView;
		public int groupId;
		/// <summary>
		/// An empty Population until task A replaces it with the server record, which is the same
		/// object task A stores in GlobalBundle.teamToEditPopulation.
		/// </summary>
		Population group = new Population();
		/// <summary>
		/// Comma-separated goal type ids built by FillGoals from team goals that have a nonzero
		/// metric. It is saved with the team in the local database on join or accept, and stays
		/// empty until FillGoals has run with goals.
		/// </summary>
		string goalTypes = "";
		/// <summary>
		/// Holds a DBEnums.MembershipStatus value cast to int. It selects the leave/join button
		/// mode and decides whether member-only rows and fetches are used.
		/// </summary>
		public int userStatus;
		public bool isPublic;

		DbDailyProgress dbProgress;
		/// <summary>
		/// Member score list fetched in OnCreate for members only. It stays empty otherwise or on
		/// failure, and it supplies the id list that the invite button passes on.
		/// </summary>
		List<UserGoalMiniStat> members = new List<UserGoalMiniStat>();
		/// <summary>
		/// Team goals filled by task B and read by FillGoals; a null or empty list gives a chart
		/// with all zeros.
		/// </summary>
		List<GoalDisplay> goals = new List<GoalDisplay>();

		ImageView teamPictureImageView;
		TextView teamMembersTextView;
		TextView adminNicknameTextView;
		TextView messageBoardTextView;
		TextView privacyTextView;
		ImageView messageBoardImageView;
		ImageView privacyImageView;
		TextView teamDescriptionTextView;
		LinearLayout teamDescriptionDetailsLayout;
		View teamDescriptionLine;

		Switch notificationsSwitch;
        ImageView useTeamGoals;
        ImageView leaveGroup;
        TextView leaveGroupText;
        RelativeLayout inviteFriendsLayout;
        RelativeLayout deleteTeamLayout;
        ImageView deleteTeamImageView;

        /// <summary>
        /// Activity captured in OnAttach and passed only to SaveGoalsOnCloud; the rest of the code
        /// uses the Activity property.
        /// </summary>
        Activity mActivity;

        /// <summary>
        /// Task A fetches the team record, and OnCreateView waits on it.
        /// </summary>
        Task A;
        /// <summary>
        /// Task B fetches the team goals. It is started only for public teams or for a creator,
        /// confirmed member or admin, and OnCreate waits on it.
        /// </summary>
        Task B;

        /// <summary>
        /// Set by task B when the goal request throws; OnCreate then skips waiting on B.
        /// </summary>
        bool dontWait = false;

        /// <summary>
        /// The fields are assigned before InitializeComponents because it reads isPublic and
        /// userStatus right away, and its tasks read groupId when they run.
        /// </summary>
        public static TeamDetailsFragment NewInstance(int _groupId, int _userStatus, bool _isPublic)
        {
            var fragment = new TeamDetailsFragment();
            fragment.groupId = _groupId;
            fragment.userStatus = _userStatus;
            fragment.isPublic = _isPublic;
            fragment.InitializeComponents ();

            return fragment;
        }

        /// <summary>
        /// Starts the network fetches as soon as the fragment is created, before any lifecycle
        /// callback, and starts nothing when there is no session. Task A prints and swallows its
        /// exceptions, so group and the bundle keep their previous values when the call fails.
        /// </summary>
        public void InitializeComponents()
        {
			try {
				if (GlobalBundle.session != null) {
                    A = Task.Factory.StartNew (() => {
						try {
                            group = ServiceHandler.Instance.GetPopulationData(GlobalBundle.session.SessionId, groupId.ToString());
                            GlobalBundle.teamToEditPopulation = group;
						} catch (Exception ex) { Console.WriteLine(ex.Message); }
					});
                    // Goals are fetched for any public team, or for a private team where the
                    // status is Creator, Confirmed or Admin; otherwise B stays null.
                    if (isPublic || userStatus==(int)DBEnums.MembershipStatus.Creator || userStatus == (int)DBEnums.MembershipStatus.Confirmed || userStatus == (int)DBEnums.MembershipStatus.Admin)
                    {
                        B = Task.Factory.StartNew(() =>
                        {
                            try
                            {
                                // DateTime.Now.ToString() formats the date with the current
                                // culture, and the result replaces the whole goals list.
                                goals = ServiceHandler.Instance.GetPopulationAllGoalData(GlobalBundle.session.SessionId, groupId.ToString(), DateTime.Now.ToString());
                            }
                            catch (Exception)
                            {
                                dontWait = true;
                            }
                        });
                    }
				}
			} catch(Exception) {
			}
        }
        
        /// <summary>
        /// For members, starts a background fetch of average member scores without waiting for it,
        /// then blocks until task B is done so that goals is filled before OnResume calls
        /// FillGoals. The member condition is a subset of the one that starts B, so B exists
        /// whenever a session was present at creation.
        /// </summary>
        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            if (userStatus == (int)DBEnums.MembershipStatus.Creator || userStatus == (int)DBEnums.MembershipStatus.Confirmed || userStatus == (int)DBEnums.MembershipStatus.Admin)
            {
                Task.Factory.StartNew(() =>
                {
                    try
                    {
                        members = ServiceHandler.Instance.GetPopulationMembersAvgScored(GlobalBundle.session.SessionId, groupId.ToString());
                        // The scores are shared through GlobalBundle as well as kept in the field,
                        // next to the team record from task A.
                        GlobalBundle.teamToEditUserGoalMiniStat = members;
                    }
                    catch (Exception)
                    {
                        // This runs on a pool thread, so the failure alert is posted to the UI
                        // thread; its OK button only closes the dialog.
                        Activity.RunOnUiThread(() =>
                        {
                            AlertDialog.Builder builder = new AlertDialog.Builder(Activity);
                            builder.SetTitle("Warning!");
                            builder.SetIcon(Android.Resource.Drawable.IcDialogAlert);
                            builder.SetMessage("Get team everage score failed, please try again later.");

                            builder.SetPositiveButton("OK", (ss, ee) =>
                            {
                                ;
                            });

                            builder.Show();
                        });
                    }
                });
                // B's body catches every exception, so the task never faults and Wait just blocks
                // until the goal request ends.
                if (!dontWait)
                    B.Wait();
            }
        }

        /// <summary>
        /// Keeps a separate reference to the host activity, which OnUseTeamGoalsClick later passes
        /// on.
        /// </summary>
        public override void OnAttach(Activity activity)
        {
            base.OnAttach(activity);
            mActivity = activity;
        }

        /// <summary>
        /// Inflates the layout without a parent and wires the views and handlers, then blocks on
        /// task A so the team record is loaded before the view returns. For non-members of private
        /// teams, it removes the invite, team goals, notification/delete rows and their separators.
        /// </summary>
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var v = inflater.Inflate(Resource.Layout.TeamDetails, null);
            rootView = v;
            SetVariablesAndEvents();
            // The delete icon is tinted red once per inflated view; FillData decides whether its
            // row stays visible.
            deleteTeamImageView.SetColorFilter(new Color(255, 0, 0));

            A.Wait();
            if (!isPublic && userStatus != (int)DBEnums.MembershipStatus.Creator && userStatus != (int)DBEnums.MembershipStatus.Confirmed && userStatus != (int)DBEnums.MembershipStatus.Admin)
            {
                v.FindViewById<RelativeLayout>(Resource.Id.inviteFriendsLayout).Visibility = ViewStates.Gone;
                v.FindViewById<RelativeLayout>(Resource.Id.useTeamGoalsLayout).Visibility = ViewStates.Gone;
                v.FindViewById<RelativeLayout>(Resource.Id.groupNotifAndDeleteLayout).Visibility = ViewStates.Gone;
                v.FindViewById<View>(Resource.Id.separator150).Visibility = ViewStates.Gone;
                v.FindViewById<View>(Resource.Id.separator153).Visibility = ViewStates.Gone;
                v.FindViewById<View>(Resource.Id.separator154).Visibility = ViewStates.Gone;
            }

            return v;
        }

        public override void OnResume()
        {
            base.OnResume();

            // Clears cached culture data so that culture-dependent formatting after resuming reads
            // the current system settings.
            System.Globalization.CultureInfo.CurrentCulture.ClearCachedData();

            // Data is filled only after a team record is in the bundle. This runs on every resume,
            // which is why FillData detaches handlers before attaching them again.
            if (GlobalBundle.teamToEditPopulation != null)
            {
                FillData();
                FillGoals();
            }
        }

        /// <summary>
        /// Must run after rootView is set, since every lookup reads it. The leave/join handler is
        /// chosen once here from userStatus; the accept and join flows later swap it for
        /// OnLeaveGroupClick.
        /// </summary>
        void SetVariablesAndEvents()
        {
            teamPictureImageView = rootView.FindViewById<ImageView>(Resource.Id.teamPictureImageView);
            teamMembersTextView = rootView.FindViewById<TextView>(Resource.Id.teamMembersTextView);
            adminNicknameTextView = rootView.FindViewById<TextView>(Resource.Id.adminNicknameTextView);
            messageBoardTextView = rootView.FindViewById<TextView>(Resource.Id.messageBoardTextView);
            privacyTextView = rootView.FindViewById<TextView>(Resource.Id.privacyTextView);

            messageBoardImageView = rootView.FindViewById<ImageView>(Resource.Id.messageBoardImageView);
            privacyImageView = rootView.FindViewById<ImageView>(Resource.Id.privacyImageView);

            teamDescriptionTextView = rootView.FindViewById<TextView>(Resource.Id.teamDescriptionTextView);
            teamDescriptionDetailsLayout = rootView.FindViewById<LinearLayout>(Resource.Id.teamDescriptionDetailsLayout);
            teamDescriptionLine = rootView.FindViewById<View>(Resource.Id.separator109);

            notificationsSwitch = rootView.FindViewById<Switch>(Resource.Id.receiveNotificationsSwitch);
            leaveGroup = rootView.FindViewById<ImageView>(Resource.Id.leaveGroupImageView);
            leaveGroupText = rootView.FindViewById<TextView>(Resource.Id.leaveGroupText);
            inviteFriendsLayout = rootView.FindViewById<RelativeLayout>(Resource.Id.inviteFriendsLayout);
            useTeamGoals = rootView.FindViewById<ImageView>(Resource.Id.useTeamGoalsImageView);
            deleteTeamLayout = rootView.FindViewById<RelativeLayout>(Resource.Id.deleteTeamLayout);
            deleteTeamImageView = rootView.FindViewById<ImageView>(Resource.Id.deleteTeamImageView);

            SetLeaveGroupParameters();

            useTeamGoals.Click += OnUseTeamGoalsClick;
            inviteFriendsLayout.Click += OnInviteFriendsClick;
        }
        
        /// <summary>
        /// Fills the header from the bundle's team record, except the admin name and delete
        /// visibility, which read group; task A assigns the same object to both.
        /// </summary>
        void FillData()
        {
            // Example: MemberCount 1 shows "1 member", while 0 and 3 show "0 members" and "3
            // members".
            if (GlobalBundle.teamToEditPopulation.MemberCount == 1)
                teamMembersTextView.Text = "1 member";
            else
                teamMembersTextView.Text = GlobalBundle.teamToEditPopulation.MemberCount + " members";
            if (group.Admin != null && group.Admin.ProfileName != null)
                adminNicknameTextView.Text = group.Admin.ProfileName;

            if (GlobalBundle.teamToEditPopulation.MsgBoardLocked)
            {
                messageBoardTextView.Text = "Message board locked";
                messageBoardImageView.SetImageResource(Resource.Drawable.LockBlue);
            }
            else
            {
                messageBoardTextView.Text = "Message board unlocked";
                messageBoardImageView.SetImageResource(Resource.Drawable.UnlockBlue);
            }

            if (GlobalBundle.teamToEditPopulation.IsPublic)
            {
                privacyTextView.Text = "Public";
                privacyImageView.SetImageResource(Resource.Drawable.Public);
            }
            else
            {
                privacyTextView.Text = "Private";
                privacyImageView.SetImageResource(Resource.Drawable.Private);
            }

            // An empty or null description hides the detail layout and shows the separator line
            // instead.
            if (GlobalBundle.teamToEditPopulation.Description != null && GlobalBundle.teamToEditPopulation.Description != string.Empty)
            {
                teamDescriptionTextView.Text = GlobalBundle.teamToEditPopulation.Description;
            }
            else
            {
                teamDescriptionDetailsLayout.Visibility = ViewStates.Gone;
                teamDescriptionLine.Visibility = ViewStates.Visible;
            }

            // The handler is detached while Checked is set from data, so loading does not send a
            // toggle request. Removing it before adding it keeps one subscription across repeated
            // resumes, and a null flag leaves the switch as it is.
            notificationsSwitch.CheckedChange -= OnNotificationsCheckedChange;
            if (GlobalBundle.teamToEditPopulation.UsersReceiveMsgNotfFlag != null)
                notificationsSwitch.Checked = (bool)GlobalBundle.teamToEditPopulation.UsersReceiveMsgNotfFlag;

            notificationsSwitch.CheckedChange += OnNotificationsCheckedChange;

            // Delete is offered only when the admin's UserId equals the local user's, and a
            // missing admin hides it. The -= before += keeps a single handler when FillData runs
            // again.
            if (group.Admin == null || group.Admin.UserId != GlobalBundle.localUser.UserId)
                deleteTeamLayout.Visibility = ViewStates.Gone;
            else
            {
                deleteTeamImageView.Click -= OnDeleteGroupClick;
                deleteTeamImageView.Click += OnDeleteGroupClick;
            }

            HelperMethods.DisplayImage(GlobalBundle.teamToEditPopulation.PopulationPic, teamPictureImageView, false);
        }

        /// <summary>
        /// The service call sends only the team id and no value, so it flips the stored setting on
        /// the server. It runs on the thread pool, and any exception is dropped.
        /// </summary>
        void OnNotificationsCheckedChange(object sender, CompoundButton.CheckedChangeEventArgs e)
        {
            // Kept in the bundle, so the switch shows the new state when FillData runs again.
            GlobalBundle.teamToEditPopulation.UsersReceiveMsgNotfFlag = e.IsChecked;
            ThreadPool.QueueUserWorkItem(v =>
            {
                try
                {
                    ServiceHandler.Instance.ToggleReceiveNotifications(GlobalBundle.session.SessionId, group.PopulationId.ToString());
                }
                catch { }
            });
        }

        /// <summary>
        /// Builds the chart input from the team goals and shows it as a FlowerFragment in
        /// rootFrame. Each of the six goal types counts only when it is present with a nonzero
        /// ValueMetric: a counted goal gets 100 percent and its metric as the value, and a missing
        /// one gets zeros.
        /// </summary>
        public void FillGoals()
        {
            Fragment fragment = null;


            if (goals != null && goals.Count > 0)
            {
                // goalTypes is rebuilt from scratch on each call, in the fixed order Activity,
                // NutritionGeneral, Steps, Sleep, Weight, Hydration.
                goalTypes = "";

                // If the list holds several goals of one type, FirstOrDefault takes the first of
                // them.
                GoalDisplay activityGoal = goals.FirstOrDefault(item => item.GoalTypeID == (int)GoalType.Activity);
                var goalActivity = (activityGoal != null && activityGoal.ValueMetric != 0);
                if (goalActivity)
                    goalTypes += "" + (int)GoalType.Activity + ",";
                GoalDisplay nutritionAndCalGoal = goals.FirstOrDefault(item => item.GoalTypeID == (int)GoalType.NutritionGeneral);
                var goalNutritionAndCal = (nutritionAndCalGoal != null && nutritionAndCalGoal.ValueMetric != 0);
                if (goalNutritionAndCal)
                    goalTypes += "" + (int)GoalType.NutritionGeneral + ",";
                GoalDisplay stepsGoal = goals.FirstOrDefault(item => item.GoalTypeID == (int)GoalType.Steps);
                var goalSteps = (stepsGoal != null && stepsGoal.ValueMetric != 0);
                if (goalSteps)
                    goalTypes += "" + (int)GoalType.Steps + ",";
                GoalDisplay sleepGoal = goals.FirstOrDefault(item => item.GoalTypeID == (int)GoalType.Sleep);
                var goalSleep = (sleepGoal != null && sleepGoal.ValueMetric != 0);
                if (goalSleep)
                    goalTypes += "" + (int)GoalType.Sleep + ",";
                GoalDisplay weightGoal = goals.FirstOrDefault(item => item.GoalTypeID == (int)GoalType.Weight);
                var goalWeight = (weightGoal != null && weightGoal.ValueMetric != 0);
                if (goalWeight)
                    goalTypes += "" + (int)GoalType.Weight + ",";
                GoalDisplay hydrationGoal = goals.FirstOrDefault(item => item.GoalTypeID == (int)GoalType.Hydration);
                var goalHydration = (hydrationGoal != null && hydrationGoal.ValueMetric != 0);
                if (goalHydration)
                    goalTypes += "" + (int)GoalType.Hydration + ",";
                // Drops the trailing comma. Example: with only Steps and Sleep counted, "<Steps
                // id>,<Sleep id>," becomes "<Steps id>,<Sleep id>"; with nothing counted the
                // string stays empty and is left alone.
                if (goalTypes != String.Empty)
                    goalTypes = goalTypes.Substring(0, goalTypes.Length - 1);

                // Metrics are truncated to int, except weight, which keeps its fraction as a
                // float; the NutritionGeneral goal fills the calories fields.
                dbProgress = new DbDailyProgress
                {
                    HydrationPercent = goalHydration ? 100 : 0,
                    HydrationValue = goalHydration ? (int)hydrationGoal.ValueMetric : 0,
                    ActivityPercent = goalActivity ? 100 : 0,
                    ActivityValue = goalActivity ? (int)activityGoal.ValueMetric : 0,
                    StepsPercent = goalSteps ? 100 : 0,
                    StepsValue = goalSteps ? (int)stepsGoal.ValueMetric : 0,
                    SleepTimePercent = goalSleep ? 100 : 0,
                    SleepTimeValue = goalSleep ? (int)sleepGoal.ValueMetric : 0,
                    WeightPercent = goalWeight ? 100 : 0,
                    WeightValue = goalWeight ? (float)weightGoal.ValueMetric : 0,
                    CaloriesPercent = goalNutritionAndCal ? 100 : 0,
                    CaloriesBurnedValue = goalNutritionAndCal ? (int)nutritionAndCalGoal.ValueMetric : 0
                };

                fragment = FlowerFragment.NewInstance(new FlowerProgress(dbProgress));
            }

            // Reached when goals is null or empty, and gives a flower with every value and percent
            // at zero.
            if (fragment == null)
                fragment = FlowerFragment.NewInstance(new FlowerProgress(new DbDailyProgress
                {
                    HydrationPercent = 0,
                    HydrationValue = 0,
                    ActivityPercent = 0,
                    ActivityValue = 0,
                    StepsPercent = 0,
                    StepsValue = 0,
                    SleepTimePercent = 0,
                    SleepTimeValue = 0,
                    WeightPercent = 0,
                    WeightValue = 0,
                    CaloriesPercent = 0,
                    CaloriesBurnedValue = 0
                }));

            // CommitAllowingStateLoss lets the replacement run even after the state was saved, at
            // the cost of losing it if the state is restored.
            FragmentManager.BeginTransaction().Replace(Resource.Id.rootFrame, fragment).CommitAllowingStateLoss();
        }

        /// <summary>
        /// Sets the button by status: members get a red leave button, Requested gets a gray label
        /// whose click does nothing, Invited gets accept, and any other status gets join.
        /// </summary>
        void SetLeaveGroupParameters()
        {
            if (userStatus == (int)DBEnums.MembershipStatus.Creator || userStatus == (int)DBEnums.MembershipStatus.Confirmed || userStatus == (int)DBEnums.MembershipStatus.Admin)
            {
                leaveGroup.SetColorFilter(new Color(255, 0, 0));
                leaveGroup.Click += OnLeaveGroupClick;
            }
            else if (userStatus == (int)DBEnums.MembershipStatus.Requested)
            {
                leaveGroupText.Text = "Request to join sent";
                leaveGroupText.SetTextColor(new Color(189, 189, 195));
                leaveGroup.SetImageResource(Resource.Drawable.QuestionGray);
                leaveGroup.SetColorFilter(new Color(189, 189, 195));
                leaveGroup.Click += (sender, e) => { };
            }
            else if (userStatus == (int)DBEnums.MembershipStatus.Invited)
            {
                leaveGroupText.Text = "Accept invitation";
                leaveGroup.SetImageResource(Resource.Drawable.Accept);
                leaveGroup.SetColorFilter(new Color(61, 216, 76));
                leaveGroup.Click += OnAcceptInvitationClick;
            }
            else
            {
                leaveGroupText.Text = "Join team";
                leaveGroup.SetImageResource(Resource.Drawable.QuestionGray);
                leaveGroup.SetColorFilter(new Color(61, 216, 76));
                leaveGroup.Click += OnJoinTeamClick;
            }
        }
        
        /// <summary>
        /// Creator status is read from the team record's UsersStatus, not from the userStatus
        /// field. When offline, this shows an alert, logs an app view and returns before the click
        /// event is logged. Otherwise it asks for confirmation and logs the click right after
        /// showing the dialog, whatever the answer.
        /// </summary>
        void OnLeaveGroupClick(object sender, EventArgs e)
        {
            if (group.UsersStatus == (int)DBEnums.MembershipStatus.Creator)
            {
                AlertDialog.Builder builder = new AlertDialog.Builder(Activity);
                builder.SetTitle("Can not leave the team");
                builder.SetIcon(Android.Resource.Drawable.IcDialogAlert);
                builder.SetMessage("You are the creator of this group");

                builder.SetPositiveButton("OK", (ss, ee) =>
                {
                    ;
                });

                builder.Show();
            }
            else
            {
                if (!HelperMethods.IsNetworkConnectionOn(Activity))
                {
                    AlertDialog.Builder builder = new AlertDialog.Builder(Activity);
                    builder.SetTitle("No Internet connection");
                    builder.SetIcon(Android.Resource.Drawable.IcDialogAlert);
                    builder.SetMessage("Please check your connection and try again");

                    builder.SetPositiveButton("OK", (ss, ee) =>
                    {
                        ;
                    });
                    GoogleAnalyticsHelper.SendAppView(Activity);
                    builder.Show();
                    return;
                }
                else
                {
                    Activity.RunOnUiThread(() =>
                    {
                        AlertDialog.Builder builder = new AlertDialog.Builder(Activity);
                        builder.SetTitle("Leaving the group");
                        builder.SetIcon(Android.Resource.Drawable.IcDialogAlert);
                        builder.SetMessage("Are you sure you want to leave the group?");

                        // Yes queues LeaveTeam on the thread pool and finishes the activity at
                        // once, without waiting for the server's answer.
                        builder.SetPositiveButton("Yes", (ss, ee) =>
                        {
                            ThreadPool.QueueUserWorkItem(v =>
                            {
                                LeaveTeam();
                            });
                            Activity.Finish();
                        });

                        builder.SetNegativeButton("No", (ss, ee) =>
                        {
                            ;
                        });

                        builder.Show();
                    });
                }
            }

            GoogleAnalyticsHelper.SendUXClickEvent(Activity, "LeaveGroupClick");
        }

        /// <summary>
        /// The local team row is deleted only when the server reports success; any exception ends
        /// the method with nothing changed locally.
        /// </summary>
        void LeaveTeam()
        {
            try
            {
                bool match = ServiceHandler.Instance.LeaveGroup(GlobalBundle.session.SessionId, groupId.ToString());

                if (match)
                {
                    DatabaseHelper.DeleteTeam(groupId.ToString());
                }
            }
            catch
            {
                return;
            }
        }

        /// <summary>
        /// Checks the network first, then shows the HUD and starts a dedicated thread that runs
        /// AcceptInvitationAsync.
        /// </summary>
        void OnAcceptInvitationClick(object sender, EventArgs e)
        {
            if (!HelperMethods.IsNetworkConnectionOn(Activity))
            {
                Activity.RunOnUiThread(() =>
                {
                    AlertDialog.Builder builder = new AlertDialog.Builder(Activity);
                    builder.SetTitle("No Internet connection");
                    builder.SetIcon(Android.Resource.Drawable.IcDialogAlert);
                    builder.SetMessage("Please check your connection and try again");

                    builder.SetPositiveButton("OK", (ss, ee) =>
                    {
                        ;
                    });

                    builder.Show();
                });
                return;
            }

            // The HUD stays up until the acceptance call finishes and dismisses it on the UI thread.
            AndHUD.Shared.Show(Activity, "Loading...", -1, MaskType.Clear);
            var loadingThread = new Thread(AcceptInvitationAsync);
            loadingThread.Start();
        }
        
        /// <summary>
        /// Runs on a background thread, and a thrown service call counts as false. On success it
        /// switches the button to leave on the UI thread and saves the team locally with the
        /// goalTypes last built by FillGoals; on failure it only dismisses the HUD.
        /// </summary>
        void AcceptInvitationAsync()
        {
            bool result = false;
            try
            {
                result = ServiceHandler.Instance.AcceptInvitation(GlobalBundle.session.SessionId, groupId.ToString());
            }
            catch { }

            if (result)
            {
                Activity.RunOnUiThread(() =>
                {
                    AndHUD.Shared.Dismiss();
                    leaveGroupText.Text = "Leave team";
                    leaveGroup.SetImageResource(Resource.Drawable.DeleteRed);
                    leaveGroup.SetColorFilter(new Color(255, 0, 0));
                    // Swapping the handlers stops a second tap from accepting again and makes
                    // later taps leave the team.
                    leaveGroup.Click -= OnAcceptInvitationClick;
                    leaveGroup.Click += OnLeaveGroupClick;
                });
                DatabaseHelper.InsertTeam(new DbMiniGroup
                {
                    GroupId = groupId,
                    AdminId = (int)group.AdminId,
                    Name = group.Name,
                    MembersCount = group.MemberCount,
                    GroupPicThumbnail = group.PopulationPic,
                    GoalTypes = goalTypes,
                    IsMsgBoardLocked = group.MsgBoardLocked
                });
            }
            else
                Activity.RunOnUiThread(() => AndHUD.Shared.Dismiss());

            // Runs whether or not the accept worked. The stored type-15 notification that matches
            // this team is deleted on the server, and when that succeeds, the local notification
            // table is rewritten without it.
            var notifications = DatabaseHelper.GetNotifications();
            var groupInvitations = notifications.Where(item => item.NotificationTypeID == 15).ToList();
            if (groupInvitations != null && groupInvitations.Count > 0)
            {
                // GetTargetGroupId parses a group id from each notification's callback params, and
                // only the first notification whose id equals this team's is removed.
                DbNotification currentNotification = groupInvitations.FirstOrDefault(item => GetTargetGroupId(item) == groupId);
                if (currentNotification != null)
                {
                    try
                    {
                        bool match = ServiceHandler.Instance.DeleteNotification(GlobalBundle.session.SessionId, currentNotification.NotificationID.ToString());
                        if (match)
                        {
                            // The in-memory list loses the entry and is then written back as a
                            // whole through DeleteAndInsertNotificationsInDB.
                            notifications.Remove(currentNotification);
                            DatabaseHelper.DeleteAndInsertNotificationsInDB(notifications);
                        }
                    }
                    catch { }
                }
            }
        }

        /// <summary>
        /// Takes the last ':'-separated segment of CallbackParams as the group id. Example:
        /// "x:y:42" gives 42, text with no ':' is parsed whole, and a null notification returns 0.
        /// The local groupId hides the field of the same name, so the field is not changed.
        /// </summary>
        int GetTargetGroupId(DbNotification currentNotification)
        {
            int groupId = 0;
            if (currentNotification != null)
            {
                List<string> CallbackParams = currentNotification.CallbackParams.Split(':').ToList();
                string idString = CallbackParams[CallbackParams.Count - 1];
                groupId = int.Parse(idString);
            }

            return groupId;
        }

        /// <summary>
        /// Unlike the accept flow, a successful join saves the team locally before the UI switches
        /// to leave.
        /// </summary>
        void OnJoinTeamClick(object sender, EventArgs e)
        {
            if (!HelperMethods.IsNetworkConnectionOn(Activity))
            {
                Activity.RunOnUiThread(() =>
                {
                    AlertDialog.Builder builder = new AlertDialog.Builder(Activity);
                    builder.SetTitle("No Internet connection");
                    builder.SetIcon(Android.Resource.Drawable.IcDialogAlert);
                    builder.SetMessage("Please check your connection and try again");

                    builder.SetPositiveButton("OK", (ss, ee) =>
                    {
                        ;
                    });

                    builder.Show();
                });
                return;
            }

            // This mirrors the accept flow. The HUD is dismissed when the call finishes, and the
            // button is switched to leave only on success.
            AndHUD.Shared.Show(Activity, "Loading...", -1, MaskType.Clear);
            ThreadStart job = new ThreadStart(() =>
            {
                bool result = false;
                try
                {
                    // The join request sends the local user's id along with the team id.
                    result = ServiceHandler.Instance.JoinGroup(GlobalBundle.session.SessionId, GlobalBundle.localUser.UserId.ToString(), groupId.ToString());
                }
                catch { }
                if (result)
                {
                    DatabaseHelper.InsertTeam(new DbMiniGroup
                    {
                        GroupId = groupId,
                        AdminId = (int)group.AdminId,
                        Name = group.Name,
                        MembersCount = group.MemberCount,
                        GroupPicThumbnail = group.PopulationPic,
                        GoalTypes = goalTypes,
                        IsMsgBoardLocked = group.MsgBoardLocked
                    });
                    Activity.RunOnUiThread(() =>
                    {
                        AndHUD.Shared.Dismiss();
                        leaveGroupText.Text = "Leave team";
                        leaveGroup.SetImageResource(Resource.Drawable.DeleteRed);
                        leaveGroup.SetColorFilter(new Color(255, 0, 0));
                        leaveGroup.Click -= OnJoinTeamClick;
                        leaveGroup.Click += OnLeaveGroupClick;
                    });
                }
                else
                    Activity.RunOnUiThread(() => AndHUD.Shared.Dismiss());
            });
            var thread = new Thread(job);
            thread.Start();
        }

        /// <summary>
        /// Opens AddFriendsToTeam with the team id, the current member ids and isRemoveFriends set
        /// to false. The id list is empty if the member fetch in OnCreate did not run, failed or
        /// has not finished.
        /// </summary>
        void OnInviteFriendsClick(object sender, EventArgs e)
        {
            // The casts through Java.Lang.Object turn each int user id into a Java Integer, which
            // PutIntegerArrayListExtra takes.
            var membersIds = members.Select(member => (Java.Lang.Integer)(Java.Lang.Object)member.User.UserId).ToList();
            Intent myIntent = new Intent(Activity, typeof(AddFriendsToTeam));
            myIntent.PutExtra("groupId", group.PopulationId.Value);
            myIntent.PutIntegerArrayListExtra("membersList", membersIds);
            myIntent.PutExtra("isRemoveFriends", false);
            StartActivity(myIntent);

            GoogleAnalyticsHelper.SendUXClickEvent(Activity, "InviteFriendsClick");
        }

        /// <summary>
        /// When offline, shows an alert and logs an app view. After confirmation, a task shows the
        /// HUD and deletes the team on the server; when the server agrees, the local row is removed
        /// on a separate thread. The activity is finished whether or not the server agreed, while
        /// an exception dismisses the HUD, shows an error dialog and leaves the activity open.
        /// </summary>
        void OnDeleteGroupClick(object sender, EventArgs e)
        {
            if (!HelperMethods.IsNetworkConnectionOn(Activity))
            {
                AlertDialog.Builder builder = new AlertDialog.Builder(Activity);
                builder.SetTitle("No Internet connection");
                builder.SetIcon(Android.Resource.Drawable.IcDialogAlert);
                builder.SetMessage("Please check your connection and try again");

                builder.SetPositiveButton("OK", (ss, ee) =>
                {
                    ;
                });
                GoogleAnalyticsHelper.SendAppView(Activity);
                builder.Show();
            }
            else
            {
                AlertDialog.Builder builder = new AlertDialog.Builder(Activity);
                builder.SetTitle("Deleting the group");
                builder.SetIcon(Android.Resource.Drawable.IcDialogAlert);
                builder.SetMessage("Are you sure you want to delete the group?");

                builder.SetPositiveButton("Yes", (ss, ee) =>
                {
                    Task.Factory.StartNew(() =>
                    {
                        // The HUD is shown from the task's thread, not from the UI thread.
                        AndHUD.Shared.Show(Activity, "Loading...", -1, MaskType.Clear);
                        try
                        {
                            bool result = ServiceHandler.Instance.DeletePopulation(GlobalBundle.session.SessionId, group.PopulationId.ToString());
                            if (result)
                            {
                                ThreadStart job = new ThreadStart(() =>
                                {
                                    DatabaseHelper.DeleteTeam(groupId.ToString());
                                });
                                Thread thread = new Thread(job);
                                thread.Start();
                                AndHUD.Shared.Dismiss(Activity);
                            }
                            else
                                AndHUD.Shared.Dismiss(Activity);

                            // Finish runs after both a true and a false result, while the local
                            // delete may still be running on its own thread.
                            Activity.Finish();
                        }
                        catch (Exception)
                        {
                            AndHUD.Shared.Dismiss(Activity);
                            Activity.RunOnUiThread(() =>
                            {
                                AlertDialog.Builder builder2 = new AlertDialog.Builder(Activity);
                                builder2.SetTitle("Can not delete the team");
                                builder2.SetIcon(Android.Resource.Drawable.IcDialogAlert);
                                builder2.SetMessage("Something went wrong");

                                builder2.SetPositiveButton("OK", (ss1, ee1) =>
                                {
                                    ;
                                });

                                builder2.Show();
                            });
                        }
                    });
                });

                builder.SetNegativeButton("No", (ss, ee) =>
                {
                    ;
                });

                builder.Show();
            }
        }
        
        /// <summary>
        /// After confirmation, fetches the team's goal settings, saves them as the user's goals,
        /// reads back the settings and eleven goal rows, and uploads them. On success it clears the
        /// goal dirty flag, refreshes the goal caches in GlobalBundle and reports success; if the
        /// upload fails, it shows a toast and finishes the activity.
        /// </summary>
        void OnUseTeamGoalsClick(object sender, EventArgs e)
        {
            AlertDialog.Builder builder = new AlertDialog.Builder(Activity);
            builder.SetTitle("Use team goals");
            builder.SetIcon(Android.Resource.Drawable.IcDialogAlert);
            builder.SetMessage("Your goals will be replaced with selected team goals. Do you want to proceed?");

            builder.SetPositiveButton("Ok", delegate
            {
                List<GoalSettings> goalSettings = null;
                Task.Factory.StartNew(() =>
                {
                    AndHUD.Shared.Show(Activity, "Processing...", -1, MaskType.Clear);
                    try
                    {
                        goalSettings = ServiceHandler.Instance.GetPopulationsGoalSettings(GlobalBundle.session.SessionId, groupId.ToString());
                        // A null result skips all saving; the HUD is still dismissed at the end.
                        if (goalSettings != null)
                        {

                            MeasurementsHelper.SaveGoals(goalSettings);
                            DBDirtyFlags dirtyFlags = DatabaseHelper.GetDirtyFlags();

                            DbGoalSettings dbGoalSettings = DatabaseHelper.GetGoalSettings();
                            DbGoal dbGoalSteps = DatabaseHelper.GetGoals(DBEnums.GoalType.Steps);
                            DbGoal dbGoalHydration = DatabaseHelper.GetGoals(DBEnums.GoalType.Hydration);
                            DbGoal dbGoalCalories = DatabaseHelper.GetGoals(DBEnums.GoalType.CalorieBurn);
                            DbGoal dbGoalActivity = DatabaseHelper.GetGoals(DBEnums.GoalType.Activity);
                            DbGoal dbGoalSleep = DatabaseHelper.GetGoals(DBEnums.GoalType.Sleep);
                            DbGoal dbGoalWeight = DatabaseHelper.GetGoals(DBEnums.GoalType.Weight);
                            DbGoal dbGoalNutritionGrain = DatabaseHelper.GetGoals(DBEnums.GoalType.NutritionGrain);
                            DbGoal dbGoalNutritionFruit = DatabaseHelper.GetGoals(DBEnums.GoalType.NutritionFruit);
                            DbGoal dbGoalNutritionDairy = DatabaseHelper.GetGoals(DBEnums.GoalType.NutritionDairy);
                            DbGoal dbGoalNutritionVege = DatabaseHelper.GetGoals(DBEnums.GoalType.NutritionVegetable);
                            DbGoal dbGoalNutritionProt = DatabaseHelper.GetGoals(DBEnums.GoalType.NutritionProtein);

                            // The nutrition flag from GlobalBundle and the activity from OnAttach
                            // are passed along, and the boolean result picks the success or
                            // failure branch.
                            bool cloudUpdateResult = MeasurementsHelper.SaveGoalsOnCloud(dbGoalSettings, dbGoalSteps, dbGoalHydration, dbGoalCalories,
                                dbGoalActivity, dbGoalSleep, dbGoalWeight,
                                dbGoalNutritionGrain, dbGoalNutritionFruit, dbGoalNutritionDairy, dbGoalNutritionVege, dbGoalNutritionProt, GlobalBundle.IsNutritionGoalsSet, mActivity);

                            if (cloudUpdateResult)
                            {
                                // The goal dirty flag is cleared only after the cloud accepted the
                                // goals; on failure this code leaves it untouched.
                                dirtyFlags.IsGoalDirty = false;
                                DatabaseHelper.InsertOrUpdateDirtyFlags(dirtyFlags);

                                // The bundle caches take the settings just read and a fresh read
                                // of all goals from the database.
                                GlobalBundle.dbAllGoalSettings = dbGoalSettings;
                                GlobalBundle.dbAllGoals = DatabaseHelper.GetAllGoals();

                                Activity.RunOnUiThread(() =>
                                {
                                    AlertDialog.Builder builder2 = new AlertDialog.Builder(Activity);
                                    builder2.SetTitle("Use team goals");
                                    builder2.SetIcon(Android.Resource.Drawable.IcDialogAlert);
                                    builder2.SetMessage("Use team goals successfully!");

                                    builder2.SetPositiveButton("OK", (ss1, ee1) =>
                                    {
                                        ;
                                    });

                                    builder2.Show();
                                });
                            }
                            else
                            {
                                Activity.RunOnUiThread(() =>
                                {
                                    AndHUD.Shared.Dismiss(Activity);
                                    Toast.MakeText(Activity, "Couldn't use team goals.", ToastLength.Short).Show();
                                    Activity.Finish();
                                });
                            }
                        }
                    }
                    catch (Exception exception)
                    {
                        // The exception message is shown as is, and OK finishes the activity.
                        Activity.RunOnUiThread(() =>
                        {
                            AlertDialog.Builder builder2 = new AlertDialog.Builder(Activity);
                            builder2.SetTitle("We have a problem");
                            builder2.SetIcon(Android.Resource.Drawable.IcDialogAlert);
                            builder2.SetMessage(exception.Message);

                            builder2.SetPositiveButton("OK", (ss1, ee1) =>
                            {
                                Activity.Finish();
                            });

                            builder2.Show();
                        });
                    }
                    // Runs after every path out of the try, including a null result and a caught
                    // exception, so the HUD is closed once the work ends.
                    AndHUD.Shared.Dismiss();
                });
            });

            builder.SetNegativeButton("Cancel", (ss, ee) =>
            {
                ;
            });

            builder.Show();
        }
        
    }
}
