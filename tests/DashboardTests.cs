/*
 * Checks the dashboard, drawer, profile and network tabs end to end. The App helper registers an
 * account, sends goals and today's measurements to the service, starts a phone in a per-account
 * temporary folder and logs in. Restart reopens the phone on that same folder so saved data can be
 * checked. Tests send scripts through Do and look for widget lines in the returned screen text,
 * with App disposed by using. The last two tests pin the flower's arithmetic: each ring is the
 * day's total against today's goal, and My Progress averages the rings whose goals are set, each
 * capped at 100.
 */
using System;
using System.IO;
using System.Linq;
using GalriVel;
using Phone;
using Xunit;

namespace Tests
{
    public class DashboardTests
    {
        // Goal types (DBEnums.GoalType) and the service's measurement types (Converter.ToMeasurementType).
        const int CaloriesGoal = 1, HydrationGoal = 2, StepsGoal = 4, ActivityGoal = 6;
        const short Calories = 1, Water = 2, Steps = 4;

        /// <summary>
        /// An account with goals (metric, the same every day, or seven values Monday first) and today's measurements,
        /// both sent to the service as another phone of the user would, logged in on a phone of its own.
        /// </summary>
        sealed class App : IDisposable
        {
            public readonly PhoneSession Session = new PhoneSession();
            /// <summary>
            /// Name serves as the account name, the email prefix and the folder suffix.
            /// </summary>
            public readonly string Dir, Name = "u" + Guid.NewGuid().ToString("N").Substring(0, 8);
            public readonly LoginReturn Login;
            public IsolatedDevice Phone;

            /// <summary>
            /// With goals only, no measurements are sent and the account is registered today.
            /// </summary>
            public App(params (int Type, decimal[] Values)[] goals) : this(goals, new (short, decimal)[0]) { }

            public App((int Type, decimal[] Values)[] goals, params (short Type, decimal Value)[] measures) : this(0, goals, measures) { }

            /// <summary>The same, with the account registered the given days before today.</summary>
            public App(int registeredDaysAgo, (int Type, decimal[] Values)[] goals, params (short Type, decimal Value)[] measures)
            {
                Dir = Path.Combine(Path.GetTempPath(), "dalvetia-test-" + Name);
                Login = Session.Register(Name + "@example.com", "secret1", Name);
                // A value of 0 leaves the registration date as today.
                if (registeredDaysAgo > 0)
                    Session.Backdate(Login, registeredDaysAgo);
                string sid = Login.Session.SessionId;
                var service = new ServiceHandler();
                foreach (var g in goals)
                {
                    // The first value becomes the default goal, which makes a one-value array the
                    // same goal every day.
                    var set = service.RegisterGoal(sid, new Goal { GoalTypeId = g.Type, ValueMetric = g.Values[0] });
                    var values = g.Values.Select(v => v.ToString()).ToList();
                    // Only a seven-value array also sets per-day goals, passing the same list
                    // twice.
                    if (values.Count == 7)
                        service.UpdateGoalValuePerDay(sid, (int)set.GoalsDefaultID, values, values, null);
                }
                service.RegisterMultipleMeasurements(sid, measures.Select((m, i) =>
                {
                    string at = DateTime.Today.AddMinutes(20 * i).ToString("yyyy-MM-ddTHH:mm:ss");
                    return new Measurement { MeasurementTypeId = m.Type, ValueMetric = m.Value, MeasurementStart = at, MeasurementEnd = at };
                }).ToList());
                Phone = Session.StartPhone(Dir);
                Do("tap btnLogin\ntype emailEditText " + Name + "@example.com\ntype passwordEditText secret1\ntap loginButton\nwait 3");
            }

            public string Do(string commands) => PhoneSession.Run(Phone, commands);

            /// <summary>Quits the app and starts it again on the same data.</summary>
            public string Restart()
            {
                Phone.Stop();
                Phone = Session.StartPhone(Dir);
                // No login is typed, because the restarted app comes back signed in unless the
                // user logged out.
                return Do("wait\nscreen");
            }

            public void Dispose()
            {
                Phone.Stop();
                Session.Dispose();
            }
        }

        /// <summary>
        /// One value means the same goal every day.
        /// </summary>
        static decimal[] Each(decimal v) => new[] { v };

