/*
 * Tests the inbox, the network-tab notification cards and the hydration reminder on a phone
 * against a per-test backend, then checks the app's local database rules in this process through
 * LocalDatabase.Use. The phone tests start the phone themselves and log in with a helper that,
 * unlike FriendsTests.LogIn, stays on the screen reached after login and returns its dump. Rows
 * turns a list's line in that dump into a number, so list sizes can be compared as integers. The
 * database tests share one folder for the whole run, so each uses its own notification ids and
 * filters by them.
 */
using System;
using System.IO;
using System.Linq;
using DalveTia;
using GalriVel;
using ObbeTec;
using Phone;
using Xunit;

namespace Tests
{
    public class InboxTests
    {
        static string LogIn(IsolatedDevice phone, string email) =>
            PhoneSession.Run(phone, "tap btnLogin\ntype emailEditText " + email + "\ntype passwordEditText secret1\ntap loginButton\nwait 5\nscreen");

        /// <summary>
        /// Takes the first dump line that contains the list name followed by a space, and parses
        /// the text after "rows=". For "inboxListView ListView rows=2" this gives 2. It throws if
        /// no line names the list, and it assumes the count ends the line.
        /// </summary>
        static int Rows(string screen, string list) =>
            int.Parse(screen.Split('\n').First(l => l.Contains(list + " ")).Split("rows=")[1]);

        [Fact]
        public void InboxShowsTheServicesMessagesOpensOneAndSwipesMarkReadAndDelete()
        {
            using (var session = new PhoneSession())
            {
                var ann = session.Register("ann@example.com", "secret1", "ann");
                var bob = session.Register("bob@example.com", "secret1", "bob");
                // The friend request adds a message, so the inbox holds it alongside the account's
                // welcome message.
                new ServiceHandler().AddFriend(bob.Session.SessionId, ann.User.UserId.ToString());
                var phone = session.StartPhone();
                try
                {
                    LogIn(phone, "ann@example.com");
                    string inbox = PhoneSession.Run(phone, "tap drawer\nitem right_drawer 0\nwait 3\nscreen");
                    Assert.Equal(2, Rows(inbox, "inboxListView"));
                    Assert.Contains("\"bob sent you a friend request.\"", inbox);

                    string details = PhoneSession.Run(phone, "item inboxListView 1\nwait 2\nscreen");
                    Assert.Contains("activity: MessageDetailsActivity", details);
                    Assert.Contains("inboxMessageItem TextView \"System Administrator Message\"", details);
                    Assert.Contains("inboxContent TextView \"Welcome, ann!", details);

                    // The opened message is read: Unread shows the request only; a right swipe reads it too.
                    string unread = PhoneSession.Run(phone, "tap backButton\nwait 3\ntap btnUnread\nscreen");
                    // Opening the welcome message marked it read, so only the request is unread.
                    Assert.Equal(1, Rows(unread, "inboxListView"));
                    // A right swipe marks the request read, which leaves no unread rows.
                    Assert.Equal(0, Rows(PhoneSession.Run(phone, "swipe inboxListView 0 right\nscreen"), "inboxListView"));

                    // A left swipe on row 0 under All deletes the request, leaving only the
                    // welcome message.
                    string all = PhoneSession.Run(phone, "tap btnAll\nswipe inboxListView 0 left\nwait 1\nscreen");
                    Assert.Equal(1, Rows(all, "inboxListView"));
                    Assert.DoesNotContain("bob sent you", all);

                    // Edit mode: check the row and delete it; a new visit fetches again and keeps it deleted.
                    PhoneSession.Run(phone, "tap edit\ncheck itemInboxEditBox#0 on\ntap add_button\nwait 3");
                    // Deleting in edit mode removed the last row, and a fresh visit still shows
                    // none.
                    Assert.Equal(0, Rows(PhoneSession.Run(phone, "back\ntap drawer\nitem right_drawer 0\nwait 3\nscreen"), "inboxListView"));
                }
                finally
                {
                    phone.Stop();
                }
            }
        }

