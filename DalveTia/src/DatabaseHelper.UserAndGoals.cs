/*
 * Static helpers that read and write the app's SQLite tables: life tracker rows, dirty flags,
 * devices, measurements, goal settings, per-weekday goals, the current user and daily totals. Each
 * method except SetDailyTotal opens its own connection from the shared connectionString, runs its
 * queries and closes it. Any exception is caught and discarded, so callers get the default object,
 * empty list or null set up before the try. Several tables are treated as single-row, where only
 * the first row returned is read or updated. GetGoalValuesForDate and SetDailyTotal turn stored
 * weekday goals and daily progress into values for one calendar date.
 */
using System;
using System.Collections.Generic;
using SQLite;
using System.Linq;

namespace DalveTia
{
	public static partial class DatabaseHelper
	{	

		#region LIFETRACKER TABLE QUERIES
		
		/// <summary>
		/// Returns the first DbLifeTracker row, or null when the table is empty or the query
		/// throws.
		/// </summary>
		public static DbLifeTracker GetCurrentLifeTracker ()
		{
			DbLifeTracker temp = null;
			try {
				var connection = new SQLiteConnection (connectionString, false);
				var list = connection.Query<DbLifeTracker> ("SELECT * FROM DbLifeTracker");
				if (list.Count > 0) {
					// Only the first row is used; any further rows in the table are ignored.
					temp = list [0];
				}
				connection.Close ();
			} catch (Exception ex) {

			}
			return temp;
		}

		/// <summary>
		/// Removes every DbLifeTrackerSettings row; the deleted count is not returned, and errors
		/// are swallowed.
		/// </summary>
		public static void DeleteAllLifeTrackerSettings ()
		{
			try {
				var connection = new SQLiteConnection (connectionString, false);
				var deletedRows = connection.DeleteAll<DbLifeTrackerSettings> ();
				connection.Close ();
			} catch (Exception ex) {

			}
		}

		/// <summary>
		/// Removes every DbLifeTracker row, with the same error handling as the settings delete
		/// above.
		/// </summary>
		public static void DeleteAllLifeTracker ()
		{
			try {
				var connection = new SQLiteConnection (connectionString, false);
				var deletedRows = connection.DeleteAll<DbLifeTracker> ();
				connection.Close ();
			} catch (Exception ex) {

			}
		}
		#endregion LIFETRACKER TABLE QUERIES
    
		#region DBDirtyFlags
		
		/// <summary>
		/// Returns the first DBDirtyFlags row, or a freshly constructed DBDirtyFlags with its
		/// default values when no row exists or the read fails, so the result is never null.
		/// </summary>
		public static DBDirtyFlags GetDirtyFlags ()
		{
			var temp = new DBDirtyFlags ();
			try {
				var connection = new SQLiteConnection (connectionString, false);
				var list = connection.Query<DBDirtyFlags> ("SELECT * FROM DBDirtyFlags");
				if (list.Count > 0) {
					temp = list [0];
				}
				connection.Close ();
			} catch (Exception ex) {

			}
			return temp;
		}
		#endregion DBDirtyFlags

		#region DEVICE TABLE QUERIES
		
		/// <summary>
		/// Loads all devices and filters in memory by DeviceTypeId 4; returns an empty list if
		/// there are none or the query fails.
		/// </summary>
		public static List<DbDevice> GetPedometerDevices ()
		{
			var result = new List<DbDevice> ();
			try {
				var connection = new SQLiteConnection (connectionString, false);
				var records = connection.Query<DbDevice> ("SELECT * FROM DbDevice");
				// The Count check only skips the filter, since filtering an empty list would also
				// give an empty result.
				if (records.Count > 0) {
					result = records.Where (d => d.DeviceTypeId == 4).ToList ();
				}
				connection.Close ();
			} catch (Exception ex) {
			}
			return result;
		}

