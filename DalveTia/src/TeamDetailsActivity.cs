/*
 * Shows one team in three action-bar tabs (details, members and messages), each backed by a
 * fragment built from the team values in the intent extras. OnCreate reads those extras and, when
 * a connection is available, builds the fragments on a worker task and adds the tabs on the UI
 * thread under a loading HUD. OnResume rebuilds the fragments and tabs once they exist, taking the
 * title from GlobalBundle.teamToEditPopulation when it is set. Tab selection swaps icons and
 * replaces the shown fragment only when the team is public or the user's membership status allows
 * it, with the first selection as an exception.
 */
using System;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Support.V13.App;
using Android.Views;
using Android.Widget;
using AndroidHUD;
using DalveTia.Activities;
using Android.Support.V4.Widget;
using DalveTia.Activities.Team.TeamDetails;
using DalveTia.Activities.Settings;

namespace DalveTia
{
    [Activity(Label = "TeamDetailsActivity", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    public class TeamDetailsActivity : BaseActivity
    {
        /// <summary>
        /// Lets the first selection show the details fragment whatever the user's status, because
        /// adding the first tab selects it, which fires the handler. Any selection clears it, so
        /// later selections of that tab need a permitted status or a public team.
        /// </summary>
        private bool isFirstTime = true;
        /// <summary>
        /// Indexed by tab position: 0 is details, 1 is members and 2 is messages, matching the
        /// order in which the tabs are added.
        /// </summary>
        private Fragment[] _fragments;
        private int groupId;
        private bool isMsgBoardLocked;
        private int adminId;
        private int userStatus;
        private bool isPublic;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            SetContentView(Resource.Layout.TeamDetailsLayout);
            ActionBar.SetCustomView(Resource.Layout.ActionBarTitleLayout);
            ActionBar.SetDisplayOptions(ActionBarDisplayOptions.ShowCustom, ActionBarDisplayOptions.ShowCustom);
            ActionBar.SetDisplayHomeAsUpEnabled(true);
            ActionBar.SetDisplayShowTitleEnabled(false);

            FindViewById<TextView>(Resource.Id.ActivityTitle).Text = "Team Name";

            ActionBar.NavigationMode = ActionBarNavigationMode.Tabs;

            var arguments = Intent.Extras;
            if (arguments != null)
            {
                groupId = arguments.GetInt("groupId");
                isMsgBoardLocked = arguments.GetBoolean("isMsgBoardLocked");
                adminId = arguments.GetInt("adminId");
                FindViewById<TextView>(Resource.Id.ActivityTitle).Text = arguments.GetString("groupName");
                userStatus = arguments.GetInt("usersStatus");
                isPublic = arguments.GetBoolean("isPublic");
            }

            // Without a connection no fragments or tabs are created, and the alert's OK closes the
            // activity.
            if (!HelperMethods.IsNetworkConnectionOn(this, false))
            {
                RunOnUiThread(() =>
                {
                    var alert = new AlertDialog.Builder(this);
                    alert.SetTitle("No Internet connection");
                    alert.SetIcon(Android.Resource.Drawable.IcDialogAlert);
                    alert.SetMessage("Please check your connection and try again");

                    alert.SetPositiveButton("OK", (ss, ee) => { Finish(); });
                    AndHUD.Shared.Dismiss(this);
                    alert.Show();
                });
            }
            else
            {
                RunOnUiThread(() =>
                {
                    AndHUD.Shared.Show(this, "Loading...", -1, MaskType.Clear);
                });

                var fact = Task.Factory;

                // The fragment array is assigned before the tabs are added in the same task, so
                // the selection fired by the first tab always finds it.
                fact.StartNew(() =>
                {
                    _fragments = new Fragment[]
					{
					    TeamDetailsFragment.NewInstance(groupId, userStatus, isPublic),
					    TeamMembersFragment.NewInstance(groupId, userStatus, isPublic),
					    TeamMessagesFragment.NewInstance(groupId, isMsgBoardLocked, adminId, userStatus, isPublic) 
					};
                    RunOnUiThread(() =>
                    {
                        AddTabToActionBar(Resource.Drawable.general_48pt); // details
                        AddTabToActionBar(Resource.Drawable.members_48pt); // team members
                        AddTabToActionBar(Resource.Drawable.messages48pt);// team messages  
                        AndHUD.Shared.Dismiss(this);
                    });
                });
            }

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

        protected override void OnResume()
        {
            base.OnResume();
            // OnResume also runs right after OnCreate, when the array is null unless the creation
            // task has already finished, so this branch mainly refreshes the screen on later
            // returns.
            if (_fragments != null && _fragments.Length > 0)
            {
                if (HelperMethods.IsNetworkAvailable(this, true))
                {
                    RunOnUiThread(() =>
                    {
                        AndHUD.Shared.Show(this, "Loading...", -1, MaskType.Clear);
                        if (GlobalBundle.teamToEditPopulation != null)
                        {
                            FindViewById<TextView>(Resource.Id.ActivityTitle).Text = GlobalBundle.teamToEditPopulation.Name;
                        }
                    });

                    var fact = Task.Factory;

                    fact.StartNew(() =>
					    {
						    // If the reachability check fails, only a warning is shown and the
						    // existing fragments and tabs are kept.
						    if (!HelperMethods.IsNetworkReachable())
						    {
							    RunOnUiThread(() =>
							    {
								    AndHUD.Shared.Dismiss(this);
								    var alert = new AlertDialog.Builder(this);
								    alert.SetTitle("Warning");
								    alert.SetIcon(Android.Resource.Drawable.IcDialogAlert);
								    alert.SetMessage("Can't get team details. Please check your internet connection and try again!");

								    alert.SetPositiveButton("OK", (ss, ee) =>
								    {

								    });
								    alert.Show();
							    });
						    }
						    else
						    {					
							    _fragments = new Fragment[]
			    					    {
			    						    TeamDetailsFragment.NewInstance(groupId, userStatus, isPublic), 
			    						    TeamMembersFragment.NewInstance(groupId, userStatus, isPublic),
			    						    TeamMessagesFragment.NewInstance(groupId, isMsgBoardLocked, adminId, userStatus, isPublic) 
			    					    };
							    RunOnUiThread(() =>
							    {
								    // The old tabs are removed first so tab positions map onto the
								    // new array, and re-adding the tabs selects the details tab
								    // again.
								    ActionBar.RemoveAllTabs();
								    AddTabToActionBar(Resource.Drawable.general_48pt);
								    AddTabToActionBar(Resource.Drawable.members_48pt);
								    AddTabToActionBar(Resource.Drawable.messages48pt);   
								    AndHUD.Shared.Dismiss(this);
							    });
						    }
					    });
                }
            }
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            // The team admin gets the settings menu, and everyone else gets the member menu.
            if (adminId == GlobalBundle.localUser.UserId)
                MenuInflater.Inflate(Resource.Menu.TeamSettingsMenu, menu);
            else
                MenuInflater.Inflate(Resource.Menu.TeammemberSettingsMenu, menu);

            return true;
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            // The settings item opens EditTeamActivity and keeps this screen. Any other item,
            // including the up button, clears the shared team lists and population in GlobalBundle
            // and then closes the screen.
            if (item.ItemId == Resource.Id.TeamSettings)
            {
                Intent intent = new Intent(this, typeof(EditTeamActivity));
                StartActivity(intent);
            }
            else
            {
                ActionBar.RemoveAllTabs();
                if (GlobalBundle.teamToEditUserGoalMiniStat != null)
                    GlobalBundle.teamToEditUserGoalMiniStat.Clear();
                GlobalBundle.teamToEditPopulation = null;
                if (GlobalBundle.editTeamGoalSettings != null)
                    GlobalBundle.editTeamGoalSettings.Clear();
                Finish();
            }
            return true;
        }

        private void AddTabToActionBar(int iconResourceId)
        {
            var tab = ActionBar.NewTab();

            tab.SetIcon(iconResourceId);

            // Every tab shares this handler, which tells the tabs apart by position.
            tab.TabSelected += TabOnTabSelected;
            ActionBar.AddTab(tab);
        }

        private void TabOnTabSelected(object sender, ActionBar.TabEventArgs tabEventArgs)
        {
            var tab = (ActionBar.Tab)sender;
            var fragment = _fragments[tab.Position];
            // Recolours the icons to mark the chosen tab. Details shows the plain set, while
            // members or messages get a filled icon with an outlined details icon, but only for a
            // public team or a Confirmed, Admin or Creator member; otherwise the icons stay as
            // they were.
            if (ActionBar.TabCount > 1)
            {
                if (tab.Position == 0)
                {
                    ActionBar.GetTabAt(0).SetIcon(Resource.Drawable.general_48pt);
                    ActionBar.GetTabAt(1).SetIcon(Resource.Drawable.members_48pt);
                    ActionBar.GetTabAt(2).SetIcon(Resource.Drawable.messages48pt);
                }
                else if (tab.Position == 1 && (isPublic || userStatus == (byte)DBEnums.MembershipStatus.Confirmed || userStatus == (byte)DBEnums.MembershipStatus.Admin || userStatus == (byte)DBEnums.MembershipStatus.Creator))
                {
                    ActionBar.GetTabAt(0).SetIcon(Resource.Drawable.general_outline_48pt);
                    ActionBar.GetTabAt(1).SetIcon(Resource.Drawable.members_filled_48pt);
                    ActionBar.GetTabAt(2).SetIcon(Resource.Drawable.messages48pt);
                }
                else if (tab.Position == 2 && (isPublic || userStatus == (byte)DBEnums.MembershipStatus.Confirmed || userStatus == (byte)DBEnums.MembershipStatus.Admin || userStatus == (byte)DBEnums.MembershipStatus.Creator))
                {
                    ActionBar.GetTabAt(0).SetIcon(Resource.Drawable.general_outline_48pt);
                    ActionBar.GetTabAt(1).SetIcon(Resource.Drawable.members_48pt);
                    ActionBar.GetTabAt(2).SetIcon(Resource.Drawable.messages_filled_48pt);
                }
            }
            // Replaces the holder's fragment for the details tab on the first selection or for a
            // permitted user. For the members or messages tab it does so only for a public team or
            // a Confirmed, Admin or Creator member. For example, a non-member of a private team
            // tapping members leaves the current fragment in place.
            if (tab.Position == 0
                && (isFirstTime
                || userStatus == (byte)DBEnums.MembershipStatus.Confirmed
                || userStatus == (byte)DBEnums.MembershipStatus.Admin
                || userStatus == (byte)DBEnums.MembershipStatus.Creator
                || isPublic)
                || ((tab.Position == 1 || tab.Position == 2) && (isPublic || userStatus == (byte)DBEnums.MembershipStatus.Confirmed || userStatus == (byte)DBEnums.MembershipStatus.Admin || userStatus == (byte)DBEnums.MembershipStatus.Creator)))
            {
                tabEventArgs.FragmentTransaction.Replace(Resource.Id.TeamDetailsFragmentHolder, fragment);
            }
            isFirstTime = false;
        }
    }
}
