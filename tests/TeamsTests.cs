/*
 * Exercises the phone app's team screens end to end against the service: each test registers
 * accounts in a PhoneSession, seeds teams, goals, friendships and joins directly through
 * ServiceHandler, then drives one logged-in phone with a newline-separated script of taps, typing
 * and waits. The tests check both the screen dump returned by PhoneSession.Run and the server
 * state read back through the service. Only one phone runs at a time, so a second account's view
 * is reached by stopping the first phone and logging in again inside the same session. The helpers
 * below build session ids, user ids, teams and sorted member lists that the tests compare against.
 */
using System;
using System.IO;
using System.Linq;
using GalriVel;
using Phone;
using Xunit;

namespace Tests
{
    /// <summary>Teams: the phone plays one account at a time; the others act through the service.</summary>
    public class TeamsTests
    {
        // Made after the session sets the endpoint (ServiceHandler reads it when built).
        static ServiceHandler Service => new ServiceHandler();

        /// <summary>
        /// Session id of a logged-in account, passed as the first argument of every service call.
        /// </summary>
        static string Sid(LoginReturn l) => l.Session.SessionId;

        /// <summary>
        /// User id as a string, the form JoinGroup, AddFriend and InviteUsers take.
        /// </summary>
        static string Id(LoginReturn l) => l.User.UserId.ToString();

        /// <summary>
        /// Logs the account in through the friends tests' helper and opens the teams tab, so every
        /// script starts from the teams list; dataDir stays null unless a test needs a gallery.
        /// </summary>
        static IsolatedDevice Teams(PhoneSession session, string email, string dataDir = null)
        {
            var phone = FriendsTests.LogIn(session, email, dataDir);
            PhoneSession.Run(phone, "tap teamsButton\nwait 1");
            return phone;
        }

        /// <summary>
        /// Registers a public team as the given admin and returns its id; approve makes joins wait
        /// for the admin, and a steps goal of type 4 is added only when steps is above zero, so the
        /// default of 0 gives a team with no goal.
        /// </summary>
        static int Team(LoginReturn admin, string name, bool approve = false, int steps = 0)
        {
            int id = Service.RegisterGroup(Sid(admin), new Population { Name = name, IsPublic = true, ApproveMembers = approve });
            if (steps > 0)
                Service.RegisterGoal(Sid(admin), new Goal { GoalTypeId = 4 /* steps */, PopulationId = id, ValueMetric = steps });
            return id;
        }

        /// <summary>
        /// Profile names are sorted so tests can compare against a fixed ordered array whatever
        /// order the service returns members in.
        /// </summary>
        static string[] Members(LoginReturn viewer, int team) =>
            Service.GetPopulationMembersAvgScored(Sid(viewer), team.ToString()).Select(m => m.User.ProfileName).OrderBy(n => n).ToArray();