        [Fact]
        public void DashboardOpensOnTodayWithTheDaysValuesAgainstTheGoals()
        {
            using (var app = new App(new[] { (StepsGoal, Each(10000)) }, (Steps, 2500m)))
            {
                string screen = app.Do("screen");
                var today = DateTime.Today;
                // The header reads the weekday, then the short month and the day, as in "Monday,
                // Jun 3".
                Assert.Contains("textView TextView \"" + today.DayOfWeek + ", " + today.ToString("MMM") + " " + today.Day + "\"", screen);
                // The trailing newline makes the label end at the day number, so a search for 3
                // cannot match 30.
                Assert.Contains("Button \"" + today.Day + "\"\n", screen);
                Assert.Contains("textViewStepsNumber TextView \"2500\"", screen);
                // 2500 of 10000 steps is 25%.
                Assert.Contains("fragStepsListPercentage TextView \"25%\"", screen);
                // The sync spinner shown by the day's tap is hidden when the day's sync ends.
                Assert.DoesNotContain("indicatorSyncing", screen);
            }
        }

        [Fact]
        public void AnAccountFromAnEarlierWeekOpensOnThisWeeksDaysWithTodaysFigures()
        {
            // The account was registered seven days ago, so its first week lies before this one,
            // and no goals are set.
            using (var app = new App(7, new (int, decimal[])[0], (Steps, 2500m)))
            {
                string screen = app.Do("screen");
                Assert.Contains("Button \"" + DateTime.Today.Day + "\"\n", screen);
                Assert.Contains("textViewStepsNumber TextView \"2500\"", screen);
            }
        }

        [Fact]
        public void RulerLogsWaterAndWeightForTodayIntoTheCardsTheFlowerAndTheStore()
        {
            using (var app = new App((HydrationGoal, Each(2000))))
            {
                // 720 px screen at density 2: the ruler's track starts 120 px in; 520 px hold 24 oz, or 88 lbs around 176.4.
                string screen = app.Do("drag textScrollView 380\nwait\ndrag textScrollViewWeight 310\nwait\nscreen");
                Assert.Contains("hydration_list_number TextView \"12 oz\"", screen);
                // 12 oz is about 355 ml, and 355 of the 2000 ml goal is 17.7%, shown as 18%.
                Assert.Contains("hydration_list_percentage TextView \"18%\"", screen);
                Assert.Contains("textViewHydrationNumber TextView \"12\"", screen);
                Assert.Contains("wght_list_number TextView \"170 lbs\"", screen);
                Assert.Contains("textViewWeightNumber TextView \"170.0\"", screen);
                screen = app.Restart();
                Assert.Contains("hydration_list_number TextView \"12 oz\"", screen);
                // After the restart the weight card shows one decimal (170.0), where just after
                // the drag it showed 170.
                Assert.Contains("wght_list_number TextView \"170.0 lbs\"", screen);
            }
        }

        [Fact]
        public void DrawerShowsTheUserAndOpensEachItemsScreen()
        {
            using (var app = new App())
            {
                string drawer = app.Do("tap drawer\nscreen");
                Assert.Contains("userName TextView \"Test User\"", drawer);
                Assert.Contains("desc TextView \"Last synced: N/A\"", drawer);
                Assert.Contains("textViewVersionNumber TextView \"1.0\"", drawer);
                // The membership the service reports: unpaid, expired when the account was registered.
                Assert.Contains("textViewSubscriptionDays TextView \"Membership: 0 days\"", drawer);
                // Indexes follow the drawer's rows. A null marks a row that opens no new screen,
                // and those rows are checked below.
                var screens = new[] { "InboxActivity", null, "NutritionActivity", null, "GoalSettingsActivity", "EditProfileActivity", "DeviceManagerActivity", "SettingsActivity" };
                for (int i = 0; i < screens.Length; i++)
                    if (screens[i] != null)
                    {
                        Assert.Contains("activity: " + screens[i], app.Do("tap drawer\nitem right_drawer " + i + "\nwait\nscreen"));
                        app.Do("back\nwait");
                    }
                // Row 8 starts a VIEW intent rather than an activity of the app.
                Assert.Contains("started: activity Intent { act=android.intent.action.VIEW", app.Do("tap drawer\nitem right_drawer 8\nscreen"));
                // Row 3 switches to the network tab, and row 1 returns to the dashboard.
                Assert.Contains("notificationsButton", app.Do("tap drawer\nitem right_drawer 3\nscreen"));
                Assert.Contains("textViewStepsNumber", app.Do("tap dashboardButton\ntap drawer\nitem right_drawer 1\nscreen"));
            }
        }

