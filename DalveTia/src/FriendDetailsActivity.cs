/*
 * Shows another user's profile (picture, location, privacy, about text and a flower chart of their
 * goals) with one button whose action depends on the relationship passed in the intent extras.
 * OnCreate reads the extras, caches the views, shows an empty flower, and then FillData loads the
 * profile and goals on a thread-pool thread. Worker threads never touch views. They post message
 * codes to a Handler created on the UI thread, and HandleMessage either applies the result or
 * starts the next background call. Friend actions follow the same path: a click posts a code,
 * HandleMessage shows the HUD and queues the server call, and the worker posts back a done or
 * failed code.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Gms.Analytics;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidHUD;
using GalriVel;
using DalveTia.Activities;

namespace DalveTia
{
	[Activity(Label = "FriendDetailsActivity", ScreenOrientation = ScreenOrientation.Portrait)]
    public class FriendDetailsActivity : BaseActivity, Handler.ICallback
	{
		/// <summary>
		/// Message codes posted to handler and dispatched in HandleMessage; they only need to be
		/// distinct within this activity.
		/// </summary>
		const int MSG_PROFILE_GOALS_LOADED = 1000;

		const int MSG_LOADING_FAILED = 1001;

		const int MSG_FRIENDS_UPDATED = 1002;

		const int MSG_REMOVE_FRIEND = 1003;

		const int MSG_ADD_FRIEND = 1004;

		const int MSG_ADD_FRIEND_FAILED = 1005;

		const int MSG_ACCEPT_FRIEND = 1006;

		const int MSG_ACCEPT_FRIEND_FAILED = 1007;

		const int MSG_LOADING_DONE = 1008;

		const int MSG_FRIEND_ACCEPTED = 1009;

		const int MSG_REMOVE_FRIEND_FAILED = 1010;

		/// <summary>
		/// Service id of the user shown, read from the extras. It is sent as a string in every
		/// server call and used as the key for local friend rows.
		/// </summary>
		private int friendId;

		/// <summary>
		/// Relationship code from the extras. SetButtonsAndEventsBasedOnRelationshipToUser handles
		/// 2, 0 or 3, 1 and 4, and any other value leaves the button as the layout defines it.
		/// </summary>
		private int relationshipToUser;

		/// <summary>
		/// Name, thumbnail and score come from the extras so that AcceptFriend can build the local
		/// friend row without the loaded profile.
		/// </summary>
		private string friendPicThumbnail;

		private string friendName;

		private double friendScore;

		/// <summary>
		/// Written by LoadProfileAndGoals on a pool thread and read on the UI thread after
		/// MSG_PROFILE_GOALS_LOADED; it stays null if the fetch threw.
		/// </summary>
		private User profile;

		/// <summary>
		/// Same threading as profile; stays null when the goals fetch threw, and UpdateView then
		/// keeps the placeholder flower.
		/// </summary>
		private GoalOverview goals;

		private ImageView friendProfilePicture;

		private TextView friendLocation;

		private TextView friendPrivacyText;

		private ImageView friendPrivacyImage;

		private TextView friendAbout;

		private RelativeLayout teamsLayout;

		private RelativeLayout friendsLayout;

		private ImageView unfriendButton;

		private LinearLayout friendAboutDetailsLayout;

		private TextView unfriendText;

		/// <summary>
		/// Last load-failure dialog, cancelled before a new one is built so repeated
		/// MSG_LOADING_FAILED codes do not stack dialogs.
		/// </summary>
		private AlertDialog alertDialog;

		/// <summary>
		/// Built on the UI thread with this activity as its callback, so codes sent from pool
		/// threads run HandleMessage on the UI thread.
		/// </summary>
		private Handler handler;

		protected override void OnCreate(Bundle bundle)
		{
			base.OnCreate(bundle);

			// Must exist before FillData queues work, because the worker posts its results here.
			handler = new Handler(this);

			SetContentView(Resource.Layout.FriendDetailsLayout);

			this.ActionBar.SetCustomView(Resource.Layout.CustomActionBarTitle);
			this.ActionBar.SetDisplayOptions(ActionBarDisplayOptions.ShowCustom,
				ActionBarDisplayOptions.ShowCustom);
			ActionBar.SetDisplayHomeAsUpEnabled(true);

			// Placeholder title, replaced by the friend's name when extras are present.
			FindViewById<TextView>(Resource.Id.mtv).Text = "Friend Name";

			// Get id
			Bundle extras = Intent.Extras;
			// Without extras every field keeps its default, so friendId is 0 in the later calls.
			if (extras != null)
            {
				friendId = extras.GetInt("friendId");
                friendName = extras.GetString("friendName");
                FindViewById<TextView>(Resource.Id.mtv).Text = friendName;
                relationshipToUser = extras.GetInt("relationshipToUser");
                friendPicThumbnail = extras.GetString("userPicThumbnail");
                friendScore = extras.GetDouble("score");
			}

            

			// Runs after the extras are read, because the button state depends on
			// relationshipToUser, and before FillData, because the update methods use the cached
			// views.
			SetVariablesAndEvents();

            // An all-zero progress draws an empty flower as a placeholder until UpdateView
            // replaces it with goal data.
            DbDailyProgress emptyProgress = new DbDailyProgress { HydrationPercent = 0, HydrationValue = 0,
                ActivityPercent = 0, ActivityValue = 0,
                StepsPercent = 0, StepsValue = 0,
                SleepTimePercent = 0,  SleepTimeValue = 0,
                WeightPercent = 0, WeightValue = 0,
                CaloriesPercent = 0, CaloriesBurnedValue = 0};
            // CommitAllowingStateLoss does not throw if the activity state has already been saved.
            FragmentManager.BeginTransaction().Replace(Resource.Id.flContent, FlowerFragment.NewInstance(new FlowerProgress(emptyProgress))).CommitAllowingStateLoss();

			FillData();
			AndHUD.Shared.Dismiss(null);
            GoogleAnalyticsHelper.SendAppView(this);
		}

        protected override void OnStart()
        {
            base.OnStart();

            // Connect activity to Google Analytics
            GoogleAnalytics.GetInstance(this).ReportActivityStart(this);
        }

        protected override void OnStop()
        {
            base.OnStop();

            // Disconnect activity from Google Analytics
            GoogleAnalytics.GetInstance(this).ReportActivityStop(this);
        }

        protected override void OnPause()
        {
            base.OnPause();
            // isVisible is false between OnPause and OnResume, that is, while the activity is not
            // in the foreground.
            isVisible = false;
        }

        protected override void OnResume()
        {
            base.OnResume();
            isVisible = true;
        }

		protected override void OnDestroy()
		{
			base.OnDestroy();
			// Dismisses the HUD so it does not outlive the activity while a server call is still
			// running.
			AndHUD.Shared.Dismiss(null);
		}

		public override bool OnCreateOptionsMenu(IMenu menu)
		{
			MenuInflater.Inflate(Resource.Menu.home_logged_menu, menu);
			return true;
		}

		/// <summary>
		/// Every menu item, including the home-up arrow, just closes the screen.
		/// </summary>
		public override bool OnOptionsItemSelected(IMenuItem item)
		{
			Finish();
			return true;
		}

		/// <summary>
		/// Caches the views used later by UpdateView and HandleMessage, then configures the action
		/// button.
		/// </summary>
		private void SetVariablesAndEvents()
		{
			friendProfilePicture = (ImageView)FindViewById(Resource.Id.FriendsListDetailsProfilePicImage);

			friendLocation = (TextView)FindViewById(Resource.Id.FriendsListDetailsLocation);
			friendPrivacyText = (TextView)FindViewById(Resource.Id.FriendsListDetailsPrivacyText);
			friendPrivacyImage = (ImageView)FindViewById(Resource.Id.FriendsListDetailsPrivacyImage);
			friendAbout = (TextView)FindViewById(Resource.Id.FriendListsDetailsAbout);

			teamsLayout = (RelativeLayout)FindViewById(Resource.Id.FriendDetailsTeamLayout);
			friendsLayout = (RelativeLayout)FindViewById(Resource.Id.FriendDetailsFriendsLayout);
            friendAboutDetailsLayout = (LinearLayout)FindViewById(Resource.Id.FriendDetailsAboutDetailsLayout);
			unfriendText = (TextView)FindViewById(Resource.Id.FriendDetailsUnfriendText);
			unfriendButton = (ImageView)FindViewById(Resource.Id.FriendDetailsUnfriendButton);

			SetButtonsAndEventsBasedOnRelationshipToUser();
			
		}

		/// <summary>
		/// Maps the relationship to one button state. 2 gives a red remove button wired to
		/// OnUnfriendButtonClick, 0 or 3 a green send-request button, 1 a gray "sent" label with a
		/// no-op click, and 4 a green accept button.
		/// </summary>
		void SetButtonsAndEventsBasedOnRelationshipToUser()
		{
			if (relationshipToUser == 2)
			{
				unfriendButton.SetImageResource(Resource.Drawable.unfriend_color_selector);
				unfriendButton.SetColorFilter(new Color(255, 0, 0));
				unfriendText.Text = "Remove from friends";
				unfriendButton.Click += OnUnfriendButtonClick;
			}
				
			else if (relationshipToUser == 0 || relationshipToUser == 3)
			{
				unfriendText.Text = "Send friend request";
				unfriendButton.SetImageResource(Resource.Drawable.friends_color_selector);
				unfriendButton.SetColorFilter(new Color(61, 216, 76));
				// Removing the handler before adding it keeps a single subscription if this method
				// runs again.
				unfriendButton.Click -= SendFriendRequestButtonClick;
				unfriendButton.Click += SendFriendRequestButtonClick;
			}
			else if (relationshipToUser == 1)
			{
				unfriendText.Text = "Friend request sent";
				unfriendText.SetTextColor(new Color(189, 189, 195));
				unfriendButton.SetImageResource(Resource.Drawable.friends_color_selector);
				unfriendButton.SetColorFilter(new Color(189, 189, 195));
				unfriendButton.Click += (s1, e1) => {};
			}
			else if (relationshipToUser == 4)
			{
				unfriendText.Text = "Accept friend request";
				unfriendButton.SetImageResource(Resource.Drawable.accept_gray_selector);
				unfriendButton.SetColorFilter(new Color(61, 216, 76));
				unfriendButton.Click += AcceptFriendRequestButtonClick;
			}
		}
			
		/// <summary>
		/// With no connection it shows an alert and calls Finish. It then shows the HUD and queues
		/// LoadProfileAndGoals, whose result returns as MSG_PROFILE_GOALS_LOADED.
		/// </summary>
		void FillData()
		{
			if(!HelperMethods.IsNetworkConnectionOn(this))
			{
                RunOnUiThread(() => {
                  var alert = new AlertDialog.Builder(this);

                  alert.SetTitle("No Internet connection");
                  alert.SetIcon(Android.Resource.Drawable.IcDialogAlert);
                  alert.SetMessage("Please check your connection and try again");
                  alert.SetPositiveButton("OK", 
                                          (ss, ee) =>
                  {
                  });
                  alert.Show();
                });
				Finish();
			}

			AndHUD.Shared.Show(this, "Loading...", -1, MaskType.Clear, null);
			
			ThreadPool.QueueUserWorkItem(v => LoadProfileAndGoals());
		}

		/// <summary>
		/// Opens GenericListActivity with the user's groups or friends as name-and-thumbnail items,
		/// chosen by the sender's id. For example, tapping the teams layout with 3 groups builds a
		/// 3-item array and sends isFriendLayout false. The handler is attached only when profile
		/// is loaded, so the lists can be read here.
		/// </summary>
		void LayoutOnClick(object sender, EventArgs e)
		{		
			bool isFriendLayout = true;
			GenericTableItem[] tableItems = null;

			if (((RelativeLayout)sender).Id == Resource.Id.FriendDetailsTeamLayout)
			{
				isFriendLayout = false;
				tableItems = new GenericTableItem[profile.FriendsGroups.Count()];
				for(int item = 0; item<profile.FriendsGroups.Count(); item++)
				tableItems[item] = new GenericTableItem(profile.FriendsGroups[item].Name,
					profile.FriendsGroups[item].GroupPicThumbnail);
			}
			else
			{
				tableItems = new GenericTableItem[profile.FriendsFriends.Count()];
				for(int item = 0; item<profile.FriendsFriends.Count(); item++)
					tableItems[item] = new GenericTableItem(profile.FriendsFriends[item].ProfileName,
						profile.FriendsFriends[item].UserPicThumbnail);
			}
				
			var intent = new Intent(this, typeof(GenericListActivity));
			intent.PutExtra("isFriendLayout", isFriendLayout);
			intent.PutParcelableArrayListExtra("tableItems", tableItems);
			
			StartActivity(intent);
		}


		/// <summary>
		/// Shows a no-connection alert when offline, then posts MSG_REMOVE_FRIEND. HandleMessage
		/// shows the HUD and runs RemoveFriend on a pool thread.
		/// </summary>
		void OnUnfriendButtonClick (object sender, EventArgs e)
		{
			// Check internet connection
			if(!HelperMethods.IsNetworkConnectionOn(this))
			{
				RunOnUiThread(() => {
					var alert = new AlertDialog.Builder(this);

					alert.SetTitle("No Internet connection");
					alert.SetIcon(Android.Resource.Drawable.IcDialogAlert);
					alert.SetMessage("Please check your connection and try again");
					alert.SetPositiveButton("OK", 
						(ss, ee) =>
						{
						});
					alert.Show();
				});
			}

			handler.SendEmptyMessage(MSG_REMOVE_FRIEND);
		}

		/// <summary>
		/// Runs on a pool thread and reports back only through handler.
		/// </summary>
		private void RemoveFriend()
		{
            bool isSuccess = false;
            try
            {
                // A failed or throwing server call keeps the local row and this screen open, and
                // REMOVE_FRIEND_FAILED tells the user; only a removal closes the screen.
                isSuccess = ServiceHandler.Instance.RemoveFriend(GlobalBundle.session.SessionId, friendId.ToString());
                if (isSuccess)
                {
                    // The local row is deleted by friendId, so this does not need the profile to
                    // have loaded.
                    DatabaseHelper.DeleteFriendWithServiceId(friendId);
                }
            }
            catch
            {
                
            }

			// Messages are handled in the order posted, so the HUD is dismissed before the failure
			// dialog appears or the screen closes.
			handler.SendEmptyMessage(MSG_LOADING_DONE);
			handler.SendEmptyMessage(isSuccess ? MSG_FRIENDS_UPDATED : MSG_REMOVE_FRIEND_FAILED);
		}

		/// <summary>
		/// Same pattern as the remove button: an optional offline alert, then MSG_ADD_FRIEND.
		/// </summary>
		void SendFriendRequestButtonClick (object sender, EventArgs e)
		{
			// Check internet connection
			if(!HelperMethods.IsNetworkConnectionOn(this))
			{
				RunOnUiThread(() => {
					var alert = new AlertDialog.Builder(this);

					alert.SetTitle("No Internet connection");
					alert.SetIcon(Android.Resource.Drawable.IcDialogAlert);
					alert.SetMessage("Please check your connection and try again");
					alert.SetPositiveButton("OK", 
						(ss, ee) =>
						{
						});
					alert.Show();
				});
			}
				
			handler.SendEmptyMessage(MSG_ADD_FRIEND);
		}

		/// <summary>
		/// Runs on a pool thread. By the time it returns, HandleMessage has already switched the
		/// button to "Friend request sent"; a failure only shows a dialog and leaves that state.
		/// </summary>
		private void AddFriend()
		{
			bool isSuccess = false;
					
			try
			{
				isSuccess = ServiceHandler.Instance.AddFriend( GlobalBundle.session.SessionId, friendId.ToString());
			}
			catch 
			{
				isSuccess = false;
			}

			// Success
			if(isSuccess)
			{
				handler.SendEmptyMessage(MSG_LOADING_DONE);
			}
			// Error
			else
			{
				handler.SendEmptyMessage(MSG_ADD_FRIEND_FAILED);
			}
		}

		/// <summary>
		/// Same pattern as the other buttons, ending in MSG_ACCEPT_FRIEND.
		/// </summary>
		void AcceptFriendRequestButtonClick (object sender, EventArgs e)
		{
			// Check internet connection
			if(!HelperMethods.IsNetworkConnectionOn(this))
			{
				RunOnUiThread(() => {
					var alert = new AlertDialog.Builder(this);

					alert.SetTitle("No Internet connection");
					alert.SetIcon(Android.Resource.Drawable.IcDialogAlert);
					alert.SetMessage("Please check your connection and try again");
					alert.SetPositiveButton("OK", 
						(ss, ee) =>
						{
						});
					alert.Show();
				});
			}
				
			handler.SendEmptyMessage(MSG_ACCEPT_FRIEND);
		}

		/// <summary>
		/// After the server accepts, it stores the friend locally with relationship 2 from the
		/// extras. It then finds this user's request among the type-11 notifications, deletes it on
		/// the server, and rewrites the local list without it. An exception anywhere in the block
		/// reports MSG_ACCEPT_FRIEND_FAILED.
		/// </summary>
		private void AcceptFriend()
		{
			bool isSuccess = false;
			try
            {
				isSuccess = ServiceHandler.Instance.AcceptFriend(GlobalBundle.session.SessionId, friendId.ToString(), null);

                if(isSuccess)
                {
				//Insert my new friend in DB
				DbFriend newFriend = new DbFriend { UserId = friendId, ProfileName = friendName,
						UserPicThumbnail = friendPicThumbnail, Score = (decimal)friendScore, RelationshipToUser = 2 };

					DatabaseHelper.InsertFriend(newFriend);

					//Insert my new notificaton
					List<DbNotification> notifications = DatabaseHelper.GetNotifications();

					// GetTargetUserId reads the sender id from each notification's callback params
					// to match against friendId.
					var notificationsReceivedFromTargetUser = notifications.Where(item => item.NotificationTypeID == 11)
								.ToList();

					if(notificationsReceivedFromTargetUser!=null && notificationsReceivedFromTargetUser.Count>0)
					{
						var friendRequest = notificationsReceivedFromTargetUser.FirstOrDefault(item => GetTargetUserId(item) == friendId);

						if(friendRequest!=null)
						{
							// The local notification list is rewritten only after the server
							// confirms the deletion, so a failed delete leaves both unchanged.
							bool isDeleted = ServiceHandler.Instance.DeleteNotification(GlobalBundle.session.SessionId, friendRequest.NotificationID.ToString());
							if(isDeleted)
							{
								notifications.Remove(friendRequest);
								DatabaseHelper.DeleteAndInsertNotificationsInDB(notifications);
							}
						}
					}
                }
			}
            catch { isSuccess = false; }

			if(isSuccess)
			{
				handler.SendEmptyMessage(MSG_FRIEND_ACCEPTED);
			}
			else
			{
				handler.SendEmptyMessage(MSG_ACCEPT_FRIEND_FAILED);
			}
		}

		/// <summary>
		/// Returns the integer after the first ':' in CallbackParams. For example, "u:42" splits
		/// into "u" and "42" and gives 42, and "a:7:b" gives 7. A null notification gives 0. With
		/// no ':' the index throws, which AcceptFriend's catch turns into failure.
		/// </summary>
		private int GetTargetUserId(DbNotification currentNotification)
		{
			int userId = 0;

			if(currentNotification != null)
			{
				var parameters = currentNotification.CallbackParams;
				char[] separator = {':'};

				string id = parameters.Split(separator)[1];
				userId = int.Parse(id);
			}

			return userId;
		}

		/// <summary>
		/// The two fetches are independent: a throw in one posts MSG_LOADING_FAILED and leaves its
		/// field unset, but the other still runs. MSG_PROFILE_GOALS_LOADED is posted in every case,
		/// so UpdateView draws whatever arrived.
		/// </summary>
		private void LoadProfileAndGoals()
		{ 
            try
            {
                profile = ServiceHandler.Instance.GetProfileData(GlobalBundle.session.SessionId, friendId.ToString());
            }
            catch 
            {
                handler.SendEmptyMessage(MSG_LOADING_FAILED);
            }

            try
            {
                goals = ServiceHandler.Instance.GetGoalsOverviewForUser(GlobalBundle.session.SessionId, friendId.ToString());
            }
            catch
            {
                handler.SendEmptyMessage(MSG_LOADING_FAILED);
            }

            handler.SendEmptyMessage(MSG_PROFILE_GOALS_LOADED);
		}

		/// <summary>
		/// Loads the full profile picture; does nothing while profile is null.
		/// </summary>
		private void UpdateProfile()
		{
			if (profile == null)
			{
				return;
			}

			HelperMethods.DisplayImage(profile.UserPic, friendProfilePicture, false);
		}

		/// <summary>
		/// Fills the text views from the profile and swaps the placeholder flower for goal data.
		/// Each part is skipped when its object is null, and an exception posts MSG_LOADING_FAILED.
		/// It ends by dismissing the HUD.
		/// </summary>
		private void UpdateView()
		{
			if (profile != null)
			{
				try
				{
					if(!String.IsNullOrEmpty(profile.UserPic))
					{
						// Clears the layout's placeholder background once a picture exists;
						// UpdateProfile supplies the image itself.
						friendProfilePicture.Background = null;	
					}

                    if (!String.IsNullOrEmpty(profile.City))
                    {
						// The state is appended only when a city is set; for example, City
						// "Austin" and State "TX" give "Austin TX".
						friendLocation.Text = profile.City + " " + profile.State;
                    }

                    // A null IsPublic is shown as private.
                    if (profile.IsPublic.HasValue && profile.IsPublic.Value)
                    {
                        friendPrivacyText.Text = "Public";
                        friendPrivacyImage.SetImageResource(Resource.Drawable.lock_open);
                    }
                    else
                    {
                        friendPrivacyText.Text = "Private";
                        friendPrivacyImage.SetImageResource(Resource.Drawable.@lock);
                    }

                    if (!string.IsNullOrEmpty(profile.About))
                    {
                        friendAbout.Text = profile.About;
                    }
                    else
                    {
                        // With no About text, the whole section is hidden rather than left empty.
                        friendAboutDetailsLayout.Visibility = ViewStates.Gone;
                    }               
				}
				catch 
				{
					handler.SendEmptyMessage(MSG_LOADING_FAILED);
				}
			}

			// Handlers are attached every time this runs. If it runs twice, one tap opens the list
			// twice. LayoutOnClick reads the profile's lists, so with no profile the layouts get no
			// handler.
			if (profile != null)
			{
				teamsLayout.Click += LayoutOnClick;
				friendsLayout.Click += LayoutOnClick;
			}

			if (goals != null)
			{
				try
				{
					// Is profile complete?
					bool hasActivity = goals.ActivityMetric != null && goals.ActivityMetric != 0 ? true : false;
					bool hasCaloriesBurned = goals.CalorieBurnMetric != null && goals.CalorieBurnMetric != 0 ? true : false;
					bool hasSteps = goals.TotalStepsMetric != null && goals.TotalStepsMetric != 0 ? true : false;
					bool hasSleep = goals.SleepMetric != null && goals.SleepMetric != 0 ? true : false;
					bool hasWeight = goals.TargetWeightMetric != null && goals.TargetWeightMetric != 0 ? true : false;
					bool hasWater = goals.HydrationMetric != null && goals.HydrationMetric != 0 ? true : false;

					// Weight stays a float so its fraction is kept; the other values are truncated
					// to int.
					DbDailyProgress daily = new DbDailyProgress
					{
						HydrationPercent = hasWater? 100 : 0,
						HydrationValue = !hasWater ? 0 : (int)(goals.HydrationMetric ?? 0),
						ActivityPercent = hasActivity? 100 : 0,
						ActivityValue = !hasActivity ? 0 : (int)(goals.ActivityMetric ?? 0),
						StepsPercent = hasSteps ? 100 : 0,
						StepsValue = !hasSteps ? 0 : (int)(goals.TotalStepsMetric ?? 0),
						SleepTimePercent = hasSleep ? 100 : 0,
						SleepTimeValue = !hasSleep ? 0 : (int)(goals.SleepMetric ?? 0),
						WeightPercent = hasWeight ? 100 : 0,
						WeightValue = !hasWeight ? 0 : (float)(goals.TargetWeightMetric ?? 0),
						CaloriesPercent = hasCaloriesBurned ? 100 : 0,
						CaloriesBurnedValue = !hasCaloriesBurned ? 0 : (int)(goals.CalorieBurnMetric ?? 0)
					};

					FlowerProgress progress = new FlowerProgress (daily);

					var fragment = FlowerFragment.NewInstance(progress);
					// Replaces the empty flower placed in OnCreate.
					FragmentManager.BeginTransaction().Replace(Resource.Id.flContent, fragment).CommitAllowingStateLoss();
				}
				catch 
				{
					handler.SendEmptyMessage(MSG_LOADING_FAILED);
				}

			}
				
			AndHUD.Shared.Dismiss(null);
		}

		/// <summary>
		/// Asks the friends-list fragment, if an instance exists, to refresh after a removal.
		/// </summary>
		private void UpdateFriends()
		{
			var fragment = FriendsFragment.GetInstance();
			if (fragment != null)
			{
				fragment.UpdateFriends();
			}
		}

		/// <summary>
		/// Runs on the UI thread for each code posted to handler. Action codes show the HUD and
		/// queue server work, and result codes update the button, dialogs or view. Returning false
		/// lets the Handler's own HandleMessage run too, which does nothing for a plain Handler.
		/// </summary>
		public bool HandleMessage(Message msg)
		{
			switch (msg.What)
			{
				case MSG_PROFILE_GOALS_LOADED:
					UpdateProfile();
					UpdateView();
					break;
				case MSG_LOADING_FAILED:
					try
					{
						if (alertDialog != null)
						{
                          alertDialog.Cancel();
						}
						alertDialog = HelperMethods.BuildAlertDialog(this, "Couldn't get user", "Couldn't get user!");
						alertDialog.Show();
					}
					catch 
                    {

                    }
					break;
				case MSG_FRIENDS_UPDATED:
					// The friends list is refreshed so the screen underneath reflects the removal.
					Finish();
					UpdateFriends();
					break;
				case MSG_REMOVE_FRIEND:
					AndHUD.Shared.Show(this, "Loading...", -1, MaskType.Clear, null);
					ThreadPool.QueueUserWorkItem(v => RemoveFriend());
					break;
				case MSG_ADD_FRIEND:
					AndHUD.Shared.Show(this, "Loading...", -1, MaskType.Clear, null);

					ThreadPool.QueueUserWorkItem(v => AddFriend());

					// The button switches to the pending look at once, before AddFriend has
					// returned.
					unfriendText.Text = "Friend request sent";
					unfriendText.SetTextColor(new Color(189, 189, 195));
					unfriendButton.SetImageResource(Resource.Drawable.friends_color_selector);
					unfriendButton.SetColorFilter(new Color(189, 189, 195));
                    unfriendButton.Click += (s1, e1) => {};
					break;

				case MSG_REMOVE_FRIEND_FAILED:
					HelperMethods.BuildAlertDialog(this, "Failed to remove friend", "Failed to remove friend!").Show();
					break;

				case MSG_ADD_FRIEND_FAILED:

                    try
                    {
                        HelperMethods.BuildAlertDialog(this, "Failed to add friend", "Failed to add friend!").Show();
                    }
                    catch
                    { 
                    }
					break;
					
					// ACCEPT FRIEND REQUEST
				case MSG_ACCEPT_FRIEND:
					AndHUD.Shared.Show(this, "Loading...", -1, MaskType.Clear, null);
					ThreadPool.QueueUserWorkItem(v => AcceptFriend());
					break;
					
				// Now friends: the button switches to the remove state.
				case MSG_FRIEND_ACCEPTED:
					AndHUD.Shared.Dismiss(null);
					// Dropping the accept handler first keeps a later tap from sending another
					// accept request.
					unfriendButton.Click -= AcceptFriendRequestButtonClick;
					unfriendButton.SetImageResource(Resource.Drawable.unfriend_color_selector);
					unfriendButton.SetColorFilter(new Color(255, 0, 0));
					unfriendText.Text = "Remove from friends";
					unfriendButton.Click += OnUnfriendButtonClick;
					break;
				case MSG_ACCEPT_FRIEND_FAILED:
					AndHUD.Shared.Dismiss(null);
					HelperMethods.BuildAlertDialog(this, "Failed to accept friend", "Failed to accept friend!").Show();
					break;
				// Only dismisses the HUD; the outcome arrives in a separate code, if any.
				case MSG_LOADING_DONE:
					AndHUD.Shared.Dismiss(null);
					break;
			}

			return false;
		}
	}
}