        /// <summary>A data folder whose gallery (Pictures) holds one PNG of 40x30.</summary>
        static string WithPicture()
        {
            // A fresh GUID-named folder keeps parallel or repeated runs from sharing a gallery;
            // the path is returned for the phone's data directory.
            string dir = Path.Combine(Path.GetTempPath(), "dalvetia-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(dir, "Pictures"));
            var png = new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G', 13, 10, 26, 10, 0, 0, 0, 13, (byte)'I', (byte)'H', (byte)'D', (byte)'R', 0, 0, 0, 40, 0, 0, 0, 30, 8, 2, 0, 0, 0 };
            // The picture is written under Pictures, where the gallery picker reads it when the
            // team picture is tapped.
            File.WriteAllBytes(Path.Combine(dir, "Pictures", "team.png"), png);
            return dir;
        }

        [Fact]
        public void CreateWithGoalsAndPictureRegistersTheTeamAndATakenNameIsRefused()
        {
            using (var session = new PhoneSession())
            {
                var ann = session.Register("ann@example.com", "secret1", "ann");
                var phone = Teams(session, "ann@example.com", WithPicture());
                try
                {
                    // Builds seven typed lines for the per-day hydration fields: 64 for the five
                    // weekdays and 32 for the weekend days.
                    string days = string.Join("\n", new[] { "monday", "tuesday", "wednesday", "thursday", "friday" }.Select(d => "type setting_value_hydration_goal_" + d + " 64"))
                        + "\ntype setting_value_hydration_goal_saturday 32\ntype setting_value_hydration_goal_sunday 32";
                    // Creates the team with approval on, picks the gallery picture, sets steps to
                    // 9000 every day and hydration per day, saves the goals, then saves the team
                    // and dumps the screen.
                    string list = PhoneSession.Run(phone, "tap addButton\nwait 1\ntype teamName Walkers\ntype description We walk\ncheck approveSwitch on\ntap teamProfilePicture\nwait 1"
                        + "\ntap goalsListLayout\nwait 1\ncheck settings_switch_steps_goal on\ntype settings_value_steps_goal_everyday 9000"
                        + "\ncheck settings_switch_hydration_goal on\ncheck settings_switch_hydration_goal_everyday on\n" + days
                        + "\nmenu goal_save\nwait 1\ntap saveButton\nwait 3\nscreen");
                    Assert.Contains("teamTitle TextView \"Walkers\"", list);

                    // Single also proves the creator belongs to exactly one team after the save.
                    var team = Service.GetMyGroups(Sid(ann)).Single();
                    Assert.True(team.ApproveNewUsers);
                    Assert.False(string.IsNullOrEmpty(team.GroupPicThumbnail));
                    var goals = Service.GetPopulationsGoalSettings(Sid(ann), team.GroupId.ToString());
                    // Every entry of the steps goal must be 9000 because only the everyday field
                    // was filled.
                    Assert.All(goals.Single(g => g.GoalTypeID == 4).ValMetric, v => Assert.Equal(9000m, v));
                    var water = goals.Single(g => g.GoalTypeID == 2);
                    Assert.True(water.IsDaySpecific);
                    // With the typed values, index 0 holds 64 and indexes 5 and 6 hold 32, so the
                    // goal is stored per day rather than as one value.
                    Assert.True(water.ValMetric[0] > water.ValMetric[6] && water.ValMetric[5] == water.ValMetric[6]);

                    // The second attempt uses lowercase "walkers", so the refusal shows names are
                    // compared without regard to case.
                    string taken = PhoneSession.Run(phone, "tap addButton\nwait 1\ntype teamName walkers\ntap saveButton\nwait 2\nscreen");
                    Assert.Contains("That team name is already taken!", taken);
                }
                finally
                {
                    // Stopping in finally keeps a failed assert from leaving the phone running
                    // while the session is disposed.
                    phone.Stop();
                }
            }
        }

        [Fact]
        public void SearchAndJoinAndTheAdminConfirmsOrDeclinesRequestsUnderNotifications()
        {
            using (var session = new PhoneSession())
            {
                var ann = session.Register("ann@example.com", "secret1", "ann");
                session.Register("bob@example.com", "secret1", "bob");
                var carl = session.Register("carl@example.com", "secret1", "carl");
                int runners = Team(ann, "Runners");
                int rowers = Team(ann, "Rowers", approve: true);
                // A third account asks to join the approval team through the service, so the admin
                // later sees two requests.
                Service.JoinGroup(Sid(carl), Id(carl), rowers.ToString());
                var phone = Teams(session, "bob@example.com");
                try
                {
                    // Searching "R" matches both teams, giving two rows.
                    Assert.Contains("addTeamListView ListView rows=2", PhoneSession.Run(phone, "tap addTeamEditView\nwait 1\ntype searchTeamEditText R\nwait 2\nscreen"));
                    // The button on the second row joins that team; the title shown proves it was
                    // Runners, which needs no approval.
                    Assert.Contains("teamTitle TextView \"Runners\"", PhoneSession.Run(phone, "tap addTeamItemButton#1\nwait 2\nscreen"));
                    // Rowers needs approval, so this tap only files a request and membership stays
                    // unchanged.
                    PhoneSession.Run(phone, "tap addTeamEditView\nwait 1\ntype searchTeamEditText Rowers\nwait 2\ntap addTeamItemButton\nwait 2");
                }
                finally
                {
                    phone.Stop();
                }
                // Checked after the phone stops: the open team now holds the creator and the
                // joiner.
                Assert.Equal(new[] { "ann", "bob" }, Members(ann, runners));

                phone = Teams(session, "ann@example.com");
                try
                {
                    string cards = PhoneSession.Run(phone, "tap notificationsButton\nwait 2\nscreen");
                    // Two cards: the service-made request and the one sent from the phone.
                    Assert.Contains("rows=2", cards);
                    Assert.Contains("bob asks to join Rowers.", cards);
                    // Confirming the first card leaves one; declining the other leaves none, and
                    // the member check shows which request was accepted.
                    Assert.Contains("rows=1", PhoneSession.Run(phone, "tap yesButton\nwait 2\nscreen"));
                    Assert.Contains("rows=0", PhoneSession.Run(phone, "tap declineButton\nwait 2\nscreen"));
                    Assert.Equal(new[] { "ann", "bob" }, Members(ann, rowers));
                }
                finally
                {
                    phone.Stop();
                }
            }
        }

        [Fact]
        public void DetailsTabsShowTheTeamItsMembersAndABoardWhereOwnPostsAreRemoved()
        {
            using (var session = new PhoneSession())
            {
                var ann = session.Register("ann@example.com", "secret1", "ann");
                var bob = session.Register("bob@example.com", "secret1", "bob");
                int team = Team(ann, "Walkers", steps: 8000);
                Service.JoinGroup(Sid(bob), Id(bob), team.ToString());
                var phone = Teams(session, "ann@example.com");
                try
                {
                    // Opens the only team's details, which show two members, the creator as admin
                    // and the 8000 steps goal.
                    string details = PhoneSession.Run(phone, "item lvTeamsList 0\nwait 3\nscreen");
                    Assert.Contains("teamMembersTextView TextView \"2 members\"", details);
                    Assert.Contains("adminNicknameTextView TextView \"ann\"", details);
                    Assert.Contains("homeStepsNumber TextView \"8000\"", details);
                    // A resume fills the details again; one flip after it still toggles the server once.
                    const string Resume = "tap inviteFriendsLayout\nwait 1\nback\nwait 1\n";
                    // Turns the notification switch off after a resume; the server flag must flip
                    // once to false.
                    PhoneSession.Run(phone, Resume + "check receiveNotificationsSwitch off\nwait 1");
                    Assert.False(Service.GetPopulationData(Sid(ann), team.ToString()).UsersReceiveMsgNotfFlag);
                    // After another resume the switch still shows off, so the refilled details
                    // read the saved flag.
                    Assert.Contains("receiveNotificationsSwitch Switch [ ]", PhoneSession.Run(phone, Resume + "screen"));

                    // Tab 1 lists the two members; tab 2 is the message board.
                    string members = PhoneSession.Run(phone, "tap tab:1\nwait 2\nscreen");
                    Assert.Contains("list ListView rows=2", members);
                    Assert.Contains("heading TextView \"bob\"", members);

                    // Newest first: removing row 0 removes "Second", the post that row shows.
                    string board = PhoneSession.Run(phone, "tap tab:2\nwait 2\ntype chatBox Hello\ntap sendButton\nwait 2\ntype chatBox Second\ntap sendButton\nwait 2\ntap removeMessage\nwait 2\nscreen");
                    Assert.Contains("list ListView rows=1", board);
                    Assert.Contains("personUpdate TextView \"Hello\"", board);
                    // Reads the board as the other member, with NoWindowFilter set, to confirm the
                    // server kept only the first post.
                    Assert.Equal("Hello", Service.SearchBoardMessages(Sid(bob), new Filters.BoardMsgFilter { GroupId = team, NoWindowFilter = true }).Single().Message);
                }
                finally
                {
                    phone.Stop();
                }
            }
        }

        [Fact]
        public void InviteFriendsOffersNonMembersAndTheInvitedFriendAcceptsUnderNotifications()
        {
            using (var session = new PhoneSession())
            {
                var ann = session.Register("ann@example.com", "secret1", "ann");
                var abe = session.Register("abe@example.com", "secret1", "abe");
                var bob = session.Register("bob@example.com", "secret1", "bob");
                foreach (var friend in new[] { abe, bob })
                {
                    // Each friendship needs both steps: the friend asks, then the creator accepts.
                    Service.AddFriend(Sid(friend), Id(ann));
                    Service.AcceptFriend(Sid(ann), Id(friend));
                }
                int team = Team(ann, "Walkers");
                // One friend becomes a member so the invite screen must leave them out.
                Service.JoinGroup(Sid(abe), Id(abe), team.ToString());
                var phone = Teams(session, "ann@example.com");
                try
                {
                    // abe, a member, is left out; the one row left is bob's, and it invites bob.
                    string invite = PhoneSession.Run(phone, "tap friendsButton\nwait 2\ntap teamsButton\nwait 1\nitem lvTeamsList 0\nwait 3\ntap inviteFriendsLayout\nwait 1\nscreen");
                    Assert.Contains("AddFriendListTable ListView rows=1", invite);
                    Assert.Contains("headingTextView TextView \"bob\"", invite);
                    // Taps the remaining friend's row and sends the invitation from the menu.
                    PhoneSession.Run(phone, "tap addFriendLogo\nmenu AddFriendMenuOne\nwait 2");
                }
                finally
                {
                    phone.Stop();
                }

                phone = Teams(session, "bob@example.com");
                try
                {
                    string cards = PhoneSession.Run(phone, "tap notificationsButton\nwait 2\nscreen");
                    Assert.Contains("ann invited you to join Walkers.", cards);
                    // Accepting the invitation and returning to the teams tab shows the team in
                    // the invited user's list.
                    Assert.Contains("teamTitle TextView \"Walkers\"", PhoneSession.Run(phone, "tap yesButton\nwait 2\nback\nwait 1\ntap teamsButton\nwait 1\nscreen"));
                    // Sorted names: the member who joined earlier, the creator and the newly
                    // accepted friend.
                    Assert.Equal(new[] { "abe", "ann", "bob" }, Members(ann, team));
                }
                finally
                {
                    phone.Stop();
                }
            }
        }

        [Fact]
        public void EditChangesFieldsGoalsPictureAndRemovesMembers()
        {
            using (var session = new PhoneSession())
            {
                var ann = session.Register("ann@example.com", "secret1", "ann");
                var bob = session.Register("bob@example.com", "secret1", "bob");
                int team = Team(ann, "Walkers", steps: 9000);
                // A weight goal is seeded so the edit can be checked not to touch goals left
                // unopened.
                Service.RegisterGoal(Sid(ann), new Goal { GoalTypeId = 5 /* weight */, PopulationId = team, ValueMetric = 75 });
                Service.JoinGroup(Sid(bob), Id(bob), team.ToString());
                var phone = Teams(session, "ann@example.com", WithPicture());
                try
                {
                    // Renames the team, locks the board, picks the gallery picture, raises steps
                    // to 10000, removes the other member from the edit members list and saves with
                    // button_next.
                    string details = PhoneSession.Run(phone, "item lvTeamsList 0\nwait 3\nmenu TeamSettings\nwait 2\ntype editTeamTeamName Striders\ncheck editTeam_lockMsgBoardSwithc on"
                        + "\ntap editProfileImageViewLayover\nwait 1\ntap teamGoalsRelativeLayout\nwait 1\ntype settings_value_steps_goal_everyday 10000\nmenu goal_save\nwait 2"
                        + "\ntap editMembersRelativeLayout\nwait 1\ntap addFriendLogo\nmenu AddFriendMenuOne\nwait 2\ntap button_next\nwait 3\nscreen");
                    Assert.Contains("ActivityTitle TextView \"Striders\"", details);
                    Assert.Contains("messageBoardTextView TextView \"Message board locked\"", details);

                    var saved = Service.GetPopulationData(Sid(ann), team.ToString());
                    Assert.Equal("Striders", saved.Name);
                    Assert.False(string.IsNullOrEmpty(saved.PopulationPic));
                    var goals = Service.GetPopulationsGoalSettings(Sid(ann), team.ToString());
                    Assert.Equal(10000m, goals.Single(g => g.GoalTypeID == 4).ValMetric[0]);
                    // The weight goal, not opened in the picker, keeps its target.
                    Assert.Equal(75m, goals.Single(g => g.GoalTypeID == 5).ValMetric[0]);
                    // Only the creator is left, so the tap in the members list removed the member.
                    Assert.Equal(new[] { "ann" }, Members(ann, team));
                }
                finally
                {
                    phone.Stop();
                }
            }
        }

        [Fact]
        public void AMemberLeavesAndTheCreatorCannotLeaveButDeletes()
        {
            using (var session = new PhoneSession())
            {
                var ann = session.Register("ann@example.com", "secret1", "ann");
                var bob = session.Register("bob@example.com", "secret1", "bob");
                int team = Team(ann, "Walkers");
                Service.JoinGroup(Sid(bob), Id(bob), team.ToString());
                var phone = Teams(session, "bob@example.com");
                try
                {
                    // The member leaves after confirming the dialog; back on the teams tab the
                    // list is empty.
                    Assert.Contains("lvTeamsList ListView rows=0", PhoneSession.Run(phone, "item lvTeamsList 0\nwait 3\ntap leaveGroupImageView\ndialog positive\nwait 2\ntap teamsButton\nwait 1\nscreen"));
                    Assert.Equal(new[] { "ann" }, Members(ann, team));
                }
                finally
                {
                    phone.Stop();
                }

                phone = Teams(session, "ann@example.com");
                try
                {
                    // The creator's leave tap only shows a refusal message and keeps the team.
                    Assert.Contains("Can not leave the team", PhoneSession.Run(phone, "item lvTeamsList 0\nwait 3\ntap leaveGroupImageView\nscreen"));
                    // Dismisses that message, then deletes the team with a confirmed dialog; the
                    // service afterwards lists no teams for the creator.
                    Assert.Contains("lvTeamsList ListView rows=0", PhoneSession.Run(phone, "dialog positive\ntap deleteTeamImageView\ndialog positive\nwait 3\ntap teamsButton\nwait 1\nscreen"));
                    Assert.Empty(Service.GetMyGroups(Sid(ann)));
                }
                finally
                {
                    phone.Stop();
                }
            }
        }

        [Fact]
        public void TheUsersStatusDecidesTheJoinButtonAndTheDetailsAction()
        {
            using (var session = new PhoneSession())
            {
                var ann = session.Register("ann@example.com", "secret1", "ann");
                var bob = session.Register("bob@example.com", "secret1", "bob");
                // Sets up four statuses for the same user: member of Alpha, requester for Beta, no
                // link to Delta, invited to Gamma.
                Service.JoinGroup(Sid(bob), Id(bob), Team(ann, "Alpha").ToString());
                Service.JoinGroup(Sid(bob), Id(bob), Team(ann, "Beta", approve: true).ToString());
                Team(ann, "Delta");
                int gamma = Team(ann, "Gamma");
                Service.InviteUsers(Sid(ann), new System.Collections.Generic.List<string> { Id(bob) }, gamma.ToString());
                var phone = Teams(session, "bob@example.com");
                try
                {
                    // Only Delta, where bob is neither member, requester nor invited, offers "+".
                    string rows = PhoneSession.Run(phone, "tap addTeamEditView\nwait 1\ntype searchTeamEditText a\nwait 2\nscreen");
                    Assert.Contains("rows=4", rows);
                    Assert.Single(rows.Split('\n'), l => l.Contains("addTeamItemButton"));
                    // The text between the Delta and Gamma entries holds the one join button,
                    // tying it to Delta's row.
                    Assert.Contains("addTeamItemButton", rows.Substring(rows.IndexOf("\"Delta\""), rows.IndexOf("\"Gamma\"") - rows.IndexOf("\"Delta\"")));

                    // The search screen empties its list on resume, so each team is searched again.
                    var expected = new[] { "Leave team", "Request to join sent", "Join team", "Accept invitation" };
                    for (int i = 0; i < 4; i++)
                        Assert.Contains("leaveGroupText TextView \"" + expected[i] + "\"", PhoneSession.Run(phone, (i > 0 ? "back\ntype searchTeamEditText a\nwait 2\n" : "") + "item addTeamListView " + i + "\nwait 3\nscreen"));
                    // The last details opened are Gamma's, so this tap accepts the invitation and
                    // the label becomes "Leave team".
                    Assert.Contains("leaveGroupText TextView \"Leave team\"", PhoneSession.Run(phone, "tap leaveGroupImageView\nwait 2\nscreen"));
                    Assert.Contains("bob", Members(ann, gamma));
                }
                finally
                {
                    phone.Stop();
                }
            }
        }
    }
}
