using System;
using System.IO;
using System.Linq;
using DalveTia;
using Phone;
using SQLite;
using Xunit;

namespace Tests
{
    /// <summary>Personal goals: GoalSettingsActivity, its pickers, the local goals and the service's.</summary>
    public class GoalsTests
    {
        /// <summary>Logs ann in on a phone with that data folder and opens Goals from the drawer.</summary>
        static IsolatedDevice OpenGoals(PhoneSession session, string dir)
        {
            var phone = session.StartPhone(dir);
            // Item 4 of the right drawer is Goals; the five-second wait lets the login finish
            // before the drawer is used.
            PhoneSession.Run(phone, "tap btnLogin\ntype emailEditText ann@example.com\ntype passwordEditText secret1\ntap loginButton\nwait 5\ntap drawer\nitem right_drawer 4\nwait 1");
            return phone;
        }

        /// <summary>
        /// Each phone gets its own new data folder, so no test reads another test's database.
        /// </summary>
        static string NewDir() => Path.Combine(Path.GetTempPath(), "dalvetia-test-" + Guid.NewGuid().ToString("N"));

        static DbGoal[] LocalGoals(string dir)
        {
            using (var db = new SQLiteConnection(Path.Combine(dir, "Documents", "pivotal.db"), false))
                return db.Table<DbGoal>().ToArray();
        }

        [Fact]
        public void SleepWeightAndFruitGoalsAreSavedLocallyAndComeBackOnAFreshLogin()
        {
            using (var session = new PhoneSession())
            {
                session.Register("ann@example.com", "secret1", "ann");
                string dir = NewDir();
                var phone = OpenGoals(session, dir);
                try
                {
                    string saved = PhoneSession.Run(phone, @"check SleepSwitch on
                        tap SleepEverydayValue
                        pick hoursPicker 7
                        pick minutesPicker 30
                        tap doneButton
                        check WeightSwitch on
                        tap WeightGoalValue
                        pick loseGainPicker lose
                        pick weightPicker 10 lbs
                        tap doneButton
                        check NutritionSwitch on
                        tap FruitGoal
                        pick loseGainPicker 2
                        pick weightPicker .5
                        tap doneButton
                        menu ActionBarItem1
                        wait 3
                        screen");
                    Assert.Contains("activity: MainScreenActivity", saved);
                    Assert.Contains("toast: Goals successfully saved", saved);
                    var goals = LocalGoals(dir);
                    // Sleep is stored in minutes: 7h30 is 7 × 60 + 30 = 450.
                    Assert.Equal(450f, goals.Single(g => g.GoalTypeId == (int)DBEnums.GoalType.Sleep).SundayValue);
                    // The weight goal is stored as a target in kg: 80 less 10 lbs × 0.453592 gives
                    // 75.464, checked to 3 places.
                    Assert.Equal(80 - 10 * 0.453592, goals.Single(g => g.GoalTypeId == (int)DBEnums.GoalType.Weight).MondayValue, 3);
                    // The fruit goal is the two pickers added together: 2 + .5 = 2.5.
                    Assert.Equal(2.5f, goals.Single(g => g.GoalTypeId == (int)DBEnums.GoalType.Fruit).MondayValue);
                }
                finally
                {
                    phone.Stop();
                }

                // A new data folder has no local goals, so whatever the screen shows must have
                // come from the service.
                var fresh = OpenGoals(session, NewDir());
                try
                {
                    string shown = fresh.Run("screen");
                    Assert.Contains("SleepEverydayValue TextView \"7h30\"", shown);
                    Assert.Contains("WeightGoalValue TextView \"lose 10 lbs\"", shown);
                    Assert.Contains("FruitGoal TextView \"2.5\"", shown);
                    // A goal that was never switched on comes back switched off.
                    Assert.Contains("StepsSwitch Switch [ ]", shown);
                }
                finally
                {
                    fresh.Stop();
                }
            }
        }

        [Fact]
        public void AnEmptyStepsFieldSavesAStepsGoalOfZero()
        {
            using (var session = new PhoneSession())
            {
                session.Register("ann@example.com", "secret1", "ann");
                string dir = NewDir();
                var phone = OpenGoals(session, dir);
                try
                {
                    Assert.Contains("toast: Goals successfully saved", PhoneSession.Run(phone, "check StepsSwitch on\ntype StepsEverydayValue\nmenu ActionBarItem1\nwait 3\nscreen"));
                    // An empty steps field is saved as 0 rather than refused.
                    Assert.Equal(0f, LocalGoals(dir).Single(g => g.GoalTypeId == (int)DBEnums.GoalType.Steps).MondayValue);
                }
                finally
                {
                    phone.Stop();
                }
            }
        }

        [Fact]
        public void TheGoalScreensUnitConversions()
        {
            // Hydration: shown in whole oz, stored in whole ml.
            Assert.Equal(1893d, Math.Round(MeasurementsHelper.GetMetricHydrationNumber(64)));
            Assert.Equal(64f, MeasurementsHelper.GetImperialHydrationRound(1893));
            // A weight change picked in lbs is applied in kg.
            Assert.Equal(4.536f, MeasurementsHelper.GetMetricWeightNumber(10), 3);
            // Sleep and activity: minutes shown as "XhY" and read back.
            Assert.Equal("7h30", MeasurementsHelper.GetHoursValueString(450));
            // Minutes are not zero-padded, so 5 minutes is "0h5".
            Assert.Equal("0h5", MeasurementsHelper.GetHoursValueString(5));
            Assert.Equal(450, MeasurementsHelper.GetMinutesFromTimeString("7h30"));
            // Only the "XhY" form is read; "7:30" gives 0 rather than an error.
            Assert.Equal(0, MeasurementsHelper.GetMinutesFromTimeString("7:30"));
        }
    }
}
