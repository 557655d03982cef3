/*
 * Lets the user pick friends to invite to a team, or team members to remove, with the mode set by
 * the intent's isRemoveFriends extra, and collects the chosen user ids in friendsToAddToTheTeam,
 * which the row adapter edits. SetVariables reads groupId and the current member ids, then builds
 * the rows and a matching DbFriend list. Invite mode uses database friends not already on the
 * team, and remove mode uses GlobalBundle.teamToEditUserGoalMiniStat minus the local user. The
 * menu's first item sends the invites in one call, or removes members one at a time, on a
 * background thread under a loading HUD, then closes the screen; any other item just closes it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidHUD;
using System.Threading;
using GalriVel;
using DalveTia.Activities;
using DalveTia.HelperClasses.Database.Tables;

namespace DalveTia
{
	[Activity(Label = "AddFriendsToTeam", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
	public class AddFriendsToTeam : BaseActivity
	{
		/// <summary>
		/// Public because the adapter adds and removes entries. It holds user ids as strings, which
		/// the remove path compares against stringified ids.
		/// </summary>
		public List<string> friendsToAddToTheTeam = new List<string>();
		ListView friendsList;
		List<AddFriendTableItem> friendsItems;

		private int groupId;

		public bool isRemoveFriends = false;

		protected override void OnCreate(Bundle bundle)
		{
			base.OnCreate(bundle);
			SetContentView(Resource.Layout.AddFriendsToTeam);
			ActionBar.SetCustomView(Resource.Layout.ActionBarTitleLayout);
			ActionBar.SetDisplayOptions(ActionBarDisplayOptions.ShowCustom, ActionBarDisplayOptions.ShowCustom);
			ActionBar.SetDisplayHomeAsUpEnabled(true);

			// Must run before the title choice below, since it sets isRemoveFriends from the
			// intent.
			SetVariables();

			if (!isRemoveFriends)
				FindViewById<TextView>(Resource.Id.ActivityTitle).Text = "Invite Friends";
			else
				FindViewById<TextView>(Resource.Id.ActivityTitle).Text = "Team members";

			GoogleAnalyticsHelper.SendAppView(this);
		}

		protected override void OnStart()
		{
			base.OnStart();
			Android.Gms.Analytics.GoogleAnalytics.GetInstance(this).ReportActivityStart(this);
		}

		protected override void OnStop()
		{
			base.OnStop();
			Android.Gms.Analytics.GoogleAnalytics.GetInstance(this).ReportActivityStop(this);
		}

		protected override void OnPause()
		{
			base.OnPause();
			isVisible = false;
		}

		protected override void OnResume()
		{
			base.OnResume();
			isVisible = true;
		}
		public override bool OnCreateOptionsMenu(IMenu menu)
		{
			MenuInflater.Inflate(Resource.Menu.AddFriendMenu, menu);
			return true;
		}

		public override bool OnOptionsItemSelected(IMenuItem item)
		{
			if (item.ItemId == Resource.Id.AddFriendMenuOne)
			{
				AndHUD.Shared.Show(this, "Loading...", -1, MaskType.Clear);
				new Thread(new ThreadStart(delegate
				{
					// With no selection neither service is called, and the activity still
					// finishes.
					if (friendsToAddToTheTeam != null && friendsToAddToTheTeam.Count > 0 && !isRemoveFriends)
						ServiceHandler.Instance.InviteUsers(GlobalBundle.session.SessionId, friendsToAddToTheTeam, groupId.ToString());
					else if (friendsToAddToTheTeam != null && friendsToAddToTheTeam.Count > 0 && isRemoveFriends)
					{
						// Only successful removals update the shared team state, and the database
						// count drops once by their total. For example, three chosen and two
						// removed reduces the count by 2.
						int removedFriends = 0;
						foreach (var member in friendsToAddToTheTeam)
						{
							var status = ServiceHandler.Instance.RemoveMember(GlobalBundle.session.SessionId, member, groupId.ToString());
							if (status)
							{
								removedFriends++;
								GlobalBundle.teamToEditUserGoalMiniStat.RemoveAll(itemMember => itemMember.User.UserId.ToString() == member);
								GlobalBundle.teamToEditPopulation.MemberCount -= 1;
							}
						}
						if (removedFriends > 0)
							DatabaseHelper.ReduceTeamMemberCount(groupId, removedFriends);
					}
					Finish();
					// Dismissing goes through the UI thread because this code runs on the worker
					// thread.
					RunOnUiThread(() => AndHUD.Shared.Dismiss(this));
				})).Start();
			}
			else
				Finish();

			return true;
		}

		private void SetVariables()
		{
			var arguments = Intent.Extras;

			List<int> userIdsOnTheTeam = new List<int>();
			if (arguments != null)
			{
				groupId = arguments.GetInt("groupId");
				var membersList = arguments.GetIntegerArrayList("membersList");
				foreach (var item in membersList)
					userIdsOnTheTeam.Add((int)item);
			}
			isRemoveFriends = arguments.GetBoolean("isRemoveFriends");

			friendsList = FindViewById<ListView>(Resource.Id.AddFriendListTable);

			if (!isRemoveFriends)
			{
				friendsItems = new List<AddFriendTableItem>();

				// Team members are left out of both the rows and the list the adapter indexes by row.
				var friends = DatabaseHelper.GetFriends().Where(friend => !userIdsOnTheTeam.Contains(friend.UserId)).ToList();

				foreach (var friend in friends)
				{
					if (!userIdsOnTheTeam.Contains(friend.UserId))
						friendsItems.Add(new AddFriendTableItem
						{
							Heading = friend.ProfileName,
							SubHeading = friend.About,
							ImageResource = friend.UserPicThumbnail
						});
				}
				// friends is in the same order as friendsItems, which the adapter's positional
				// lookup relies on.
				friendsList.Adapter = new AddFriendToTheTeamAdapter(this, friendsItems, friends);
			}
			else
			{
				friendsItems = new List<AddFriendTableItem>();
				var friendsList1 = new List<DbFriend>();
				if (GlobalBundle.teamToEditUserGoalMiniStat != null)
				{
					foreach (var item in GlobalBundle.teamToEditUserGoalMiniStat)
					{
						if (GlobalBundle.localUser.UserId != item.User.UserId)
						{
							friendsItems.Add(new AddFriendTableItem
							{
								Heading = item.User.ProfileName,
								SubHeading = item.User.About,
								ImageResource = item.User.UserPicThumbnail
							});
							// Only UserId is filled because the adapter reads nothing else from
							// this list.
							friendsList1.Add(new DbFriend { UserId = item.User.UserId });
						}
					}
				}

				friendsList.Adapter = new AddFriendToTheTeamAdapter(this, friendsItems, friendsList1);
			}
		}
	}
}
