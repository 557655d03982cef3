/*
 * Reads and writes a local SQLite database file in the user's documents folder, covering
 * nutrition, weight and sleep measurements and notification messages. The measurement readers open
 * their own connection on each call, fetch every row of one type and subtype, and then filter by
 * calendar day in memory. The notification methods use the shared DbConnection and first make sure
 * the DbNotificationMessage table exists. Sleep rows are reshaped into DbDailyMeasurement entries,
 * and entries from the previous night are put in front when the day starts at 23:59. Most methods
 * catch every exception, print it or drop it, and fall back to a default result.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Mindscape.Raygun4Net;
using GalriVel;
using ObbeTec;
using SQLite;

namespace DalveTia
{
    public static partial class DatabaseHelper
    {
        private static string dbName = "pivotal.db";
        private static string documents = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);

        /// <summary>
        /// Despite its name, this is the full file path of the database. It is passed to
        /// SQLiteConnection and also to File.Exists.
        /// </summary>
        private static string connectionString = Path.Combine(documents, dbName);

        public static bool enable_daily_specific_goal = false;

        /// <summary>
        /// Returns the latest dairy row synchronized on the calendar day of date. If there is none,
        /// or if the query throws, it returns a new placeholder with Value 0 and
        /// SynchronizationTime set to date, so callers get an object rather than null.
        /// </summary>
        public static DbMeasurement GetLastDairyForDate(DateTime date)
        {

            DbMeasurement lastdairy = new DbMeasurement { MeasurementTypeId = 10, MeasurementSubtypeId = (short)DBEnums.MeasureSubtype.Dairy, SynchronizationTime = date, Value = 0 };
            try
            {
                var db = new SQLiteConnection(connectionString, false);
                var result = new List<DbMeasurement>();

                // Loads every stored row with these literal ids and does the day filtering in
                // memory, so the cost grows with the whole history rather than one day.
                result = db.Query<DbMeasurement>(@"SELECT * FROM DbMeasurement Where MeasurementTypeId=? and MeasurementSubtypeId=?", new object[] { 10, 7 });
                // Only year, month and day are compared. Rows at 08:00 and 21:30 on the same day
                // both pass, and after the descending sort the 21:30 row is returned.
                var recordsToday = (from x in result where x.SynchronizationTime.Year == date.Year && x.SynchronizationTime.Month == date.Month && x.SynchronizationTime.Day == date.Day select x).ToList();
                var recordsOrdered = recordsToday.OrderByDescending(item => item.SynchronizationTime).ToList();
                var current_user = DatabaseHelper.GetCurrentUser();
                if (recordsOrdered.Count > 0)
                {
                    lastdairy = recordsOrdered[0];
                }
                db.Close();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
            return lastdairy;
        }

        /// <summary>
        /// Same flow as GetLastDairyForDate, querying subtype 8 and building a vegetables
        /// placeholder with Value 0 when nothing matches or the query fails.
        /// </summary>
        public static DbMeasurement GetLastVegetablesForDate(DateTime date)
        {

            DbMeasurement lastvegetable = new DbMeasurement { MeasurementTypeId = 10, MeasurementSubtypeId = (short)DBEnums.MeasureSubtype.Vegetables, SynchronizationTime = date, Value = 0 };
            try
            {
                var db = new SQLiteConnection(connectionString, false);
                var result = new List<DbMeasurement>();

                result = db.Query<DbMeasurement>(@"SELECT * FROM DbMeasurement Where MeasurementTypeId=? and MeasurementSubtypeId=?", new object[] { 10, 8 });
                var recordsToday = (from x in result where x.SynchronizationTime.Year == date.Year && x.SynchronizationTime.Month == date.Month && x.SynchronizationTime.Day == date.Day select x).ToList();
                var recordsOrdered = recordsToday.OrderByDescending(item => item.SynchronizationTime).ToList();
                var current_user = DatabaseHelper.GetCurrentUser();
                if (recordsOrdered.Count > 0)
                {
                    lastvegetable = recordsOrdered[0];
                }
                db.Close();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
            return lastvegetable;
        }

        /// <summary>
        /// Same flow as GetLastDairyForDate, querying subtype 9 and building a protein placeholder
        /// with Value 0 when nothing matches or the query fails.
        /// </summary>
        public static DbMeasurement GetLastProteinForDate(DateTime date)
        {

            DbMeasurement lastprotein = new DbMeasurement { MeasurementTypeId = 10, MeasurementSubtypeId = (short)DBEnums.MeasureSubtype.Protein, SynchronizationTime = date, Value = 0 };
            try
            {
                var db = new SQLiteConnection(connectionString, false);
                var result = new List<DbMeasurement>();

                result = db.Query<DbMeasurement>(@"SELECT * FROM DbMeasurement Where MeasurementTypeId=? and MeasurementSubtypeId=?", new object[] { 10, 9 });
                var recordsToday = (from x in result where x.SynchronizationTime.Year == date.Year && x.SynchronizationTime.Month == date.Month && x.SynchronizationTime.Day == date.Day select x).ToList();
                var recordsOrdered = recordsToday.OrderByDescending(item => item.SynchronizationTime).ToList();
                var current_user = DatabaseHelper.GetCurrentUser();
                if (recordsOrdered.Count > 0)
                {
                    lastprotein = recordsOrdered[0];
                }
                db.Close();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
            return lastprotein;
        }

        /// <summary>
        /// Returns every nutrition row of the given subtype whose SynchronizationTime falls on the
        /// day of date, in the order the query returned them. Errors are swallowed and an empty
        /// list is returned.
        /// </summary>
        public static List<DbMeasurement> GetDailyNutritionSubtype(DateTime date, DBEnums.MeasureSubtype subtype)
        {
            var retobj = new List<DbMeasurement>();

            try
            {
                var db = new SQLiteConnection(connectionString, false);
                var result = new List<DbMeasurement>();

                // The type and subtype are cast to numbers and then passed as strings, so the
                // placeholders are bound as text parameters.
                result = db.Query<DbMeasurement>("SELECT * FROM DbMeasurement Where MeasurementTypeId=? and MeasurementSubtypeId=?", new object[] { ((int)DBEnums.MeasurementType.Nutrition).ToString(), ((byte)subtype).ToString() });
                retobj = result.Where(x => x.SynchronizationTime.Date == date.Date).ToList();
                db.Close();
            }
            catch (Exception)
            {
            }
            return retobj;
        }

        /// <summary>
        /// Like GetDailyNutritionSubtype, but a row must also have a MeasurementEnd within
        /// startTime and endTime, with both bounds inclusive. With a window of 08:00 to 12:00, a
        /// row ending at 12:00 is kept and one ending at 12:01 is dropped. The sync-day test on
        /// date still applies.
        /// </summary>
        public static List<DbMeasurement> GetDailyNutritionSubtypeInPeriod(DateTime date, DBEnums.MeasureSubtype subtype, DateTime startTime, DateTime endTime)
        {
            var retobj = new List<DbMeasurement>();

            try
            {
                var db = new SQLiteConnection(connectionString, false);
                var result = new List<DbMeasurement>();

                result = db.Query<DbMeasurement>("SELECT * FROM DbMeasurement Where MeasurementTypeId=? and MeasurementSubtypeId=?", new object[] { ((int)DBEnums.MeasurementType.Nutrition).ToString(), ((byte)subtype).ToString() });
                retobj = result.Where(x => x.SynchronizationTime.Date == date.Date && x.MeasurementEnd >= startTime && x.MeasurementEnd <= endTime).ToList();
                db.Close();
            }
            catch (Exception)
            {
            }
            return retobj;
        }
        /// <summary>
        /// Deletes every measurement whose SynchronizationTime equals the argument exactly and
        /// returns the affected row count from Execute. It returns 0 when nothing matched or the
        /// command threw.
        /// </summary>
        public static int DeleteMeasurementsBySyncDate(DateTime synchronizationTime)
        {
            try
            {
                var db = new SQLiteConnection(connectionString, false);
                var result = db.Execute("DELETE  FROM DbMeasurement Where SynchronizationTime=?", new object[] { synchronizationTime });
                db.Close();
                return result;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                return 0;
            }
        }

        /// <summary>
        /// Turns today's sleep rows into DbDailyMeasurement entries ordered by MeasurementEnd. Each
        /// entry's SyncTime is its end time, except that the first entry uses its start time when
        /// useStartTime is true. If the day opens with a 23:59 start, it puts the converted Sleep
        /// rows that ended the previous day in front. On error it returns whatever had been built
        /// so far.
        /// </summary>
        public static List<DbDailyMeasurement> GetSleepMeasurements(List<DbMeasurement> measurements, List<DbMeasurement> todaysMeasurements, DateTime currentDate, bool useStartTime = true)
        {
            var sleepMeasurements = new List<DbDailyMeasurement>();
            try
            {
                // OrderBy with ToList builds a new list, so only the local copy is sorted and the
                // caller's list keeps its order.
                todaysMeasurements = todaysMeasurements.OrderBy(item => item.MeasurementEnd).ToList();

                var result = false;
                var dayBefore = currentDate.AddDays(-1).Date;          

                // Keeps only Sleep rows from the full set that ended on the calendar day before
                // currentDate. These rows are used only when the night check below succeeds.
                var measurementsInPeriod = measurements.Where(item => item.MeasurementTypeId == (int)DBEnums.MeasurementType.Sleep && item.MeasurementEnd.Date == dayBefore).ToList();                

                foreach (var item in todaysMeasurements)
                {
                    //For first entry of the day we check whether sleep happened at night
                    if (todaysMeasurements.IndexOf(item) == 0)
                    {
                        // The night case is decided by the earliest-ending row alone. A row
                        // starting at 23:59 with Value 40 sets the flag, while a start at 23:58 or
                        // a Value of 255 or more does not.
                        if (item.Value < 255 && item.MeasurementStart.Hour == 23 && item.MeasurementStart.Minute == 59)
                        {
                            result = true;
                        }
                    }

                    var measure = new DbDailyMeasurement
                    {
                        MeasurementType = item.MeasurementTypeId,
                        MeasurementSubtype = item.MeasurementSubtypeId,
                        SyncTime = item.MeasurementEnd,
                        Value = (float)item.Value
                    };
                    // Count is 0 only on the first pass, so just the first entry takes
                    // MeasurementStart. The series then begins when the first period began rather
                    // than when it ended.
                    if (sleepMeasurements.Count == 0 && useStartTime)
                    {
                        measure.SyncTime = item.MeasurementStart;
                    }
                    sleepMeasurements.Add(measure);
                }

                if (result)
                {
                    // The conversion of the previous day's rows is done by
                    // GetMidnightSleepMeasurements. The list it returns is extended and then used
                    // as the result, so those entries come before today's.
                    var prevDaySleeps = GetMidnightSleepMeasurements(measurementsInPeriod);

                    //Add items to move that need to be inserted first
                    prevDaySleeps.AddRange(sleepMeasurements);
                    sleepMeasurements = prevDaySleeps;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
            return sleepMeasurements;
        }

        #region DbNotificationMessage Methods
        /// <summary>
        /// Gets the notification messages.
        /// </summary>
        /// <returns>The notification messages.</returns>
        public static List<DbNotificationMessage> GetNotificationMessages()
        {
            // Returns null when the database file does not exist. It returns an empty list when
            // there are no rows or when the query throws, so callers must handle both cases.
            var retobj = new List<DbNotificationMessage>();

            try
            {
                // check if the database file exists
                if (!File.Exists(connectionString))
                {
                    return null;
                }

                // check if the table exists and if not create it
                CreateTableNotificationMessageIfNotExists();

                var db = DbConnection;
                // Only the listed columns are selected, so the other DbNotificationMessage
                // properties keep their default values. Soft-deleted rows are excluded, and the
                // newest NotificationID comes first.
                retobj = db.Query<DbNotificationMessage>(@"SELECT [NotificationID], [NotificationTypeID], [Title], [Text], [AddedOn], [IsRead] FROM DbNotificationMessage WHERE IsDeleted = '0' order by [NotificationID] desc");
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
            return retobj;
        }

        /// <summary>
        /// Inserts an array of notification messages
        /// </summary>
        /// <param name="messages">Messages.</param>
        public static void InsertNotificationMessages(List<DbNotificationMessage> messages)
        {
            try
            {
             //   check if the table exists and if not create it
                CreateTableNotificationMessageIfNotExists();

                // Each InsertNotificationMessage call has its own try/catch, so one failing
                // message is printed and the rest are still inserted.
                messages.ForEach(InsertNotificationMessage);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Inserts a notification message into the database
        /// </summary>
        public static void InsertNotificationMessage(DbNotificationMessage message)
        {
            try
            {
                // Unlike InsertNotificationMessages, this method does not create the table itself.
                // If the table is missing, the query throws and only the message is printed.
                var db = DbConnection;

                // verify if the message already exists in the database
                var result = db.Query<DbNotificationMessage>(@"SELECT [NotificationID] FROM DbNotificationMessage WHERE NotificationID = ?", new object[] { message.NotificationID });

                // if message doesn't exists in the database, insert
                if (!result.Any())
				{
					// New rows always start unread and not deleted, whatever flags the incoming
					// object carried.
					message.IsDeleted = false;
					message.IsRead = false;

					db.Insert(message, typeof(DbNotificationMessage));
				}
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Updates the notification message.
        /// </summary>
        /// <param name="notificationID">Notification ID.</param>
        /// <param name="isRead">Read state.</param>
        public static void UpdateNotificationMessage(long? notificationID, bool isRead)
        {
            try
            {
                // check if the table exists and if not create it
                CreateTableNotificationMessageIfNotExists();

                var db = DbConnection;
                int v;
                // The flag is written as 1 or 0 to the isRead column.
                if (isRead == true) v = 1; else v = 0;
                db.Execute(@"UPDATE DbNotificationMessage SET isRead = ? WHERE NotificationID = ?", new object[] { v, notificationID });
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Updates the notification messages.
        /// </summary>
        /// <param name="notificationIDs">Notification I ds.</param>
        public static void UpdateNotificationMessages(List<long?> notificationIDs, bool isRead)
        {
            try
            {
                // check if the table exists and if not create it
                CreateTableNotificationMessageIfNotExists();

                // Each UpdateNotificationMessage call checks the table again and catches its own
                // errors, so a bad id does not stop the remaining updates.
                notificationIDs.ForEach(item => UpdateNotificationMessage(item, isRead));
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Deletes the notification message.
        /// </summary>
        /// <param name="notificationID">Notification I.</param>
        public static void DeleteNotificationMessage(long? notificationID)
        {
            try
            {
                // check if the table exists and if not create it
                CreateTableNotificationMessageIfNotExists();

                var db = DbConnection;
                // This is a soft delete: the row stays in the table and is hidden by
                // GetNotificationMessages. Because InsertNotificationMessage finds the id, a later
                // insert of the same id will not bring the message back.
                db.Execute(@"UPDATE DbNotificationMessage SET IsDeleted = '1' WHERE NotificationID = ?", new object[] { notificationID });
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Marks as read the notification message.
        /// </summary>
        /// <param name="notificationID">Notification I.</param>
        public static void MarkReadNotificationMessage(long? notificationID)
        {
            try
            {
                // check if the table exists and if not create it
                CreateTableNotificationMessageIfNotExists();

                var db = DbConnection;
                db.Execute(@"UPDATE DbNotificationMessage SET IsRead = '1' WHERE NotificationID = ?", new object[] { notificationID });
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Deletes the notification messages.
        /// </summary>
        public static void DeleteNotificationMessages()
        {
            try
            {
                // This list is null when the database file is missing. In that case the ForEach
                // below throws, the catch prints the message, and nothing is marked deleted.
                var messages = GetNotificationMessages();

                messages.ForEach(message => DeleteNotificationMessage(message.NotificationID));
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Verifies if table exists and if its not exists create table
        /// </summary>
        public static void CreateTableNotificationMessageIfNotExists()
        {
            try
            {
                var db = DbConnection;

                // Verifies if the DbNotificationMessage table exists, if not create it now
                var dbisexists = db.ExecuteScalar<int>(@"SELECT COUNT(*) AS QtRecords FROM sqlite_master WHERE type = 'table' AND name = 'DbNotificationMessage'");

				if (dbisexists == 0)
				{
					// The table is created through a second connection on the same file, and that
					// connection is disposed by the using block once CreateTable returns.
					using (SQLiteConnection cdb = new SQLiteConnection(connectionString, false))
					{
						cdb.CreateTable<DbNotificationMessage>();
					}
				}
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }
        #endregion

        /// <summary>
        /// Returns at most the two most recent rows of measurement type 5 whose SynchronizationTime
        /// is at or before date, newest first. It returns fewer when fewer exist, and an empty list
        /// when the query throws.
        /// </summary>
        public static List<DbMeasurement> GetLastWeightOnDateTimeForSinceLastSync(DateTime date)
        {
            var retobj = new List<DbMeasurement>();

            try
            {
				var db = new SQLiteConnection(connectionString, false);
				retobj = db.Query<DbMeasurement>("SELECT * FROM DbMeasurement Where MeasurementTypeId=5 and SynchronizationTime <= ? ORDER BY SynchronizationTime DESC LIMIT 2",
                                                  new object[] { date});
                db.Close();
			}
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
            return retobj;
        }
    }
}
