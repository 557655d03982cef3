/*
 * Builds per-day health display data for a week, and for the week before it, from measurements,
 * goals and goal settings. These are read from a local SQLite database and kept in memory after
 * the first load. GetWeeklyDisplayData loads the three tables when the measurement list is empty
 * and turns the settings into seven-slot goal arrays through ProcessGoals. It then pairs each
 * day's goal with totals or counts drawn from that day's measurements. GetUserAverageData reduces
 * both weeks to averages, minimums and maximums, and Reset empties the lists so the next call
 * reads the database again.
 */
using GalriVel;
using SQLite;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace DalveTia
{
    public class DBCacheHelper
    {
        /// <summary>
        /// The database file sits in the user's personal folder.
        /// </summary>
        static string dbName = "pivotal.db";
        static string documents = System.Environment.GetFolderPath(Environment.SpecialFolder.Personal);

        /// <summary>
        /// Full file path of the database, passed as-is to SQLiteConnection on each load.
        /// </summary>
        static string connectionString = Path.Combine(documents, dbName);
        //Cache
        static DBCacheHelper instance;
        /// <summary>
        /// The constructor is public, so an instance made directly keeps its own lists, separate
        /// from the one returned by Instance.
        /// </summary>
        public DBCacheHelper()
        {
            weekDisplayCache = new Dictionary<DateTime, WeeklyDisplayData>();
        }

        /// <summary>
        /// Created lazily on the first get; every later get returns that same object, so all its
        /// callers share one set of cached lists.
        /// </summary>
        public static DBCacheHelper Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new DBCacheHelper();
                }
                return instance;
            }
        }

        /// <summary>
        /// Swapping in empty lists makes the next GetWeeklyDisplayData call see a zero measurement
        /// count and reload all three tables from the database.
        /// </summary>
        public void Reset()
        {

            goalSettings = new List<DbGoalSettings>();
            allMeasurements = new List<DbMeasurement>();
            goals = new List<DbGoal>();

        }
        Dictionary<DateTime, WeeklyDisplayData> weekDisplayCache;
        /// <summary>
        /// These three lists are filled together in GetWeeklyDisplayData and stay null until the
        /// first call or a Reset.
        /// </summary>
        public List<DbGoalSettings> goalSettings;
        public List<DbMeasurement> allMeasurements;
        public List<DbGoal> goals;

        /// <summary>
        /// startDate's time of day is dropped, and startDate is taken as the first of the seven
        /// days returned in DisplayData.
        /// </summary>
        public WeeklyDisplayData GetWeeklyDisplayData(DateTime startDate)
        {
            WeeklyDisplayData _WeeklyDisplayData = new WeeklyDisplayData();

            // Whether to reload is decided by the measurement list alone: goals and settings are
            // reloaded with it, and if the database has no measurements the queries run again on
            // every call.
            if (allMeasurements == null || allMeasurements.Count == 0)
            {
                // The connection serves only these three queries and is closed before any
                // processing starts.
                var conn = new SQLiteConnection(connectionString);
                goals = conn.Query<DbGoal>("SELECT * FROM DbGoal");
                allMeasurements = conn.Query<DbMeasurement>("SELECT * FROM DbMeasurement WHERE MeasurementEnd");
                goalSettings = conn.Query<DbGoalSettings>("SELECT * FROM DbGoalSettings");
                conn.Close();
            }


            // Only the first settings row is used; with no rows, a default-constructed
            // DbGoalSettings stands in.
            DbGoalSettings _DbGoalSettings = goalSettings.Count > 0 ? goalSettings[0] : new DbGoalSettings();

            // Each array holds seven goal slots, and slot i is paired with the i-th day counted
            // from startDate; for day-specific goals slot 0 holds the Sunday value.
            float[] activityGoals = ProcessGoals(_DbGoalSettings, goals, DBEnums.GoalType.Activity);

            float[] caloriesGoals = ProcessGoals(_DbGoalSettings, goals, DBEnums.GoalType.CalorieBurn);

            float[] hydrationGoals = ProcessGoals(_DbGoalSettings, goals, DBEnums.GoalType.Hydration);

            float[] sleepGoals = ProcessGoals(_DbGoalSettings, goals, DBEnums.GoalType.Sleep);

            float[] stepsGoals = ProcessGoals(_DbGoalSettings, goals, DBEnums.GoalType.Steps);

            float[] weightGoals = ProcessGoals(_DbGoalSettings, goals, DBEnums.GoalType.Weight);

            #region No measurements
            // With no measurements at all, the seven days start from today rather than from
            // startDate, every measured value is 0, and UserAverageData is left unset.
            if (allMeasurements.Count == 0)
            {
                List<DailyDisplayData> _DisplayData = new List<DailyDisplayData>();

                for (int i = 0; i < 7; i++)
                {
                    // Weight goals hold the same value in all seven slots (see ProcessGoals), so
                    // reading slot 0 gives the same goal as slot i.
                    _DisplayData.Add(new DailyDisplayData
                    {
                        Activity = new DailyActivity(activityGoals[i], 0),
                        Calories = new DailyCalories(caloriesGoals[i], 0),
                        dayOfWeek = DateTime.Today.AddDays(i),
                        Hydration = new DailyHydration(hydrationGoals[i], 0),
                        Sleep = new DailySleep(sleepGoals[i], 0),
                        Steps = new DailySteps(stepsGoals[i], 0),
                        Weight = new DailyWeight(weightGoals[0], 0)
                    });
                }

                _WeeklyDisplayData = new WeeklyDisplayData
                {
                    DisplayData = _DisplayData
                };

                return _WeeklyDisplayData;
            }
            #endregion

            // Rebuilding each date from year, month and day sets it to midnight, so a startDate at
            // 14:30 still yields whole calendar days.
            List<DateTime> _startOfWeek = new List<DateTime>();
            for (int i = 0; i < 7; i++)
            {
                var _value = startDate.AddDays(i);
                _startOfWeek.Add(new DateTime(_value.Year, _value.Month, _value.Day));
            }

            for (int i = 0; i < 7; i++)
            {
                DateTime day = _startOfWeek[i];


                DailyDisplayData _DisplayData = new DailyDisplayData(day);
                _DisplayData.dayOfWeek = day;
                // Measurements belong to a day by the calendar date of MeasurementEnd, whatever
                // their time of day.
                var measurementToday = allMeasurements.Where(item => item.MeasurementEnd.Date == day.Date);
                if (measurementToday.Any())
                {
                    // Activity is the number of StepCount records at or above
                    // Global.MigStepsPerTimeEpoch times 20, so 9 such records give 180. Sleep is
                    // likewise the count of SleepState records whose value is not -1, times 20.
                    // Calories, hydration, steps and weight are plain sums of the day's values.
                    _DisplayData.Activity = new DailyActivity(activityGoals[i], measurementToday.Where(item => item.MeasurementTypeId == (int)DBEnums.MeasurementType.StepCount).Where(item => item.Value >= Global.MigStepsPerTimeEpoch).Count() * 20);
                    _DisplayData.Calories = new DailyCalories(caloriesGoals[i], (float)measurementToday.Where(item => item.MeasurementTypeId == (int)DBEnums.MeasurementType.CaloriesBurn).Sum(x => x.Value));
                    _DisplayData.Hydration = new DailyHydration(hydrationGoals[i], (float)measurementToday.Where(item => item.MeasurementTypeId == (int)DBEnums.MeasurementType.Hydration).Sum(x => x.Value));
                    _DisplayData.Sleep = new DailySleep(sleepGoals[i], measurementToday.Where(item => item.MeasurementTypeId == (int)DBEnums.MeasurementType.SleepState && item.Value != -1).Count() * 20);
                    _DisplayData.Steps = new DailySteps(stepsGoals[i], (float)measurementToday.Where(item => item.MeasurementTypeId == (int)DBEnums.MeasurementType.StepCount).Sum(x => x.Value));
                    _DisplayData.Weight = new DailyWeight(weightGoals[i], (float)measurementToday.Where(item => item.MeasurementTypeId == (int)DBEnums.MeasurementType.Weight).Sum(x => x.Value));
                }
                else
                {
                    _DisplayData.Activity = new DailyActivity(activityGoals[i], 0);
                    _DisplayData.Calories = new DailyCalories(caloriesGoals[i], 0);
                    _DisplayData.Hydration = new DailyHydration(hydrationGoals[i], 0);
                    _DisplayData.Sleep = new DailySleep(sleepGoals[i], 0);
                    _DisplayData.Steps = new DailySteps(stepsGoals[i], 0);
                    _DisplayData.Weight = new DailyWeight(weightGoals[i], 0);
                }

                _WeeklyDisplayData.DisplayData.Add(_DisplayData);
            }

            // WeekBefore for CompareView 
            var weekBefore = new WeeklyDisplayData();
            // Days of the previous week come from the days list of a DatePickerWeek built from the
            // date seven days before startDate.
            var dw = new DatePickerWeek(startDate.AddDays(-7));

            for (int i = 0; i < 7; i++)
            {
                DateTime day = dw.days[i];

                DailyDisplayData _DisplayData = new DailyDisplayData(day);
                _DisplayData.dayOfWeek = day;
                var measurementToday = allMeasurements.Where(item => item.MeasurementEnd.Date == day.Date);
                if (measurementToday.Any())
                {
                    _DisplayData.Activity = new DailyActivity(activityGoals[i], measurementToday.Where(item => item.MeasurementTypeId == (int)DBEnums.MeasurementType.StepCount).Where(item => item.Value >= Global.MigStepsPerTimeEpoch).Count() * 20);
                    // Unlike the current week, the calories, hydration and steps sums here are
                    // cast to int, dropping any fraction (a sum of 250.8 becomes 250); activity,
                    // sleep and weight are computed as above.
                    _DisplayData.Calories = new DailyCalories(caloriesGoals[i], (int)measurementToday.Where(item => item.MeasurementTypeId == (int)DBEnums.MeasurementType.CaloriesBurn).Sum(x => x.Value));
                    _DisplayData.Hydration = new DailyHydration(hydrationGoals[i], (int)measurementToday.Where(item => item.MeasurementTypeId == (int)DBEnums.MeasurementType.Hydration).Sum(x => x.Value));
                    _DisplayData.Sleep = new DailySleep(sleepGoals[i], measurementToday.Where(item => item.MeasurementTypeId == (int)DBEnums.MeasurementType.SleepState && item.Value != -1).Count() * 20);
                    _DisplayData.Steps = new DailySteps(stepsGoals[i], (int)measurementToday.Where(item => item.MeasurementTypeId == (int)DBEnums.MeasurementType.StepCount).Sum(x => x.Value));
                    _DisplayData.Weight = new DailyWeight(weightGoals[i], (float)measurementToday.Where(item => item.MeasurementTypeId == (int)DBEnums.MeasurementType.Weight).Sum(x => x.Value));
                }
                else
                {
                    _DisplayData.Activity = new DailyActivity(activityGoals[i], 0);
                    _DisplayData.Calories = new DailyCalories(caloriesGoals[i], 0);
                    _DisplayData.Hydration = new DailyHydration(hydrationGoals[i], 0);
                    _DisplayData.Sleep = new DailySleep(sleepGoals[i], 0);
                    _DisplayData.Steps = new DailySteps(stepsGoals[i], 0);
                    _DisplayData.Weight = new DailyWeight(weightGoals[i], 0);
                }
                weekBefore.DisplayData.Add(_DisplayData);
            }

            // Both weeks feed the summary, and the previous week contributes only the VSweekBefore
            // figures.
            _WeeklyDisplayData.UserAverageData = GetUserAverageData(_WeeklyDisplayData, weekBefore);
            return _WeeklyDisplayData;
        }

        /// <summary>
        /// For each metric, this takes the seven daily MeasurementValue entries, then fills a week
        /// average, an all-days average, a best value and a previous-week average.
        /// </summary>
        UserAverageData GetUserAverageData(WeeklyDisplayData currentWeek, WeeklyDisplayData weekBefore)
        {
            UserAverageData UserAverageData = new UserAverageData();
            // DefaultIfEmpty(0) guarantees at least one element, so Average, Max and the division
            // below never run on an empty list.
            var activity = currentWeek.DisplayData.Select(ddd => ddd.Activity.MeasurementValue).ToList().DefaultIfEmpty(0).ToList();
            // WeekAverage averages only days whose value truncates to a non-zero int, so values
            // below 1 count as empty days; for example [0,40,60,0,0,20,0] keeps 40, 60 and 20 and
            // gives 40.
            UserAverageData.AvgActivity.WeekAverage = (int)activity.Where(item => !((int)item == 0)).ToList().DefaultIfEmpty(0).ToList().Average();
            // PersonalAverage truncates the sum to int and divides by the count of all days, empty
            // ones included, using integer division; the week above gives 120 / 7 = 17.
            UserAverageData.AvgActivity.PersonalAverage = (int)activity.Sum() / activity.Count();
            // PersonalBest is the largest daily value, truncated to int.
            UserAverageData.AvgActivity.PersonalBest = (int)activity.DefaultIfEmpty(0).Max();

            var calories = currentWeek.DisplayData.Select(ddd => ddd.Calories.MeasurementValue).ToList().DefaultIfEmpty(0).ToList();
            UserAverageData.AvgCalories.WeekAverage = (int)(calories.Where(item => (int)item != 0).ToList().DefaultIfEmpty(0).ToList().Average());
            UserAverageData.AvgCalories.PersonalAverage = (int)(calories.Sum()) / calories.Count();
            UserAverageData.AvgCalories.PersonalBest = (int)calories.DefaultIfEmpty(0).Max();

            var hydration = currentWeek.DisplayData.Select(ddd => ddd.Hydration.MeasurementValue).ToList().DefaultIfEmpty(0).ToList();
            UserAverageData.AvgHydration.WeekAverage = (int)(hydration.Where(item => !((int)item == 0)).ToList().DefaultIfEmpty(0).ToList().Average());
            UserAverageData.AvgHydration.PersonalAverage = (int)(hydration.Sum()) / hydration.Count();
            UserAverageData.AvgHydration.PersonalBest = (int)hydration.DefaultIfEmpty(0).Max();

            var steps = currentWeek.DisplayData.Select(ddd => ddd.Steps.MeasurementValue).ToList().DefaultIfEmpty(0).ToList();
            UserAverageData.AvgSteps.WeekAverage = (int)(steps.Where(item => !((int)item == 0)).ToList().DefaultIfEmpty(0).ToList().Average());
            UserAverageData.AvgSteps.PersonalAverage = (int)(steps.Sum()) / steps.Count();
            UserAverageData.AvgSteps.PersonalBest = (int)steps.DefaultIfEmpty(0).Max();

            var sleep = currentWeek.DisplayData.Select(ddd => ddd.Sleep.MeasurementValue).ToList().DefaultIfEmpty(0).ToList();
            UserAverageData.AvgSleep.WeekAverage = (int)(sleep.Where(item => !((int)item == 0)).ToList().DefaultIfEmpty(0).ToList().Average());
            UserAverageData.AvgSleep.PersonalAverage = (int)(sleep.Sum()) / sleep.Count();
            UserAverageData.AvgSleep.PersonalBest = (int)sleep.DefaultIfEmpty(0).Max();

            var weight = currentWeek.DisplayData.Select(ddd => ddd.Weight.MeasurementValue).DefaultIfEmpty(0).ToList().DefaultIfEmpty(0).ToList();
            // For weight, WeekAverage holds the smallest daily sum rather than an average, so any
            // day without weight data makes it 0.
            UserAverageData.AvgWeight.WeekAverage = (int)(weight.Min());
            UserAverageData.AvgWeight.PersonalAverage = (int)(weight.Sum()) / weight.Count();
            UserAverageData.AvgWeight.PersonalBest = (int)(weight.DefaultIfEmpty(0).Max());

            // Previous-week values are filtered with d != 0 exactly, so a value between 0 and 1 is
            // kept here but would be dropped by the current-week filter.
            var activity2 = weekBefore.DisplayData.Select(ddd => ddd.Activity.MeasurementValue).ToList().DefaultIfEmpty(0).ToList();
            UserAverageData.AvgActivity.VSweekBefore = (int)activity2.Where(d => d != 0).ToList().DefaultIfEmpty(0).ToList().Average();

            var calories2 = weekBefore.DisplayData.Select(ddd => ddd.Calories.MeasurementValue).ToList().DefaultIfEmpty(0).ToList();
            UserAverageData.AvgCalories.VSweekBefore = (int)calories2.Where(d => d != 0).ToList().DefaultIfEmpty(0).ToList().Average();

            var hydration2 = weekBefore.DisplayData.Select(ddd => ddd.Hydration.MeasurementValue).ToList().DefaultIfEmpty(0).ToList();
            UserAverageData.AvgHydration.VSweekBefore = (int)hydration2.Where(d => d != 0).ToList().DefaultIfEmpty(0).ToList().Average();

            var steps2 = weekBefore.DisplayData.Select(ddd => ddd.Steps.MeasurementValue).ToList().DefaultIfEmpty(0).ToList();
            UserAverageData.AvgSteps.VSweekBefore = (int)steps2.Where(d => d != 0).ToList().DefaultIfEmpty(0).ToList().Average();

            var sleep2 = weekBefore.DisplayData.Select(ddd => ddd.Sleep.MeasurementValue).ToList().DefaultIfEmpty(0).ToList();
            UserAverageData.AvgSleep.VSweekBefore = (int)(sleep2.Where(d => d != 0).ToList().DefaultIfEmpty(0).ToList().Average());

            var weight2 = weekBefore.DisplayData.Select(ddd => ddd.Weight.MeasurementValue).ToList().DefaultIfEmpty(0).ToList();
            // This assigns AvgWeight.VSweekBefore from the previous week's non-zero days.
            UserAverageData.AvgWeight.VSweekBefore = (int)(weight2.Where(d => d != 0).ToList().DefaultIfEmpty(0).ToList().Average());

            return UserAverageData;
        }

        /// <summary>
        /// Returns seven goal values for one goal type, read from the DbGoal row of that type
        /// according to the on and day-specific flags in the settings. When the goal is off, all
        /// seven values are 0.
        /// </summary>
        public float[] ProcessGoals(DbGoalSettings dbGoalSettings, List<DbGoal> goals, DBEnums.GoalType goalType)
        {
            float[] retVal = new float[7];

            bool IsGoalOn = false;
            bool IsGoalDaySpecific = false;

            // The enum value cast to byte is matched against DbGoal.GoalTypeId.
            byte goalTypeId = (byte)goalType;

            #region Settings Convert

            // Each goal type reads its own pair of flags, except weight, which is never treated as
            // day-specific.
            switch (goalType)
            {
                case DBEnums.GoalType.Activity:
                    IsGoalOn = dbGoalSettings.IsActivityGoalOn;
                    IsGoalDaySpecific = dbGoalSettings.IsActivityDaySpecific;
                    break;

                case DBEnums.GoalType.Steps:
                    IsGoalOn = dbGoalSettings.IsStepsGoalOn;
                    IsGoalDaySpecific = dbGoalSettings.IsStepsDaySpecific;
                    break;

                case DBEnums.GoalType.Sleep:
                    IsGoalOn = dbGoalSettings.IsSleepGoalOn;
                    IsGoalDaySpecific = dbGoalSettings.IsSleepDaySpecific;
                    break;

                case DBEnums.GoalType.Hydration:
                    IsGoalOn = dbGoalSettings.IsHydrationGoalOn;
                    IsGoalDaySpecific = dbGoalSettings.IsHydrationDaySpecific;
                    break;

                case DBEnums.GoalType.CalorieBurn:
                    IsGoalOn = dbGoalSettings.IsCaloriesGoalOn;
                    IsGoalDaySpecific = dbGoalSettings.IsCaloriesDaySpecific;
                    break;

                case DBEnums.GoalType.Weight:
                    IsGoalOn = dbGoalSettings.IsWeightGoalOn;
                    IsGoalDaySpecific = false;
                    break;
            }
            #endregion

            if (goalType != DBEnums.GoalType.Weight)
            {

                if (IsGoalOn)
                {
                    // First throws InvalidOperationException when no row has this type id, so an
                    // enabled goal needs a matching DbGoal row; if several match, only the first
                    // is used.
                    var goal = goals.Where(item => item.GoalTypeId == goalTypeId).First();
                    if (!IsGoalDaySpecific)
                    {
                        for (int i = 0; i < 7; i++)
                        {
                            // A goal that is the same every day takes its value from MondayValue.
                            retVal[i] = goal.MondayValue;
                        }
                    }
                    else
                    {

                        // Day-specific values are laid out Sunday first, from slot 0 through
                        // Saturday in slot 6.
                        retVal[0] = goal.SundayValue;
                        retVal[1] = goal.MondayValue;
                        retVal[2] = goal.TuesdayValue;
                        retVal[3] = goal.WednesdayValue;
                        retVal[4] = goal.ThursdayValue;
                        retVal[5] = goal.FridayValue;
                        retVal[6] = goal.SaturdayValue;
                    }
                }
                else
                {
                    // An enabled-off goal yields zeros, which the callers pass on as the daily
                    // goal.
                    for (int i = 0; i < 7; i++)
                    {
                        retVal[i] = 0;
                    }
                }
            }
            else
            {
                // If the weight goal is off, nothing is written and the array keeps the zeros it
                // was created with.
                if (IsGoalOn)
                {
                    var goal = goals.Where(item => item.GoalTypeId == goalTypeId).First();
                    for (int i = 0; i < 7; i++)
                    {
                        retVal[i] = goal.MondayValue;
                    }
                }
            }
            return retVal;
        }

        /// <summary>
        /// Joins year, month and day with hyphens and no zero padding, so a single-digit month or
        /// day stays one digit.
        /// </summary>
        string FormatDate(DateTime inputDate)
        {
            return inputDate.Year.ToString() + "-" + inputDate.Month.ToString() + "-" + inputDate.Day.ToString();
        }
    }
}
