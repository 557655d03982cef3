/*
 * Computes weekly averages and per-day goal targets, and reads and writes step entries, reminder
 * text and the latest measurements in the app's SQLite database. The averaging and goal methods
 * work only on the objects passed to them. Each database method opens its own connection on the
 * shared connectionString, runs its query or update, closes it, and catches exceptions. On failure
 * the caller gets a fallback ("Not set", a new entity, null, a placeholder measurement or the
 * day's midnight) instead of an error. The two reminder methods read current settings through
 * GetCurrentLifeTrackerSettings and GetCurrentLifeTracker.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using SQLite;

using Pivotal.Core.Model;
using Pivotal.Core.Constants;
using Pivotal.Core.Helper;
using GalriVel.DatabasePersistence.Concrete;

/// <summary>
/// Database helper.
/// This will contains all database-specific helper methods, to make the rest of the code cleaner
/// </summary>
namespace DalveTia
{
	public static partial class DatabaseHelper
	{
		/// <summary>
		/// Returns UserAverageData for a week.
		/// Based on that week's data, and the week before
		/// </summary>
		/// <returns>The user averages for a week.</returns>
		/// <param name="currentWeek">Current week data</param>
		/// <param name="weekBefore">Week before data.</param>
		static UserAverageData GetUserAverageData(WeeklyDisplayData currentWeek, WeeklyDisplayData weekBefore)
		{
			// Each of the six metrics below goes through the same steps on the current week's
			// daily values. The block after them computes the previous week's average, and every
			// result is truncated to int.
			var data = new UserAverageData ();

			//get current week's averages
			var currentActivity = currentWeek.DisplayData.Select (d => d.Activity.MeasurementValue).DefaultIfEmpty (0).ToList ();
			// WeekAverage skips zero days, treating them as days without a reading: for days 0, 3
			// and 4 it averages 3 and 4 to 3.5 and truncates to 3. The inner DefaultIfEmpty(0)
			// gives 0 when every day is zero, because Average throws on an empty sequence.
			data.AvgActivity.WeekAverage = 
				(int)currentActivity.Where (c => c != 0).ToList().DefaultIfEmpty(0).Average();

			// PersonalAverage counts zero days as well. The sum is cast to int and then divided by
			// the day count with integer division, so 0, 3 and 4 give 7 / 3 = 2.
			data.AvgActivity.PersonalAverage = (int)currentActivity.Sum () / currentActivity.Count();
			// PersonalBest is the highest daily value, 4 in the same example. The list already has
			// at least one element, so this DefaultIfEmpty changes nothing.
			data.AvgActivity.PersonalBest = (int)currentActivity.DefaultIfEmpty (0).Max ();

			// Calories, hydration, steps, sleep and weight each repeat the activity calculation on
			// their own MeasurementValue.
			var currentCalories = currentWeek.DisplayData.Select (d => d.Calories.MeasurementValue).DefaultIfEmpty (0).ToList ();
			data.AvgCalories.WeekAverage = 
				(int)currentCalories.Where (c => c != 0).ToList().DefaultIfEmpty(0).Average();
			
			data.AvgCalories.PersonalAverage = (int)currentCalories.Sum () / currentCalories.Count();
			data.AvgCalories.PersonalBest = (int)currentCalories.DefaultIfEmpty (0).Max ();

			var currentHydration = currentWeek.DisplayData.Select (d => d.Hydration.MeasurementValue).DefaultIfEmpty (0).ToList ();
			data.AvgHydration.WeekAverage = 
				(int)currentHydration.Where (c => c != 0).ToList().DefaultIfEmpty(0).Average();
			
			data.AvgHydration.PersonalAverage = (int)currentHydration.Sum () / currentHydration.Count();
			data.AvgHydration.PersonalBest = (int)currentHydration.DefaultIfEmpty (0).Max ();

			var currentSteps = currentWeek.DisplayData.Select (d => d.Steps.MeasurementValue).DefaultIfEmpty (0).ToList ();
			data.AvgSteps.WeekAverage = 
				(int)currentSteps.Where (c => c != 0).ToList().DefaultIfEmpty(0).Average();
			
			data.AvgSteps.PersonalAverage = (int)currentSteps.Sum () / currentSteps.Count();
			data.AvgSteps.PersonalBest = (int)currentSteps.DefaultIfEmpty (0).Max ();

			var currentSleep = currentWeek.DisplayData.Select (d => d.Sleep.MeasurementValue).DefaultIfEmpty (0).ToList ();
			data.AvgSleep.WeekAverage = 
				(int)currentSleep.Where (c => c != 0).ToList().DefaultIfEmpty(0).Average();
			
			data.AvgSleep.PersonalAverage = (int)currentSleep.Sum () / currentSleep.Count();
			data.AvgSleep.PersonalBest = (int)currentSleep.DefaultIfEmpty (0).Max ();

			var currentWeight = currentWeek.DisplayData.Select (d => d.Weight.MeasurementValue).DefaultIfEmpty (0).ToList ();
			data.AvgWeight.WeekAverage = 
				(int)currentWeight.Where (c => c != 0).ToList().DefaultIfEmpty(0).Average();
			
			data.AvgWeight.PersonalAverage = (int)currentWeight.Sum () / currentWeight.Count();
			data.AvgWeight.PersonalBest = (int)currentWeight.DefaultIfEmpty (0).Max ();

			//get comparison to week before
			data.AvgActivity.VSweekBefore =
				(int)weekBefore.DisplayData.Select(d => d.Activity.MeasurementValue).Where(c => c != 0).ToList().DefaultIfEmpty(0).Average();
			
			// Each VSweekBefore, including activity's just above, is the previous week's average
			// over nonzero days only, computed like WeekAverage. It is stored as a plain value, so
			// any comparison with the current week is done by whoever reads it.
			data.AvgCalories.VSweekBefore =
				(int)weekBefore.DisplayData.Select(d => d.Calories.MeasurementValue).Where(c => c != 0).ToList().DefaultIfEmpty(0).Average();

			data.AvgHydration.VSweekBefore =
				(int)weekBefore.DisplayData.Select(d => d.Hydration.MeasurementValue).Where(c => c != 0).ToList().DefaultIfEmpty(0).Average();
			
			data.AvgSleep.VSweekBefore =
				(int)weekBefore.DisplayData.Select(d => d.Sleep.MeasurementValue).Where(c => c != 0).ToList().DefaultIfEmpty(0).Average();

			data.AvgSteps.VSweekBefore =
				(int)weekBefore.DisplayData.Select(d => d.Steps.MeasurementValue).Where(c => c != 0).ToList().DefaultIfEmpty(0).Average();

			data.AvgWeight.VSweekBefore =
				(int)weekBefore.DisplayData.Select(d => d.Weight.MeasurementValue).Where(c => c != 0).ToList().DefaultIfEmpty(0).Average();
			
			return data;
		}


        /// <summary>
        /// Returns an array of 7 floats, containing the value of a goal per day.
        /// </summary>
        /// <returns>Arrat of 7 floats</returns>
        /// <param name="dbGoalSettings">Database goal settings.</param>
        /// <param name="goals">Goals list.</param>
        /// <param name="goalType">Goal type.</param>
        public static float[] ProcessGoals(DbGoalSettings dbGoalSettings, List<DbGoal> goals, DBEnums.GoalType goalType)
        {
            // Index 0 is Sunday and index 6 is Saturday, the same numbering as DayOfWeek, so
            // (int)date.DayOfWeek selects a day's slot.
            var goalsPerDay = new float[7];
            // A goal type the switch does not handle keeps isGoalOn false and gets all zeros.
            bool isGoalOn = false;
            bool daySpecific = false;
            switch (goalType)
            {
                case DBEnums.GoalType.Activity:
                    isGoalOn = dbGoalSettings.IsActivityGoalOn;
                    daySpecific = dbGoalSettings.IsActivityDaySpecific;
                    break;
                case DBEnums.GoalType.Steps:
                    isGoalOn = dbGoalSettings.IsStepsGoalOn;
                    daySpecific = dbGoalSettings.IsStepsDaySpecific;
                    break;
                case DBEnums.GoalType.Sleep:
                    isGoalOn = dbGoalSettings.IsSleepGoalOn;
                    daySpecific = dbGoalSettings.IsSleepDaySpecific;
                    break;
                case DBEnums.GoalType.Hydration:
                    isGoalOn = dbGoalSettings.IsHydrationGoalOn;
                    daySpecific = dbGoalSettings.IsHydrationDaySpecific;
                    break;
                case DBEnums.GoalType.CalorieBurn:
                    isGoalOn = dbGoalSettings.IsCaloriesGoalOn;
                    daySpecific = dbGoalSettings.IsCaloriesDaySpecific;
                    break;
                // Weight never has per-day values; the weight branch below ignores daySpecific.
                case DBEnums.GoalType.Weight:
                    isGoalOn = dbGoalSettings.IsWeightGoalOn;
                    daySpecific = false;
                    break;
            }

            //no maintain day-specific goal
            if (!enable_daily_specific_goal)
                daySpecific = false;

            // Non-weight goals use the first DbGoal of that type. First throws
            // InvalidOperationException when the list has none, and this method does not catch it.
            if (goalType != DBEnums.GoalType.Weight) {
                if (isGoalOn) {
                    var goal = goals.First (g => g.GoalTypeId == (byte)goalType);
                    // When day-specific goals are off, either in the settings or through
                    // enable_daily_specific_goal, MondayValue is used for all seven days. A
                    // MondayValue of 8000 fills every slot with 8000.
                    if (!daySpecific) {
                        for (int i = 0; i < 7; i++) {
                            goalsPerDay [i] = goal.MondayValue;
                        }
                    } else {
                        // Day-specific values are copied in Sunday-first order to match index 0 =
                        // Sunday.
                        goalsPerDay [0] = goal.SundayValue;
                        goalsPerDay [1] = goal.MondayValue;
                        goalsPerDay [2] = goal.TuesdayValue;
                        goalsPerDay [3] = goal.WednesdayValue;
                        goalsPerDay [4] = goal.ThursdayValue;
                        goalsPerDay [5] = goal.FridayValue;
                        goalsPerDay [6] = goal.SaturdayValue;
                    }
                } else {
                    // A switched-off goal gives zeros; the new array already holds them.
                    for (int i = 0; i < 7; i++) {
                        goalsPerDay [i] = 0f;
                    }
                }
            } else {
                // A weight goal that is switched off leaves the array at its default zeros.
                if (isGoalOn) {
                    // Only weight goals with a positive MondayValue qualify, so a stored zero goal
                    // is passed over for the first positive one. First throws if there is none.
                    var goal = goals.First (g => (g.GoalTypeId == (byte)goalType) && (g.MondayValue > 0));
                    for (int i = 0; i < 7; i++) {
                        goalsPerDay [i] = goal.MondayValue;
                    }
                }
            }
            return goalsPerDay;
        }

		#region Database-methods for raw SQLite3 queries.

		/// <summary>
		/// Inserts the item to DbStepEntry.
		/// </summary>
		/// <param name="item">Item.</param>
		public static void InsertOrUpdateStepEntry(DbStepEntry item)
		{
			// Failures are swallowed, so the caller cannot tell whether the row was written.
			// The table has no primary key, so the row of the item's day, as GetStepEntry finds it,
			// is updated; when no row matches, the item is inserted.
			try
			{
				// The false argument turns off sqlite-net's storing of DateTime as ticks, which
				// lets strftime read the Date column as a date string.
				var connection = new SQLiteConnection(connectionString, false);
				// Execute returns the number of changed rows. strftime cuts the stored Date down
				// to its day, so a row matches whatever its time of day, and every row on that day
				// gets the new Steps. Zero changed rows means the day has no row yet, so the whole
				// item is inserted.
				if (connection.Execute("UPDATE DbStepEntry SET Steps=? WHERE strftime('%Y-%m-%d',Date)=?", item.Steps, item.Date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture)) == 0)
					connection.Insert(item, typeof(DbStepEntry));
				connection.Close ();

			} 
			catch (Exception) 
			{

			}
		}

		/// <summary>
		/// Gets the step entry in DbStepEntry table for the given date.
		/// If no single entry is found, a new one is returned, which also needs to be inserted.
		/// </summary>
		/// <returns>The step entry.</returns>
		/// <param name="date">Date.</param>
		public static DbStepEntry GetStepEntry(DateTime date)
		{
			// Starts empty, so a failed query falls through to the new-entry result below.
			var allEntries = new List<DbStepEntry>();
			try
			{
				var connection = new SQLiteConnection(connectionString, false);
				// Matches by calendar day with the same yyyy-MM-dd comparison that
				// InsertOrUpdateStepEntry uses.
				allEntries = connection.Query<DbStepEntry> ("SELECT * FROM DbStepEntry WHERE strftime('%Y-%m-%d',Date)=?", date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
				connection.Close ();
			} 
			catch (Exception) 
			{

			}

			// Only a single exact match is returned. No rows, two or more rows on one day, or a
			// failed query all give a fresh DbStepEntry with default fields, and the caller cannot
			// tell these cases apart.
			if (allEntries.Count == 1) 
			{
				return allEntries[0];
			} 
			else 
			{
				return new DbStepEntry ();
			}
		}

		/// <summary>
		/// Gets all step entries for date.
		/// </summary>
		/// <returns>The all step entries for date.</returns>
		/// <param name="date">Date.</param>
		public static List<DbStepEntry> GetAllStepEntriesForDate(DateTime date)
		{
			var allEntries = new List<DbStepEntry>();
			try
			{
                var connection = new SQLiteConnection(connectionString, false);
                // Both the stored Date and the argument are put into the same month/day/year form,
                // so rows still match by calendar day, whatever their time.
                allEntries = connection.Query<DbStepEntry> ("SELECT * FROM DbStepEntry WHERE strftime('%m/%d/%Y',Date)=?", date.ToString("MM/dd/yyyy", CultureInfo.InvariantCulture));
				connection.Close ();
			} 
			catch (Exception) 
			{

			}

			// Unlike GetStepEntry, this returns null, not an empty list, when nothing matched or
			// the query failed, so callers must check for null.
			if (allEntries != null && allEntries.Count > 0) 
			{
				return allEntries;
			} 
			else 
			{
				return null;
			}
		}

		/// <summary>
		/// Gets the activity alarm time for date.
		/// </summary>
		/// <returns>The activity alarm time for date.</returns>
		/// <param name="date">Date.</param>
		public static string GetActivityAlarmTimeForDate(DateTime date){

			// Returned unchanged when the reminder is off for this weekday or any step throws.
			var res = "Not set";

            try
            {
                var connection = new SQLiteConnection(connectionString, false);
                var lifetrackerSettings = GetCurrentLifeTrackerSettings();

                var lifetracker = GetCurrentLifeTracker();

                bool showRedBar = false;
                // The master ActiveSwitchOn must be on. Then either the every-day switch or the
                // switch for the date's weekday enables the reminder text.
                if (lifetrackerSettings.ActiveSwitchOn)
                {
                    switch (date.DayOfWeek)
                    {
                        case DayOfWeek.Monday:
                            if (lifetrackerSettings.ActiveEveryDaySwitchOn || lifetrackerSettings.ActiveMondaySwitchOn)
                            {
                                showRedBar = true;
                            }
                            break;
                        case DayOfWeek.Tuesday:
                            if (lifetrackerSettings.ActiveEveryDaySwitchOn || lifetrackerSettings.ActiveTuesdaySwitchOn)
                            {
                                showRedBar = true;
                            }
                            break;
                        case DayOfWeek.Wednesday:
                            if (lifetrackerSettings.ActiveEveryDaySwitchOn || lifetrackerSettings.ActiveWednesdaySwitchOn)
                            {
                                showRedBar = true;
                            }
                            break;
                        case DayOfWeek.Thursday:
                            if (lifetrackerSettings.ActiveEveryDaySwitchOn || lifetrackerSettings.ActiveThursdaySwitchOn)
                            {
                                showRedBar = true;
                            }
                            break;
                        case DayOfWeek.Friday:
                            if (lifetrackerSettings.ActiveEveryDaySwitchOn || lifetrackerSettings.ActiveFridaySwitchOn)
                            {
                                showRedBar = true;
                            }
                            break;
                        case DayOfWeek.Saturday:
                            if (lifetrackerSettings.ActiveEveryDaySwitchOn || lifetrackerSettings.ActiveSaturdaySwitchOn)
                            {
                                showRedBar = true;
                            }
                            break;
                        case DayOfWeek.Sunday:
                            if (lifetrackerSettings.ActiveEveryDaySwitchOn || lifetrackerSettings.ActiveSundaySwitchOn)
                            {
                                showRedBar = true;
                            }
                            break;

                    }
                }
                if (showRedBar)
                {
                    string startAmpm = "AM";
                    string endAmpm = "AM";
                    // Hours are stored on a 24-hour clock and shown in 12-hour form: start 9 and
                    // end 17 become 9AM and 5PM. The reduced hour is written back onto the
                    // lifetracker object returned by GetCurrentLifeTracker.
                    if (lifetracker.ActiveAlarmStartHour >= 12)
                    {
                        startAmpm = "PM";
                        lifetracker.ActiveAlarmStartHour = lifetracker.ActiveAlarmStartHour % 12;
                    }
                    if (lifetracker.ActiveAlarmEndHour >= 12)
                    {
                        endAmpm = "PM";
                        lifetracker.ActiveAlarmEndHour = lifetracker.ActiveAlarmEndHour % 12;
                    }
                    // With those values res becomes "Activity reminder\n from9AM-5PM", and the
                    // newline splits the text over two lines.
                    res = "Activity reminder\n from" + lifetracker.ActiveAlarmStartHour.ToString("0") + startAmpm + "-" + lifetracker.ActiveAlarmEndHour.ToString("0") + endAmpm;
                }

                connection.Close();

            }
            catch (Exception ex)
            {
                // Only the message is logged, and res stays "Not set".
                Console.WriteLine(ex.Message);
            }

			return res;

		}
		/// <summary>
		/// Gets the alarm time for date.
		/// </summary>
		/// <returns>The alarm time for date.</returns>
		/// <param name="date">Date.</param>
		public static string GetAlarmTimeForDate (DateTime date)
		{

			var res = "Not set";

			try 
			{
                var connection = new SQLiteConnection(connectionString, false);
                var lifetrackerSettings = GetCurrentLifeTrackerSettings();

                var lifetracker = GetCurrentLifeTracker();

                bool showRedBar = false;
                // Same gating as the activity reminder, driven by the wake-up switches instead.
                if (lifetrackerSettings.WakeUpSwitchOn)
                {
                    switch (date.DayOfWeek)
                    {
                        case DayOfWeek.Monday:
                            if (lifetrackerSettings.WakeUpEveryDaySwitchOn || lifetrackerSettings.WakeUpMondaySwitchOn)
                            {
                                showRedBar = true;
                            }
                            break;
                        case DayOfWeek.Tuesday:
                            if (lifetrackerSettings.WakeUpEveryDaySwitchOn || lifetrackerSettings.WakeUpTuesdaySwitchOn)
                            {
                                showRedBar = true;
                            }
                            break;
                        case DayOfWeek.Wednesday:
                            if (lifetrackerSettings.WakeUpEveryDaySwitchOn || lifetrackerSettings.WakeUpWednesdaySwitchOn)
                            {
                                showRedBar = true;
                            }
                            break;
                        case DayOfWeek.Thursday:
                            if (lifetrackerSettings.WakeUpEveryDaySwitchOn || lifetrackerSettings.WakeUpThursdaySwitchOn)
                            {
                                showRedBar = true;
                            }
                            break;
                        case DayOfWeek.Friday:
                            if (lifetrackerSettings.WakeUpEveryDaySwitchOn || lifetrackerSettings.WakeUpFridaySwitchOn)
                            {
                                showRedBar = true;
                            }
                            break;
                        case DayOfWeek.Saturday:
                            if (lifetrackerSettings.WakeUpEveryDaySwitchOn || lifetrackerSettings.WakeUpSaturdaySwitchOn)
                            {
                                showRedBar = true;
                            }
                            break;
                        case DayOfWeek.Sunday:
                            if (lifetrackerSettings.WakeUpEveryDaySwitchOn || lifetrackerSettings.WakeUpSundaySwitchOn)
                            {
                                showRedBar = true;
                            }
                            break;
                    }
                }

                if (showRedBar)
                {
                    // The hour has no padding and the minute always has two digits, so 7 and 5
                    // give "7:05". The hour stays on the clock it is stored in, with no AM/PM
                    // suffix.
                    res = lifetracker.AlarmHour.ToString("0") + ":" + lifetracker.AlarmMinute.ToString("00");
                }

                connection.Close();

            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }

			return res;
		}

		/// <summary>
		/// Returns the synchronization time of the latest measurement that ended on the given date,
		/// or the start of that date when there is none.
		/// </summary>
		/// <returns>The last synchronization date, formatted for the server.</returns>
		/// <param name="date">Date.</param>
		public static string GetMeasurementsLastSynceDateFromDate(DateTime date)
		{
			// Drops the time of day, giving a half-open window from that midnight up to, but not
			// including, the next.
			var dateToCompareStart = new DateTime (date.Year, date.Month, date.Day, 0, 0, 0);
			var dateToCompareEnd = dateToCompareStart.AddDays (1);

			try
			{
				var connection = new SQLiteConnection(connectionString, false);
				// Picks measurements whose MeasurementEnd falls on the day, whenever they were
				// synchronized.
				var results = connection.Query<DbMeasurement>("SELECT * FROM DbMeasurement Where MeasurementEnd>=? And MeasurementEnd<?",dateToCompareStart,dateToCompareEnd);

                var temp = results.ToList();

                // The latest SynchronizationTime among them replaces the midnight default. When
                // there is none, or the query fails, midnight of the date is returned.
                if (temp.Count > 0)
                {
                    var orderedList = temp.OrderByDescending(x => x.SynchronizationTime);
                    var latestMeasurement = orderedList.First();
                    dateToCompareStart = latestMeasurement.SynchronizationTime;
                }

				connection.Close();

			} 
			catch (Exception) 
			{
				
			}

			// The shape of the output string is set by the constant
			// UserDefaultsHelper.DATE_FORMAT_TO_SERVER.
			return dateToCompareStart.ToString(UserDefaultsHelper.DATE_FORMAT_TO_SERVER);
		}

		/// <summary>
		/// Deletes the goal with the given ID.
		/// </summary>
		/// <param name="id">Database ID</param>
		public static void DeleteGoal(long id)
		{
			try 
			{
				var connection = new SQLiteConnection(connectionString, false);
				var results = connection.Query<DbGoal>("SELECT * FROM DbGoal WHERE GoalId = ?", id.ToString());
				// Only the first matching row is deleted; an unknown id changes nothing and raises
				// no error.
				var item = results.ToList().FirstOrDefault();
				if (item != null) {
					// sqlite-net deletes by the primary key of the mapped object.
					connection.Delete (item);
				}
				connection.Close ();

			} 
			catch (Exception ex) 
			{
				Console.WriteLine (ex.Message);
			}
		}

		/// <summary>
		/// Returns the last fat measurement for a provided date.
		/// </summary>
		/// <returns>The last fat for date.</returns>
		/// <param name="date">Date.</param>
		public static DbMeasurement GetLastFatForDate(DateTime date)
		{
			// Placeholder returned when there is no fat reading on or before the date. It has
			// Value 0 and SynchronizationTime set to the date itself, so callers always receive a
			// non-null object.
			var result = new DbMeasurement () {MeasurementTypeId = (short)DBEnums.MeasurementType.Fat, SynchronizationTime = date, Value = 0 };

			var connection = new SQLiteConnection(connectionString, false);
			try 
			{
				// Every fat measurement is loaded and then filtered in memory, so the work grows
				// with the whole fat history, not with the date asked for.
				var measurements = connection.Query<DbMeasurement>("SELECT * FROM DbMeasurement Where MeasurementTypeId=?",(short)DBEnums.MeasurementType.Fat);
				// A reading synchronized exactly at date counts, and the newest one on or before
				// it wins.
				var measurementsByDate = measurements.Where (m => m.SynchronizationTime <= date).OrderByDescending(m => m.SynchronizationTime);
				var validMeasurement = measurementsByDate.FirstOrDefault ();

				if (validMeasurement != null) {
					result = validMeasurement;
				}
			} 
			catch (Exception ex) 
			{
				Console.WriteLine (ex.ToString ());
			}
			finally 
			{
				// Here the connection is closed in finally, so it is closed after an exception
				// too.
				connection.Close ();
			}


			return result;
		}

		/// <summary>
		/// Gets the last grain for date.
		/// </summary>
		/// <returns>The last grain for date.</returns>
		/// <param name="date">Date.</param>
		public static DbMeasurement GetLastGrainForDate(DateTime date)
		{
			// Same placeholder pattern as GetLastFatForDate, narrowed to meal servings of the
			// grains subtype.
			var result = new DbMeasurement () 
			{ 
				MeasurementTypeId = (short)DBEnums.MeasurementType.MealsServings, 
				MeasurementSubtypeId =  (short)DBEnums.MeasureSubtype.Grains, 
				SynchronizationTime = date, 
				Value = 0 
			};

			try 
			{
				var connection = new SQLiteConnection(connectionString, false);
				var results = connection.Query<DbMeasurement>("SELECT * FROM DbMeasurement Where MeasurementTypeId=? and MeasurementSubtypeId=?",(short)DBEnums.MeasurementType.MealsServings, (short)DBEnums.MeasureSubtype.Grains);
				// Filtering and newest-first ordering happen in memory after the query, so index 0
				// is the latest grains reading on or before date.
				var measurements = results.Where (m => m.SynchronizationTime <= date).OrderByDescending (m => m.SynchronizationTime).ToList ();

				var user = GetCurrentUser ();

				if (measurements.Count > 0) 
				{
					result = measurements [0];
				}

				connection.Close ();

			} 
			catch (Exception ex) 
			{
				// After a failure the grains placeholder built above is returned.
				Console.WriteLine (ex.Message);
			}
			return result;
		}

		/// <summary>
		/// Gets the last fruit for date.
		/// </summary>
		/// <returns>The last fruit for date.</returns>
		/// <param name="date">Date.</param>
		public static DbMeasurement GetLastFruitForDate(DateTime date)
		{
			// Same as GetLastGrainForDate but for the fruits subtype, with the same zero-value
			// placeholder.
			var result = new DbMeasurement () 
			{ 
				MeasurementTypeId = (short)DBEnums.MeasurementType.MealsServings, 
				MeasurementSubtypeId =  (short)DBEnums.MeasureSubtype.Fruits,  
				SynchronizationTime = date, 
				Value = 0 
			};

			try 
			{
				var connection = new SQLiteConnection(connectionString, false);
				var results = connection.Query<DbMeasurement>("SELECT * FROM DbMeasurement Where MeasurementTypeId=? and MeasurementSubtypeId=?",(short)DBEnums.MeasurementType.MealsServings, (short)DBEnums.MeasureSubtype.Fruits);
				// The newest fruits reading synchronized on or before date ends up first.
				var measurements = results.Where (m => m.SynchronizationTime <= date).OrderByDescending (m => m.SynchronizationTime).ToList ();

				var user = GetCurrentUser ();

				if (measurements.Count > 0) 
				{
					result = measurements [0];
				}
				connection.Close ();

			} 
			catch (Exception ex) 
			{
				// After a failure the fruits placeholder built above is returned.
				Console.WriteLine (ex.Message);
			}
			return result;
		}
		#endregion
	}

}
