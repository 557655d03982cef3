/*
 * Stores measurement readings in the local SQLite database, reads them back, and keeps one
 * DBDailyTotal row per measurement type and day. The write paths are single inserts, updates,
 * epoch batches and a transactional bulk merge. They match an incoming reading to an existing row
 * by type, start and end (and subtype where used), then update the match or insert a new row.
 * Several of them then call SetDailyTotal on the same open connection to refresh the affected day.
 * SetDailyTotalForTimeSpan recomputes totals for a whole range of days itself. Every public method
 * opens its own connection from connectionString and closes it on the success path.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using SQLite;
using Android.Util;

namespace DalveTia
{
    public static partial class DatabaseHelper
    {
        /// <summary>
        /// Walks backward one day at a time from endDate to startDate, and for each requested type
        /// computes a total and upserts that day's DBDailyTotal row. The loop compares full
        /// DateTime values, so time of day matters: a start at 10:00 and an end at 08:00 two days
        /// later visits only the last two days, because the third step lands at 08:00, which is
        /// before 10:00. If endDate is before startDate, nothing is written.
        /// </summary>
        public static void SetDailyTotalForTimeSpan(DateTime startDate, DateTime endDate, DBEnums.MeasurementType[] measureTypes)
        {

            try
            {
                var db = new SQLiteConnection(connectionString, false);

                while (endDate >= startDate)
                {
                    // The day is formatted as yyyy-MM-dd to match strftime('%Y-%m-%d', column), so
                    // rows match by calendar day whatever their time of day.
                    string dateString = endDate.Date.ToString("yyyy-MM-dd");
                    foreach (DBEnums.MeasurementType measurementType in measureTypes)
                    {
                        string measurementTypeId = ((Int32)measurementType).ToString();
                        float dailyTotal = 0;
                        // The existing total rows for this type and day decide whether the step at
                        // the end of the loop inserts or updates.
                        List<DBDailyTotal> dr = db.Query<DBDailyTotal>("SELECT * FROM DBDailyTotal Where MeasurementTypeId=? and strftime('%Y-%m-%d',Date)=?", measurementTypeId, dateString);
                        // A reading is assigned to the day on which its MeasurementEnd falls, not
                        // the day on which it starts.
                        List<DbMeasurement> dbMeasurements = db.Query<DbMeasurement>("SELECT * FROM DbMeasurement Where MeasurementTypeId=? and strftime('%Y-%m-%d',MeasurementEnd)=?", measurementTypeId, dateString);

                        switch (measurementType)
                        {
                            case DBEnums.MeasurementType.Steps:
                                // Steps, hydration and calories add up Value over the day's rows,
                                // and an empty list gives 0.
                                dailyTotal = (float)dbMeasurements.Sum(m => m.Value);
                                break;
                            case DBEnums.MeasurementType.Hydration:
                                dailyTotal = (float)dbMeasurements.Sum(m => m.Value);
                                break;
                            case DBEnums.MeasurementType.Calories:
                                dailyTotal = (float)dbMeasurements.Sum(m => m.Value);
                                break;
                            case DBEnums.MeasurementType.Sleep:
                                // Sleep counts rows with a positive Value and multiplies that
                                // count by 20, so 15 such rows give 300.
                                dailyTotal = dbMeasurements.Count(m => m.Value > 0) * 20;
                                break;
                            case DBEnums.MeasurementType.Activity:
                                // Activity is derived from Steps rows rather than Activity rows,
                                // so the day's step readings are queried again here.
                                List<DbMeasurement> dbMeasurementsActivity = db.Query<DbMeasurement>("SELECT * FROM DbMeasurement Where MeasurementTypeId=? and strftime('%Y-%m-%d',MeasurementEnd)=?", ((Int32)DBEnums.MeasurementType.Steps).ToString(), dateString);
                                if (dbMeasurementsActivity.Count > 0)
                                {
                                    // Counts step readings at or above MigStepsPerTimeEpoch and
                                    // multiplies by 20, so 6 qualifying rows give 120. With no
                                    // step rows the total stays 0.
                                    int acivityCount = dbMeasurementsActivity.Count(m => m.Value >= GalriVel.Global.MigStepsPerTimeEpoch);

                                        dailyTotal = acivityCount * 20;
                                }
                                    break;
                            case DBEnums.MeasurementType.Weight:



                                // Weight rows are fetched by the literal type id and filtered in
                                // memory by the date of MeasurementStart, unlike the other types,
                                // which use MeasurementEnd. The newest by MeasurementEnd is then
                                // taken.
                                List<DbMeasurement> logs = db.Query<DbMeasurement>("SELECT * FROM DbMeasurement Where MeasurementTypeId=?", 5);
                                var filteredLogs = logs.Where(m => m.MeasurementStart.Date == endDate.Date).ToList();
                                var orderedLogs = filteredLogs.OrderByDescending(x => x.MeasurementEnd).ToList();

                                var currentUser = GetCurrentUser();
                                // When the day has no weight reading, the total falls back to the
                                // current user's stored Weight, but only if that is nonzero and
                                // the day is not after today. Otherwise it stays 0.
                                if (orderedLogs.Any())
                                {
                                    dailyTotal = (float)orderedLogs[0].Value;
                                }
                                else if (currentUser != null && currentUser.Weight != 0 && endDate.Date <= DateTime.Now.Date)
                                {
                                    dailyTotal = (float)currentUser.Weight;
                                }
                                break;
                            default:
                                break;
                        }
                        // A row is written even when the total is 0. When rows already exist, only
                        // the first one returned is updated.
                        if (dr.Count == 0)
                        {
                            DBDailyTotal newDailyTotal = new DBDailyTotal() { DailyTotal = dailyTotal, Date = endDate, MeasurementTypeId = (byte)measurementType };
                            db.Insert(newDailyTotal, typeof(DBDailyTotal));
                        }
                        else
                        {
                            DBDailyTotal currentDailyTotal = dr[0];
                            currentDailyTotal.DailyTotal = dailyTotal;
                            db.Update(currentDailyTotal, typeof(DBDailyTotal));
                        }
                    }

                    // Stepping back by whole days keeps endDate's time of day, which the loop
                    // condition then compares against startDate.
                    endDate = endDate.AddDays(-1);
                }

                db.Close();
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// A reading whose end precedes its start throws before the try block, so that exception
        /// reaches the caller. A Sleep reading with Value 255 is ignored without any write.
        /// </summary>
        public static void InsertMeasurement(DbMeasurement newMeasurement, bool setDailyScore = false)
        {
            if (newMeasurement.MeasurementEnd < newMeasurement.MeasurementStart)
            {
                throw new Exception("Not valid measurement!");
            }

            if (newMeasurement.MeasurementTypeId == (int)DBEnums.MeasurementType.Sleep && newMeasurement.Value == 255)
            {
                return;
            }

            try
            {
                var db = new SQLiteConnection(connectionString, false);
                // Loads every stored row of this type, and the matching on start and end then
                // happens in memory.
                List<DbMeasurement> drCurrentMeasurements = db.Query<DbMeasurement>("SELECT * FROM DbMeasurement Where MeasurementTypeId=?", ((Int32)newMeasurement.MeasurementTypeId).ToString());
                // When no row of this type exists yet, the reading is inserted even if its Value
                // is 0, and the Steps activity refresh below is not reached.
                if (drCurrentMeasurements.Count == 0)
                {
                    db.Insert(newMeasurement, typeof(DbMeasurement));
                }
                else
                {
                    // A match needs both MeasurementStart and MeasurementEnd to be exactly equal.
                    DbMeasurement existingMeasurement = drCurrentMeasurements.Where(m => m.MeasurementStart == newMeasurement.MeasurementStart && m.MeasurementEnd == newMeasurement.MeasurementEnd).FirstOrDefault();
                    if (existingMeasurement != null)
                    {
                        existingMeasurement.Value = newMeasurement.Value;
                        existingMeasurement.MeasurementTypeId = newMeasurement.MeasurementTypeId;
                        existingMeasurement.MeasurementSubtypeId = newMeasurement.MeasurementSubtypeId;
                        existingMeasurement.SynchronizationTime = newMeasurement.SynchronizationTime;
                        db.Update(existingMeasurement, typeof(DbMeasurement));
                    }
                    else if (existingMeasurement == null && newMeasurement.Value != 0 || existingMeasurement == null && newMeasurement.MeasurementTypeId == (byte)DBEnums.MeasurementType.Sleep)
                    {
                        // An unmatched reading is stored only if it is nonzero or is Sleep, so a
                        // zero Steps reading for a new slot is dropped.
                        db.Insert(newMeasurement, typeof(DbMeasurement));
                    }

                    if (newMeasurement.MeasurementTypeId == (int)DBEnums.MeasurementType.Steps)
                    {

                        // A Steps reading at or above MigStepsPerTimeEpoch refreshes that day's
                        // Activity total, whether it was updated, inserted or dropped above.
                        if (newMeasurement.Value >= (decimal)GalriVel.Global.MigStepsPerTimeEpoch)
                          {
                              SetDailyTotal(newMeasurement.MeasurementEnd, DBEnums.MeasurementType.Activity, db);
                         }                       
                    }
                }
                // Sleep always refreshes its own daily total, and other types do so only when
                // setDailyScore is true.
                if (setDailyScore || newMeasurement.MeasurementTypeId == (int)DBEnums.MeasurementType.Sleep)
                {
                    SetDailyTotal(newMeasurement.MeasurementEnd, (DBEnums.MeasurementType)newMeasurement.MeasurementTypeId, db);
                }
                db.Close();
            }
            catch (Exception ex)
            {

            }
            finally
            {

            }
        }

        /// <summary>
        /// Uses the same validation and the same skip for Sleep with Value 255 as
        /// InsertMeasurement, but matches on subtype as well. It inserts unmatched readings even
        /// when Value is 0, leaves the stored type id as it is, and refreshes no daily total.
        /// </summary>
        public static void InsertMeasurementWithSubType(DbMeasurement newMeasurement, bool setDailyScore = false)
        {
            if (newMeasurement.MeasurementEnd < newMeasurement.MeasurementStart)
            {
                throw new Exception("Not valid measurement!");
            }

            if (newMeasurement.MeasurementTypeId == (int)DBEnums.MeasurementType.Sleep && newMeasurement.Value == 255)
            {
                return;
            }

            try
            {
                var db = new SQLiteConnection(connectionString, false);
                // The type and subtype filter in SQL means the in-memory match only scans rows of
                // that subtype.
                List<DbMeasurement> drCurrentMeasurements = db.Query<DbMeasurement>("SELECT * FROM DbMeasurement Where MeasurementTypeId=? and MeasurementSubtypeId=?", ((Int32)newMeasurement.MeasurementTypeId).ToString(), newMeasurement.MeasurementSubtypeId);
                if (drCurrentMeasurements.Count == 0)
                {
                    db.Insert(newMeasurement, typeof(DbMeasurement));
                }
                else
                {
                    DbMeasurement existingMeasurement = drCurrentMeasurements.Where(m => m.MeasurementStart == newMeasurement.MeasurementStart && m.MeasurementEnd == newMeasurement.MeasurementEnd && m.MeasurementSubtypeId == newMeasurement.MeasurementSubtypeId).FirstOrDefault();
                    if (existingMeasurement != null)
                    {
                        existingMeasurement.Value = newMeasurement.Value;
                        existingMeasurement.MeasurementSubtypeId = newMeasurement.MeasurementSubtypeId;
                        existingMeasurement.SynchronizationTime = newMeasurement.SynchronizationTime; ;
                        db.Update(existingMeasurement, typeof(DbMeasurement));
                    }
                    else
                    {
                        db.Insert(newMeasurement, typeof(DbMeasurement));
                    }
                }
                db.Close();
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Writes the given object through db.Update with no prior lookup, so it relies on the
        /// object carrying the key of an existing row. Daily totals are then refreshed under the
        /// same rules as in InsertMeasurement.
        /// </summary>
        public static void UpdateMeasurement(DbMeasurement newMeasurement, bool setDailyScore = false)
        {
            if (newMeasurement.MeasurementEnd < newMeasurement.MeasurementStart)
            {
                throw new Exception("Not valid measurement!");
            }

            if (newMeasurement.MeasurementTypeId == (int)DBEnums.MeasurementType.Sleep && newMeasurement.Value == 255)
            {
                return;
            }

            try
            {
                var db = new SQLiteConnection(connectionString, false);

                if (newMeasurement != null)
                {
                    db.Update(newMeasurement, typeof(DbMeasurement));
                }

                // A Steps reading at or above the threshold also refreshes the Activity total for
                // the day of its MeasurementEnd.
                if (newMeasurement.MeasurementTypeId == (int)DBEnums.MeasurementType.Steps)
                {
                    if (newMeasurement.Value >= (decimal)GalriVel.Global.MigStepsPerTimeEpoch)
                     {
                        SetDailyTotal(newMeasurement.MeasurementEnd, DBEnums.MeasurementType.Activity, db);
                     }
                }

                if (setDailyScore || newMeasurement.MeasurementTypeId == (int)DBEnums.MeasurementType.Sleep)
                {
                    SetDailyTotal(newMeasurement.MeasurementEnd, (DBEnums.MeasurementType)newMeasurement.MeasurementTypeId, db);
                }
                db.Close();
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// For each epoch, builds a Steps row, an optional Sleep row and a Calories row, and merges
        /// each with the stored rows of its type. No transaction wraps the batch, so each insert or
        /// update is written on its own.
        /// </summary>
        public static void InsertMeasurements(List<EpochData> newMeasurements)
        {
            try
            {
                var db = new SQLiteConnection(connectionString, false);
                // These lists are loaded once, by literal type id, before the loop. Matching
                // therefore sees only rows that existed when the batch began, not rows inserted
                // earlier in the same batch.
                List<DbMeasurement> steps = db.Query<DbMeasurement>("SELECT * FROM DbMeasurement Where MeasurementTypeId=?", 4);
                List<DbMeasurement> sleeps = db.Query<DbMeasurement>("SELECT * FROM DbMeasurement Where MeasurementTypeId=?", 3);
                List<DbMeasurement> calories = db.Query<DbMeasurement>("SELECT * FROM DbMeasurement Where MeasurementTypeId=?", 6);
            
                foreach (EpochData item in newMeasurements)
                {
                    
                    // An epoch whose end precedes its start is skipped, rather than throwing as
                    // the single-reading methods do.
                    if (item.End < item.Start)
                    {
                        continue;
                    }
                    DbMeasurement newMeasurementSteps = new DbMeasurement() { MeasurementTypeId = (Byte)DBEnums.MeasurementType.Steps, SynchronizationTime = DateTime.Now, Value = (decimal)item.Steps, MeasurementUnit = (Byte)DBEnums.MeasurementUnit.Count, MeasurementStart = item.Start, MeasurementEnd = item.End, DeviceCode = item.Identifier };
                    // If no Steps rows existed at the start of the batch, every epoch's steps row
                    // is inserted, zeros included, and the activity refresh is not reached.
                    if (steps.Count == 0)
                    {
                        db.Insert(newMeasurementSteps, typeof(DbMeasurement));
                    }
                    else
                    {
                        DbMeasurement existingMeasurement = steps.Where(m => m.MeasurementStart == newMeasurementSteps.MeasurementStart && m.MeasurementEnd == newMeasurementSteps.MeasurementEnd).FirstOrDefault();
                        if (existingMeasurement != null)
                        {
                            existingMeasurement.Value = newMeasurementSteps.Value;
                            db.Update(existingMeasurement, typeof(DbMeasurement));
                        }

                        else if (newMeasurementSteps.Value != 0)
                        {
                            db.Insert(newMeasurementSteps, typeof(DbMeasurement));
                        }

                        // The Activity total is refreshed once for each qualifying epoch, not once
                        // per day.
                        if (newMeasurementSteps.Value >= (decimal)GalriVel.Global.MigStepsPerTimeEpoch)
                        {
                            SetDailyTotal(newMeasurementSteps.MeasurementEnd, DBEnums.MeasurementType.Activity, db);
                        }

                    }
                    // The Steps daily total is refreshed only on an epoch flagged IsEnd.
                    if (item.IsEnd)
                    {
                        SetDailyTotal(newMeasurementSteps.MeasurementEnd, (DBEnums.MeasurementType)newMeasurementSteps.MeasurementTypeId, db);
                    }
                    // Only Sleep values from 0 to 254 produce a sleep row.
                    if (item.Sleep >= 0 && item.Sleep < 255)
                    {
                        // The subtype comes from the Sleep value: below 10 gives 3, 10 to 49 gives
                        // 2, and 50 or more gives 1. For example, a Sleep value of 30 gives
                        // subtype 2.
                        int subtype = 1;
                        if (item.Sleep < 10) 
                            subtype = 3;
                        else if(item.Sleep >= 10 && item.Sleep < 50) 
                            subtype = 2;

                        // The variable is reused here, so from this point on it holds the sleep
                        // row and no longer the steps row.
                        newMeasurementSteps = new DbMeasurement() { MeasurementTypeId = (byte)DBEnums.MeasurementType.Sleep, MeasurementSubtypeId = (short)subtype, SynchronizationTime = DateTime.Now, Value = (decimal)item.Sleep, MeasurementUnit = (Byte)DBEnums.MeasurementUnit.Value, MeasurementStart = item.Start, MeasurementEnd = item.End, DeviceCode = item.Identifier };
                        // Sleep rows are inserted even when their Value is 0, because there is no
                        // nonzero check on this path.
                        if (sleeps.Count == 0)
                        {
                            db.Insert(newMeasurementSteps, typeof(DbMeasurement));
                        }
                        else
                        {
                            DbMeasurement existingMeasurement = sleeps.Where(m => m.MeasurementStart == newMeasurementSteps.MeasurementStart && m.MeasurementEnd == newMeasurementSteps.MeasurementEnd).FirstOrDefault();
                            if (existingMeasurement != null)
                            {
                                existingMeasurement.Value = newMeasurementSteps.Value;
                                db.Update(existingMeasurement, typeof(DbMeasurement));
                            }
                            else
                            {
                                db.Insert(newMeasurementSteps, typeof(DbMeasurement));
                            }

                        }
                        // The Sleep daily total is refreshed for every stored sleep epoch, not
                        // only on IsEnd.
                        SetDailyTotal(newMeasurementSteps.MeasurementEnd, (DBEnums.MeasurementType)newMeasurementSteps.MeasurementTypeId, db);

                    }
                    // The Calories row uses the Value unit, whereas steps use Count.
                    newMeasurementSteps = new DbMeasurement() { MeasurementTypeId = (Byte)DBEnums.MeasurementType.Calories, SynchronizationTime = DateTime.Now, MeasurementUnit = (Byte)DBEnums.MeasurementUnit.Value, Value = (decimal)item.Calories, MeasurementStart = item.Start, MeasurementEnd = item.End, DeviceCode = item.Identifier };
                    // As with steps, an empty calories list at the start of the batch means every
                    // epoch inserts its row, zeros included. Otherwise an unmatched zero reading
                    // is dropped.
                    if (calories.Count == 0)
                    {
                        db.Insert(newMeasurementSteps, typeof(DbMeasurement));
                    }
                    else
                    {
                        DbMeasurement existingMeasurement = calories.Where(m => m.MeasurementStart == newMeasurementSteps.MeasurementStart && m.MeasurementEnd == newMeasurementSteps.MeasurementEnd).FirstOrDefault();
                        if (existingMeasurement != null)
                        {
                            existingMeasurement.Value = newMeasurementSteps.Value;
                            db.Update(existingMeasurement, typeof(DbMeasurement));
                        }
                        else if (newMeasurementSteps.Value != 0)
                        {
                            db.Insert(newMeasurementSteps, typeof(DbMeasurement));
                        }
                    }
                    // The Calories daily total is refreshed only on an epoch flagged IsEnd.
                    if (item.IsEnd)
                    {
                        SetDailyTotal(newMeasurementSteps.MeasurementEnd, (DBEnums.MeasurementType)newMeasurementSteps.MeasurementTypeId, db);
                    }
                }
                db.Close();
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Bulk merge inside one transaction. An existing row is overwritten only when the incoming
        /// SynchronizationTime is strictly newer, so replaying older data never overwrites newer
        /// values. It returns false on any error, and in that case the transaction is rolled
        /// back and the connection is closed.
        /// </summary>
        public static bool InsertMeasurements(List<DbMeasurement> newMeasurements)
        {
            // Declared outside the try block so the catch block can roll back and close the
            // connection.
            SQLiteConnection db = null;
            try
            {
                db = new SQLiteConnection(connectionString, false);
                // All writes share this transaction and become visible together at Commit. No
                // daily totals are refreshed by this method.
                db.BeginTransaction();
                foreach (DbMeasurement item in newMeasurements)
                {
                    // This only writes a debug log entry and does not affect what is stored.
                    if (item.MeasurementTypeId == (byte)DBEnums.MeasurementType.Fat)
                        Android.Util.Log.Debug("fat", "insert fat");
                
                    Console.WriteLine("Start : " + item.MeasurementStart.ToString() +  "End: " + item.MeasurementEnd.ToString() + " Sync date: " + item.SynchronizationTime.ToString() + " id " + item.MeasurementTypeId);

                    // Items with a positive subtype are matched on subtype as well. A null, zero
                    // or negative subtype takes the branch that ignores it.
                    if (item.MeasurementSubtypeId != null && item.MeasurementSubtypeId > 0)
                    {
                        // The SQL already filters on exact start, end and subtype, so the
                        // in-memory Where below repeats those same tests.
                        List<DbMeasurement> drCurrentMeasurements = db.Query<DbMeasurement>("SELECT * FROM DbMeasurement Where MeasurementTypeId=? and MeasurementStart=? and MeasurementEnd=? and MeasurementSubtypeId=?", item.MeasurementTypeId.ToString(), item.MeasurementStart, item.MeasurementEnd, item.MeasurementSubtypeId);
                        if (drCurrentMeasurements.Count == 0)
                        {
                            db.Insert(item, typeof(DbMeasurement));
                        }
                        else
                        {
                            DbMeasurement existingMeasurement = drCurrentMeasurements.Where(m => m.MeasurementStart == item.MeasurementStart && m.MeasurementEnd == item.MeasurementEnd && m.MeasurementSubtypeId == item.MeasurementSubtypeId).FirstOrDefault();
                            if (existingMeasurement != null)
                            {
                                // Equal times leave the row untouched, so replaying the same batch
                                // performs no updates.
                                if (existingMeasurement.SynchronizationTime < item.SynchronizationTime)
                                {
                                    existingMeasurement.Value = item.Value;
                                    existingMeasurement.MeasurementSubtypeId = item.MeasurementSubtypeId;
                                    existingMeasurement.DeviceId = item.DeviceId;
                                    existingMeasurement.SynchronizationTime = item.SynchronizationTime;
                                    db.Update(existingMeasurement, typeof(DbMeasurement));
                                }

                            }
                            else if (item.Value != 0 || item.MeasurementTypeId == (byte)DBEnums.MeasurementType.Sleep)
                            {
                                db.Insert(item, typeof(DbMeasurement));
                            }
                        }
                    }
                    else
                    {

                        List<DbMeasurement> drCurrentMeasurements = db.Query<DbMeasurement>("SELECT * FROM DbMeasurement Where MeasurementTypeId=? and MeasurementStart=? and MeasurementEnd=?", item.MeasurementTypeId.ToString(), item.MeasurementStart, item.MeasurementEnd);
                        if (drCurrentMeasurements.Count == 0)
                        {
                            db.Insert(item, typeof(DbMeasurement));
                        }
                        else
                        {
                            DbMeasurement existingMeasurement = drCurrentMeasurements.Where(m => m.MeasurementStart == item.MeasurementStart && m.MeasurementEnd == item.MeasurementEnd).FirstOrDefault();
                            if (existingMeasurement != null)
                            {
                                if (existingMeasurement.SynchronizationTime < item.SynchronizationTime)
                                {
                                    existingMeasurement.Value = item.Value;
                                    existingMeasurement.DeviceId = item.DeviceId;
                                    existingMeasurement.SynchronizationTime = item.SynchronizationTime;
                                    db.Update(existingMeasurement, typeof(DbMeasurement));
                                }

                            }
                            else if (item.Value != 0 || item.MeasurementTypeId == (byte)DBEnums.MeasurementType.Sleep)
                            {
                                db.Insert(item, typeof(DbMeasurement));
                            }
                        }
                    }

                }
                // Commit comes before Close, and true is returned only after both succeed.
                db.Commit();
                db.Close();
                return true;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                if (db != null)
                {
                    db.Rollback();
                    db.Close();
                }
            }
            return false;
        }

        /// <summary>
        /// Returns readings of every type, with no IsDeleted filter, whose MeasurementStart is at
        /// or after start. If the query throws, an empty list is returned.
        /// </summary>
        public static List<DbMeasurement> GetMeasurementsFromStartDate(DateTime start)
        {
            List<DbMeasurement> res = new List<DbMeasurement>();

            try
            {
                var db = new SQLiteConnection(connectionString, false);
                List<DbMeasurement> drCurrentMeasurements = db.Query<DbMeasurement>("SELECT * FROM DbMeasurement Where MeasurementStart>=?", start);
                res = drCurrentMeasurements.ToList();
                db.Close();
            }
            catch (Exception ex)
            {

            }
            return res;
        }

        /// <summary>
        /// Loads all Steps rows and keeps those whose MeasurementStart falls on the given date. A
        /// reading that crosses midnight is therefore counted on a different day here than in the
        /// daily total, which uses MeasurementEnd.
        /// </summary>
        public static List<DbMeasurement> GetDailySteps(DateTime date)
        {
            var res = new List<DbMeasurement>();

            try
            {
                var db = new SQLiteConnection(connectionString, false);
                int measurementtype = (int)(DBEnums.MeasurementType.Steps);
                List<DbMeasurement> drCurrentMeasurements = db.Query<DbMeasurement>("SELECT * FROM DbMeasurement Where MeasurementTypeId=?", measurementtype.ToString());
                res = drCurrentMeasurements.Where(m => m.MeasurementStart.Date == date.Date).ToList();
                db.Close();
            }
            catch (Exception ex)
            {

            }
            return res;
        }

        /// <summary>
        /// Same approach as GetDailySteps, applied to Calories rows and filtered by the day of
        /// MeasurementStart.
        /// </summary>
        public static List<DbMeasurement> GetDailyCalories(DateTime date)
        {
            var res = new List<DbMeasurement>();

            try
            {
                var db = new SQLiteConnection(connectionString, false);
                List<DbMeasurement> drCurrentMeasurements = db.Query<DbMeasurement>("SELECT * FROM DbMeasurement Where MeasurementTypeId=?", ((Int32)DBEnums.MeasurementType.Calories).ToString());
                res = drCurrentMeasurements.Where(m => m.MeasurementStart.Date == date.Date).ToList();
                db.Close();
            }
            catch (Exception ex)
            {

            }
            return res;
        }

        /// <summary>
        /// Unlike the steps and calories getters, this one leaves out rows whose IsDeleted flag is
        /// set.
        /// </summary>
        public static List<DbMeasurement> GetDailyHydration(DateTime date)
        {
            var res = new List<DbMeasurement>();

            try
            {
                var db = new SQLiteConnection(connectionString, false);
                List<DbMeasurement> drCurrentMeasurements = db.Query<DbMeasurement>("SELECT * FROM DbMeasurement Where MeasurementTypeId=?", ((Int32)DBEnums.MeasurementType.Hydration).ToString());
                res = drCurrentMeasurements.Where(m => m.MeasurementStart.Date == date.Date && m.IsDeleted == false).ToList();
                db.Close();
            }
            catch (Exception ex)
            {

            }
            return res;
        }
        
        /// <summary>
        /// Returns every weight row in the order the query yields them, or an empty list if the
        /// query throws.
        /// </summary>
        public static List<DbMeasurement> GetAllWeightMeasurements()
        {
            List<DbMeasurement> res = new List<DbMeasurement>();

            try
            {
                var db = new SQLiteConnection(connectionString, false);
                res = db.Query<DbMeasurement>("SELECT * FROM DbMeasurement Where MeasurementTypeId=?", ((byte)DBEnums.MeasurementType.Weight).ToString());
                db.Close();
            }
            catch (Exception ex)
            {

            }

            return res;

        }

        /// <summary>
        /// Deletes the row with this id if it exists, then always refreshes the daily total for the
        /// given type and date, even when nothing was deleted. The type and date come from the
        /// caller, not from the deleted row.
        /// </summary>
        public static void DeleteMeasurement(int id, DBEnums.MeasurementType type, DateTime date)
        {

            try
            {
                var db = new SQLiteConnection(connectionString, false);
                List<DbMeasurement> o = db.Query<DbMeasurement>("SELECT * FROM DbMeasurement Where MeasurementId=?", id.ToString()).ToList();
                var rowToDelete = o.FirstOrDefault();
                if (rowToDelete != null)
                {
                    db.Delete(rowToDelete);
                }
                SetDailyTotal(date, type, db);
                db.Close();
            }
            catch (Exception ex)
            {

            }
        }

        public static void DeleteMeasurementByType(DBEnums.MeasurementType measurementType, DateTime date)
        {
            // date1 is midnight of the given day and date2 is midnight of the next day. Because
            // yyyy-MM-dd strings sort in date order, the range in the query matches date1's day
            // only.
            DateTime date1 = date.Date;
            DateTime date2 = date1.AddDays(1).Date;
            // This deletes readings of this type whose MeasurementEnd falls on that calendar day
            // only, and it does not refresh any daily total.

            try
            {
                var db = new SQLiteConnection(connectionString, false);
                List<DbMeasurement> rowToDelete = db.Query<DbMeasurement>("SELECT * FROM DbMeasurement Where MeasurementTypeId=? and strftime('%Y-%m-%d',MeasurementEnd)>=? and strftime('%Y-%m-%d',MeasurementEnd)<?", ((Int32)measurementType).ToString(), date1.ToString("yyyy-MM-dd"), date2.ToString("yyyy-MM-dd"));
                if (rowToDelete != null)
                {
                    foreach (DbMeasurement row in rowToDelete)
                    {
                        db.Delete(row);
                    }
                }

                db.Close();
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Gets the last weight measurement
        /// </summary>
        /// <returns>Last weight measurement</returns>
        public static DbMeasurement GetLastWeightMeasurement()
        {
            // Starts as an empty DbMeasurement, which is what the caller receives if the query
            // throws. If there are no weight rows, FirstOrDefault returns null.
            DbMeasurement res = new DbMeasurement();
            try
            {
                var db = new SQLiteConnection(connectionString, false);
                List<DbMeasurement> drCurrentMeasurements = db.Query<DbMeasurement>("SELECT * FROM DbMeasurement Where MeasurementTypeId=?", ((byte)DBEnums.MeasurementType.Weight).ToString());
                // The most recent reading is chosen by MeasurementEnd, not by MeasurementStart or
                // SynchronizationTime.
                res = drCurrentMeasurements.OrderByDescending(m => m.MeasurementEnd).FirstOrDefault();
                db.Close();
            }
            catch (Exception ex)
            {

            }

            return res;
        }
    }

}