		/// <summary>
		/// Same as the pedometer lookup but filters on the Scale device type from DBEnums.
		/// </summary>
		public static List<DbDevice> GetScaleDevices ()
		{
			var result = new List<DbDevice> ();
			try {
				var connection = new SQLiteConnection (connectionString, false);
				var records = connection.Query<DbDevice> ("SELECT * FROM DbDevice");
				if (records.Count > 0) {
					result = records.Where (d => d.DeviceTypeId == (int)DBEnums.DeviceType.Scale).ToList ();
				}
				connection.Close ();
			} catch (Exception ex) {

			}
			return result;
		}
		#endregion DEVICE TABLE QUERIES

		#region MEASUREMENT TABLE QUERIES
		
		/// <summary>
		/// Replaces the whole DbMeasurement table with the given list.
		/// </summary>
		public static void DeleteAndInsertMeasurementsInDB (List<DbMeasurement> measurements)
		{
			try {
				var connection = new SQLiteConnection (connectionString, false);
				var measurementsInDb = connection.Query<DbMeasurement> ("SELECT * FROM DbMeasurement");
				// The delete and insert share one transaction, so if InsertAll throws the
				// transaction is rolled back and the old rows are not lost.
				connection.RunInTransaction (() => {
					if (measurementsInDb != null) {
						connection.DeleteAll<DbMeasurement> ();
					}
					connection.InsertAll (measurements);
				});
				connection.Close ();
			} catch (Exception ex) {

			}
		}
		#endregion MEASUREMENT TABLE QUERIES

		#region GOALSETTINGS TABLE QUERIES
		/// <summary>
		/// Keeps DbGoalSettings as a single row: inserts the given object when the table is empty,
		/// otherwise copies the eleven on and day-specific flags onto the existing first row and
		/// updates it.
		/// </summary>
		public static void InsertOrUpdateGoalSettings (DbGoalSettings settings)
		{
			try {
				var connection = new SQLiteConnection (connectionString, false);
				var tempSettings = connection.Query<DbGoalSettings> ("SELECT * FROM DbGoalSettings");
				if (tempSettings.Count == 0) {
					//FIRST TIME INSERT INTO DB TABLE
					connection.Insert (settings, typeof(DbGoalSettings));
				} else {
					//UPDATE IN DATABASE
					var temp = tempSettings[0];
					temp.IsActivityDaySpecific = settings.IsActivityDaySpecific;
					temp.IsActivityGoalOn = settings.IsActivityGoalOn;
					temp.IsCaloriesDaySpecific = settings.IsCaloriesDaySpecific;
					temp.IsCaloriesGoalOn = settings.IsCaloriesGoalOn;
					temp.IsHydrationDaySpecific = settings.IsHydrationDaySpecific;
					temp.IsHydrationGoalOn = settings.IsHydrationGoalOn;
					temp.IsSleepDaySpecific = settings.IsSleepDaySpecific;
					temp.IsSleepGoalOn = settings.IsSleepGoalOn;
					temp.IsStepsDaySpecific = settings.IsStepsDaySpecific;
					temp.IsStepsGoalOn = settings.IsStepsGoalOn;
					temp.IsWeightGoalOn = settings.IsWeightGoalOn;
					connection.Update (temp, typeof(DbGoalSettings));
				}
				connection.Close ();
			} catch (Exception ex) {

			}
		}
		#endregion GOALSETTINGS TABLE QUERIES

		#region GOAL TABLE QUERIES
		/// <summary>
		/// Inserts or updates the one goal row for goal.GoalTypeId.
		/// </summary>
		public static void InsertOrUpdateGoal (DbGoal goal)
		{
			try {
				var connection = new SQLiteConnection (connectionString, false);
				// The type id is bound as a string parameter; SQLite's column type affinity is
				// relied on to match it against the stored number.
				var goalsDb = connection.Query<DbGoal> ("SELECT * FROM DbGoal WHERE GoalTypeId=?", goal.GoalTypeId.ToString());
				if (goalsDb.Count == 0) {
					//FIRST TIME INSERT INTO DB TABLE
					connection.Insert (goal, typeof(DbGoal));
				} else {
					//UPDATE IN DATABASE
					var temp = goalsDb[0];
					temp.GoalSubtypeId = goal.GoalSubtypeId;
					temp.GoalTrackingStart = goal.GoalTrackingStart;
					temp.MondayValue = goal.MondayValue;
					temp.TuesdayValue = goal.TuesdayValue;
					temp.WednesdayValue = goal.WednesdayValue;
					temp.ThursdayValue = goal.ThursdayValue;
					temp.FridayValue = goal.FridayValue;
					temp.SaturdayValue = goal.SaturdayValue;
					temp.SundayValue = goal.SundayValue;
					connection.Update (temp, typeof(DbGoal));
				}
				connection.Close ();
			} catch (Exception ex) {

			}
		}
		#endregion GOAL TABLE QUERIES

