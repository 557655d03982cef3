/*
 * Keeps the app's local SQLite data through sqlite-net: table creation, deleting the database
 * file, and read or upsert helpers for the user, devices, device-to-address pairs, dirty flags and
 * life-tracker settings. One lazily opened connection is shared through DbConnection. Each helper
 * below instead opens its own short-lived connection on connectionString, queries whole tables
 * into lists and filters them in memory with LINQ. Failures inside the helpers are swallowed, so
 * callers get the default result (void, the empty string, false, true or default settings) rather
 * than an exception. Device rows and address rows are linked by DeviceCode, and several methods
 * keep the two tables in step.
 */
using GalriVel.Model;
using GalriVel.Util;
using System;
using System.Collections.Generic;
using SQLite;
using System.Linq;
using System.IO;

namespace DalveTia
{
    public static partial class DatabaseHelper
    {
        /// <summary>
        /// Backing field for DbConnection; it stays null until the first get and returns to null
        /// after a null assignment.
        /// </summary>
        private static SQLiteConnection dbconn;
        public static SQLiteConnection DbConnection
        {
            get
            {
                // Lazy open: the provider and threading setup run only when no connection exists
                // yet, so they run again after the setter has cleared the field.
                if (dbconn == null)
                {
                    SQLitePCL.raw.SetProvider(new SQLitePCL.SQLite3Provider_e_sqlite3());
                    // SQLITE_CONFIG_SERIALIZED asks the native library to serialize access, and
                    // FullMutex on the open call asks for the same per connection, so the one
                    // shared instance can be used from several threads.
                    SQLitePCL.raw.sqlite3_config(SQLitePCL.raw.SQLITE_CONFIG_SERIALIZED);
                    // The trailing true is sqlite-net's storeDateTimeAsTicks argument, so DateTime
                    // values written through this connection are stored as ticks, whereas the
                    // per-call connections below pass false.
                    dbconn = new SQLiteConnection(connectionString, SQLiteOpenFlags.Create
                            | SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.FullMutex, true);
                }
                return DatabaseHelper.dbconn;
            }
            set
            {
                // Only null is acted on: assigning null closes and forgets the shared connection,
                // and any non-null value is ignored, so the next get opens a fresh one.
                if (value == null)
                {
                    if (dbconn != null)
                    {
                        dbconn.Close();
                        dbconn = null;
                    }
                }
            }
        }

