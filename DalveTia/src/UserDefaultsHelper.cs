/*
 * Wraps one private SharedPreferences file as a string store. Reads return an empty string for a
 * null or empty key or an unset value, and writes skip null keys or values and commit at once.
 * Typed helpers sit on top, such as the restart counter that parses its string back to an int.
 * Other members build band packets from the stored tracker and unit setting, compute the 20:00
 * reminder time, check emails and names, and refresh locally stored notifications from the
 * service.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Android.App;
using Android.Content;
using GalriVel;

namespace DalveTia
{
    /// <summary>
    /// The app's user defaults: string values kept in the private shared preferences "ObbeTec" (the
    /// same store DroidDeviceBluetooth keeps device addresses in), with the app's constants.
    /// </summary>
    public static class UserDefaultsHelper
    {
        /// <summary>
        /// Members are numbered from 0 in this order, Activity 0 through Nutrition 7, so inserting
        /// a member shifts every later value.
        /// </summary>
        public enum CircleType
        {
            Activity,
            Calories,
            Hydration,
            Sleep,
            Steps,
            Weight,
            MyResult,
            Nutrition
        }

        public const int BLUETOOTH_RESTART_MAX_TRY_COUNT = 3;
        public const int MEASUREMENTS_LENGHT = 100;
        public const int NUMBER_ITEMS_IN_CHUNK = 100;

        /// <summary>
        /// In .NET custom formats the uppercase T is copied as a literal and HH is a 24-hour clock;
        /// both server formats and DB2 are the same pattern.
        /// </summary>
        public const string DATE_FORMAT_FROM_SERVER = "yyyy-MM-ddTHH:mm:ss";
        public const string DATE_FORMAT_TO_SERVER = "yyyy-MM-ddTHH:mm:ss";
        public const string DATE_FORMAT_SAVE_TO_LOCAL_DB1 = "yyyy-MM-dd HH:mm:ss";
        public const string DATE_FORMAT_SAVE_TO_LOCAL_DB2 = "yyyy-MM-ddTHH:mm:ss";
        /// <summary>
        /// MMM gives the abbreviated month name and d gives the day with no leading zero.
        /// </summary>
        public const string DATE_FORMAT_SHORT_VIEW_LOCAL = "MMM d";
        public const string HOUR_FORMAT_SHORT_VIEW_LOCAL = "HH:mm";
        public const string DATA_FORMAT_IN_DASHBOADD = "yyyy-MM-dd HH:mm:ss";

        public const string NeedToShowActivityDialog = "NeedToShowActivityDialog";
        public const string NeedToShowSleepDialog = "NeedToShowSleepDialog";
        public const string NeedToShowWeightDialog = "NeedToShowWeightDialog";
        public const string Delete_Notifications_Key = "DeletedNotifications_";

        public const string UIFinishSyncingNotification = "UIFinishSyncingNotification";
        public const string UIServiceSyncStartedNotification = "UIServiceSyncStartedNotification";
        public const string UIServiceSyncEndedNotification = "UIServiceSyncEndedNotification";
        public const string UIServiceUpdateDataEndedNotification = "UIServiceUpdateDataEndedNotification";
        public const string MessageLoadDataNotification = "MessageLoadDataNotification";

        /// <summary>
        /// These contain HTML tags, which show literally unless the text is parsed as HTML.
        /// </summary>
        public const string BUY_BAND_DESCRIPTION = "<p>Track your steps, calories, activity and sleep automatically with the <b>band</b>.</p><p>Add one from Devices.</p>";
        public const string BUY_SCALE_DESCRIPTION = "<p>Track your weight and body fat automatically with the <b>scale</b>.</p><p>Add one from Devices.</p>";
        public const string COULD_NOT_CONNECT_TO_DEVICE = "Could not connect to the device. Please try again.";

        public static bool enableLoadBackground = true;

        /// <summary>
        /// Holds the fifty US state codes plus DC, 51 entries in alphabetical order of the full
        /// name.
        /// </summary>
        public static readonly IEnumerable<string> stateList = new[]
        {
            "AL", "AK", "AZ", "AR", "CA", "CO", "CT", "DE", "DC", "FL", "GA", "HI", "ID", "IL", "IN", "IA", "KS",
            "KY", "LA", "ME", "MD", "MA", "MI", "MN", "MS", "MO", "MT", "NE", "NV", "NH", "NJ", "NM", "NY", "NC",
            "ND", "OH", "OK", "OR", "PA", "RI", "SC", "SD", "TN", "TX", "UT", "VT", "VA", "WA", "WV", "WI", "WY"
        };

        static ISharedPreferences Preferences
        {
            // The file is fetched on every access; Android caches the instance per name within a
            // process, so repeated calls return the same object.
            get { return Application.Context.GetSharedPreferences("ObbeTec", FileCreationMode.Private); }
        }

        public static string GetStringForKey(string key)
        {
            // An unset key also yields an empty string, so callers can't tell an unset value from
            // a stored empty one.
            return string.IsNullOrEmpty(key) ? string.Empty : Preferences.GetString(key, string.Empty);
        }

        public static void SetStringForKey(string key, string value)
        {
            // A null key or value is ignored, so passing null cannot clear a stored value; an
            // empty string is stored as given.
            if (key == null || value == null)
            {
                return;
            }
            var editor = Preferences.Edit();
            editor.PutString(key, value);
            // Commit writes synchronously and blocks the calling thread until the file is written.
            editor.Commit();
        }

        public static void ResetAllDefaults()
        {
            var editor = Preferences.Edit();
            // Clears the whole file, including the device addresses stored under the same name.
            editor.Clear();
            editor.Commit();
        }

        public static string GetDeviceToken() { return GetStringForKey("DeviceToken"); }
        public static string GetUserEmail() { return GetStringForKey("UserEmail"); }
        public static void SetUserEmail(string value) { SetStringForKey("UserEmail", value); }
        public static string GetUserPassword() { return GetStringForKey("UserPassword"); }
        public static void SetUserPassword(string value) { SetStringForKey("UserPassword", value); }
        public static string GetMeasurementUnit() { return GetStringForKey("MeasurementUnit"); }
        public static void SetMeasurementUnit(string value) { SetStringForKey("MeasurementUnit", value); }
        // The reminder flags are "true" or "false" (callers test both); unset is off.
        public static string GetIsDailyHydrationNotification() { return Preferences.GetString("IsDailyHydrationNotification", "false"); }
        public static void SetIsDailyHydrationNotification(string value) { SetStringForKey("IsDailyHydrationNotification", value); }
        public static string GetIsDailyWeightNotification() { return Preferences.GetString("IsDailyWeightNotification", "false"); }
        public static void SetIsDailyWeightNotification(string value) { SetStringForKey("IsDailyWeightNotification", value); }
        /// <summary>
        /// Unlike the two reminder flags, these getters go through GetStringForKey and return an
        /// empty string when the value is unset.
        /// </summary>
        public static string GetIsSyncSaveNotification() { return GetStringForKey("IsSyncSaveNotification"); }
        public static void SetIsSyncSaveNotification(string value) { SetStringForKey("IsSyncSaveNotification", value); }
        public static string GetIsCoachingNotification() { return GetStringForKey("IsCoachingNotification"); }
        public static void SetIsCoachingNotification(string value) { SetStringForKey("IsCoachingNotification", value); }
        public static string GetIsFirstNotification() { return GetStringForKey("IsFirstNotification"); }
        public static void SetIsFirstNotification(string value) { SetStringForKey("IsFirstNotification", value); }
        public static string GetNotificationOption() { return GetStringForKey("NotificationOption"); }
        public static void SetNotificationOption(string value) { SetStringForKey("NotificationOption", value); }
        public static string GetMeasurementSyncStatus() { return GetStringForKey("MeasurementSyncStatus"); }
        public static void SetMeasurementSyncStatus(string value) { SetStringForKey("MeasurementSyncStatus", value); }
        public static void SetMeasurementSyncOffset(string value) { SetStringForKey("MeasurementSyncOffset", value); }
        public static string GetServiceSyncDate() { return GetStringForKey("ServiceSyncDate"); }
        public static void SetServiceSyncDate(string value) { SetStringForKey("ServiceSyncDate", value); }
        public static string GetAutoServiceSyncDate() { return GetStringForKey("AutoServiceSyncDate"); }
        public static void SetAutoServiceSyncDate(string value) { SetStringForKey("AutoServiceSyncDate", value); }
        public static string GetBatteryLevel() { return GetStringForKey("BatteryLevel"); }
        public static void SetBatteryLevel(string value) { SetStringForKey("BatteryLevel", value); }
        public static string GetInitialWeight() { return GetStringForKey("InitialWeight"); }
        public static void SetInitialWeight(string value) { SetStringForKey("InitialWeight", value); }
        public static void SetLastSyncTimeZone(string value) { SetStringForKey("LastSyncTimeZone", value); }

        public static int GetRestartBluetoothCountRegisterUser()
        {
            int count;
            // A missing or non-numeric value counts as 0, so "2" gives 2 and an empty store gives
            // 0.
            return int.TryParse(GetStringForKey("RestartBluetoothCountRegisterUser"), out count) ? count : 0;
        }

        public static void SetRestartBluetoothCountRegisterUser(int value)
        {
            // The count is stored as decimal text, so 3 becomes "3" and
            // GetRestartBluetoothCountRegisterUser parses it back.
            SetStringForKey("RestartBluetoothCountRegisterUser", value.ToString());
        }

        public static string GetVersionNumber()
        {
            var context = Application.Context;
            // Reads versionName from the installed package's info; flags of 0 ask for no extra
            // data.
            return context.PackageManager.GetPackageInfo(context.PackageName, 0).VersionName;
        }

        public static DateTime GetCurrentDateTime()
        {
            return DateTime.Now;
        }

        /// <summary>
        /// The daily reminder fires at 20:00; today's trigger time, or tomorrow's.
        /// </summary>
        public static Java.Util.Calendar GetTriggerTimeNotification()
        {
            // Calendar.Instance is a new calendar at the current time in the default time zone;
            // only hour, minute and second are reset, so the milliseconds of now remain.
            var calendar = Java.Util.Calendar.Instance;
            calendar.Set(Java.Util.CalendarField.HourOfDay, 20);
            calendar.Set(Java.Util.CalendarField.Minute, 0);
            calendar.Set(Java.Util.CalendarField.Second, 0);
            // The date is not moved here, so after 20:00 the returned time is already past;
            // GetTriggerTimeNextDayNotification is the method that adds a day.
            return calendar;
        }

        public static Java.Util.Calendar GetTriggerTimeNextDayNotification()
        {
            var calendar = GetTriggerTimeNotification();
            // Adding to DayOfMonth rolls over month and year ends, so the last day of a month
            // moves to the first of the next.
            calendar.Add(Java.Util.CalendarField.DayOfMonth, 1);
            return calendar;
        }

        /// <summary>
        /// The band's settings packet from the stored band settings (current time, alarms,
        /// reminders); reset asks the band to clear its measurements.
        /// </summary>
        public static byte[] GetSettingsArray(bool reset)
        {
            // With no stored tracker, a new DbLifeTracker supplies its default field values, so a
            // packet is still built.
            var tracker = DatabaseHelper.GetCurrentLifeTracker() ?? new DbLifeTracker();
            return BluetoothHelper.GetSettingsForLifeTracker(tracker.Height, tracker.Weight, tracker.AlarmHour, tracker.AlarmMinute,
                tracker.AlarmDays, tracker.ActiveAlarmStartHour, tracker.ActiveAlarmEndHour, tracker.ActiveAlarmDays,
                tracker.ActiveAlarmInterval, tracker.IntelligentAwake, reset);
        }

        public static byte[] GetUnitsArray(Context context)
        {
            // Imperial is chosen only when the stored unit is exactly "Imperial"; an unset or any
            // other value passes false. The clock flag follows the phone's 24-hour setting.
            return BluetoothHelper.GetSettingsForUnits(GetMeasurementUnit() == "Imperial", Android.Text.Format.DateFormat.Is24HourFormat(context));
        }

        public static bool IsEmailAddress(string email)
        {
            // Needs exactly one @ and at least one dot after it, with no whitespace anywhere; text
            // with no dot after the @ fails.
            return email != null && Regex.IsMatch(email, @"^[^@\s]+@[^@\s]+\.[^@\s]+$");
        }

        public static bool CheckValidName(string name)
        {
            // Must begin with a letter from any script, followed only by letters, spaces,
            // apostrophes or hyphens; an empty string or a leading digit fails.
            return name != null && Regex.IsMatch(name, @"^[\p{L}][\p{L} '\-]*$");
        }

        /// <summary>
        /// Replaces the stored notifications with the service's list for the logged-in user.
        /// </summary>
        public static void GetNotificationsFromServer()
        {
            try
            {
                // Asks for the notifications of the session's own user; GlobalBundle.session must
                // be set, or the resulting exception is caught below.
                var filter = new Filters.NotificationsFilter { CallerApp = 1, UserId = GlobalBundle.session.UserId, NoWindowFilter = true };
                var result = ServiceHandler.Instance.GetFilteredNotifications(GlobalBundle.session.SessionId, filter);
                if (result != null)
                {
                    // A null result leaves the stored notifications untouched; otherwise each item
                    // is converted to its database form and the whole list goes to
                    // DeleteAndInsertNotificationsInDB.
                    DatabaseHelper.DeleteAndInsertNotificationsInDB(result.Select(item => Converter.ToDbContract(item)).ToList());
                }
            }
            catch (Exception ex)
            {
                // Any failure is only written to the console, so callers get no sign that the
                // refresh failed.
                Console.WriteLine(ex.Message);
            }
        }
    }
}