		#region USER

		/// <summary>
		/// Returns the first DBUser row, or a new DBUser with default values when there is none.
		/// </summary>
		public static DBUser GetCurrentUser ()
		{
			DBUser user = new DBUser ();
			string DocumentsPath = System.Environment.GetFolderPath (Environment.SpecialFolder.Personal);  // Documents folder
			string path = System.IO.Path.Combine (DocumentsPath, dbName);
			// If the database file is not yet in the Personal folder, no connection is opened and
			// the blank user is returned at once.
			if (!System.IO.File.Exists (path)) {
				return user;
			} else {
				try {
					var connection = new SQLiteConnection (connectionString, false);
					var dbUsers = connection.Query<DBUser> ("SELECT * FROM DBUser");
					if (dbUsers.Count > 0) {
						user = dbUsers [0];
					}
					connection.Close ();
				} catch (Exception ex) {

				}
				return user;
			}
		}
		#endregion USER

		#region GOALSETTINGS CONCRETE

		/// <summary>
		/// Returns the single DbGoalSettings row, or a new default instance if the table is empty
		/// or the read fails.
		/// </summary>
		public static DbGoalSettings GetGoalSettings ()
		{
			var settings = new DbGoalSettings ();
			try {
				var connection = new SQLiteConnection (connectionString, false);
				var tempSettings = connection.Query<DbGoalSettings> ("SELECT * FROM DbGoalSettings");
				if (tempSettings.Count > 0) {
					settings = tempSettings[0];
				}
				connection.Close ();
			} catch (Exception ex) {
			}
			return settings;
		}
		#endregion GOALSETTINGS CONCRETE

		#region GOAL CONCRETE
		/// <summary>
		/// Returns every DbGoal row straight from the query; on failure the empty list made before
		/// the try is returned.
		/// </summary>
		public static List<DbGoal> GetAllGoals ()
		{
			var values = new List<DbGoal> ();
			try {
				var connection = new SQLiteConnection (connectionString, false);
				values = connection.Query<DbGoal> ("SELECT * FROM DbGoal");
				connection.Close ();
			} catch (Exception ex) {
			}
			return values;
		}

