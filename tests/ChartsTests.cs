/*
 * Checks the history charts end to end. Each phone test registers a fresh account, posts today's
 * measurements to the service, starts an isolated phone and logs in, then drives it with a text
 * script (tap, type, drag, wait, back, screen) and searches the returned screen dump for widget
 * lines. The phone is stopped in a finally block and the session is disposed by using, so a failed
 * assertion still shuts both down. The last test calls DatabaseHelper in this process on a local
 * database, checking the week sums and averages behind the charts with fixed dates.
 */
using System;
using System.IO;
using System.Linq;
using DalveTia;
using GalriVel;
using Phone;
using SQLite;
using Xunit;

namespace Tests
{
    /// <summary>History charts: each metric's week chart, deleting today's water, the help overlays.</summary>
    public class ChartsTests
    {
        // The service's measurement types (Converter.ToMeasurementType of the app's stored types).
        const short Calories = 1, Water = 2, Steps = 4;

        /// <summary>
        /// Registers an account, sends today's measurements to the service as another phone of the user would,
        /// and logs in on a phone of its own (the day's sync brings them into its database).
        /// </summary>
        static IsolatedDevice LoggedIn(PhoneSession session, string dir, out LoginReturn login, params (short Type, decimal Value)[] measures)
        {
            // An eight-hex-digit suffix gives each call its own email and account.
            string name = "c" + Guid.NewGuid().ToString("N").Substring(0, 8);
            login = session.Register(name + "@example.com", "secret1", name);
            new ServiceHandler().RegisterMultipleMeasurements(login.Session.SessionId, measures.Select((m, i) =>
            {
                // Measurements are placed 20 minutes apart from midnight, with start equal to end.
                // Four of them fall at 00:00, 00:20, 00:40 and 01:00.
                string at = DateTime.Today.AddMinutes(20 * i).ToString("yyyy-MM-ddTHH:mm:ss");
                return new Measurement { MeasurementTypeId = m.Type, ValueMetric = m.Value, MeasurementStart = at, MeasurementEnd = at };
            }).ToList());
            // A null folder is passed by tests that never open the phone's files.
            var phone = session.StartPhone(dir);
            // The wait after login leaves time for the day's sync to bring the posted measurements
            // into the phone's database.
            PhoneSession.Run(phone, "tap btnLogin\ntype emailEditText " + name + "@example.com\ntype passwordEditText secret1\ntap loginButton\nwait 5");
            return phone;
        }

        [Fact]
        public void EachMetricsWeekChartShowsTheDaysFiguresFromTheDatabase()
        {
            using (var session = new PhoneSession())
            {
                // Water adds up to 500 + 250 = 750 ml.
                var phone = LoggedIn(session, null, out _, (Water, 500m), (Water, 250m), (Steps, 2500m), (Calories, 300m));
                try
                {
                    // 750 ml is 25 oz; the week average counts the days with water (today), the personal one all seven.
                    // Steps give the active time: one 20-minute epoch with steps.
                    string chart = PhoneSession.Run(phone, "tap progress_bar_hydration\nwait 3\nscreen");
                    Assert.Contains("textChartName TextView \"Hydration\"", chart);
                    Assert.Contains("chart_progressBarMainValue TextView \"25 oz\"", chart);
                    Assert.Contains("weekAverageValue TextView \"25\"", chart);
                    // 25 oz over seven days is about 3.6, shown as 4.
                    Assert.Contains("personalAverageValue TextView \"4\"", chart);
                    // The count is of water entries (two), not of days with water.
                    Assert.Contains("timesTrackedValue TextView \"2\"", chart);
                    // Each tuple names a ring to tap, the chart title it should open, and one line
                    // expected on that chart.
                    foreach (var (ring, name, figure) in new[]
                    {
                        ("progress_bar_steps", "Steps", "chart_progressBarMainValue TextView \"2500\""),
                        ("progress_bar_calories_burned", "Calories", "chart_progressBarMainValue TextView \"300\""),
                        ("progress_bar_active", "Activity", "chart_progressBarMainValue TextView \"0h20\""),
                        ("progress_bar_sleep", "Sleep", "weekAverageLabel TextView \"sleep time\""),
                        ("progress_bar_weight", "Weight", "chartProgressBarMainValue TextView \"176.4\"")
                    })
                    {
                        // The chart's own back button, once the band or scale offer (a dialog) is closed.
                        chart = PhoneSession.Run(phone, (chart.Contains("dialog:") ? "back\n" : "") + "tap back_to_dashboard\nwait 1\ntap " + ring + "\nwait 3\nscreen");
                        Assert.Contains("textChartName TextView \"" + name + "\"", chart);
                        Assert.Contains(figure, chart);
                    }
                }
                finally
                {
                    phone.Stop();
                }
            }
        }

