/*
 * Lists the user's teams from the local database. Each team opens TeamDetailsActivity when tapped.
 * The list is rebuilt on every OnResume, so teams added through AddTeamActivity appear on return.
 * Display rows in teamsList and records in dbTeamsList are built in the same order, and clicks use
 * the row position to pick the database record.
 */
using System;
using System.Collections.Generic;
using Android.OS;
using Android.Views;
using Android.Widget;
using Android.App;
using Android.Content;
using GalriVel;

namespace DalveTia
{
    public  class TeamsFragment : Android.App.Fragment
	{
		ListView listView;
        private List<TeamsTableItem> teamsList;
        private List<DbMiniGroup> dbTeamsList;

        public TeamsFragment()
		{
		}

		public override View OnCreateView (LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			return inflater.Inflate (Resource.Layout.teams_fragment, container, false);
		}

		public override void OnActivityCreated (Bundle savedInstanceState)
		{
			base.OnActivityCreated (savedInstanceState);

			EditText teamEntrySubmit = View.FindViewById<EditText> (Resource.Id.addTeamEditView);

			teamEntrySubmit.Touch += (sender, e) => {
				if (e.Event.Action == MotionEventActions.Up) {
					var teamsEntryIntent = new Intent (Activity, typeof(AddTeamActivity));
					StartActivity (teamsEntryIntent);
				}
			};


		}

		public override void OnResume ()
		{
			base.OnResume ();
			// The view lookup and the list data are redone on each resume, not once in
			// OnActivityCreated.
			listView = View.FindViewById<ListView> (Resource.Id.lvTeamsList);
            teamsList = new List<TeamsTableItem>();
            dbTeamsList = new List<DbMiniGroup>();
            dbTeamsList = DatabaseHelper.GetTeams();
            // If GetTeams returns null, the adapter gets an empty list, so no rows exist to click.
            if(dbTeamsList != null)
            {
                foreach(DbMiniGroup dbTeam in dbTeamsList)
                {
                    // Name, member count, picture and goal types are read from the converted
                    // contract object, while clicks read the raw DbMiniGroup.
                    var team = Converter.ToServiceContract(dbTeam);
                    teamsList.Add(new TeamsTableItem()
                    {
                        Heading = team.Name,
                        Members = team.MembersCount,
                        ImageResource = team.GroupPicThumbnail,
                        GoalTypes = team.GoalTypes
                    });
                }
            }
			listView.Adapter = new TeamsFragmentAdapter (Activity, teamsList);
			// Removing the handler first keeps a single click handler across repeated resumes.
			listView.ItemClick -= OnListItemClick;
			listView.ItemClick += OnListItemClick;
		}

		/// <summary>
		/// Relies on dbTeamsList having the same order and length as the adapter's rows. The
		/// membership status sent is always Confirmed.
		/// </summary>
		private void OnListItemClick (object sender, AdapterView.ItemClickEventArgs e)
		{

			var teamDetailsIntent = new Intent(Activity, typeof(TeamDetailsActivity));
			teamDetailsIntent.PutExtra ("groupId", dbTeamsList[e.Position].GroupId);
            teamDetailsIntent.PutExtra("isMsgBoardLocked", dbTeamsList[e.Position].IsMsgBoardLocked);
            teamDetailsIntent.PutExtra("adminId", dbTeamsList[e.Position].AdminId);
			teamDetailsIntent.PutExtra ("groupName", dbTeamsList [e.Position].Name);
			teamDetailsIntent.PutExtra ("usersStatus", (int)DBEnums.MembershipStatus.Confirmed);

			StartActivity( teamDetailsIntent);

			GoogleAnalyticsHelper.SendUXClickEvent (Activity, "TeamsOnListItemClick");
		}
	}

	public class TeamsTableItem
	{
		public string Heading{ get; set; }
        public string ImageResource { get; set; }
        public int Members { get; set; }
        public List<byte> GoalTypes { get; set; }

		public TeamsTableItem ()
		{
		}

		public TeamsTableItem (string heading)
		{
			Heading = heading;
		}
	}

	/// <summary>
	/// Draws TeamsTableItem rows from the list it was given, using the row position as the item id.
	/// </summary>
	public class TeamsFragmentAdapter : BaseAdapter<TeamsTableItem>
	{
        private List<TeamsTableItem> items;
        private Activity context;

		public TeamsFragmentAdapter (Activity context, List<TeamsTableItem> items) : base ()
		{
			this.context = context;
			this.items = items;
		}

		public override long GetItemId (int position)
		{
			return position;
		}

		public override TeamsTableItem this [int position] {  
			get { return items [position]; }
		}

		public override int Count {
			get { return items.Count; }
		}

		public override View GetView (int position, View convertView, ViewGroup parent)
		{
            TeamsTableItem item = items[position];
			View view = convertView;
            if (view == null)
                view = context.LayoutInflater.Inflate(Resource.Layout.team_list_item, null);

            view.FindViewById<TextView>(Resource.Id.teamTitle).Text = item.Heading;
            // A member count of 3 is shown as "3 members".
            view.FindViewById<TextView>(Resource.Id.teamMembers).Text = item.Members.ToString() + " members";

            HelperMethods.DisplayImage(item.ImageResource, Resource.Id.profilePic, view, false);

			return view;
		}
	}
}