		/// <summary>
		/// Looks up a goal in the cached GlobalBundle lists instead of the database. The result is
		/// the cached goal only when one exists for the type and that type is switched on;
		/// otherwise it is a new goal with just the type id and the current time set, and
		/// zero-valued days.
		/// </summary>
		public static DbGoal GetGoalsFromMemory (DBEnums.GoalType type)
		{
			var goal = new DbGoal (){ GoalTypeId = (Byte)type, GoalTrackingStart = DateTime.Now };
			try {
				var allGoals = GlobalBundle.dbAllGoals;
				var goalDb = allGoals.Where (g => g.GoalTypeId == (Byte)type).FirstOrDefault ();
				var allGoalSettings = GlobalBundle.dbAllGoalSettings;
				bool IsGoalOn = false;
				switch (type) {
				case DBEnums.GoalType.Activity:
					IsGoalOn = allGoalSettings.IsActivityGoalOn;
					break;
				case DBEnums.GoalType.Sleep:
					IsGoalOn = allGoalSettings.IsSleepGoalOn;
					break;
				case DBEnums.GoalType.Hydration:
					IsGoalOn = allGoalSettings.IsHydrationGoalOn;
					break;
				case DBEnums.GoalType.Steps:
					IsGoalOn = allGoalSettings.IsStepsGoalOn;
					break;
				case DBEnums.GoalType.Weight:
					IsGoalOn = allGoalSettings.IsWeightGoalOn;
					break;
				case DBEnums.GoalType.CalorieBurn:
					IsGoalOn = allGoalSettings.IsCaloriesGoalOn;
					break;
				// Nutrition goal types count as on here whatever the settings say, unlike
				// GetGoals, which checks GlobalBundle.IsNutritionGoalsSet.
				case DBEnums.GoalType.NutritionGrain:
				case DBEnums.GoalType.NutritionFruit:
				case DBEnums.GoalType.NutritionDairy:
				case DBEnums.GoalType.NutritionVegetable:
				case DBEnums.GoalType.NutritionProtein:
					IsGoalOn = true;
					break;
				}
				// A goal type not listed in the switch leaves IsGoalOn false, so it always gets
				// the blank default.
				if (goalDb != null && IsGoalOn) {
					goal = goalDb;
				}
			} catch (Exception ex) {
			}
			return goal;
		}

		/// <summary>
		/// Database version of the lookup above: the stored goal is returned only if a row exists
		/// for the type and the goal is on in the settings row.
		/// </summary>
		public static DbGoal GetGoals (DBEnums.GoalType type)
		{
			var goal = new DbGoal (){ GoalTypeId = (Byte)type, GoalTrackingStart = DateTime.Now };
			try {
				var connection = new SQLiteConnection (connectionString, false);
				var goalsDb = connection.Query<DbGoal> ("SELECT * FROM DbGoal WHERE GoalTypeId=?", ((Byte)type).ToString());
				// GetGoalSettings opens a second connection of its own while this one is still
				// open.
				var allGoalSettings = GetGoalSettings ();
				bool IsGoalOn = false;
				switch (type) {
				case DBEnums.GoalType.Activity:
					IsGoalOn = allGoalSettings.IsActivityGoalOn;
					break;
				case DBEnums.GoalType.Sleep:
					IsGoalOn = allGoalSettings.IsSleepGoalOn;
					break;
				case DBEnums.GoalType.Hydration:
					IsGoalOn = allGoalSettings.IsHydrationGoalOn;
					break;
				case DBEnums.GoalType.Steps:
					IsGoalOn = allGoalSettings.IsStepsGoalOn;
					break;
				case DBEnums.GoalType.Weight:
					IsGoalOn = allGoalSettings.IsWeightGoalOn;
					break;
				case DBEnums.GoalType.CalorieBurn:
					IsGoalOn = allGoalSettings.IsCaloriesGoalOn;
					break;
				case DBEnums.GoalType.NutritionGrain:
				case DBEnums.GoalType.NutritionFruit:
				case DBEnums.GoalType.NutritionDairy:
				case DBEnums.GoalType.NutritionVegetable:
				case DBEnums.GoalType.NutritionProtein:
					// Nutrition types are gated by the in-memory GlobalBundle.IsNutritionGoalsSet
					// flag, as there is no nutrition flag in the settings row.
					IsGoalOn = GlobalBundle.IsNutritionGoalsSet;
					break;
				}
				if (goalsDb.Count > 0 && IsGoalOn) {
					goal = goalsDb[0];
				}
				connection.Close ();
			} catch (Exception ex) {
			}
			return goal;
		}
		#endregion GOAL CONCRETE

		#region GOAL VALUES FOR DATE
		