        [Fact]
        public void AStepsDayAboveTheGoalRaisesTheChartsScaleAboveIt()
        {
            using (var session = new PhoneSession())
            {
                var phone = LoggedIn(session, null, out _, (Steps, 12500m));
                try
                {
                    string chart = PhoneSession.Run(phone, "tap progress_bar_steps\nwait 3\nscreen");
                    // 12500 gives a scale of 16000 in quarters; the labelled lines are its lower three.
                    Assert.Contains("textView3 TextView \"8000\"", chart);
                    // Quarters of 16000 fall at 4000, 8000 and 12000; the test checks the upper
                    // two.
                    Assert.Contains("textView5 TextView \"12000\"", chart);
                }
                finally
                {
                    phone.Stop();
                }
            }
        }

        [Fact]
        public void DeletingTodaysWaterRemovesItFromTheListTheDatabaseAndTheService()
        {
            using (var session = new PhoneSession())
            {
                // A named temporary folder lets the test open the phone's database file
                // afterwards.
                string dir = Path.Combine(Path.GetTempPath(), "dalvetia-test-" + Guid.NewGuid().ToString("N"));
                var phone = LoggedIn(session, dir, out var login, (Water, 500m), (Water, 250m));
                try
                {
                    string list = PhoneSession.Run(phone, "tap progress_bar_hydration\nwait 3\ntap editButtonOnChart\nwait 1\nscreen");
                    Assert.Contains("emListView ListView rows=2", list);
                    // Removing the 500 ml row leaves 250 ml, about 8.5 oz, shown as 8 oz.
                    list = PhoneSession.Run(phone, "tap emRemoveMeasurement\nwait 3\nscreen");
                    Assert.Contains("emListView ListView rows=1", list);
                    Assert.Contains("emHeadlineText TextView \"8 oz\"", list);
                    // sqlite-net's second argument false means DateTime values are not stored as
                    // ticks. Only the 250 row of stored type 2 should remain.
                    using (var db = new SQLiteConnection(Path.Combine(dir, "Documents", "pivotal.db"), false))
                        Assert.Equal(new[] { 250m }, db.Table<DbMeasurement>().Where(m => m.MeasurementTypeId == 2).ToList().Select(m => m.Value));
                    var kept = new ServiceHandler().GetFilteredMeasurements(login.Session.SessionId,
                        new Filters.MeasurementsFilter { StartDate = DateTime.Today.ToString("yyyy-MM-ddTHH:mm:ss") });
                    Assert.Equal(new[] { 250m }, kept.Where(m => m.MeasurementTypeId == Water).Select(m => m.ValueMetric.Value));
                    // Water logged with the ruler since the last sync is not on the service; its delete still goes through.
                    list = PhoneSession.Run(phone, "back\nwait 2\ntap back_to_dashboard\nwait 2\ndrag textScrollView 380\nwait\ntap progress_bar_hydration\nwait 3\ntap editButtonOnChart\nwait 1\nscreen");
                    Assert.Contains("emListView ListView rows=2", list);
                    list = PhoneSession.Run(phone, "tap emRemoveMeasurement#1\nwait 3\nscreen");
                    Assert.Contains("emListView ListView rows=1", list);
                    // The dashboard still showing 8 oz confirms that the ruler entry, not the
                    // synced one, was removed.
                    Assert.Contains("hydration_list_number TextView \"8 oz\"", PhoneSession.Run(phone, "back\nwait 2\ntap back_to_dashboard\nwait 2\nscreen"));
                }
                finally
                {
                    phone.Stop();
                }
            }
        }

        [Fact]
        public void HelpOverlaysPageAndClose()
        {
            using (var session = new PhoneSession())
            {
                // No measurements are posted, because only the help overlays are checked.
                var phone = LoggedIn(session, null, out _);
                try
                {
                    string help = PhoneSession.Run(phone, "tap tooltip_button\nscreen");
                    Assert.Contains("activity: OverlayMainScreenActivity", help);
                    Assert.Contains("nextButton Button", help);
                    help = PhoneSession.Run(phone, "tap nextButton\nscreen");
                    // The main overlay has two pages; the second has no next button, only done.
                    Assert.DoesNotContain("nextButton", help);
                    Assert.Contains("activity: MainScreenActivity", PhoneSession.Run(phone, "tap doneButton\nscreen"));

                    help = PhoneSession.Run(phone, "tap progress_bar_weight\nwait 3\ntap FirstLoginNoThanks\ntap removeButton\nscreen");
                    Assert.Contains("activity: OverlayWeightDetailActivity", help);
                    // The weight chart's overlay shows a next button on its first three pages, and
                    // it is gone on the fourth.
                    help = PhoneSession.Run(phone, "tap nextButton\ntap nextButton\nscreen");
                    Assert.Contains("nextButton Button", help);
                    Assert.DoesNotContain("nextButton", PhoneSession.Run(phone, "tap nextButton\nscreen"));
                    // Cancel closes the overlay and returns to the chart.
                    Assert.Contains("activity: ChartActivity", PhoneSession.Run(phone, "tap cancelButton\nscreen"));
                }
                finally
                {
                    phone.Stop();
                }
            }
        }