        [Fact]
        public void NotificationsAreCountedOnTheNetworkTabListedAndOneIsDismissed()
        {
            using (var session = new PhoneSession())
            {
                var ann = session.Register("ann@example.com", "secret1", "ann");
                var bob = session.Register("bob@example.com", "secret1", "bob");
                var carl = session.Register("carl@example.com", "secret1", "carl");
                var service = new ServiceHandler();
                // These three calls leave two cards for the account that logs in: one acceptance
                // of its request and one incoming request.
                service.AddFriend(bob.Session.SessionId, ann.User.UserId.ToString());
                service.AcceptFriend(ann.Session.SessionId, bob.User.UserId.ToString());
                service.AddFriend(carl.Session.SessionId, bob.User.UserId.ToString());
                var phone = session.StartPhone();
                try
                {
                    LogIn(phone, "bob@example.com");
                    // The Network tab's badge counts both cards.
                    Assert.Contains("notificationsButton Button \"2\"", PhoneSession.Run(phone, "tap networkingButton\nwait 2\nscreen"));

                    string cards = PhoneSession.Run(phone, "tap notificationsButton\nwait 3\nscreen");
                    Assert.Contains("activity: NotificationsActivity", cards);
                    Assert.Equal(2, Rows(cards, "CurrentListView"));
                    Assert.Contains("\"ann accepted your friend request.\"", cards);

                    // Dismisses the second card, the acceptance, and leaves the request.
                    string left = PhoneSession.Run(phone, "tap declineButton#1\nwait 3\nscreen");
                    Assert.Equal(1, Rows(left, "CurrentListView"));
                    Assert.DoesNotContain("ann accepted", left);
                    var filter = new Filters.NotificationsFilter { CallerApp = 1, UserId = bob.User.UserId.Value, NoWindowFilter = true };
                    // The service also holds just one notification for that account.
                    Assert.Single(service.GetFilteredNotifications(bob.Session.SessionId, filter));
                    // Back on the Network tab, the badge shows the new count.
                    Assert.Contains("notificationsButton Button \"1\"", PhoneSession.Run(phone, "tap gps_back_button\nwait 2\nscreen"));

                    // A dismissal the service cannot take is reported, and the loading overlay goes.
                    var dee = session.Register("dee@example.com", "secret1", "dee");
                    // Produces a fresh acceptance card, so the list has a card to dismiss after
                    // the backend is gone.
                    service.AddFriend(bob.Session.SessionId, dee.User.UserId.ToString());
                    service.AcceptFriend(dee.Session.SessionId, bob.User.UserId.ToString());
                    Assert.Contains("\"dee accepted your friend request.\"", PhoneSession.Run(phone, "tap notificationsButton\nwait 3\nscreen"));
                    // Stops the backend while the notifications screen is open, so the next
                    // dismissal cannot reach the service.
                    session.Dispose();
                    string refused = PhoneSession.Run(phone, "tap declineButton#0\nwait 3\nscreen");
                    Assert.Contains("dialog: AlertDialog \"Could not delete notification\"", refused);
                    // The loading overlay must be gone even though the call failed.
                    Assert.DoesNotContain("hud: Loading...", refused);
                }
                finally
                {
                    phone.Stop();
                }
            }
        }

        [Fact]
        public void HydrationReminderSetInSettingsPostsANotificationThatOpensTheApp()
        {
            using (var session = new PhoneSession())
            {
                session.Register("ann@example.com", "secret1", "ann");
                var phone = session.StartPhone();
                try
                {
                    LogIn(phone, "ann@example.com");
                    // Opens settings from drawer item 7, turns the reminder on, and saves.
                    PhoneSession.Run(phone, "tap drawer\nitem right_drawer 7\nwait 3\ncheck notificationSwitch on\nmenu action_save\nwait 3");
                    // The phone is run directly here: firing every alarm must report exactly one.
                    Assert.Equal("fired 1", phone.Run("alarm all"));
                    Assert.Contains("notification: #1 Hydration Notification: Don't forget to track your hydration!", phone.Run("screen"));
                    // Opening the posted notification starts the app on its main screen.
                    Assert.Contains("activity: MainScreenActivity", PhoneSession.Run(phone, "notification 1\nwait 5\nscreen"));
                }
                finally
                {
                    phone.Stop();
                }
            }
        }

        // The database rules run on the app's DatabaseHelper in this process.

        static DbNotificationMessage Message(long id) =>
            new DbNotificationMessage { NotificationID = id, NotificationTypeID = 12, Text = "m" + id, AddedOn = "2024-05-01T10:00:00" };

        [Fact]
        public void InboxMessagesStayDeletedAndKeepTheirReadStateWhenFetchedAgain()
        {
            // Sets HOME to the shared database folder and creates the database. Rows from earlier
            // tests can remain there, which is why the ids used here are above 100.
            LocalDatabase.Use();
            DatabaseHelper.InsertNotificationMessages(new[] { 101L, 102, 103 }.Select(Message).ToList());
            DatabaseHelper.MarkReadNotificationMessage(101);
            DatabaseHelper.DeleteNotificationMessage(102);
            DatabaseHelper.UpdateNotificationMessage(103, true);
            // Setting the read flag on and then off leaves message 103 unread.
            DatabaseHelper.UpdateNotificationMessage(103, false);
            // The service sends every message again, unread.
            DatabaseHelper.InsertNotificationMessages(new[] { 101L, 102, 103 }.Select(Message).ToList());

            // The filter keeps only this test's ids. Message 102 must be missing because it was
            // deleted, even though it was inserted again.
            var shown = DatabaseHelper.GetNotificationMessages().Where(m => m.NotificationID > 100).ToList();
            // The expected order is 103 first and then 101. The read states carry over the
            // re-insert: 101 stays read and 103 stays unread.
            Assert.Equal(new long?[] { 103, 101 }, shown.Select(m => m.NotificationID));
            Assert.Equal(new bool?[] { false, true }, shown.Select(m => m.IsRead));
        }

        [Fact]
        public void ADatabaseResetLeavesNoInboxMessagesOrDuplicateNotifications()
        {
            LocalDatabase.Use();
            DatabaseHelper.InsertNotificationMessage(Message(201));
            Assert.Contains(DatabaseHelper.GetNotificationMessages(), m => m.NotificationID == 201);
            DatabaseHelper.DeleteDatabaseIfItAlreadyExists();
            DatabaseHelper.CreateDatabase();
            Assert.Empty(DatabaseHelper.GetNotificationMessages());

            // Two writers storing the service's list (login and the refresh) keep one row a notification.
            var cards = new[] { 7L, 8 }.Select(id => new DbNotification { NotificationID = id, NotificationTypeID = 11 }).ToList();
            DatabaseHelper.InsertNotifications(cards);
            // Inserts the same ids again as new objects, so the check does not depend on reusing
            // the first instances. Ids 7 and 8 must still give only two rows.
            DatabaseHelper.InsertNotifications(cards.Select(c => new DbNotification { NotificationID = c.NotificationID, NotificationTypeID = 11 }).ToList());
            Assert.Equal(2, DatabaseHelper.GetNotifications().Count);
        }
    }
}