		/// <summary>
		/// Builds the goal targets that apply on one date. Each goal is read from the database,
		/// replaced by a blank goal when its setting is off, and its value for the date's weekday
		/// is taken.
		/// </summary>
		public static DbGoalValues GetGoalValuesForDate (DateTime date)
		{
			var values = new DbGoalValues ();
			try {
				var connection = new SQLiteConnection (connectionString, false);
				// All twelve reads happen inside one transaction, so they see the same database
				// state.
				connection.BeginTransaction ();

				// DefaultIfEmpty plus First give a default row when the table is empty, so the
				// code below never needs a null check.
				var settings = connection.Query<DbGoalSettings> ("SELECT * FROM DbGoalSettings").DefaultIfEmpty (new DbGoalSettings ()).First ();
				var activityGoal = connection.Query<DbGoal> ("SELECT * FROM DbGoal WHERE GoalTypeId=?", ((int)DBEnums.GoalType.Activity).ToString())
					.DefaultIfEmpty (new DbGoal (){ GoalTrackingStart = DateTime.Now, GoalTypeId = (byte)DBEnums.GoalType.Activity }).First ();
				var caloriesGoal = connection.Query<DbGoal> ("SELECT * FROM DbGoal WHERE GoalTypeId=?", ((int)DBEnums.GoalType.CalorieBurn).ToString())
					.DefaultIfEmpty (new DbGoal (){ GoalTrackingStart = DateTime.Now, GoalTypeId = (byte)DBEnums.GoalType.CalorieBurn }).First ();
				var hydrationGoal = connection.Query<DbGoal> ("SELECT * FROM DbGoal WHERE GoalTypeId=?", ((int)DBEnums.GoalType.Hydration).ToString())
					.DefaultIfEmpty (new DbGoal (){ GoalTrackingStart = DateTime.Now, GoalTypeId = (byte)DBEnums.GoalType.Hydration }).First ();
				var sleepGoal = connection.Query<DbGoal> ("SELECT * FROM DbGoal WHERE GoalTypeId=?", ((int)DBEnums.GoalType.Sleep).ToString())
					.DefaultIfEmpty (new DbGoal (){ GoalTrackingStart = DateTime.Now, GoalTypeId = (byte)DBEnums.GoalType.Sleep }).First ();
				var stepsGoal = connection.Query<DbGoal> ("SELECT * FROM DbGoal WHERE GoalTypeId=?", ((int)DBEnums.GoalType.Steps).ToString())
					.DefaultIfEmpty (new DbGoal (){ GoalTrackingStart = DateTime.Now, GoalTypeId = (byte)DBEnums.GoalType.Steps }).First ();
				var weightGoal = connection.Query<DbGoal> ("SELECT * FROM DbGoal WHERE GoalTypeId=?", ((int)DBEnums.GoalType.Weight).ToString())
				                              .DefaultIfEmpty (new DbGoal (){ GoalTrackingStart = DateTime.Now, GoalTypeId = (byte)DBEnums.GoalType.Weight }).First ();
				var nutritionGrainGoal = connection.Query<DbGoal>("SELECT * FROM DbGoal WHERE GoalTypeId=?", ((int)DBEnums.GoalType.NutritionGrain).ToString())
				                                   .DefaultIfEmpty(new DbGoal(){GoalTrackingStart = DateTime.Now, GoalTypeId = (byte)DBEnums.GoalType.NutritionGrain}).First();
				var nutritionFruitGoal = connection.Query<DbGoal>("SELECT * FROM DbGoal WHERE GoalTypeId=?", ((int)DBEnums.GoalType.NutritionFruit).ToString())
				                                   .DefaultIfEmpty(new DbGoal(){GoalTrackingStart = DateTime.Now, GoalTypeId = (byte)DBEnums.GoalType.NutritionFruit}).First();
				var nutritionDairyGoal = connection.Query<DbGoal>("SELECT * FROM DbGoal WHERE GoalTypeId=?", ((int)DBEnums.GoalType.NutritionDairy).ToString())
				                                   .DefaultIfEmpty(new DbGoal(){GoalTrackingStart = DateTime.Now, GoalTypeId = (byte)DBEnums.GoalType.NutritionDairy}).First();
				var nutritionVegetableGoal = connection.Query<DbGoal>("SELECT * FROM DbGoal WHERE GoalTypeId=?", ((int)DBEnums.GoalType.NutritionVegetable).ToString())
				                                   .DefaultIfEmpty(new DbGoal(){GoalTrackingStart = DateTime.Now, GoalTypeId = (byte)DBEnums.GoalType.NutritionVegetable}).First();
				var nutritionProteinGoal = connection.Query<DbGoal>("SELECT * FROM DbGoal WHERE GoalTypeId=?", ((int)DBEnums.GoalType.NutritionProtein).ToString())
				                                   .DefaultIfEmpty(new DbGoal(){GoalTrackingStart = DateTime.Now, GoalTypeId = (byte)DBEnums.GoalType.NutritionProtein}).First();

				connection.Commit ();

				// When a goal is switched off a blank goal is used instead, so its weekday values,
				// and so the target, are zero.
				var sleepGoalValue = settings.IsSleepGoalOn ? sleepGoal : new DbGoal (){ GoalTypeId = (byte)DBEnums.GoalType.Sleep, GoalTrackingStart = DateTime.Now };
				// The list runs Sunday to Saturday to match DayOfWeek numbering, where Sunday is
				// 0; a Wednesday date gives index 3 and so WednesdayValue.
				List<float> sleepGoalValues = new List<float>(){ sleepGoalValue.SundayValue , sleepGoalValue.MondayValue , sleepGoalValue.TuesdayValue , sleepGoalValue.WednesdayValue ,
					sleepGoalValue.ThursdayValue , sleepGoalValue.FridayValue , sleepGoalValue.SaturdayValue };
				// The float is truncated toward zero by the int cast, so a stored 7.9 becomes 7.
				values.SleepTimeGoal = (int)sleepGoalValues[(int)date.DayOfWeek];

				var stepsGoalValue = settings.IsStepsGoalOn ? stepsGoal : new DbGoal (){ GoalTypeId = (byte)DBEnums.GoalType.Steps, GoalTrackingStart = DateTime.Now };
				List<float> stepsGoalValues = new List<float>(){ stepsGoalValue.SundayValue , stepsGoalValue.MondayValue , stepsGoalValue.TuesdayValue , stepsGoalValue.WednesdayValue ,
					stepsGoalValue.ThursdayValue , stepsGoalValue.FridayValue , stepsGoalValue.SaturdayValue };
				values.StepsGoal = (int)stepsGoalValues[(int)date.DayOfWeek];

				var caloriesGoalValue = settings.IsCaloriesGoalOn ? caloriesGoal : new DbGoal (){ GoalTypeId = (byte)DBEnums.GoalType.CalorieBurn, GoalTrackingStart = DateTime.Now };
				List<float> caloriesGoalValues = new List<float>(){ caloriesGoalValue.SundayValue , caloriesGoalValue.MondayValue , caloriesGoalValue.TuesdayValue , caloriesGoalValue.WednesdayValue ,
					caloriesGoalValue.ThursdayValue , caloriesGoalValue.FridayValue , caloriesGoalValue.SaturdayValue };
				values.CaloriesBurnedGoal = (int)caloriesGoalValues[(int)date.DayOfWeek];

				var hydrationGoalValue = settings.IsHydrationGoalOn ? hydrationGoal : new DbGoal (){ GoalTypeId = (byte)DBEnums.GoalType.Hydration, GoalTrackingStart = DateTime.Now };
				List<float> hydrationGoalValues = new List<float>(){ hydrationGoalValue.SundayValue , hydrationGoalValue.MondayValue , hydrationGoalValue.TuesdayValue , hydrationGoalValue.WednesdayValue ,
					hydrationGoalValue.ThursdayValue , hydrationGoalValue.FridayValue , hydrationGoalValue.SaturdayValue };
				values.HydrationGoal = (int)hydrationGoalValues[(int)date.DayOfWeek];

				// Weight takes a single value: MondayValue is read for every date and is kept as a
				// float, not cast.
				var weightGoalValue = settings.IsWeightGoalOn ? weightGoal : new DbGoal (){ GoalTypeId = (byte)DBEnums.GoalType.Weight, GoalTrackingStart = DateTime.Now };
				values.WeightGoal = weightGoalValue.MondayValue;

				var activityGoalValue = settings.IsActivityGoalOn ? activityGoal : new DbGoal (){ GoalTypeId = (byte)DBEnums.GoalType.Activity, GoalTrackingStart = DateTime.Now };
				List<float> activityGoalValues = new List<float>(){ activityGoalValue.SundayValue , activityGoalValue.MondayValue , activityGoalValue.TuesdayValue , activityGoalValue.WednesdayValue ,
					activityGoalValue.ThursdayValue , activityGoalValue.FridayValue , activityGoalValue.SaturdayValue };
				values.ActivityGoal = (int)activityGoalValues[(int)date.DayOfWeek];

				// The nutrition goals follow GlobalBundle.IsNutritionGoalsSet, not the settings
				// row, and like weight they use MondayValue for every weekday.
				var nutritionGrainGoalValue = GlobalBundle.IsNutritionGoalsSet ? nutritionGrainGoal : new DbGoal() {GoalTypeId = (Byte)DBEnums.GoalType.NutritionGrain, GoalTrackingStart = DateTime.Now};
				values.NutritionGrainGoal = nutritionGrainGoalValue.MondayValue;

				var nutritionFruitGoalValue = GlobalBundle.IsNutritionGoalsSet ? nutritionFruitGoal : new DbGoal() {GoalTypeId = (Byte)DBEnums.GoalType.NutritionFruit, GoalTrackingStart = DateTime.Now};
				values.NutritionFruitGoal = nutritionFruitGoalValue.MondayValue;

				var nutritionDairyGoalValue = GlobalBundle.IsNutritionGoalsSet ? nutritionDairyGoal : new DbGoal() {GoalTypeId = (Byte)DBEnums.GoalType.NutritionDairy, GoalTrackingStart = DateTime.Now};
				values.NutritionDairyGoal = nutritionDairyGoalValue.MondayValue;

				var nutritionVegetableGoalValue = GlobalBundle.IsNutritionGoalsSet ? nutritionVegetableGoal : new DbGoal() {GoalTypeId = (Byte)DBEnums.GoalType.NutritionVegetable, GoalTrackingStart = DateTime.Now};
				values.NutritionVegetableGoal = nutritionVegetableGoalValue.MondayValue;

				var nutritionProteinGoalValue = GlobalBundle.IsNutritionGoalsSet ? nutritionProteinGoal : new DbGoal() {GoalTypeId = (Byte)DBEnums.GoalType.NutritionProtein, GoalTrackingStart = DateTime.Now};
				values.NutritionProteinGoal = nutritionProteinGoalValue.MondayValue;

				connection.Close ();
			} catch (Exception ex) {
			}
			return values;
		}
		#endregion GOAL VALUES FOR DATE