        // The database rules run on the app's DatabaseHelper in this process.
        [Fact]
        public void WeekFiguresSumEachDaysMeasurementsAndAverageTheWeekAgainstTheWeekBefore()
        {
            LocalDatabase.Use();
            // Wiping the table keeps rows from earlier runs out of the sums.
            DatabaseHelper.DbConnection.DeleteAll<DbMeasurement>();
            DatabaseHelper.DbConnection = null;
            var sunday = new DateTime(2024, 5, 5);
            // 5 May 2024 is a Sunday, and the week's first entry is that same day.
            Assert.Equal(sunday, DatabaseHelper.GetWeeklyDisplayData(sunday).DisplayData[0].dayOfWeek);

            // Places a 20-minute measurement the given days after Sunday, at the given hour.
            void At(int day, int hour, Action<DateTime, DateTime> insert) => insert(sunday.AddDays(day).AddHours(hour), sunday.AddDays(day).AddHours(hour).AddMinutes(20));
            At(1, 10, (s, e) => MeasurementsHelper.InsertHydration(500, s, e));
            At(1, 14, (s, e) => MeasurementsHelper.InsertHydration(250, s, e));
            At(3, 9, (s, e) => MeasurementsHelper.InsertHydration(1000, s, e));
            // Five days before Sunday is the previous Tuesday, which sits at index 2 of the week
            // before.
            At(-5, 9, (s, e) => MeasurementsHelper.InsertHydration(600, s, e));
            // The first epoch of a type is kept even at 0: it counts for no active time.
            At(1, 8, (s, e) => MeasurementsHelper.InsertSteps(0, s, e));
            // Monday's steps are a 0 epoch at 8:00 and 1200 at 8:20; only the second counts as 20
            // minutes of activity.
            At(1, 8, (s, e) => MeasurementsHelper.InsertSteps(1200, s.AddMinutes(20), e.AddMinutes(20)));
            At(4, 12, (s, e) => MeasurementsHelper.InsertSteps(2000, s, e));
            At(1, 8, (s, e) => MeasurementsHelper.InsertCalories(90, s, e));
            // Monday's calories sum to 90 + 65 = 155.
            At(1, 9, (s, e) => MeasurementsHelper.InsertCalories(65, s, e));
            At(2, 1, (s, e) => MeasurementsHelper.InsertSleepMovements(30, s, e));
            // The two sleep epochs on Tuesday at 1:00 and 1:20 come out as 20 minutes of sleep.
            At(2, 1, (s, e) => MeasurementsHelper.InsertSleepMovements(0, s.AddMinutes(20), e.AddMinutes(20)));

            var week = DatabaseHelper.GetWeeklyDisplayData(sunday);
            Assert.Equal(new float[] { 0, 750, 0, 1000, 0, 0, 0 }, week.DisplayData.Select(d => d.Hydration.MeasurementValue));
            Assert.Equal(new float[] { 0, 1200, 0, 0, 2000, 0, 0 }, week.DisplayData.Select(d => d.Steps.MeasurementValue));
            Assert.Equal(new float[] { 0, 20, 0, 0, 20, 0, 0 }, week.DisplayData.Select(d => d.Activity.MeasurementValue));
            Assert.Equal(new float[] { 0, 155, 0, 0, 0, 0, 0 }, week.DisplayData.Select(d => d.Calories.MeasurementValue));
            Assert.Equal(new float[] { 0, 0, 20, 0, 0, 0, 0 }, week.DisplayData.Select(d => d.Sleep.MeasurementValue));

            // Week average over the days with water, personal average over all seven, best day, the week before's average.
            var water = week.UserAverageData.AvgHydration;
            // 875 is (750 + 1000) / 2 days with water; 250 is 1750 / 7; the best day is 1000; and
            // the week before holds only 600.
            Assert.Equal(new[] { 875, 250, 1000, 600 }, new[] { water.WeekAverage, water.PersonalAverage, water.PersonalBest, water.VSweekBefore });
            Assert.Equal(600f, DatabaseHelper.GetWeeklyDisplayData(sunday.AddDays(-7)).DisplayData[2].Hydration.MeasurementValue);

            // The hourly mini chart: steps by the hour their epoch ended.
            var hourly = DatabaseHelper.GetDailyBasedMeasurements((int)DBEnums.MeasurementType.Steps, sunday.AddDays(1));
            Assert.Equal(24, hourly.Count);
            // Both Monday step epochs end between 8:20 and 8:40, so hour 8 holds their sum, 1200.
            Assert.Equal(1200f, hourly[8].Value);
        }
    }
}
