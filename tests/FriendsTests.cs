/*
 * Drives the friends screens end to end: accounts are registered through the service, one of them
 * logs in on a phone driven by text commands, and the others act through a new ServiceHandler on
 * each use of Service. Each test keeps a PhoneSession in a using block so the backend stops at the
 * end, and stops the phone in finally even when an assertion fails. Assertions read the screen
 * dump that the last command of each Run batch prints, and then check the same outcome on the
 * service side with GetFriends or GetFilteredNotifications. Setup through the service happens
 * before LogIn, except where a test changes the service while a screen is open to see how that
 * screen reacts.
 */
using System.Linq;
using GalriVel;
using Phone;
using Xunit;

namespace Tests
{
    /// <summary>Friends: the phone plays one account; the others act through the service.</summary>
    public class FriendsTests
    {
        // Made after the session sets the endpoint (ServiceHandler reads it when built).
        static ServiceHandler Service => new ServiceHandler();

        /// <summary>Logs in on a new phone and opens the Network tab (Friends).</summary>
        internal static IsolatedDevice LogIn(PhoneSession session, string email, string dataDir = null)
        {
            var phone = session.StartPhone(dataDir);
            // Each line of the script is one phone command. The password is the one every test
            // registers with, so an account registered with another password cannot log in through
            // this helper. The phone is left on the Network tab, so the tests start from the
            // friends list.
            PhoneSession.Run(phone, "tap btnLogin\ntype emailEditText " + email + "\ntype passwordEditText secret1\ntap loginButton\nwait 5\ntap networkingButton\nwait 2");
            return phone;
        }

        /// <summary>
        /// The caller's session id, which every service call here takes as its first argument.
        /// </summary>
        static string Sid(LoginReturn l) => l.Session.SessionId;

        /// <summary>
        /// The other party's user id as a string, the form that AddFriend, AcceptFriend and
        /// RemoveFriend take.
        /// </summary>
        static string Id(LoginReturn l) => l.User.UserId.ToString();

        /// <summary>
        /// The request goes from a and is accepted from b's session, so the argument order decides
        /// which account is the sender.
        /// </summary>
        static void MakeFriends(LoginReturn a, LoginReturn b)
        {
            Service.AddFriend(Sid(a), Id(b));
            Service.AcceptFriend(Sid(b), Id(a));
        }

        [Fact]
        public void SearchPagesByTenAndPlusSendsAFriendRequest()
        {
            using (var session = new PhoneSession())
            {
                var ann = session.Register("ann@example.com", "secret1", "ann");
                // Eleven matches make the results one row longer than a page of ten. The "00"
                // format gives profile names pal00 to pal10, so pals[7] is pal07, and searching
                // "pal07" matches only that account.
                var pals = Enumerable.Range(0, 11).Select(i => session.Register("pal" + i + "@example.com", "secret1", "pal" + i.ToString("00"))).ToList();
                var phone = LogIn(session, "ann@example.com");
                try
                {
                    string page = PhoneSession.Run(phone, "tap addFriendEditView\ntype searchEditText pal\nwait 2\nscreen");
                    // Before loading more, the first page holds 10 rows and offers the load-more
                    // link.
                    Assert.Contains("searchListView ListView rows=10", page);
                    Assert.Contains("loadMoreTextView", page);
                    // After one load-more, all 11 matches are listed.
                    Assert.Contains("rows=11", PhoneSession.Run(phone, "tap loadMoreTextView\nwait 2\nscreen"));

                    // Tapping the add icon on the single result returns the app to the main
                    // screen.
                    Assert.Contains("activity: MainScreenActivity", PhoneSession.Run(phone, "type searchEditText pal07\nwait 2\ntap imgAddFriend\nwait 2\nscreen"));
                    // The request is checked on the receiving account, pal07, and not on the
                    // sender.
                    var cards = Service.GetFilteredNotifications(Sid(pals[7]), new Filters.NotificationsFilter { NoWindowFilter = true });
                    // The card must be type 11, and its CallbackParams must be "u:" followed by
                    // the sender's user id.
                    Assert.Contains(cards, n => n.NotificationTypeID == 11 && n.CallbackParams == "u:" + Id(ann));
                }
                finally
                {
                    phone.Stop();
                }
            }
        }