		#region MEASUREMENT
		
		/// <summary>
		/// Returns the latest weight measurement on or before the given date, comparing calendar
		/// dates only. With no measurement it falls back to the user's profile weight, but only for
		/// dates from registration through today; otherwise Value stays 0.
		/// </summary>
		public static DbMeasurement GetLastWeightForDate (DateTime date)
		{
			var measurement = new DbMeasurement {
				MeasurementTypeId = (Byte)DBEnums.MeasurementType.Weight,
				MeasurementSubtypeId = null,
				SynchronizationTime = date,
				Value = 0
			};
			try {
				var connection = new SQLiteConnection (connectionString, false);
				// The type filter uses the literal 5 rather than the enum used for the default
				// measurement above.
				var measurments = connection.Query<DbMeasurement> ("SELECT * FROM DbMeasurement Where MeasurementTypeId=?", 5);
				// Filtering and ordering happen in memory; sorting by full timestamp descending
				// puts the latest reading of the newest qualifying day first.
				var measurment = measurments.Where (d => d.SynchronizationTime.Date <= date.Date).OrderByDescending (m => m.SynchronizationTime).ToList ();
				var user = GetCurrentUser ();
				if (measurment.Count () > 0) {
					measurement = measurment [0];
				}
				else if (user != null && user.Weight != 0) {
					// Example: a date before the registration day, or a future date, yields Value
					// 0 even when a profile weight is set.
					if((date.Date >= user.RegistrationDate.Date) && (date.Date <= DateTime.Now.Date))
						measurement.Value = (decimal)user.Weight;
					else 
						measurement.Value = 0;
				}
				connection.Close ();
			} catch (Exception ex) {
			}
			return measurement;
		}

