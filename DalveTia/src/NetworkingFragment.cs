/*
 * Hosts the networking screen, a two-tab switch between friends and teams. Each tab tap swaps a
 * fresh inner fragment into the networking container. The selected tab decides the add button:
 * only in teams mode does it read "Create" and open team creation. The notifications button shows
 * how many stored notifications are not on the current user's deleted list, recounted on every
 * resume.
 */
using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;
using System;
using GalriVel;

using Android.Support.V4.Widget;
using Android.Support.V4.View;
using DalveTia.Adapters;
using Android.InputMethodServices;
using AndroidHUD;
using Pivotal.Core.Droid;
using System.Collections.Generic;
using System.Linq;
using Android.Content;

namespace DalveTia
{
	public class NetworkingFragment : Fragment
	{
		private LinearLayout friendsBtn;
		private TextView friendsLabel;
		private LinearLayout teamsBtn;
		private TextView teamsLabel;
		private Button addButton;
		private Button notificationsButton;

		/// <summary>
		/// True while the friends tab is shown; it decides the add button's text and whether
		/// tapping it does anything.
		/// </summary>
		private bool isFriendFragmentActive;

		/// <summary>
		/// Static so other classes can read it; it is set when the teams tab is opened and cleared
		/// in OnStop.
		/// </summary>
		public static bool isFromNetworkTab = false;

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			View rootView = inflater.Inflate(Resource.Layout.NetworkingView, container, false);

			friendsBtn = (LinearLayout)rootView.FindViewById(Resource.Id.friendsButton);
			friendsLabel = (TextView)rootView.FindViewById(Resource.Id.friendsLabel);
			teamsBtn = (LinearLayout)rootView.FindViewById(Resource.Id.teamsButton);
			teamsLabel = (TextView)rootView.FindViewById(Resource.Id.teamsLabel);
			addButton = (Button)rootView.FindViewById (Resource.Id.addButton);
			notificationsButton = (Button)rootView.FindViewById (Resource.Id.notificationsButton);

			isFriendFragmentActive = true;

			// Handlers must be attached before PerformClick, which runs the friends handler to
			// load the first inner fragment and style the tabs.
			AddEvents ();
			friendsBtn.PerformClick ();

			return rootView;
		}


		public override void OnResume()
		{
			base.OnResume ();
			// Teams mode restores the Create label on return; friends mode leaves the text set by
			// the tab handler.
			if (!isFriendFragmentActive)
				addButton.Text = "Create";

			// update notification count
			Refresh();
		}

		private void AddEvents()
		{
			friendsBtn.Click += NetworkingButtonClick;
			teamsBtn.Click += NetworkingButtonClick;
			addButton.Click += AddButtonClick;
			notificationsButton.Click += NotificationsButtonClick;
		}

		private void NetworkingButtonClick(object sender, EventArgs e)
		{
			// Only the two tab layouts are wired to this handler, so the cast holds.
			LinearLayout btn = (LinearLayout)sender;
			switch (btn.Id) {
			case Resource.Id.friendsButton:
				SetFriendsBtnActive ();
				isFriendFragmentActive = true;
                FriendsFragment friendsFragment = FriendsFragment.NewInstance();
                // CommitAllowingStateLoss lets the swap go through even after the activity state
                // was saved, at the cost that it may be lost on restore.
                FragmentManager.BeginTransaction().Replace(Resource.Id.networkingInnerFragmentLayout, friendsFragment).CommitAllowingStateLoss();
				addButton.Text = "";

				break;
			case Resource.Id.teamsButton:
				SetTeamsBtnActive ();
				isFriendFragmentActive = false;
				isFromNetworkTab = true;

				var teamsFragment = new TeamsFragment ();
				FragmentManager.BeginTransaction().Replace(Resource.Id.networkingInnerFragmentLayout, teamsFragment).CommitAllowingStateLoss();

				addButton.Text = "Create";
				break;
			}
			GoogleAnalyticsHelper.SendUXClickEvent (Activity, "NetworkingButtonClick");
		}

		public override void OnStop() {
			isFromNetworkTab = false;
			base.OnStop ();
		}

		private void AddButtonClick(object sender, EventArgs e)
		{
			// In friends mode the button is blank, and a tap only records the analytics event.
			if (!isFriendFragmentActive) {
				Intent activityIntent = new Intent (Activity, typeof(CreateTeamActivity));
				StartActivity (activityIntent);
			}
			GoogleAnalyticsHelper.SendUXClickEvent (Activity, "NetworkingAddButtonClick");
		}

		private void NotificationsButtonClick(object sender, EventArgs e)
		{
			AndHUD.Shared.Show (Activity, "Loading...");
			Intent notificationsActivity = new Intent (Activity, typeof(NotificationsActivity));

			// The activity is started from a background task, and the HUD is dismissed on the UI
			// thread. If StartActivity throws, the exception is caught and dropped, and Dismiss is
			// not reached.
			var task = System.Threading.Tasks.Task.Factory.StartNew(() => {
				try {
					StartActivity (notificationsActivity);
					Activity.RunOnUiThread (() => {
						AndHUD.Shared.Dismiss (Activity);
					});
				} catch (Exception ex) {
				}
			});
			
			GoogleAnalyticsHelper.SendUXClickEvent (Activity, "NotificationsButtonClick");
		}

		private void SetFriendsBtnActive()
		{
			friendsBtn.Background = Resources.GetDrawable (Resource.Drawable.orange_left);
			friendsLabel.SetTextColor (Resources.GetColor (Resource.Color.bg_orange));
			teamsBtn.Background = Resources.GetDrawable (Resource.Drawable.network_tab_teams);
			teamsLabel.SetTextColor (Android.Graphics.Color.White);
		}

		private void SetTeamsBtnActive()
		{
			teamsBtn.Background = Resources.GetDrawable (Resource.Drawable.orange_right);
			teamsLabel.SetTextColor (Resources.GetColor (Resource.Color.bg_orange));
			friendsBtn.Background = Resources.GetDrawable (Resource.Drawable.network_tab_friends);
			friendsLabel.SetTextColor (Android.Graphics.Color.White);
		}

		public void Refresh(){
			int count = 0;
			List<DbNotification> notifications = DatabaseHelper.GetNotifications ();
			// Deleted IDs are stored per user under the key plus the user id, as a
			// semicolon-separated list.
			string notifString = UserDefaultsHelper.GetStringForKey (UserDefaultsHelper.Delete_Notifications_Key + GlobalBundle.localUser.UserId.ToString ());
			if (notifications != null) {
				// Counts notifications whose ID is not in that list, e.g. stored "3;7" with IDs 3,
				// 5 and 7 gives 1. A null list leaves the count at 0.
				foreach (DbNotification item in notifications) {
					// IDs are matched whole, so ID 1 does not count as deleted when "12" is stored.
					if(!notifString.Split(';').Contains(item.NotificationID.ToString()))
					{
						++count;

					}
				}
			}
			notificationsButton.Text = count.ToString ();
		}
	}
}