        [Fact]
        public void NotificationCardsOfType11AcceptAndDeclineTheirOwnRequest()
        {
            using (var session = new PhoneSession())
            {
                var ann = session.Register("ann@example.com", "secret1", "ann");
                // Three requests reach the account before it logs in, so the cards are already
                // waiting when the notifications screen opens.
                foreach (var name in new[] { "bob", "carl", "dave" })
                    Service.AddFriend(Sid(session.Register(name + "@example.com", "secret1", name)), Id(ann));
                var phone = LogIn(session, "ann@example.com");
                try
                {
                    Assert.Contains("CurrentListView ListView rows=3", PhoneSession.Run(phone, "tap notificationsButton\nwait 2\nscreen"));
                    // Newest first: dave, carl, then bob; each tap acts on its own card only, on rows the list reuses.
                    Assert.Contains("rows=2", PhoneSession.Run(phone, "tap yesButton\nwait 2\nscreen"));
                    // After the first two accepts only one card is left, and its text shows it is
                    // the oldest request.
                    string left = PhoneSession.Run(phone, "tap yesButton\nwait 2\nscreen");
                    Assert.Contains("rows=1", left);
                    Assert.Contains("bob sent you a friend request.", left);
                    // Declining the last card empties the list.
                    Assert.Contains("rows=0", PhoneSession.Run(phone, "tap declineButton\nwait 2\nscreen"));

                    string list = PhoneSession.Run(phone, "back\nwait 2\nscreen");
                    Assert.Contains("heading TextView \"carl\"", list);
                    Assert.Contains("heading TextView \"dave\"", list);
                    Assert.DoesNotContain("\"bob\"", list);
                    // The service side agrees: the two accepted senders are friends, listed in
                    // this order, and the declined sender is not.
                    Assert.Equal(new[] { "carl", "dave" }, Service.GetFriends(Sid(ann)).Select(f => f.ProfileName));
                    // Accepting and declining both removed their cards, so no notification is
                    // left.
                    Assert.Empty(Service.GetFilteredNotifications(Sid(ann), new Filters.NotificationsFilter { NoWindowFilter = true }));
                }
                finally
                {
                    phone.Stop();
                }
            }
        }

        [Fact]
        public void AcceptingInTheRequestersDetailsMakesBothFriends()
        {
            using (var session = new PhoneSession())
            {
                var ann = session.Register("ann@example.com", "secret1", "ann");
                var bob = session.Register("bob@example.com", "secret1", "bob");
                Service.AddFriend(Sid(bob), Id(ann));
                var phone = LogIn(session, "ann@example.com");
                try
                {
                    // Searches for the requester and opens the first result's details.
                    string details = PhoneSession.Run(phone, "tap addFriendEditView\ntype searchEditText bob\nwait 2\nitem searchListView 0\nwait 2\nscreen");
                    Assert.Contains("FriendDetailsUnfriendText TextView \"Accept friend request\"", details);
                    // After the tap, the same button offers removal, which shows that the
                    // friendship exists.
                    Assert.Contains("FriendDetailsUnfriendText TextView \"Remove from friends\"", PhoneSession.Run(phone, "tap FriendDetailsUnfriendButton\nwait 2\nscreen"));
                    Assert.Equal("ann", Service.GetFriends(Sid(bob)).Single().ProfileName);
                    // The request's card went with the acceptance: its delete answers true and the count drops.
                    Assert.Contains("notificationsButton Button \"0\"", PhoneSession.Run(phone, "back\nwait 2\nback\nwait 2\nscreen"));
                }
                finally
                {
                    phone.Stop();
                }
            }
        }