        [Fact]
        public void ProfileTabShowsTheUserAndTheSavedEditsAndLogOutEndsAutoLogin()
        {
            using (var app = new App())
            {
                string profile = app.Do("tap profileButton\nscreen");
                Assert.Contains("UserFullName TextView \"" + app.Name + "\"", profile);
                Assert.Contains("UserLocation TextView \"Austin, TX\"", profile);
                profile = app.Do("tap editProfileButton\nwait\ntype cityEditText Eagle\ntype lastNameEditText Moss\ntap saveProfileButton\nwait 2\nscreen");
                Assert.Contains("UserLocation TextView \"Eagle, TX\"", profile);
                Assert.Contains("activity: MainActivity", app.Do("tap logoutButton\nwait\nscreen"));
                // After a logout, a restart stays on the login screen.
                Assert.Contains("activity: MainActivity", app.Restart());
                // A private profile is labelled so.
                var user = app.Login.User;
                user.IsPublic = false;
                new ServiceHandler().UpdateProfile(app.Login.Session.SessionId, user);
                // Logging in again loads the profile change made on the service.
                profile = app.Do("tap btnLogin\ntype emailEditText " + app.Name + "@example.com\ntype passwordEditText secret1\ntap loginButton\nwait 3\ntap profileButton\nscreen");
                Assert.Contains("UserPrivacy TextView \"Private\"", profile);
            }
        }

        [Fact]
        public void NetworkTabShowsTheFriendsFrameAndTheNotificationCount()
        {
            using (var app = new App())
            {
                var other = app.Session.Register("friend@example.com", "secret1", "friend");
                // The friend request from the other account is the one notification expected.
                new ServiceHandler().AddFriend(other.Session.SessionId, app.Login.User.UserId.ToString());
                // Notifications arrive with the next login.
                app.Restart();
                string network = app.Do("tap networkingButton\nwait\nscreen");
                Assert.Contains("notificationsButton Button \"1\"", network);
                Assert.Contains("friendsLabel TextView \"Friends\"", network);
                Assert.Contains("addFriendEditView EditText", network);
            }
        }

        // ---- The rules the flower rests on: each ring's percentage of today's goal (GetGoalValuesForDate,
        // GetDailyProgress) and My Progress, the mean over the goals that are on, each counted up to 100. ----

        [Fact]
        public void ProgressIsTheDaysTotalAgainstTheGoalAndTheScoreAveragesTheCappedPercentages()
        {
            var goals = new[] { (StepsGoal, Each(10000)), (ActivityGoal, Each(60)), (HydrationGoal, Each(2000)), (CaloriesGoal, Each(2000)) };
            // Steps add up to 1500 + 1000 = 2500, which is 25% of 10000. Water is 3000 of 2000
            // (150%), and calories are 1000 of 2000 (50%).
            using (var app = new App(goals, (Steps, 1500m), (Steps, 1000m), (Water, 3000m), (Calories, 1000m)))
            {
                string screen = app.Do("screen");
                Assert.Contains("fragStepsListPercentage TextView \"25%\"", screen);
                // Activity: each step record is a 20-minute session, 40 of 60 minutes.
                Assert.Contains("fragActivityListPercentage TextView \"66%\"", screen);
                Assert.Contains("hydration_list_percentage TextView \"150%\"", screen);
                Assert.Contains("cal_list_percentage TextView \"50%\"", screen);
                // (25 + 66 + 100 + 50) / 4
                Assert.Contains("textViewMyResultsNumber TextView \"60%\"", screen);
            }
        }

        [Fact]
        public void TodaysGoalIsItsWeekdaysValueAndGoalsThatAreOffDoNotCount()
        {
            var days = new decimal[] { 1000, 2000, 3000, 4000, 5000, 6000, 8000 };
            // Sunday is DayOfWeek 0, which maps to index (0 + 6) % 7 = 6 (8000), and Monday maps
            // to 0 (1000). Decimal division cast to int truncates, so on Wednesday 2000 * 100 /
            // 3000 gives 66.
            int percent = (int)(2000 * 100 / days[((int)DateTime.Today.DayOfWeek + 6) % 7]);
            using (var app = new App(new[] { (StepsGoal, days) }, (Steps, 2000m), (Water, 500m)))
            {
                string screen = app.Do("screen");
                Assert.Contains("fragStepsListPercentage TextView \"" + percent + "%\"", screen);
                // Water has no goal set, so it shows 0% and is left out of the score. The score is
                // then steps alone, capped at 100, so a Monday's 200% gives 100.
                Assert.Contains("hydration_list_percentage TextView \"0%\"", screen);
                Assert.Contains("textViewMyResultsNumber TextView \"" + Math.Min(100, percent) + "%\"", screen);
            }
        }
    }
}
