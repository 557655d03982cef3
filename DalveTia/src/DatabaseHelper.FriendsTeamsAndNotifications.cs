/*
 * Stores and reads friends, teams (DbMiniGroup), notifications and measurements in the local
 * SQLite database, and builds the weekly chart data from them. Each method opens its own
 * SQLiteConnection from connectionString, runs its query and closes it, and any exception is
 * swallowed, so callers get no error signal. The read methods return null when the database file
 * is missing. The insert-or-update methods treat a position as an index into the unordered result
 * of SELECT *. GetWeeklyDisplayData combines goals, goal settings and measurements into seven
 * DailyDisplayData entries plus a previous-week set for GetUserAverageData.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using SQLite;
using System.IO;

namespace DalveTia
{
	public static partial class DatabaseHelper
	{
		/// <summary>
		/// Averages the percentages of the enabled goals, each capped at 100 so one overachieved
		/// goal cannot hide others. For example, sleep at 120 counts as 100 and hydration is 50,
		/// giving (100 + 50) / 2 = 75. Values below zero are not clamped. With no goal enabled it
		/// returns 0.
		/// </summary>
		public static int GetAverageScoreFromDailyProgress(DbDailyProgress dailyProgress, DbGoalSettings goalSettings)
		{
			int score = 0;
			int divisor = 0;

			if ( goalSettings.IsSleepGoalOn )
			{
				divisor++;
				score += dailyProgress.SleepTimePercent <= 100 ? dailyProgress.SleepTimePercent : 100;
			}

			if ( goalSettings.IsHydrationGoalOn )
			{
				divisor++;
				score += dailyProgress.HydrationPercent <= 100 ? dailyProgress.HydrationPercent : 100;
			}

			if ( goalSettings.IsActivityGoalOn )
			{
				divisor++;
				score += dailyProgress.ActivityPercent <= 100 ? dailyProgress.ActivityPercent : 100;
			}

			if ( goalSettings.IsStepsGoalOn )
			{
				divisor++;
				score += dailyProgress.StepsPercent <= 100 ? dailyProgress.StepsPercent : 100;
			}

			if ( goalSettings.IsCaloriesGoalOn )
			{
				divisor++;
				score += dailyProgress.CaloriesPercent <= 100 ? dailyProgress.CaloriesPercent : 100;
			}

			// Nutrition is gated by the global GlobalBundle flag, not by goalSettings, so it can
			// count even when every goalSettings flag is off.
			if ( GlobalBundle.IsNutritionGoalsSet )
			{
				divisor++;
				score += dailyProgress.NutritionPercent <= 100 ? dailyProgress.NutritionPercent : 100;
			}

			if ( divisor != 0 )
			{
				// Math.Round on a decimal with no mode rounds halves to even, so a sum of 101 over
				// 2 goals (50.5) gives 50, while 251 over 2 gives 126.
				return (int)Math.Round ( ( (decimal)score / (decimal)divisor ), 0 );
			}
			else
				return 0;
		}

		#region Friend Database Methods
		/// <summary>
		/// Writes to the friend row at index position in the unsorted SELECT * result, or inserts a
		/// new row when position is at or past the end. For example, with 3 rows, position 3
		/// inserts and position 1 overwrites the second row returned.
		/// </summary>
		public static void InsertOrUpdateFriend ( DbFriend newFriend, int position )
		{
			try
			{
				SQLiteConnection myDB = new SQLiteConnection ( connectionString );

				List<DbFriend> notifications = myDB.Query<DbFriend> ( "SELECT * FROM DbFriend" );
				// The Count == 0 test is already covered by Count <= position for any position of
				// 0 or more. A negative position reaches the indexer below, throws, and is
				// swallowed, so nothing is written.
				if ( notifications.Count == 0 || notifications.Count <= position )
				{
					myDB.Insert ( newFriend, typeof ( DbFriend ) );
				}
				else
				{
					// The existing object is updated rather than newFriend, so the row keeps its
					// own stored identity and only the four copied fields change.
					DbFriend old = notifications [ position ];

					old.ProfileName = newFriend.ProfileName;
					old.UserPicThumbnail = newFriend.UserPicThumbnail;
					old.RelationshipToUser = newFriend.RelationshipToUser;
					old.UserId = newFriend.UserId;

					// update instead of insert for specified position which already exists in the database
					myDB.Update ( old, typeof ( DbFriend ) );
				}

				myDB.Close ();
			}
			catch ( Exception )
			{
			}
		}

		/// <summary>
		/// Returns null when the file named dbName is absent from the personal folder. It returns
		/// an empty list when the query throws, so callers must handle both cases.
		/// </summary>
		public static List<DbFriend> GetFriends ()
		{
			string docFolder = System.Environment.GetFolderPath ( System.Environment.SpecialFolder.Personal );
			string libFolder = System.IO.Path.Combine ( docFolder, dbName );

			if ( !File.Exists ( libFolder ) )
			{
				return null;
			}
			else
			{
				List<DbFriend> friendsOut = new List<DbFriend> ();
				try
				{
					SQLiteConnection myDB = new SQLiteConnection ( connectionString );

					friendsOut = myDB.Query<DbFriend> ( "SELECT * FROM DbFriend" );

					myDB.Close ();
				}
				catch ( Exception )
				{
				}

				return friendsOut;
			}


		}

		/// <summary>
		/// UserId is matched as the string form of id. When no row matches, First() throws and the
		/// exception is caught, so nothing is deleted and no error is raised. Only the first
		/// matching row is removed.
		/// </summary>
		public static void DeleteFriendWithServiceId ( int id )
		{
			try
			{
				SQLiteConnection myDB = new SQLiteConnection ( connectionString );

				List<DbFriend> 	Friends = myDB.Query<DbFriend> ( "SELECT * FROM DbFriend WHERE UserId = ?", id.ToString () );

				DbFriend friend = Friends.First ();

				if ( friend != null )
				{
					myDB.Delete ( friend );
				}

				myDB.Close ();
			}
			catch ( Exception )
			{
			}
		}

		/// <summary>
		/// Returns a newly constructed, empty DbFriend rather than null when nothing matches or the
		/// query fails, because First() throws and the initial value is kept.
		/// </summary>
		public static DbFriend GetFriendWithServiceId ( int id )
		{
			DbFriend retFriend = new DbFriend ();
			try
			{
				SQLiteConnection myDB = new SQLiteConnection ( connectionString );

				List<DbFriend> 	Friends = myDB.Query<DbFriend> ( "SELECT * FROM DbFriend WHERE UserId = ?", id.ToString () );

				retFriend = Friends.First ();

				myDB.Close ();

			}
			catch ( Exception )
			{
			}
			return retFriend;
		}

		/// <summary>
		/// Replaces the whole DbFriend table: all rows are deleted, then the given list is
		/// inserted. If friends is null or InsertAll throws, the exception is swallowed after the
		/// delete has already run.
		/// </summary>
		public static void DeleteAndInsertFriendsInDB ( List<DbFriend> friends )
		{
			try
			{
				SQLiteConnection myDB = new SQLiteConnection ( connectionString );

				List<DbFriend> 	FriendsInDB = myDB.Query<DbFriend> ( "SELECT * FROM DbFriend" );

				if ( FriendsInDB != null )
					myDB.DeleteAll<DbFriend> ();

				myDB.InsertAll ( friends );

				myDB.Close ();
			}
			catch ( Exception )
			{
			}
		}

		/// <summary>
		/// Always inserts, with no check for an existing row with the same UserId.
		/// </summary>
		public static void InsertFriend ( DbFriend newFriend )
		{
			try
			{
				SQLiteConnection myDB = new SQLiteConnection ( connectionString );

				myDB.Insert ( newFriend, typeof ( DbFriend ) );

				myDB.Close ();
			}
			catch ( Exception )
			{
			}
		}
		#endregion


		#region Team Database methods
		/// <summary>
		/// Same index-based insert-or-update as InsertOrUpdateFriend, applied to DbMiniGroup rows.
		/// A position beyond the row count inserts, and a negative position throws and is
		/// swallowed.
		/// </summary>
		public static void InsertOrUpdateTeam ( DbMiniGroup newTeam, int position )
		{
			try
			{
				SQLiteConnection myDB = new SQLiteConnection ( connectionString );

				List<DbMiniGroup> teams = myDB.Query<DbMiniGroup> ( "SELECT * FROM DbMiniGroup" );
				if ( teams.Count == 0 || teams.Count <= position )
				{
					myDB.Insert ( newTeam, typeof ( DbMiniGroup ) );
				}
				else
				{
					DbMiniGroup existingTeam = teams [ position ];

					// Only Name, MembersCount, GroupPicThumbnail and GoalTypes are copied. GroupId
					// and any other fields keep the values of the stored row.
					existingTeam.Name = newTeam.Name;
					existingTeam.MembersCount = newTeam.MembersCount;
					existingTeam.GroupPicThumbnail = newTeam.GroupPicThumbnail;

					existingTeam.GoalTypes = newTeam.GoalTypes;

					myDB.Update ( existingTeam, typeof ( DbMiniGroup ) );
				}

				myDB.Close ();
			}
			catch ( Exception )
			{
			}
		}

		/// <summary>
		/// Appends every team in the list with no duplicate check. Use DeleteAndInsertTeamsInDB to
		/// replace the table instead.
		/// </summary>
		public static void InsertTeams ( List<DbMiniGroup> teams )
		{
			try
			{
				SQLiteConnection myDB = new SQLiteConnection ( connectionString );

				myDB.InsertAll ( teams );

				myDB.Close ();
			}
			catch ( Exception )
			{
			}
		}

		public static void InsertTeam ( DbMiniGroup newTeam )
		{
			try
			{
				SQLiteConnection myDB = new SQLiteConnection ( connectionString );

				myDB.Insert ( newTeam, typeof ( DbMiniGroup ) );

				myDB.Close ();
			}
			catch ( Exception )
			{
			}
		}

		/// <summary>
		/// Same contract as GetFriends: null when the database file is missing, and an empty list
		/// when the query fails.
		/// </summary>
		public static List<DbMiniGroup> GetTeams ()
		{
			string docFolder = System.Environment.GetFolderPath ( System.Environment.SpecialFolder.Personal );
			string libFolder = System.IO.Path.Combine ( docFolder, dbName );

			if ( !File.Exists ( libFolder ) )
			{
				return null;
			}
			else
			{
				List<DbMiniGroup> teamsOut = new List<DbMiniGroup> ();
				try
				{
					SQLiteConnection myDB = new SQLiteConnection ( connectionString );

					teamsOut = myDB.Query<DbMiniGroup> ( "SELECT * FROM DbMiniGroup" );

					myDB.Close ();
				}
				catch ( Exception )
				{
				}

				return teamsOut;
			}


		}

		/// <summary>
		/// Empties the DbMiniGroup table. Errors are swallowed.
		/// </summary>
		public static void DeleteTeams ()
		{
			try
			{
				SQLiteConnection myDB = new SQLiteConnection ( connectionString );

				List<DbMiniGroup> 	TeamsInDB = myDB.Query<DbMiniGroup> ( "SELECT * FROM DbMiniGroup" );

				if ( TeamsInDB != null )
					myDB.DeleteAll<DbMiniGroup> ();

				myDB.Close ();
			}
			catch ( Exception )
			{
			}
		}

		public static void DeleteTeam ( string groupId )
		{
			try
			{
				SQLiteConnection myDB = new SQLiteConnection ( connectionString );

				// First() throws when no team has this GroupId, so a missing team ends in the
				// catch with nothing deleted.
				DbMiniGroup teamInDB = myDB.Query<DbMiniGroup> ( "SELECT * FROM DbMiniGroup WHERE GroupId = ?", groupId ).First ();

				if ( teamInDB != null )
					myDB.Delete ( teamInDB );

				myDB.Close ();
			}
			catch ( Exception )
			{
			}
		}

		/// <summary>
		/// Deletes every team row, then inserts the given list. The delete is not undone if the
		/// insert fails.
		/// </summary>
		public static void DeleteAndInsertTeamsInDB ( List<DbMiniGroup> teams )
		{
			try
			{
				SQLiteConnection myDB = new SQLiteConnection ( connectionString );

				List<DbMiniGroup> 	TeamsInDB = myDB.Query<DbMiniGroup> ( "SELECT * FROM DbMiniGroup" );

				if ( TeamsInDB != null )
					myDB.DeleteAll<DbMiniGroup> ();

				myDB.InsertAll ( teams );

				myDB.Close ();
			}
			catch ( Exception )
			{
			}
		}

		/// <summary>
		/// Subtracts numberToReduce from the stored MembersCount with no lower bound. For example,
		/// 3 members reduced by 5 gives -2. A negative numberToReduce raises the count.
		/// </summary>
		public static void ReduceTeamMemberCount ( int groupId, int numberToReduce )
		{
			string docFolder = System.Environment.GetFolderPath ( System.Environment.SpecialFolder.Personal );
			string libFolder = System.IO.Path.Combine ( docFolder, dbName );

			DbMiniGroup team = new DbMiniGroup ();

			try
			{
				SQLiteConnection myDB = new SQLiteConnection ( connectionString );

				// The int groupId is passed as text to match GroupId. When no row matches, First()
				// throws and the update is skipped.
				team = myDB.Query<DbMiniGroup> ( "SELECT * FROM DbMiniGroup WHERE GroupId = ?", groupId.ToString () ).First ();

				if ( team != null )
				{
					team.MembersCount -= numberToReduce;
					myDB.Update ( team );
				}

				myDB.Close ();

			}
			catch ( Exception )
			{
			}
		}
		#endregion


		#region Notifications Database methods
		/// <summary>
		/// Index-based insert-or-update for notifications, using the same position rules as friends
		/// and teams.
		/// </summary>
		public static void InsertOrUpdateNotification ( DbNotification newNotification, int position )
		{
			try
			{
				SQLiteConnection myDB = new SQLiteConnection ( connectionString );

				List<DbNotification> notifications = myDB.Query<DbNotification> ( "SELECT * FROM DbNotification" );
				if ( notifications.Count == 0 || notifications.Count <= position )
					myDB.Insert ( newNotification, typeof ( DbNotification ) );
				else
				{
					DbNotification old = notifications [ position ];

					// Fifteen fields are copied onto the stored row. Only the row's own key, and
					// any field not listed here, stay as they were.
					old.TimeText = newNotification.TimeText;
					old.NotificationID = newNotification.NotificationID;
					old.AddedOn = newNotification.AddedOn;
					old.Text = newNotification.Text;
					old.NotificationTypeID = newNotification.NotificationTypeID;
					old.CallbackParams = newNotification.CallbackParams;
					old.Thumbnail = newNotification.Thumbnail;
					old.PosterUserID = newNotification.PosterUserID;
					old.PosterPopulationID = newNotification.PosterPopulationID;
					old.PosterPharmacyID = newNotification.PosterPharmacyID;
					old.TargetUserID = newNotification.TargetUserID;
					old.TargetPopulationID = newNotification.TargetPopulationID;
					old.TargetPopulationAdmins = newNotification.TargetPopulationAdmins;
					old.TargetAll = newNotification.TargetAll;
					old.TargetApp = newNotification.TargetApp;

					// update instead of insert for specified position which already exists in the database
					myDB.Update ( old, typeof ( DbNotification ) );
				}

				myDB.Close ();
			}
			catch ( Exception )
			{
			}
		}

		/// <summary>
		/// Always inserts, with no check for an existing NotificationID.
		/// </summary>
		public static void InsertNotification ( DbNotification newNotification )
		{
			try
			{
				SQLiteConnection myDB = new SQLiteConnection ( connectionString );

				myDB.Insert ( newNotification, typeof ( DbNotification ) );

				myDB.Close ();
			}
			catch ( Exception )
			{
			}
		}

		/// <summary>
		/// Appends every notification in the list with no duplicate check.
		/// </summary>
		public static void InsertNotifications ( List<DbNotification> notifications )
		{
			try
			{
				SQLiteConnection myDB = new SQLiteConnection ( connectionString );

				myDB.InsertAll ( notifications );

				myDB.Close ();
			}
			catch ( Exception )
			{
			}
		}

		/// <summary>
		/// Replaces the DbNotification table: it deletes all rows, then inserts the list. The
		/// delete is not undone if the insert fails.
		/// </summary>
		public static void DeleteAndInsertNotificationsInDB ( List<DbNotification> notifications )
		{
			try
			{
				SQLiteConnection myDB = new SQLiteConnection ( connectionString );

				List<DbNotification> 	NotisInDB = myDB.Query<DbNotification> ( "SELECT * FROM DbNotification" );

				if ( NotisInDB != null )
					myDB.DeleteAll<DbNotification> ();

				myDB.InsertAll ( notifications );

				myDB.Close ();
			}
			catch ( Exception )
			{
			}
		}

		/// <summary>
		/// Despite the parameter name, the value is matched against the NotifId column, not used as
		/// a list index. FirstOrDefault makes a missing row a silent no-op without an exception.
		/// </summary>
		public static void DeleteNotification ( int position )
		{
			try
			{
				SQLiteConnection myDB = new SQLiteConnection ( connectionString );

				DbNotification notification = myDB.Query<DbNotification> ( "SELECT * FROM DbNotification WHERE NotifId = ?", position.ToString () ).ToList ().FirstOrDefault ();

				if ( notification != null )
				{
					myDB.Delete ( notification );
				}

				myDB.Close ();
			}
			catch ( Exception )
			{
			}
		}

		/// <summary>
		/// Matches NotificationID against the string form of id. The Count check avoids the
		/// exception path when nothing matches. Only the first match is deleted.
		/// </summary>
		public static void DeleteNotificationWithServiceId ( long id )
		{
			try
			{
				SQLiteConnection myDB = new SQLiteConnection ( connectionString );

				DbNotification	notification = null;

				List<DbNotification> notifications = myDB.Query<DbNotification> ( "SELECT * FROM DbNotification WHERE NotificationID = ?", id.ToString () );

				if ( notifications.Count > 0 )
					notification = notifications.First ();

				if ( notification != null )
				{
					myDB.Delete ( notification );
				}

				myDB.Close ();
			}
			catch ( Exception )
			{
			}
		}

		/// <summary>
		/// Same contract as GetFriends: null when the database file is missing, and an empty list
		/// when the query fails.
		/// </summary>
		public static List<DbNotification> GetNotifications ()
		{
			string docFolder = System.Environment.GetFolderPath ( System.Environment.SpecialFolder.Personal );
			string libFolder = System.IO.Path.Combine ( docFolder, dbName );

			if ( !File.Exists ( libFolder ) )
			{
				return null;
			}
			else
			{
				List<DbNotification> notisOut = new List<DbNotification> ();
				try
				{
					SQLiteConnection myDB = new SQLiteConnection ( connectionString );

					notisOut = myDB.Query<DbNotification> ( "SELECT * FROM DbNotification" );

					myDB.Close ();
				}
				catch ( Exception )
				{
				}

				return notisOut;
			}


		}

		/// <summary>
		/// Empties the DbNotification table. Errors are swallowed.
		/// </summary>
		public static void DeleteNotifications ()
		{
			try
			{
				SQLiteConnection myDB = new SQLiteConnection ( connectionString );

				List<DbNotification> 	NotisInDB = myDB.Query<DbNotification> ( "SELECT * FROM DbNotification" );

				if ( NotisInDB != null )
					myDB.DeleteAll<DbNotification> ();

				myDB.Close ();
			}
			catch ( Exception )
			{
			}
		}
		#endregion

		#region Measurements Database Methods
		/// <summary>
		/// Takes the row with the smallest MeasurementStart. With no rows or an error, it returns
		/// defaultResult or the current time.
		/// </summary>
		public static DateTime GetEarliestMeasurementTime ( DateTime? defaultResult = null )
		{
			try
			{
				// Measurements are stored as date text, not ticks, so they are read back the same way.
				SQLiteConnection myDB = new SQLiteConnection ( connectionString, false );

				// ORDER BY with LIMIT 1 makes the database return only the smallest stored
				// MeasurementStart.
				List<DbMeasurement> loggedMeasurements = myDB.Query<DbMeasurement> ( "SELECT * FROM DbMeasurement ORDER BY MeasurementStart LIMIT 1" );
				if ( loggedMeasurements != null && loggedMeasurements.Count != 0 )
				{
					myDB.Close ();
					return loggedMeasurements.First ().MeasurementStart;
				}

				myDB.Close ();
			}
			catch ( Exception )
			{
			}

			// DateTime.Now is read at the moment of return, so repeated calls without a default
			// give different values.
			return defaultResult.GetValueOrDefault ( DateTime.Now );
		}
		#endregion

		#region WeeklyDisplayData Method
		/// <summary>
		/// Goes through the local DB to get all the measurements and goals, then sets
		/// the goal lines to the goalsettings first
		/// </summary>
		/// <returns>The weekly display data.</returns>
		public static WeeklyDisplayData GetWeeklyDisplayData ( DateTime startDate )
		{
			// Builds seven days of data from startDate plus a second set from the previous week
			// for the averages. On any failure that leaves no days, it returns seven zeroed days
			// starting today.
			WeeklyDisplayData retVals = new WeeklyDisplayData ();

			try
			{
				// Opened with dates stored as text, matching GetEarliestMeasurementTime, so
				// MeasurementStart is read in the same format it was written.
				SQLiteConnection myDB = new SQLiteConnection ( connectionString, false );

				List<DbGoal> 			goals 		= myDB.Query<DbGoal> ( "SELECT * FROM DbGoal" );
				List<DbMeasurement> 	loggedMeasures 	= myDB.Query<DbMeasurement> ( "SELECT * FROM DbMeasurement" );

				List<DbGoalSettings>	diffGoalSets 	= myDB.Query<DbGoalSettings> ( "SELECT * FROM DbGoalSettings" );

				// All three tables are loaded up front and the connection is closed before any
				// processing, so later steps work only on these in-memory lists.
				myDB.Close ();

				// Only the first DbGoalSettings row is used. With none, a default-constructed
				// settings object is passed to ProcessGoals.
				DbGoalSettings diffGoals = diffGoalSets.Count > 0 ? diffGoalSets [ 0 ] : new DbGoalSettings ();

				// Each goal array is read at indices 0 to 6 below, so every one must have at least
				// seven entries. A shorter array throws, and the catch then leads to the zeroed
				// fallback.
				float[] activityGoals 		= ProcessGoals ( diffGoals, goals, DBEnums.GoalType.Activity );
				float[] calorieGoals 		= ProcessGoals ( diffGoals, goals, DBEnums.GoalType.CalorieBurn );

				float[] hydrationGoals 		= ProcessGoals ( diffGoals, goals, DBEnums.GoalType.Hydration );
				float[] sleepGoals 			= ProcessGoals ( diffGoals, goals, DBEnums.GoalType.Sleep );
				float[] stepGoals 			= ProcessGoals ( diffGoals, goals, DBEnums.GoalType.Steps );
				float[] weightGoals 		= ProcessGoals ( diffGoals, goals, DBEnums.GoalType.Weight );


				// With no measurements at all, the function returns early with goal lines and zero
				// values. UserAverageData is not set on this path.
				if ( loggedMeasures.Count == 0 )
				{
					List<DailyDisplayData> emptyData = new List<DailyDisplayData> ();

					for ( int i = 0; i < 7; i++ )
					{

						// dayOfWeek is midnight of startDate plus i days. All seven days take
						// their weight goal from weightGoals[0].
						emptyData.Add ( new DailyDisplayData ()
							{
								Activity        = new DailyActivity ( activityGoals [ i ], 0 ),
								Calories        = new DailyCalories ( calorieGoals [ i ], 0 ),
								dayOfWeek       = startDate.Date.AddDays ( i ),
								Hydration       = new DailyHydration ( hydrationGoals [ i ], 0 ),
								Sleep           = new DailySleep ( sleepGoals [ i ], 0 ),
								Steps           = new DailySteps ( stepGoals [ i ], 0 ),
								Weight          = new DailyWeight ( weightGoals [ 0 ], 0 )
							} );
					}

					WeeklyDisplayData emptyOut = new WeeklyDisplayData ()
					{
						DisplayData = emptyData
					};
					return emptyOut;
				}

				DailyDisplayData dailyData;

				// get the 7 days from the start date
				List<DateTime> days = new List<DateTime> ();
				// Builds the seven calendar dates at midnight, so the time of day in startDate is
				// dropped.
				for ( int i = 0; i < 7; i++ )
				{
					DateTime day = startDate.AddDays ( i );


					days.Add ( new DateTime ( day.Year, day.Month, day.Day ) );
				}




				// we now have access to all the measurements that are logged
				// we can start getting all the results from these measurements
				for ( int i = 0; i < 7; i++ )
				{
					// Measurements are matched to this date by day, month and year of
					// MeasurementStart, ignoring the time part.
					DateTime day = days [ i ];

					//create a new DailyDisplayData to add
					dailyData = new DailyDisplayData ( day );
					dailyData.dayOfWeek = day;

					//Get the measurements for the day we are looking at

					var def = loggedMeasures.Where ( m => m.MeasurementStart.Day == day.Day && m.MeasurementStart.Month == day.Month && m.MeasurementStart.Year == day.Year );

					// if the list has any entries
					if ( def.Any () )
					{
						//get Activity data
						dailyData.Activity = new DailyActivity ( activityGoals [ i ], def.Where ( m => m.MeasurementTypeId == (int)DBEnums.MeasurementType.Steps && m.Value > 0 ).Count () * 20f );


						//get CaloriesBurned Data
						dailyData.Calories = new DailyCalories ( calorieGoals [ i ], ( float ) def.Where ( m => m.MeasurementTypeId == (int)DBEnums.MeasurementType.Calories ).Select ( m => m.Value ).Sum () );


						//get Hydration Data
						dailyData.Hydration = new DailyHydration ( hydrationGoals [ i ], ( float ) def.Where ( m => m.MeasurementTypeId == (int)DBEnums.MeasurementType.Hydration ).Select ( m => m.Value ).Sum () );


						// Get Sleep Data
						dailyData.Sleep = new DailySleep ( sleepGoals [ i ], def.Where ( m => m.MeasurementTypeId == (int)DBEnums.MeasurementType.Sleep && m.Value > 0 ).Count () * 20f );


						// Get Steps Data
						dailyData.Steps = new DailySteps ( stepGoals [ i ], ( float ) def.Where ( m => m.MeasurementTypeId == (int)DBEnums.MeasurementType.Steps ).Select ( m => m.Value ).Sum () );


					}
					else
					{
						dailyData.Activity 		= new DailyActivity ( activityGoals [ i ], 0 );
						dailyData.Calories 		= new DailyCalories ( calorieGoals [ i ], 0 );
						dailyData.Hydration 	= new DailyHydration ( hydrationGoals [ i ], 0 );
						dailyData.Sleep 		= new DailySleep ( sleepGoals [ i ], 0 );
						dailyData.Steps 		= new DailySteps ( stepGoals [ i ], 0 );

					}

					// Get the latest weight from the logged measurements
					DbMeasurement weight = GetLastWeightForDate ( day );

					// Weight is looked up for every day, including days without measurements. A
					// missing subtype is passed as 0.
					if ( weight.MeasurementSubtypeId.HasValue == true )
						dailyData.Weight = new DailyWeight ( weightGoals [ i ], ( float ) weight.Value, ( int ) weight.MeasurementSubtypeId.Value );
					else
					{
						dailyData.Weight = new DailyWeight ( weightGoals [ i ], ( float ) weight.Value, 0 );
					}

					// thats one day down
					retVals.DisplayData.Add ( dailyData );

					//On to the next day !

				}

				// some WeeklyDisplayData for the User average

				WeeklyDisplayData dataForAvg = new WeeklyDisplayData ();

				// The comparison days come from a DatePickerWeek built from the date seven days
				// earlier. The goal arrays are still indexed by position 0 to 6, so each earlier
				// day shares the goal of the same position in the current week.
				DatePickerWeek week = new DatePickerWeek ( startDate.AddDays ( -7 ) );

				for ( int i = 0; i < 7; i++ )
				{
					DateTime day = week.days [ i ];

					//create a new DailyDisplayData to add
					dailyData = new DailyDisplayData ( day );
					dailyData.dayOfWeek = day;

					//Get the measurements for the day we are looking at

					var def = loggedMeasures.Where ( m => m.MeasurementStart.Day == day.Day && m.MeasurementStart.Month == day.Month && m.MeasurementStart.Year == day.Year );

					// if the list has any entries
					if ( def.Any () )
					{
						//get Activity data
						dailyData.Activity = new DailyActivity ( activityGoals [ i ], ( float ) ( def.Where ( m => m.MeasurementTypeId == (int)DBEnums.MeasurementType.Steps && m.Value > 0 ).Count () * 20 ) );


						//get CaloriesBurned Data
						dailyData.Calories = new DailyCalories ( calorieGoals [ i ], ( float ) ( int ) ( def.Where ( m => m.MeasurementTypeId == (int)DBEnums.MeasurementType.Calories ).Sum ( m => m.Value ) ) );


						//get Hydration Data
						dailyData.Hydration = new DailyHydration ( hydrationGoals [ i ], ( float ) ( int ) ( def.Where ( m => m.MeasurementTypeId == (int)DBEnums.MeasurementType.Hydration ).Sum ( m => m.Value ) ) );


						// Get Sleep Data
						dailyData.Sleep = new DailySleep ( sleepGoals [ i ], ( float ) ( def.Where ( m => m.MeasurementTypeId == (int)DBEnums.MeasurementType.Sleep && m.Value > 0 ).Count () * 20 ) );


						// Get Steps Data
						dailyData.Steps = new DailySteps ( stepGoals [ i ], ( float ) ( int ) ( def.Where ( m => m.MeasurementTypeId == (int)DBEnums.MeasurementType.Steps ).Sum ( m => m.Value ) ) );

						// Get the latest weight from the logged measurements
						DbMeasurement weight = GetLastWeightForDate ( day );

						if ( weight.MeasurementSubtypeId.HasValue == true )
							dailyData.Weight = new DailyWeight ( weightGoals [ i ], ( float ) weight.Value, ( int ) weight.MeasurementSubtypeId.Value );
						else
						{
							dailyData.Weight = new DailyWeight ( weightGoals [ i ], ( float ) weight.Value, 0 );
						}

					}
					else
					{
						// Days with no measurements get a zero weight and no weight lookup, unlike
						// the first loop.
						dailyData.Activity 		= new DailyActivity ( activityGoals [ i ], 0 );
						dailyData.Calories 		= new DailyCalories ( calorieGoals [ i ], 0 );
						dailyData.Hydration 	= new DailyHydration ( hydrationGoals [ i ], 0 );
						dailyData.Sleep 		= new DailySleep ( sleepGoals [ i ], 0 );
						dailyData.Steps 		= new DailySteps ( stepGoals [ i ], 0 );
						dailyData.Weight 		= new DailyWeight ( weightGoals [ i ], 0 );
					}

					// thats one day down
					dataForAvg.DisplayData.Add ( dailyData );

					//On to the next day !

				}

				// GetUserAverageData receives both this week's data and the earlier week's data.
				// If it throws, DisplayData is already filled and is returned without averages.
				retVals.UserAverageData = GetUserAverageData ( retVals, dataForAvg );

			}
			catch ( Exception )
			{
			}

			// The fallback applies only when no day was added. An exception partway through the
			// first loop returns the days already added, which can be fewer than seven.
			if ( retVals.DisplayData.Count == 0 )
			{
				List<DailyDisplayData> emptyData = new List<DailyDisplayData> ();

				for ( int i = 0; i < 7; i++ )
				{

					// Dates in the fallback start at DateTime.Today, not startDate, and every goal
					// is 0.
					emptyData.Add ( new DailyDisplayData ()
						{
							Activity = new DailyActivity ( 0, 0 ),
							Calories = new DailyCalories ( 0, 0 ),
							dayOfWeek = DateTime.Today.AddDays ( i ),
							Hydration = new DailyHydration ( 0, 0 ),
							Sleep = new DailySleep ( 0, 0 ),
							Steps = new DailySteps ( 0, 0 ),
							Weight = new DailyWeight ( 0, 0 )
						} );
				}

				WeeklyDisplayData emptyOut = new WeeklyDisplayData ()
				{
					DisplayData = emptyData
				};
				return emptyOut;
			}

			return retVals;
		}
		#endregion
	}
}
