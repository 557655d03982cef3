/*
 * Holds app-wide mutable state in static fields that every screen shares, with no locking and no
 * lifetime management. A value set on one screen, such as the new user built after a band is
 * confirmed, is read later by others. Some lists start empty and others stay null until assigned,
 * so code that reads them has to handle both cases.
 */
using System.Collections.Generic;
using GalriVel;
using Pivotal.Core;

namespace DalveTia
{
    public static class GlobalBundle
    {
        public static Session session;
        /// <summary>
        /// PeripheralsActivity replaces this with a user whose only device is the confirmed band,
        /// just before it opens CreateProfileActivity.
        /// </summary>
        public static User newUser;
        public static User localUser;
        /// <summary>
        /// Stays null until something assigns it, unlike the team lists nearby, which start as
        /// empty lists.
        /// </summary>
        public static List<GoalSettings> goalSettings;
        public static List<GoalSettings> teamGoalSettings = new List<GoalSettings> ();
        public static bool isLastUser;
        public static List<string> bandNames = new List<string> { "LifeTracker1", "PivotalTracker1" };
        public static Login login;
        // The app and device type every login names (the other logins send "1" and 2).
        public static CallerApps CallerApp = CallerApps.ObbeTec;
        public static byte AccessDeviceType = 2;
        public static DBEnums.DeviceType deviceType;
        public static LoginReturn loginReturn;
        public static bool isProfileChanged = false;
        public static byte[] userImageTemp = null;
        public static List<UserGoalMiniStat> teamToEditUserGoalMiniStat;

        public static DbFriend currentFriend = null;

        public static Population teamToEditPopulation;
        public static List<GoalSettings> editTeamGoalSettings = new List<GoalSettings> ();
        /// <summary>
        /// Starts at -1, which is outside any valid list position, until a position is chosen.
        /// </summary>
        public static int datePickerCurrentPosition = -1;
        public static bool isDateClicked = false;
        public static bool isFirstSync = false;
        public static List<DbGoal> dbAllGoals;
        public static DbGoalSettings dbAllGoalSettings;

        public static int connectionCounter;

        /// <summary>
        /// Ten fixed hourly samples for hours 0 to 9, all of one measurement type. The values fall
        /// from 100 to a low of 2 at hour 7, then rise to 30 by hour 9.
        /// </summary>
        public static List<DbDailyMeasurement> sleepMoves = new List<DbDailyMeasurement>{new DbDailyMeasurement{Hour = 0, Value = 100, MeasurementType = 8},new DbDailyMeasurement{Hour = 1, Value = 70, MeasurementType = 8},
                                                    new DbDailyMeasurement{Hour = 2, Value = 50, MeasurementType = 8},new DbDailyMeasurement{Hour = 3, Value = 40, MeasurementType = 8},new DbDailyMeasurement{Hour = 4, Value = 20, MeasurementType = 8},
                                                    new DbDailyMeasurement{Hour = 5, Value = 10, MeasurementType = 8},new DbDailyMeasurement{Hour = 6, Value = 5, MeasurementType = 8},new DbDailyMeasurement{Hour = 7, Value = 2, MeasurementType = 8},
                                                    new DbDailyMeasurement{Hour = 8, Value = 15, MeasurementType = 8},new DbDailyMeasurement{Hour = 9, Value = 30, MeasurementType = 8}};

        public static bool shouldBeRefreshed = false;
        // With DALVETIA_ENDPOINT set, the pictures come from there too (the Backend serves any path ending in <name>.jpg).
        public static readonly string PROFILE_PICTURE_URL = (System.Environment.GetEnvironmentVariable("DALVETIA_ENDPOINT") ?? "https://profilepics.example/") + "profilepictures/S300x300/";

        public static double FatValue = 0;

        public static bool IsGetWeightAuto = false;

        public static bool IsNutritionGoalsSet = false;


    }
}
