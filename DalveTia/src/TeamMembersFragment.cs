/*
 * Shows a team's members with each one's average day score. NewInstance sets the group and access
 * fields, then starts a background fetch before any view exists. OnActivityCreated joins that
 * thread before reading populationMembers, so the rows are built from the finished result. Each
 * member becomes a row with name, about text, thumbnail and a percentage.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using System.Timers;
using System.Collections.Generic;
using GalriVel;
using static GalriVel.Filters;
using System.Threading;

namespace DalveTia
{
	public class TeamMembersFragment : Android.App.Fragment
	{
		public int groupId;
		public int userStatus;
		public bool isPublic;
		int _countSeconds;
		System.Timers.Timer _timer;
		ListView listView;
		List<UserGoalMiniStat> populationMembers = new List<UserGoalMiniStat>();
		List<FriendsTableItem> items;
		/// <summary>
		/// Null when no fetch was started, either because access was refused or there was no
		/// session; the ?. in OnActivityCreated then skips the join.
		/// </summary>
		Thread fetch;

		public static TeamMembersFragment NewInstance (int _groupId, int _userStatus, bool _isPublic)
		{ 
			TeamMembersFragment fragment = new TeamMembersFragment();
			fragment.groupId = _groupId;
			fragment.userStatus = _userStatus;
			fragment.isPublic = _isPublic;
			// Starting the fetch here lets the network call overlap fragment attachment and view
			// inflation.
			fragment.InitializeComponents ();
			return fragment;
		}

		public void InitializeComponents()
		{
			// Only public teams, or their creator, admins and members, get the member fetch; for
			// anyone else the list stays empty.
			if (isPublic || userStatus == (int)DBEnums.MembershipStatus.Admin || userStatus == (int)DBEnums.MembershipStatus.Confirmed || userStatus == (int)DBEnums.MembershipStatus.Creator) {
				Thread accessWebServiceThread = new Thread(new ThreadStart(() => {
					try {
						// OnActivityCreated waits for this worker; a failed fetch leaves the empty
						// initial list.
						populationMembers = ServiceHandler.Instance.GetPopulationMembersAvgScored(GlobalBundle.session.SessionId,groupId.ToString());
					}
					catch (Exception) {
					}
				}));
				// The worker reads session.SessionId, so it is started only when a session exists.
				if (GlobalBundle.session != null)
					(fetch = accessWebServiceThread).Start();
			}
		}

		public override void OnCreate (Bundle savedInstanceState)
		{
			base.OnCreate (savedInstanceState);
		}

		public override View OnCreateView (LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{ 
			return inflater.Inflate (Resource.Layout.Team_ListPage, null);
		}



		public override void OnActivityCreated(Bundle savedInstanceState)
		{
			base.OnActivityCreated(savedInstanceState);

			items = new List<FriendsTableItem>();
			listView = View.FindViewById<ListView>(Resource.Id.list);
			// Blocks the UI thread until the fetch has finished, so populationMembers is not read
			// while the worker is still assigning it.
			fetch?.Join();

			if (populationMembers != null && populationMembers.Count > 0) {
				foreach (var popMember in populationMembers) {
					// AverageScoreDay is treated as a fraction: 0.876 becomes 87.6, which rounds
					// to 88 and shows as "88%".
					items.Add(new FriendsTableItem {
						Heading = popMember.User.ProfileName,
						SubHeading = popMember.User.About,
						ImageResource = popMember.User.UserPicThumbnail,
						Percent = Math.Round(popMember.AverageScoreDay*100,0).ToString ()+"%"
					});
				}
				// An adapter is set only when there are members, so an empty or failed fetch
				// leaves the list view without one.
				listView.Adapter = new FriendsFragmentAdapter(this.Activity,items);
			}
		}
	}
}
