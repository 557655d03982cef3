/*
 * Checks the nutrition screen against the app's SQLite database on a phone logged in through the
 * in-process backend. The first test moves two slider cards, reads the saved servings from
 * DbMeasurement, then reopens the screen to see them shown again. The second test writes five
 * servings at set hours straight into the database and checks how the bar chart groups them.
 */
using System;
using System.IO;
using System.Linq;
using DalveTia;
using Phone;
using SQLite;
using Xunit;

namespace Tests
{
    /// <summary>Nutrition: NutritionActivity's slider cards, the stored servings and the bar chart.</summary>
    public class NutritionTests
    {
        /// <summary>
        /// Opens the drawer, picks entry 2 of right_drawer and waits for the nutrition screen to
        /// load.
        /// </summary>
        const string OpenNutrition = "tap drawer\nitem right_drawer 2\nwait 2";

        /// <summary>
        /// Registers the fixed account on the session's backend and logs in on a phone started on
        /// the given folder, so the caller can open its database.
        /// </summary>
        static IsolatedDevice LogIn(PhoneSession session, string dir)
        {
            session.Register("ann@example.com", "secret1", "ann");
            var phone = session.StartPhone(dir);
            PhoneSession.Run(phone, "tap btnLogin\ntype emailEditText ann@example.com\ntype passwordEditText secret1\ntap loginButton\nwait 5");
            return phone;
        }

        /// <summary>
        /// Passing false makes sqlite-net store DateTime columns as text instead of ticks; the rows
        /// inserted by the chart test are written with this setting. The caller disposes the
        /// connection.
        /// </summary>
        static SQLiteConnection Db(string dir) => new SQLiteConnection(Path.Combine(dir, "Documents", "pivotal.db"), false);

        [Fact]
        public void GrainAndFruitServingsAreStoredAndShownAgainAfterReopening()
        {
            using (var session = new PhoneSession())
            {
                string dir = Path.Combine(Path.GetTempPath(), "dalvetia-test-" + Guid.NewGuid().ToString("N"));
                var phone = LogIn(session, dir);
                try
                {
                    // The card's track runs 520 px past its 120 px handle: 208 px is 2 servings, 156 px is 1½.
                    PhoneSession.Run(phone, OpenNutrition + "\ndrag HorizontalScroll#0 328\ndrag HorizontalScroll#1 276\nwait 1\ntap back_to_dashboard\nwait 1");
                    // Read after tapping back to the dashboard. Each drag is the handle's 120 px
                    // plus the track distance: 328 − 120 = 208 px gives 2 servings and 276 − 120 =
                    // 156 px gives 1½, which is 104 px per serving.
                    using (var db = Db(dir))
                    {
                        // Single below needs exactly one nutrition row per subtype, so a slider
                        // that saved twice would fail the test.
                        var servings = db.Table<DbMeasurement>().Where(m => m.MeasurementTypeId == (short)DBEnums.MeasurementType.Nutrition).ToList();
                        Assert.Equal(2m, servings.Single(m => m.MeasurementSubtypeId == (short)DBEnums.MeasureSubtype.Grains).Value);
                        Assert.Equal(1.5m, servings.Single(m => m.MeasurementSubtypeId == (short)DBEnums.MeasureSubtype.Fruits).Value);
                    }

                    // Reopens the screen from the dashboard; the values must now come from
                    // storage, and the dairy card, never moved, shows 0.
                    string shown = PhoneSession.Run(phone, OpenNutrition + "\nscreen");
                    Assert.Contains("activity: NutritionActivity", shown);
                    Assert.Contains("grain_value AutoSizeTextView \"2 / ", shown);
                    Assert.Contains("fruit_value AutoSizeTextView \"1½ / ", shown);
                    Assert.Contains("currentValue TextView \"2 oz\"", shown);
                    Assert.Contains("currentValue TextView \"1½ cups\"", shown);
                    Assert.Contains("dairy_value AutoSizeTextView \"0 / ", shown);
                }
                finally
                {
                    phone.Stop();
                }
            }
        }

        [Fact]
        public void TheBarChartGroupsTheDaysServingsByTimeOfDay()
        {
            using (var session = new PhoneSession())
            {
                string dir = Path.Combine(Path.GetTempPath(), "dalvetia-test-" + Guid.NewGuid().ToString("N"));
                var phone = LogIn(session, dir);
                try
                {
                    // Midnight today, so each insert lands at the listed hour of the current day.
                    var today = DateTime.Today;
                    using (var db = Db(dir))
                        foreach (var (hour, subtype, value) in new[] { (2, DBEnums.MeasureSubtype.Grains, 1m), (8, DBEnums.MeasureSubtype.Fruits, 1.5m),
                            (12, DBEnums.MeasureSubtype.Dairy, 2m), (19, DBEnums.MeasureSubtype.Proteins, 3m), (23, DBEnums.MeasureSubtype.Vegetables, 0.5m) })
                            db.Insert(new DbMeasurement { MeasurementStart = today.AddHours(hour), MeasurementEnd = today.AddHours(hour), SynchronizationTime = today.AddHours(hour),
                                MeasurementTypeId = (short)DBEnums.MeasurementType.Nutrition, MeasurementSubtypeId = (short)subtype, Value = value });

                    // One reading per time group in subtype order grains, fruits, dairy,
                    // vegetables, proteins: hour 2 puts 1 in the first slot of group one, hour 8
                    // puts 1.5 in the second slot of group two, hour 12 puts 2 under Afternoon,
                    // hour 19 puts 3 in the fifth slot under Evening, and hour 23 puts 0.5 in the
                    // fourth slot of the last group.
                    Assert.Contains("barChart1 BarChartView bars Morning 1 0 0 0 0 | 0 1.5 0 0 0 | Afternoon 0 0 2 0 0 | Evening 0 0 0 0 3 | 0 0 0 0.5 0",
                        PhoneSession.Run(phone, OpenNutrition + "\nscreen"));
                }
                finally
                {
                    phone.Stop();
                }
            }
        }
    }
}
