/*
 * Bound Android service that runs account and data sync work on background threads. It reports
 * each outcome as a broadcast Intent whose action is one of the ACTION_ constants, and failures
 * carry the exception message under the "Exception" extra. Clients bind, obtain the service
 * instance through CommunicationServiceBinder and call its public methods. GetFriends chains into
 * GetTeams, which chains into GetMeasurements, each on its own thread. SaveSyncDate pushes dirty
 * goals and locally stored measurements to the server through the shared ServiceHandler, and
 * device epoch data is written into local measurement tables before that upload is triggered.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Provider;
using Android.Util;
using GalriVel;

namespace DalveTia
{
    /// <summary>
    /// Returned from OnBind so a bound client can cast the IBinder and call the running service
    /// instance directly; it only holds that reference.
    /// </summary>
    public class CommunicationServiceBinder : Binder
    {
        private readonly CommunicationService service;

        public CommunicationServiceBinder(CommunicationService service)
        {
            this.service = service;
        }

        public CommunicationService Service
        {
            get { return service; }
        }
    }

    [ Service ]
    public class CommunicationService : Service
    {
        /// <summary>
        /// Intent action names broadcast by this service; receivers register filters on these
        /// strings, and each operation reports through its _SUCCESS or _FAIL pair.
        /// </summary>
        public const string ACTION_LOGIN_SUCCESS = "ACTION_LOGIN_SUCCESS";
        public const string ACTION_LOGIN_FAIL = "ACTION_LOGIN_FAIL";
        public const string ACTION_GETFRIENDS_SUCCESS = "ACTION_GETFRIENDS_SUCCESS";
        public const string ACTION_GETFRIENDS_FAIL = "ACTION_GETFRIENDS_FAIL";
        public const string ACTION_GETTEAMS_SUCCESS = "ACTION_GETTEAMS_SUCCESS";
        public const string ACTION_GETTEAMS_FAIL = "ACTION_GETTEAMS_FAIL";
        public const string ACTION_SAVEMEASUREMENTS_SUCCESS = "ACTION_SAVEMEASUREMENTS_SUCCESS";
        public const string ACTION_SAVEMEASUREMENTS_FAIL = "ACTION_SAVEMEASUREMENTS_FAIL";
        public const string ACTION_SYNCMEASUREMENTS_SUCCESS = "ACTION_SYNCMEASUREMENTS_SUCCESS";
        public const string ACTION_SYNCMEASUREMENTS_FAIL = "ACTION_SYNCMEASUREMENTS_FAIL";
        public const string ACTION_SAVEGOALS_SUCCESS = "ACTION_SAVEGOALS_SUCCESS";
        public const string ACTION_SAVEGOALS_FAIL = "ACTION_SAVEGOALS_FAIL";
        public const string ACTION_CONNECTEDTODEVICE_SUCCESS = "ACTION_CONNECTEDTODEVICE_SUCCESS";
        public const string ACTION_BLUETOOTHSCAN_TIMEOUT = "ACTION_BLUETOOTHSCAN_TIMEOUT";

        private IBinder binder;
        private ServiceHandler svcHandler;

        public override IBinder OnBind(Intent intent)
        {
            // A new binder is created on every bind, each wrapping this same service instance.
            binder = new CommunicationServiceBinder(this);
            return binder;
        }

        public override void OnCreate()
        {
            base.OnCreate();
            // Cached for SaveSyncDate's upload; the other methods call ServiceHandler.Instance
            // directly.
            svcHandler = ServiceHandler.Instance;
        }

        public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {
            // NotSticky: if the system kills the service after a start request, it is not
            // recreated to redeliver that request.
            return StartCommandResult.NotSticky;
        }

        /// <summary>
        /// Makes no server call of its own; it persists the result already held in
        /// GlobalBundle.loginReturn and GlobalBundle.login. It returns at once, and completion
        /// arrives as ACTION_LOGIN_SUCCESS or ACTION_LOGIN_FAIL.
        /// </summary>
        public void Login()
        {
            var thread = new System.Threading.Thread(new System.Threading.ThreadStart(() =>
            {
                try
                {
                    LoginReturn loginReturn = GlobalBundle.loginReturn;
                    // For a different user than last time the local database is rebuilt and the
                    // stored sync date emptied, so a later SaveSyncDate that reads an empty date
                    // starts from today.
                    if (!GlobalBundle.isLastUser)
                    {
                        DatabaseHelper.DeleteDatabaseIfItAlreadyExists();
                        DatabaseHelper.CreateDatabase();
                        UserDefaultsHelper.SetServiceSyncDate("");
                    }

                    var dirtyFlag = DatabaseHelper.GetDirtyFlags();

                    if (loginReturn.GoalSettings != null)
                    {
                        // Server goals replace local ones only when no local goal edit is waiting
                        // to be uploaded; while the dirty flag is set, local goals win until
                        // SaveSyncDate pushes them.
                        if (!dirtyFlag.IsGoalDirty)
                        {
                            MeasurementsHelper.SaveGoals(loginReturn.GoalSettings);
                            GlobalBundle.goalSettings = loginReturn.GoalSettings;
                        }
                    }

                    DBUser dbUser = loginReturn.User.ToDBContract();
                    // The password comes from the login request, not from the server user;
                    // SaveSyncDate's re-login reads it back as OtherTruth.
                    dbUser.Password = GlobalBundle.login.OtherTruth;
                    DatabaseHelper.InsertOrUpdateUser(dbUser);

                    // Devices are replaced wholesale: the table is cleared and each device in the
                    // response inserted, so a null list leaves it empty.
                    var devices = loginReturn.User.Devices ?? new List<GalriVel.Device>();
                    DatabaseHelper.DeleteAllDevices();
                    foreach (var device in devices)
                    {
                        var dbDevice = device.ToDBContract();
                        DatabaseHelper.InsertOrUpdateDevice(dbDevice);
                    }

                    UserDefaultsHelper.SetUserEmail(GlobalBundle.login.Email);
                    UserDefaultsHelper.SetUserPassword(GlobalBundle.login.OtherTruth);

                    var notifications = loginReturn.Notifications;
                    DatabaseHelper.DeleteNotifications();
                    // Notifications are replaced the same way; an exception anywhere in the block
                    // reports ACTION_LOGIN_FAIL while the database writes already made stay in
                    // place.
                    var dbNots = notifications.Select(not => not.ToDbNotification()).ToList();
                    DatabaseHelper.InsertNotifications(dbNots);

                    BroadcastUpdate(ACTION_LOGIN_SUCCESS);
                }
                catch (Exception e)
                {
                    BroadcastUpdate(ACTION_LOGIN_FAIL, "Exception", e.Message);
                }
            }));

            thread.Start();
        }

        /// <summary>
        /// Starts a background sync only when the stored status is anything other than the string
        /// "True"; otherwise it returns without any broadcast.
        /// </summary>
        public void GetMeasurements(int userId, string sessionId)
        {
            var measurementSync = UserDefaultsHelper.GetMeasurementSyncStatus();

            if (measurementSync != "True")
            {
                var thread = new System.Threading.Thread(new System.Threading.ThreadStart(() =>
                {
                    try
                    {
                        MeasurementsHelper.SyncMeasurementsWithLocalDB(this, null, null);
                        BroadcastUpdate(ACTION_SYNCMEASUREMENTS_SUCCESS);
                    }
                    catch (Exception e )
                    {
                        // The inner exception is appended so the console and the broadcast carry
                        // the nested cause; with none, only the newline is added.
                        var exceptionString = e.Message + "\n" + e.InnerException;
                        Console.Write( exceptionString );
                        BroadcastUpdate(ACTION_SYNCMEASUREMENTS_FAIL, "Exception", exceptionString);
                    }
                }));

                thread.Start();
            }
        }

        public void GetFriends()
        {
            var thread = new System.Threading.Thread(new System.Threading.ThreadStart(() =>
            {
                try
                {
                    var friends = ServiceHandler.Instance.GetFriends(GlobalBundle.session.SessionId);
                    // Only the fields kept locally are copied into DbFriend rows, which then
                    // replace the whole friends table.
                    var dbFriends = friends.Select(friend => new DbFriend
                    {
                        UserId = friend.UserId,
                        ProfileName = friend.ProfileName ,
                        UserPicThumbnail = friend.UserPicThumbnail,
                        About = friend.About,
                        Score = friend.Score,
                        RelationshipToUser = friend.RelationshipToUser
                    }).ToList();

                    DatabaseHelper.DeleteAndInsertFriendsInDB(dbFriends);

                    // GetTeams starts its own thread and returns at once, so the friends success
                    // can reach receivers before or after the teams result.
                    this.GetTeams();
                    BroadcastUpdate(ACTION_GETFRIENDS_SUCCESS);
                }
                catch (Exception e)
                {
                    BroadcastUpdate(ACTION_GETFRIENDS_FAIL, "Exception", e.Message);
                }
            }));

            thread.Start();
        }
        public void GetTeams()
        {
            var thread = new System.Threading.Thread(new System.Threading.ThreadStart(() =>
            {
                try
                {
                    var teams = ServiceHandler.Instance.GetMyGroups(GlobalBundle.session.SessionId);
                    var dbTeamsList = new List<DbMiniGroup>();

                    foreach (var team in teams)
                        dbTeamsList.Add(team.ToDbContract());

                    DatabaseHelper.DeleteAndInsertTeamsInDB(dbTeamsList);
                    // Runs only after the teams table has been replaced; a local user without an
                    // id passes 0.
                    this.GetMeasurements(GlobalBundle.localUser.UserId.GetValueOrDefault(0), GlobalBundle.session.SessionId);
                    BroadcastUpdate(ACTION_GETTEAMS_SUCCESS);
                }
                catch (Exception e)
                {
                    BroadcastUpdate(ACTION_GETTEAMS_FAIL, "Exception", e.Message);
                }
            }));

            thread.Start();
        }

        public void DeviceDisconnected( string parameter )
        {
            // Only a scan still in progress is stopped; nothing is broadcast.
            if( BluetoothLEManager.Current.IsScanning )
                BluetoothLEManager.Current.StopScanningForDevices();
        }

        /// <summary>
        /// Writes one epoch's steps, sleep and calorie values for the same time window, user and
        /// device identifier. isStart sends the connected broadcast before the first record is
        /// stored.
        /// </summary>
        private void RetrievedData(int steps, int calories, int sleep, int battery, DateTime start, DateTime end, string identifier, bool isEnd = false, bool isStart = false)
        {
            if( isStart ) 
                BroadcastUpdate(CommunicationService.ACTION_CONNECTEDTODEVICE_SUCCESS);

            // User id 0 is used when no local user is loaded or its id is null.
            var userId = 0;

            if (GlobalBundle.localUser != null)
                userId = GlobalBundle.localUser.UserId.GetValueOrDefault();

            MeasurementsHelper.InsertSteps(steps, start, end, userId, identifier, isEnd);
            MeasurementsHelper.InsertSleepMovements(sleep, start, end, userId, identifier, isEnd);
            MeasurementsHelper.InsertCalories(calories, start, end, userId, identifier, isEnd);
        }

        /// <summary>
        /// Runs the batch on a task pool thread. The list must not be empty, because Last() throws
        /// on an empty sequence and the battery level is taken from the final epoch.
        /// </summary>
        private void RetrievedDataList(List<EpochData> epochDataList)
        {
            System.Threading.Tasks.Task.Factory.StartNew(() =>
            {
                foreach (var item in epochDataList)
                    this.RetrievedData(item.Steps, item.Calories, item.Sleep, item.Battery, item.Start, item.End, item.Identifier, item.IsEnd, item.IsStart);

                // Sent again after the whole batch, so receivers see it at the start epoch and at
                // completion.
                BroadcastUpdate(CommunicationService.ACTION_CONNECTEDTODEVICE_SUCCESS);
                this.SyncDone( epochDataList.Last().Battery );
            });
        }

        private void SyncDone( int battery)
        {
            UserDefaultsHelper.SetBatteryLevel(battery.ToString());
            // Stores the battery level, then goes on to SaveSyncDate, which resets Bluetooth and
            // uploads the new measurements.
            SaveSyncDate( DateTime.Now.ToString() );
        }

        private void ScanTimeout()
        {
            // With no connected device and no scan running, the Bluetooth manager is reset; if a
            // scan is still running, it is only stopped. Either way a timeout broadcast follows.
            if( BluetoothLEManager.Current.ConnectedDevices.Count == 0 && !BluetoothLEManager.Current.IsScanning )
            {
                BluetoothLEManager.Reset();
            }
            else if( BluetoothLEManager.Current.IsScanning )
                BluetoothLEManager.Current.StopScanningForDevices();

            BroadcastUpdate(CommunicationService.ACTION_BLUETOOTHSCAN_TIMEOUT);
        }

        public void SaveSyncDate(string date)
        {
            // Bluetooth is reset before any check, so this happens even when the upload below is
            // skipped.
            BluetoothLEManager.Reset();

            if (BluetoothLEManager.Current.IsScanning)
                BluetoothLEManager.Current.StopScanningForDevices();

            // Returns silently with no broadcast when the network is off or there is no session or
            // local user.
            if (!this.IsNetworkConnectionOn(false))
                return;

            if (GlobalBundle.session == null || GlobalBundle.localUser == null )
                return;

            var thread = new System.Threading.Thread(new System.Threading.ThreadStart(() =>
            {
                try
                {
                    var dirtyFlags = DatabaseHelper.GetDirtyFlags();

                    // Local goal edits are pushed first; the dirty flag is cleared only after
                    // SaveGoalsOnCloud returns, so an exception there leaves it set for the next
                    // run.
                    if ( dirtyFlags.IsGoalDirty )
                    {
                        DbGoalSettings goalSettings = DatabaseHelper.GetGoalSettings();
                        DbGoal stepGoal = DatabaseHelper.GetGoals(DBEnums.GoalType.Steps);
                        DbGoal hyrationGoal = DatabaseHelper.GetGoals(DBEnums.GoalType.Hydration);
                        DbGoal calorieGoal = DatabaseHelper.GetGoals(DBEnums.GoalType.CalorieBurn);
                        DbGoal activityGoal = DatabaseHelper.GetGoals(DBEnums.GoalType.Activity);
                        DbGoal sleepGoal = DatabaseHelper.GetGoals(DBEnums.GoalType.Sleep);
                        DbGoal weightGoal = DatabaseHelper.GetGoals(DBEnums.GoalType.Weight);
                        DbGoal nutritionGrain = DatabaseHelper.GetGoals(DBEnums.GoalType.NutritionGrain);
                        DbGoal nutritionFruit = DatabaseHelper.GetGoals(DBEnums.GoalType.NutritionFruit);
                        DbGoal nutritionDairy = DatabaseHelper.GetGoals(DBEnums.GoalType.NutritionDairy);
                        DbGoal nutritionVegetable = DatabaseHelper.GetGoals(DBEnums.GoalType.NutritionVegetable);
                        DbGoal nutritionProtein = DatabaseHelper.GetGoals(DBEnums.GoalType.NutritionProtein);

                        MeasurementsHelper.SaveGoalsOnCloud(goalSettings, stepGoal, hyrationGoal, calorieGoal, activityGoal, sleepGoal, weightGoal
                            , nutritionGrain, nutritionFruit, nutritionDairy, nutritionVegetable, nutritionProtein,GlobalBundle.IsNutritionGoalsSet , this);

                        dirtyFlags.IsGoalDirty = false;

                        DatabaseHelper.InsertOrUpdateDirtyFlags(dirtyFlags);
                    }

                    var theDate = UserDefaultsHelper.GetServiceSyncDate();

                    // Measurements are resent from midnight of the stored sync day, or of today
                    // when none is stored; for example a stored date on the 5th gives 00:00 on the
                    // 5th, which is then passed through GetStartTime.
                    var startDate = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 0, 0, 0);

                    if (!string.IsNullOrEmpty(theDate))
                    {
                        var sDate = Convert.ToDateTime(theDate);
                        startDate = new DateTime(sDate.Year, sDate.Month, sDate.Day, 0, 0, 0);
                    }

                    DateTime startTime = startDate.GetStartTime();

                    List<DbMeasurement> accMeasurements = DatabaseHelper.GetMeasurementsFromStartDate(startTime);

                    List<Measurement> measurements = new List<Measurement>();

                    // Rebuilds the session from the stored user's credentials and refreshes the
                    // device table; the early return above already stops on a null session, so
                    // this runs only if it is cleared in between.
                    if (GlobalBundle.session == null)
                    {
                        var dbUser = DatabaseHelper.GetCurrentUser();

                        Login logi = new Login
                        {
                            Email = dbUser.Email,
                            OtherTruth = dbUser.Password,
                            CallerApp = 1.ToString(),
                            AppAccessDeviceType = (byte)2
                        };

                        if (UserDefaultsHelper.GetDeviceToken() != string.Empty)
                            logi.AppAccessDeviceToken = UserDefaultsHelper.GetDeviceToken();

                        LoginReturn loginReturn = ServiceHandler.Instance.Login(logi);
                        var session = loginReturn.Session;

                        if (session != null && loginReturn.User != null)
                        {
                            GlobalBundle.session = session;

                            var devices = loginReturn.User.Devices;
                            DatabaseHelper.DeleteAllDevices();

                            if (devices != null && devices.Count > 0)
                            {
                                foreach (var db in devices.Select(device => device.ToDBContract()))
                                {
                                    DatabaseHelper.InsertOrUpdateDevice(db);
                                }
                            }
                        }

                    }

                    foreach (var measurement in accMeasurements)
                    {
                        var serviceMeasurement = measurement.ToServiceContract();
                        // Each record gets the session's user id and, when a local device's
                        // DeviceCode matches, that device's id; otherwise DeviceId stays as
                        // converted.
                        serviceMeasurement.UserId = GlobalBundle.session.UserId;

                        var dev = GlobalBundle.localUser.Devices.FirstOrDefault(item => item.DeviceCode == measurement.DeviceCode);

                        if (dev != null)
                        {
                            serviceMeasurement.DeviceId = dev.DeviceId;
                        }

                        // A subtype of 0 is sent as null, so the server receives no subtype.
                        if (serviceMeasurement.MeasurementSubtypeId == 0)
                            serviceMeasurement.MeasurementSubtypeId = null;

                        measurements.Add(serviceMeasurement);
                    }

                    // All measurements go in one request, and success is broadcast only if that
                    // call returns without throwing.
                    svcHandler.RegisterMultipleMeasurements(GlobalBundle.session.SessionId, measurements);

                    BroadcastUpdate(CommunicationService.ACTION_SAVEMEASUREMENTS_SUCCESS);
                }
                catch (Exception e)
                {
                    Console.WriteLine("Measurements not saved, reason " + e.Message);
                    BroadcastUpdate(CommunicationService.ACTION_SAVEMEASUREMENTS_FAIL, "Exception", e.Message);
                }
            }));

            thread.Start();
        }

        /// <summary>
        /// Sends to every registered receiver whose filter matches the action; the overload below
        /// adds one string extra.
        /// </summary>
        private void BroadcastUpdate(string action)
        {
            Intent intent = new Intent(action);
            SendBroadcast(intent);
        }

        private void BroadcastUpdate(string action, string key, string value)
        {
            Intent intent = new Intent(action);
            intent.PutExtra(key, value);
            SendBroadcast(intent);
        }
    }
}