        [Fact]
        public void DetailsShowTheFriendsProfileGoalsFriendsAndTeams()
        {
            using (var session = new PhoneSession())
            {
                var ann = session.Register("ann@example.com", "secret1", "ann");
                var bob = session.Register("bob@example.com", "secret1", "bob");
                // Makes the requester the only friend, so row 0 of the friends list is that
                // account.
                MakeFriends(bob, ann);
                // The 8000 reappears as the steps figure on the details screen.
                Service.RegisterGoal(Sid(bob), new Goal { GoalTypeId = 4 /* steps */, ValueMetric = 8000, ValueImperial = 8000 });
                Service.RegisterGroup(Sid(bob), new Population { Name = "Walkers", IsPublic = true });
                var phone = LogIn(session, "ann@example.com");
                try
                {
                    string details = PhoneSession.Run(phone, "item listView1 0\nwait 2\nscreen");
                    Assert.Contains("mtv TextView \"bob\"", details);
                    // The location comes from the City and State that Register sets for every
                    // account.
                    Assert.Contains("FriendsListDetailsLocation TextView \"Austin TX\"", details);
                    Assert.Contains("homeStepsNumber TextView \"8000\"", details);

                    string friends = PhoneSession.Run(phone, "tap FriendDetailsFriendsLayout\nwait 1\nscreen");
                    Assert.Contains("txtDailyTitle TextView \"Friends\"", friends);
                    Assert.Contains("heading TextView \"ann\"", friends);
                    Assert.Contains("heading TextView \"Walkers\"", PhoneSession.Run(phone, "back\ntap FriendDetailsTeamLayout\nwait 1\nscreen"));

                    // Bob's account is gone: his details can't be loaded, and tapping his teams does nothing.
                    PhoneSession.Run(phone, "back\nback\nwait 2");
                    Service.DeleteUser(Sid(bob));
                    // The friend is still in the phone's list, so the row can be opened, but
                    // loading the deleted account's details fails.
                    Assert.Contains("Couldn't get user!", PhoneSession.Run(phone, "item listView1 0\nwait 2\nscreen"));
                    // The tap's output, trimmed, must be exactly "ok".
                    Assert.Equal("ok", PhoneSession.Run(phone, "dialog positive\ntap FriendDetailsTeamLayout").Trim());
                }
                finally
                {
                    phone.Stop();
                }
            }
        }

        [Fact]
        public void UnfriendInDetailsDropsTheFriendshipForBoth()
        {
            using (var session = new PhoneSession())
            {
                var ann = session.Register("ann@example.com", "secret1", "ann");
                var bob = session.Register("bob@example.com", "secret1", "bob");
                MakeFriends(bob, ann);
                var phone = LogIn(session, "ann@example.com");
                try
                {
                    // Bob unfriends Ann first: the service refuses her removal, and the screen says so and stays.
                    PhoneSession.Run(phone, "item listView1 0\nwait 2");
                    // Runs while the details screen is open, so the phone's unfriend request
                    // reaches a friendship that is already gone.
                    Service.RemoveFriend(Sid(bob), Id(ann));
                    string failed = PhoneSession.Run(phone, "tap FriendDetailsUnfriendButton\nwait 2\nscreen");
                    Assert.Contains("activity: FriendDetailsActivity", failed);
                    Assert.Contains("Failed to remove friend!", failed);
                    // Restores the friendship so that the second attempt can succeed.
                    MakeFriends(bob, ann);
                    // Dismisses the failure dialog before retrying on the same details screen.
                    string list = PhoneSession.Run(phone, "dialog positive\ntap FriendDetailsUnfriendButton\nwait 2\nscreen");
                    Assert.Contains("activity: MainScreenActivity", list);
                    Assert.DoesNotContain("\"bob\"", list);
                    // The friendship is gone on the other side too.
                    Assert.Empty(Service.GetFriends(Sid(bob)));
                }
                finally
                {
                    phone.Stop();
                }
            }
        }
    }
}