		/// <summary>
		/// Like GetLastWeightForDate, but only measurements from days strictly before the given
		/// date count.
		/// </summary>
		public static DbMeasurement GetLastWeightBeforeDate (DateTime date)
		{
			var measurement = new DbMeasurement {
				MeasurementTypeId = (Byte)DBEnums.MeasurementType.Weight,
				SynchronizationTime = date,
				Value = 0
			};
			try {
				var connection = new SQLiteConnection (connectionString, false);
				var measurments = connection.Query<DbMeasurement> ("SELECT * FROM DbMeasurement Where MeasurementTypeId=?", 5);
				var measurment = measurments.Where (d => d.SynchronizationTime.Date < date.Date).OrderByDescending (m => m.SynchronizationTime).ToList ();
				var user = GetCurrentUser ();

				if (measurment.Count () > 0) {
					measurement = measurment [0];
				} 
				else if(user != null && user.Weight != 0 && date.Date <= DateTime.Now.Date){
					measurement.Value = (decimal)user.Weight;
				} 
				connection.Close ();
			} catch (Exception ex) {
			}
			return measurement;
		}
		#endregion MEASUREMENT

		#region SET DAILY TOTAL
		
		/// <summary>
		/// Recomputes one measurement type's total for a date and stores it in DBDailyTotal,
		/// inserting a row or updating the existing one. It uses the caller's connection and does
		/// not close it, so the caller owns that connection and any transaction around it.
		/// </summary>
		public static void SetDailyTotal (DateTime date, DBEnums.MeasurementType type,SQLiteConnection db)
		{
			try 
			{
				var measurementDate  = date;
				int total = 0;
				// GetDailyProgress provides the day's values; only the field for the requested
				// type is used.
				var dailyProgress = GetDailyProgress (date);

				// Types not handled in the switch, such as weight, keep a total of 0, which is
				// still written.
				switch (type) {
					case DBEnums.MeasurementType.Steps:
						{
							total = dailyProgress.StepsValue;
							break;
						}
					case DBEnums.MeasurementType.Calories:
						{
							total = dailyProgress.CaloriesBurnedValue;
							break;
						}
					case DBEnums.MeasurementType.Activity:
						{
							total = dailyProgress.ActivityValue;
							break;
						}
					case DBEnums.MeasurementType.Sleep:
						{
							total = dailyProgress.SleepTimeValue;
							break;
						}
					case DBEnums.MeasurementType.Hydration:
						{
							total = dailyProgress.HydrationValue;
							break;
						}
				}

				// Rows match on type and on the calendar day of their stored Date, formatted as
				// year-month-day, so a time of day on the argument does not stop a match.
				var result = db.Query<DBDailyTotal> ("SELECT * FROM DBDailyTotal Where MeasurementTypeId=? and strftime('%Y-%m-%d',Date)=?",  ((byte)type).ToString (), measurementDate.Date.ToString ("yyyy-MM-dd"));
				if (result.Count == 0) {
					var currentInstance = new DBDailyTotal ();
					currentInstance.DailyTotal = total;
					currentInstance.Date = measurementDate;
					currentInstance.MeasurementTypeId = (Byte)type;
					// A new row stores the full date argument, time of day included.
					db.Insert (currentInstance, typeof(DBDailyTotal));
				}
				else {
					// If several rows match the same day, only the first is updated.
					var currentInstance = result[0];
					currentInstance.DailyTotal = total;
					db.Update (currentInstance, typeof(DBDailyTotal));
				}
			} 
			catch (Exception ex) {
			}
		}
		#endregion SET DAILY TOTAL
	}
}