        /// <summary>
        /// CreateTable in sqlite-net creates each table from its mapped class when it is missing,
        /// so calling this on an existing database is expected to keep existing rows.
        /// </summary>
        public static void CreateDatabase()
        {
            // The using block disposes this connection at the end, unlike the helpers below, which
            // call Close only on their normal path.
            using (var connection = new SQLiteConnection(connectionString, false))
            {
                connection.CreateTable<DBUser>();
                connection.CreateTable<DbDevice>();
                connection.CreateTable<DbGoal>();
                connection.CreateTable<DbGoalType>();
                connection.CreateTable<DbPopulation>();
                connection.CreateTable<DbMeasurement>();
                connection.CreateTable<DbGoalSettings>();
                connection.CreateTable<DbLifeTracker>();
                connection.CreateTable<DbLifeTrackerSettings>();
                connection.CreateTable<DBDailyTotal>();
                connection.CreateTable<DBDirtyFlags>();
                connection.CreateTable<DbFriend>();
                connection.CreateTable<DbNotification>();
                connection.CreateTable<DbMiniGroup>();
                connection.CreateTable<DbDeviceCodeAddress>();
                connection.CreateTable<DbStepEntry>();
            }
        }
        /// <summary>
        /// Builds the file path from the Personal special folder plus the fixed file name, and
        /// deletes that file when it is present.
        /// </summary>
        public static void DeleteDatabaseIfItAlreadyExists()
        {
            var sqliteFilename = "pivotal.db";
            string documentsPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal); // Documents folder
            var path = Path.Combine(documentsPath, sqliteFilename);
            // Closing the shared connection before File.Delete keeps the file from being held open
            // by it; after this the next DbConnection get recreates the file through the Create
            // flag.
            DbConnection = null;
            if (File.Exists(path))
            {
                File.Delete(path);
            }
        }
        /// <summary>
        /// Treats DbUser as a single-row table: with no rows newUser is inserted as is, otherwise
        /// the first row gets the listed fields copied over and is updated.
        /// </summary>
        public static void InsertOrUpdateUser(DBUser newUser)
        {
            try
            {
                SQLiteConnection dbconn = new SQLiteConnection(connectionString, false);
                List<DBUser> user = dbconn.Query<DBUser>("SELECT * FROM DbUser");
                if (user.Count == 0)
                {
                    dbconn.Insert(newUser, typeof(DBUser));
                }
                else
                {
                    // Updating the fetched row keeps its key, so the update writes to the stored
                    // row; fields not copied below keep their stored values, and rows after the
                    // first are left untouched.
                    DBUser existUser = user[0];
                    existUser.Email = newUser.Email;
                    existUser.Password = newUser.Password;
                    existUser.FirstName = newUser.FirstName;
                    existUser.LastName = newUser.LastName;
                    existUser.BirthDate = newUser.BirthDate;
                    existUser.RegistrationDate = newUser.RegistrationDate;
                    existUser.Age = newUser.Age;
                    existUser.Gender = newUser.Gender;
                    existUser.Height = newUser.Height;
                    existUser.Weight = newUser.Weight;
                    existUser.About = newUser.About;
                    existUser.City = newUser.City;
                    existUser.State = newUser.State;
                    existUser.ProfileName = newUser.ProfileName;
                    existUser.MeasurementUnit = newUser.MeasurementUnit;
                    existUser.IsPublic = newUser.IsPublic;
                    dbconn.Update(existUser, typeof(DBUser));
                }
                dbconn.Close();
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Stores a device and its address together. An unknown DeviceId replaces all device rows,
        /// while a known one only has IsActive refreshed. Then the address row whose DeviceCode
        /// matches gets the new address; when none matches, the address table is cleared and one
        /// new row is added. Example: the stored device has id 5 and this call brings id 7, so both
        /// tables end up with only the new device's row.
        /// </summary>
        public static void InsertOrUpdateDevice(DbDevice device, string address)
        {
            try
            {
                SQLiteConnection dbconn = new SQLiteConnection(connectionString, false);
                List<DbDevice> dbDevices = dbconn.Query<DbDevice>("SELECT * FROM DbDevice");
                DbDevice dbDevice = dbDevices.FirstOrDefault(f => f.DeviceId == device.DeviceId);
                if (dbDevice == null)
                {
                    // DeleteAll before Insert means this overload leaves exactly one DbDevice row
                    // whenever it adds a new device.
                    dbconn.DeleteAll<DbDevice>();
                    dbconn.Insert(device, typeof(DbDevice));
                }
                else
                {
                    // Only IsActive is copied for a known device; its other stored columns,
                    // including DeviceCode, stay as they were.
                    dbDevice.IsActive = device.IsActive;
                    dbconn.Update(dbDevice, typeof(DbDevice));
                }

                List<DbDeviceCodeAddress> dbDeviceCodeAddress = dbconn.Query<DbDeviceCodeAddress>("SELECT * FROM DbDeviceCodeAddress");
                DbDeviceCodeAddress dbDeviceCoaddress = dbDeviceCodeAddress.FirstOrDefault(f => f.DeviceCode == device.DeviceCode);
                if (dbDeviceCoaddress != null)
                {
                    dbDeviceCoaddress.DeviceMacAdress = address;
                    dbconn.Update(dbDeviceCoaddress, typeof(DbDeviceCodeAddress));
                }
                else
                {
                    // Clearing here drops address rows for any other device code, so the address
                    // table holds only this device's pairing after an insert.
                    dbconn.DeleteAll<DbDeviceCodeAddress>();

                    dbconn.Insert(new DbDeviceCodeAddress()
                    {
                        DeviceCode = device.DeviceCode,
                        DeviceMacAdress = address
                    }, typeof(DbDeviceCodeAddress));
                }
                dbconn.Close();
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Returns the address from the first DbDeviceCodeAddress row, or the initial value set
        /// below when the table is empty or any step throws.
        /// </summary>
        public static string GetDeviceMacAddress()
        {
            string address = "";
            try
            {
                SQLiteConnection dbconn = new SQLiteConnection(connectionString, false);

                List<DbDeviceCodeAddress> dbDeviceCodeAddress = dbconn.Query<DbDeviceCodeAddress>("SELECT * FROM DbDeviceCodeAddress");
                // FirstOrDefault with no predicate takes whichever row the query returns first;
                // with one row, as the address-replacing overload leaves it, that is the only
                // pairing.
                DbDeviceCodeAddress dbDeviceCoaddress = dbDeviceCodeAddress.FirstOrDefault();
                if (dbDeviceCoaddress != null)
                    address = dbDeviceCoaddress.DeviceMacAdress;
                dbconn.Close();
            }
            catch (Exception)
            {
            }
            return address;
        }
        /// <summary>
        /// Reads the same first address row as GetDeviceMacAddress but returns its DeviceCode, and
        /// falls back to the initial value set below when no row exists or on error.
        /// </summary>
        public static string GetSysId()
        {
            string sysId = "";
            try
            {
                SQLiteConnection dbconn = new SQLiteConnection(connectionString, false);

                List<DbDeviceCodeAddress> dbDeviceCodeAddress = dbconn.Query<DbDeviceCodeAddress>("SELECT * FROM DbDeviceCodeAddress");
                DbDeviceCodeAddress dbDeviceCoaddress = dbDeviceCodeAddress.FirstOrDefault();
                if (dbDeviceCoaddress != null)
                    sysId = dbDeviceCoaddress.DeviceCode;
                dbconn.Close();
            }
            catch (Exception)
            {
            }
            return sysId;
        }
        /// <summary>
        /// Unlike the two-argument overload, this one neither clears the table nor touches
        /// addresses: an unknown DeviceId is added alongside existing rows, and a known one only
        /// gets IsActive updated.
        /// </summary>
        public static void InsertOrUpdateDevice(DbDevice device)
        {
            try
            {
                SQLiteConnection dbconn = new SQLiteConnection(connectionString, false);
                List<DbDevice> dbDevices = dbconn.Query<DbDevice>("SELECT * FROM DbDevice");
                DbDevice dbDevice = dbDevices.Where(m => m.DeviceId == device.DeviceId).FirstOrDefault();
                if (dbDevice == null)
                {
                    dbconn.Insert(device, typeof(DbDevice));
                }
                else
                {
                    dbDevice.IsActive = device.IsActive;
                    dbconn.Update(dbDevice, typeof(DbDevice));
                }
                dbconn.Close();
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Deletes the device with this id and then the address row sharing its DeviceCode; when no
        /// device row has this id, nothing is deleted.
        /// </summary>
        public static void DeleteDevice(int? deviceId)
        {
            try{
                SQLiteConnection dbconn = new SQLiteConnection(connectionString, false);
                List<DbDevice> dbDevices = dbconn.Query<DbDevice>("SELECT * FROM DbDevice");
                DbDevice dbDevice = dbDevices.FirstOrDefault(m => m.DeviceId == deviceId);
                if (dbDevice != null)
                {
                    // Delete<T>(key) deletes by primary key, so this relies on the passed id being
                    // the DbDevice key; the returned row count is not used.
                    var row = dbconn.Delete<DbDevice>(deviceId);

                    List<DbDeviceCodeAddress> dbDeviceCodeAddress = dbconn.Query<DbDeviceCodeAddress>("SELECT * FROM DbDeviceCodeAddress");
                    // The lookup uses the DbDevice row read before the delete, so its DeviceCode
                    // is still at hand after the row is gone.
                    DbDeviceCodeAddress dbDeviceCoaddress = dbDeviceCodeAddress.FirstOrDefault(f => f.DeviceCode == dbDevice.DeviceCode);
                    if (dbDeviceCoaddress != null)
                    {
                        var row2 = dbconn.Delete<DbDeviceCodeAddress>(dbDeviceCoaddress.Id);
                    }
                }
                dbconn.Close();
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Same cascade as the id overload, but the device is found by DeviceCode, and the matched
        /// row's DeviceId is then used as the key to delete.
        /// </summary>
        public static void DeleteDevice(DbDevice device)
        {
            try
            {
                SQLiteConnection dbconn = new SQLiteConnection(connectionString, false);
                List<DbDevice> dbDevices = dbconn.Query<DbDevice>("SELECT * FROM DbDevice");
                DbDevice dbDevice = dbDevices.FirstOrDefault(m => m.DeviceCode == device.DeviceCode);
                if (dbDevice != null)
                {
                    var row = dbconn.Delete<DbDevice>(dbDevice.DeviceId);

                    List<DbDeviceCodeAddress> dbDeviceCodeAddress = dbconn.Query<DbDeviceCodeAddress>("SELECT * FROM DbDeviceCodeAddress");
                    DbDeviceCodeAddress dbDeviceCoaddress = dbDeviceCodeAddress.FirstOrDefault(f => f.DeviceCode == dbDevice.DeviceCode);
                    if (dbDeviceCoaddress != null)
                    {
                        var row2 = dbconn.Delete<DbDeviceCodeAddress>(dbDeviceCoaddress.Id);
                    }
                }
                dbconn.Close();
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Empties the address table; the number of deleted rows is ignored, and any failure is
        /// swallowed.
        /// </summary>
        public static void DeleteAllDeviceCodeAddress()
        {
            try
            {
                SQLiteConnection dbconn = new SQLiteConnection(connectionString, false);

                var changedRow = dbconn.DeleteAll<DbDeviceCodeAddress>();

                dbconn.Close();
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Empties the device table without touching addresses, so IsFirstSync reports true
        /// afterwards whenever addresses remain.
        /// </summary>
        public static void DeleteAllDevices()
        {
            try
            {
                SQLiteConnection dbconn = new SQLiteConnection(connectionString, false);

                var changedRow = dbconn.DeleteAll<DbDevice>();

                dbconn.Close();
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Judges a first sync by comparing row counts only: equal counts give false, any mismatch
        /// or any exception gives true. Example: one device and zero addresses gives true; zero and
        /// zero gives false; two and two gives false even when the codes do not pair up.
        /// </summary>
        public static bool IsFirstSync()
        {
            try
            {
                SQLiteConnection dbconn = new SQLiteConnection(connectionString, false);
                int deviceCount = dbconn.Query<DbDevice>("SELECT * FROM DbDevice").Count;
                int addressCount = dbconn.Query<DbDeviceCodeAddress>("SELECT * FROM DbDeviceCodeAddress").Count;
                if (deviceCount == addressCount)
                {
                    dbconn.Close();
                    return false;
                }
                dbconn.Close();
            }
            catch (Exception)
            {
            }
            return true;
        }
        /// <summary>
        /// Appends a pairing without checking for an existing row with the same code or address, so
        /// repeated calls add duplicate rows.
        /// </summary>
        public static void RegisterDeviceAddress(string deviceCode, string deviceAddress)
        {
            try
            {
                SQLiteConnection dbconn = new SQLiteConnection(connectionString, false);

                dbconn.Insert(
                     new DbDeviceCodeAddress()
                     {
                         DeviceCode = deviceCode,
                         DeviceMacAdress = deviceAddress,
                     }
                    , typeof(DbDeviceCodeAddress));

                dbconn.Close();
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Looks for the address with C# string equality, which is exact and case-sensitive. A
        /// failure to open or query is reported as false, the same as no match.
        /// </summary>
        public static bool DeviceExists(string deviceAddress)
        {
            try
            {
                SQLiteConnection dbconn = new SQLiteConnection(connectionString, false);
                if (dbconn.Query<DbDeviceCodeAddress>("SELECT * FROM DbDeviceCodeAddress").Any(d => d.DeviceMacAdress == deviceAddress)){
                    dbconn.Close();
                    return true;
                }

                dbconn.Close();
            }
            catch (Exception)
            {
            }
            return false;
        }
        /// <summary>
        /// Keeps one dirty-flag row per UserId: an unseen UserId inserts the given object, and a
        /// known one has its three flags copied onto the stored row and updated. Example: flags for
        /// user 3 when a row for user 3 exists update that row; for user 4 a second row is added.
        /// </summary>
        public static void InsertOrUpdateDirtyFlags(DBDirtyFlags flag)
        {
            try
            {
                SQLiteConnection dbconn = new SQLiteConnection(connectionString, false);
                List<DBDirtyFlags> flags = dbconn.Query<DBDirtyFlags>("SELECT * FROM DBDirtyFlags");
                DBDirtyFlags existData = flags.Where(m => m.UserId == flag.UserId).FirstOrDefault();
                if (existData == null)
                {
                    dbconn.Insert(flag, typeof(DBDirtyFlags));
                }
                else
                {
                    existData.IsGoalDirty = flag.IsGoalDirty;
                    existData.IsUserDirty = flag.IsUserDirty;
                    existData.AreMeasurementsDirty = flag.AreMeasurementsDirty;
                    dbconn.Update(existData, typeof(DBDirtyFlags));
                }
                dbconn.Close();
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Treats DbLifeTracker as a single-row table: the first row is updated with the alarm,
        /// active-window, height and weight values from settings, or settings is inserted when the
        /// table is empty.
        /// </summary>
        public static void InsertOrUpdateLifeTracker(DbLifeTracker settings)
        {
            try
            {
                SQLiteConnection dbconn = new SQLiteConnection(connectionString, false);
                List<DbLifeTracker> dbLifeTrackers = dbconn.Query<DbLifeTracker>("SELECT * FROM DbLifeTracker");
                var existData = dbLifeTrackers.FirstOrDefault();
                if (existData == null)
                {
                    dbconn.Insert(settings, typeof(DbLifeTracker));
                }
                else
                {
                    existData.ActiveAlarmDays = settings.ActiveAlarmDays;
                    existData.ActiveAlarmEndHour = settings.ActiveAlarmEndHour;
                    existData.ActiveAlarmInterval = settings.ActiveAlarmInterval;
                    existData.IntelligentAwake = settings.IntelligentAwake;
                    existData.ActiveAlarmStartHour = settings.ActiveAlarmStartHour;
                    existData.AlarmDays = settings.AlarmDays;
                    existData.AlarmHour = settings.AlarmHour;
                    existData.AlarmMinute = settings.AlarmMinute;
                    existData.Height = settings.Height;
                    existData.Weight = settings.Weight;
                    dbconn.Update(existData, typeof(DbLifeTracker));
                }
                dbconn.Close();
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Same single-row pattern for the switch settings: each wake-up, active and
        /// intelligent-awake switch is copied onto the first row, or settings is inserted when none
        /// exists.
        /// </summary>
        public static void InsertOrUpdateLifeTrackerSettings(DbLifeTrackerSettings settings)
        {
            try
            {
                SQLiteConnection dbconn = new SQLiteConnection(connectionString, false);
                List<DbLifeTrackerSettings> dbLifeTrackerSettings = dbconn.Query<DbLifeTrackerSettings>("SELECT * FROM DbLifeTrackerSettings");
                var existData = dbLifeTrackerSettings.FirstOrDefault();
                if (existData == null)
                {
                    dbconn.Insert(settings, typeof(DbLifeTrackerSettings));
                }
                else
                {
                    existData.ActiveEveryDaySwitchOn = settings.ActiveEveryDaySwitchOn;
                    existData.ActiveMondaySwitchOn = settings.ActiveMondaySwitchOn;
                    existData.ActiveTuesdaySwitchOn = settings.ActiveTuesdaySwitchOn;
                    existData.ActiveWednesdaySwitchOn = settings.ActiveWednesdaySwitchOn;
                    existData.ActiveThursdaySwitchOn = settings.ActiveThursdaySwitchOn;
                    existData.ActiveFridaySwitchOn = settings.ActiveFridaySwitchOn;
                    existData.ActiveSaturdaySwitchOn = settings.ActiveSaturdaySwitchOn;
                    existData.ActiveSundaySwitchOn = settings.ActiveSundaySwitchOn;
                    existData.ActiveSwitchOn = settings.ActiveSwitchOn;
                    existData.WakeUpEveryDaySwitchOn = settings.WakeUpEveryDaySwitchOn;
                    existData.WakeUpMondaySwitchOn = settings.WakeUpMondaySwitchOn;
                    existData.WakeUpTuesdaySwitchOn = settings.WakeUpTuesdaySwitchOn;
                    existData.WakeUpWednesdaySwitchOn = settings.WakeUpWednesdaySwitchOn;
                    existData.WakeUpThursdaySwitchOn = settings.WakeUpThursdaySwitchOn;
                    existData.WakeUpFridaySwitchOn = settings.WakeUpFridaySwitchOn;
                    existData.WakeUpSaturdaySwitchOn = settings.WakeUpSaturdaySwitchOn;
                    existData.WakeUpSundaySwitchOn = settings.WakeUpSundaySwitchOn;
                    existData.WakeUpSwitchOn = settings.WakeUpSwitchOn;
                    existData.IntelligentAwakeSwitchOn = settings.IntelligentAwakeSwitchOn;

                    dbconn.Update(existData, typeof(DbLifeTrackerSettings));
                }
                dbconn.Close();
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Returns the stored settings row when one exists. Otherwise it returns a default object
        /// in which both every-day switches are on and the master, per-weekday and
        /// intelligent-awake switches are off.
        /// </summary>
        public static DbLifeTrackerSettings GetCurrentLifeTrackerSettings()
        {
            DbLifeTrackerSettings settings = new DbLifeTrackerSettings();
            try
            {
                // The connection opens before the defaults are assigned, so if opening throws, the
                // returned object carries only the values its constructor gives, not the defaults
                // below.
                SQLiteConnection dbconn = new SQLiteConnection(connectionString, false);
                settings.WakeUpSwitchOn = false;
                settings.WakeUpEveryDaySwitchOn = true;
                settings.WakeUpMondaySwitchOn = false;
                settings.WakeUpTuesdaySwitchOn = false;
                settings.WakeUpWednesdaySwitchOn = false;
                settings.WakeUpThursdaySwitchOn = false;
                settings.WakeUpFridaySwitchOn = false;
                settings.WakeUpSaturdaySwitchOn = false;
                settings.WakeUpSundaySwitchOn = false;
                settings.ActiveSwitchOn = false;
                settings.ActiveEveryDaySwitchOn = true;
                settings.ActiveMondaySwitchOn = false;
                settings.ActiveTuesdaySwitchOn = false;
                settings.ActiveWednesdaySwitchOn = false;
                settings.ActiveThursdaySwitchOn = false;
                settings.ActiveFridaySwitchOn = false;
                settings.ActiveSaturdaySwitchOn = false;
                settings.ActiveSundaySwitchOn = false;
                settings.IntelligentAwakeSwitchOn = false;

                List<DbLifeTrackerSettings> dbLifeTrackerSettings = dbconn.Query<DbLifeTrackerSettings>("SELECT * FROM DbLifeTrackerSettings");
                if (dbLifeTrackerSettings.Count > 0)
                {
                    // The stored row replaces the defaulted object as a whole, so no default fills
                    // in for any column on this path.
                    settings = dbLifeTrackerSettings[0];
                }
                dbconn.Close();
            }
            catch (Exception)
            {
            }
            // Reached on every path, including after a swallowed exception, so callers always
            // receive a settings object to read.
            return settings;
        }
    }
}
