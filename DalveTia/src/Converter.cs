/*
 * Converts between service-facing contracts (User, Device, Measurement, Notification,
 * NotificationMessage, Goal, MiniGroup) and their Db* storage counterparts through extension
 * methods, each building a fresh target object from the source's fields. Most conversions are
 * straight field copies, but measurements also translate type and subtype ids through paired
 * switch tables, pick between metric and imperial values, and resolve a device code from the
 * globally held local user's devices. Dates travel as strings on the service side and as DateTime
 * on the Db side: inbound strings go through HelperMethods.StringToDateTime or DateTime.Parse, and
 * outbound values are formatted with UserDefaultsHelper.DATE_FORMAT_TO_SERVER.
 */
using GalriVel;
using ObbeTec;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DalveTia
{
    /// <summary>
    /// Stateless apart from the two static dates at the bottom, so every method can be called in
    /// any order.
    /// </summary>
    public static class Converter
    {
        public static DBUser ToDBContract(this User user)
        {
            // A null user yields null instead of throwing, so callers must handle a null DBUser.
            if (user == null)
                return null;

            // MeasurementUnit starts at 2 and only becomes 1 when a metric weight or height is
            // present below. Gender maps true to 1, and both false and null to 2.
            DBUser result = new DBUser()
            {
                Age = HelperMethods.GetAge(HelperMethods.StringToDateTime(user.DateOfBirth)),
                Email = user.Email,
                FirstName = user.FirstName,
                LastName = user.LastName,
                BirthDate = HelperMethods.StringToDateTime(user.DateOfBirth),
                ProfileName = user.ProfileName,
                Gender = ((user.Gender ?? false) == true ? 1 : 2),
                State = user.State,
                City = user.City,
                RegistrationDate = HelperMethods.StringToDateTime(user.RegistrationDate),
                IsPublic = user.IsPublic ?? false,
                About = user.About,
                ProfilePicture = user.UserPic,
                Password = user.Password,
                MeasurementUnit = 2
            };

            // The ?? 0 inside only unwraps the nullable, because this branch runs only when
            // WeightMetric has a value.
            if (user.WeightMetric != null)
            {
                result.Weight = user.WeightMetric ?? 0;
                result.MeasurementUnit = 1;
            }

            // Either metric field alone is enough to switch the unit to 1; with neither, Weight
            // and Height keep their defaults and the unit stays 2.
            if (user.HeightMetric != null)
            {
                result.Height = user.HeightMetric ?? 0;
                result.MeasurementUnit = 1;
            }

            return result;
        }

        /// <summary>
        /// Unlike the User overload there is no null check here, so the caller must pass a non-null
        /// device.
        /// </summary>
        public static DbDevice ToDBContract(this Device device)
        {
            var result = new DbDevice()
            {
                DeviceCode = device.DeviceCode,
                DeviceTypeId = device.DeviceTypeId,
                IsActive = device.IsActive,
            };                        

            return result;
        }


        /// <summary>
        /// Maps a service-side measurement type id to the matching Measurements.MeasurementType
        /// enum value; any id without a case, such as 3 or 6, falls through and returns 0.
        /// </summary>
        public static short ToDBMeasurementType(int measurementTypeId)
        {
            var result = 0;
            switch (measurementTypeId)
            {
                case 1:
                    result = (int)Measurements.MeasurementType.Weight;
                    break;
                case 2:
                    result = (int)Measurements.MeasurementType.CaloriesBurned;
                    break;
                case 8:
                    result = (int)Measurements.MeasurementType.Steps;
                    break;
                case 4:
                    result = (int)Measurements.MeasurementType.ActivityRunning;
                    break;
                case 5:
                    result = (int)Measurements.MeasurementType.ActivityBiking;
                    break;
                case 9:
                    result = (int)Measurements.MeasurementType.SleepTime;
                    break;
                case 10:
                    result = (int)Measurements.MeasurementType.Hydration;
                    break;
            }

            return (short)result;
        }

        /// <summary>
        /// Maps service subtype ids 1 to 5 to nutrition subtypes and 6 to 9 to activity subtypes,
        /// so both enums share one id space; unmatched ids, including 0, return 0.
        /// </summary>
        public static short ToDBMeasurementSubType(int measurementSubTypeId)
        {
            var result = 0;
            switch (measurementSubTypeId)
            {
                case 3:
                    result = (int)Measurements.NutritionSubType.Grain;
                    break;
                case 1:
                    result = (int)Measurements.NutritionSubType.Fruit;
                    break;
                case 2:
                    result = (int)Measurements.NutritionSubType.Dairy;
                    break;
                case 4:
                    result = (int)Measurements.NutritionSubType.Protein;
                    break;
                case 5:
                    result = (int)Measurements.NutritionSubType.Vegetable;
                    break;
                case 6:
                    result = (int)Measurements.ActivitySubType.Cardio;
                    break;
                case 7:
                    result = (int)Measurements.ActivitySubType.Strength;
                    break;
                case 8:
                    result = (int)Measurements.ActivitySubType.Endurance;
                    break;
                case 9:
                    result = (int)Measurements.ActivitySubType.Flexibility;
                    break;
            }

            return (short)result;
        }

        public static DbMeasurement ToDBContract(this Measurement measurement)
        {
            // A missing type or subtype becomes 0, and 0 has no case in either table, so the
            // stored id is 0.
            var measurementType = measurement.MeasurementTypeId ?? 0;
            var measurementSubType = measurement.MeasurementSubtypeId ?? 0;

            var result = new DbMeasurement()
            {
                GPSLatitude = measurement.GPSLatitude,
                GPSLongitute = measurement.GPSLongitute,
                Value = measurement.ValueMetric ?? measurement.ValueImperial ?? 0,
                MeasurementTypeId = ToDBMeasurementType(measurementType),
                MeasurementSubtypeId = ToDBMeasurementSubType(measurementSubType),
                MeasurementEnd = HelperMethods.StringToDateTime(measurement.MeasurementEnd),
                MeasurementStart = HelperMethods.StringToDateTime(measurement.MeasurementStart),
                SynchronizationTime = HelperMethods.StringToDateTime(measurement.SynchronizationTime),
                Timezone = measurement.Timezone,
            };

            // Reads shared state: when DeviceId is set, GlobalBundle.localUser and its Devices
            // must already be loaded. If no device matches, DeviceCode keeps its default.
            if (measurement.DeviceId != null)
            {
                var device = GlobalBundle.localUser.Devices.Where(d => d.DeviceId == measurement.DeviceId).FirstOrDefault();

                if (device != null)
                {
                    result.DeviceCode = device.DeviceCode;
                }
            }

            return result;
        }

        /// <summary>
        /// Reverse table from stored type id back to service id. It is written with literal numbers
        /// rather than the enum, so it has to be kept in step with ToDBMeasurementType by hand; ids
        /// without a case return 0.
        /// </summary>
        public static short ToMeasurementType(int measurementTypeId)
        {
            var result = 0;
            switch (measurementTypeId)
            {
                case 6:
                    result = 1;
                    break;
                case 2:
                    result = 2;
                    break;
                case 3:
                    result = 8;
                    break;
                case 4:
                    result = 4;
                    break;
                case 5:
                    result = 5;
                    break;
                case 9:
                    result = 9;
                    break;
                case 10:
                    result = 10;
                    break;
            }

            return (short)result;
        }

        /// <summary>
        /// Every listed id from 1 to 9 maps to itself, and anything else, including 0, returns 0.
        /// </summary>
        public static short ToMeasurementSubType(int measurementSubTypeId)
        {
            var result = 0;
            switch (measurementSubTypeId)
            {
                case 3:
                    result = 3;
                    break;
                case 1:
                    result = 1;
                    break;
                case 2:
                    result = 2;
                    break;
                case 4:
                    result = 4;
                    break;
                case 5:
                    result = 5;
                    break;
                case 6:
                    result = 6;
                    break;
                case 7:
                    result = 7;
                    break;
                case 8:
                    result = 8;
                    break;
                case 9:
                    result = 9;
                    break;
            }

            return (short)result;
        }

        /// <summary>
        /// A null stored subtype becomes 0 and so goes out as subtype 0. The single stored Value is
        /// copied into both ValueMetric and ValueImperial.
        /// </summary>
        public static Measurement ToServiceContract(this DbMeasurement measurement)
        {
            var result = new Measurement()
            {
                GPSLatitude = measurement.GPSLatitude,
                GPSLongitute = measurement.GPSLongitute,
                MeasurementEnd = measurement.MeasurementEnd.ToString(UserDefaultsHelper.DATE_FORMAT_TO_SERVER),
                MeasurementStart = measurement.MeasurementStart.ToString(UserDefaultsHelper.DATE_FORMAT_TO_SERVER),
                SynchronizationTime = measurement.SynchronizationTime.ToString(UserDefaultsHelper.DATE_FORMAT_TO_SERVER),                
                MeasurementTypeId = ToMeasurementType(measurement.MeasurementTypeId),
                MeasurementSubtypeId = ToMeasurementSubType(measurement.MeasurementSubtypeId ?? 0),
                ValueMetric = measurement.Value,
                ValueImperial = measurement.Value
            };
            
            return result;
        }

        /// <summary>
        /// Same as ToServiceContract except for the subtype, which is set only when the stored
        /// subtype is non-null and otherwise keeps the Measurement default.
        /// </summary>
        public static Measurement ToFatServiceContract(this DbMeasurement measurement)
        {
            var result = new Measurement()
            {
                GPSLatitude = measurement.GPSLatitude,
                GPSLongitute = measurement.GPSLongitute,
                MeasurementEnd = measurement.MeasurementEnd.ToString(UserDefaultsHelper.DATE_FORMAT_TO_SERVER),
                MeasurementStart = measurement.MeasurementStart.ToString(UserDefaultsHelper.DATE_FORMAT_TO_SERVER),
                SynchronizationTime = measurement.SynchronizationTime.ToString(UserDefaultsHelper.DATE_FORMAT_TO_SERVER),
                MeasurementTypeId = ToMeasurementType(measurement.MeasurementTypeId),
                ValueMetric = measurement.Value,
                ValueImperial = measurement.Value
            };

            if (measurement.MeasurementSubtypeId != null)
            {
                result.MeasurementSubtypeId = ToMeasurementSubType((int)measurement.MeasurementSubtypeId);
            }

            return result;
        }

        /// <summary>
        /// Field-for-field copy of all fifteen notification fields; ToDbContract below is its
        /// mirror.
        /// </summary>
        public static Notification ToServiceContract(this DbNotification not)
        {
            var newNotification = new Notification()
            {
                TimeText = not.TimeText,
                NotificationID = not.NotificationID,
                AddedOn = not.AddedOn,
                Text = not.Text,
                NotificationTypeID = not.NotificationTypeID,
                CallbackParams = not.CallbackParams,
                Thumbnail = not.Thumbnail,
                PosterUserID = not.PosterUserID,
                PosterPopulationID = not.PosterPopulationID,
                PosterPharmacyID = not.PosterPharmacyID,
                TargetUserID = not.TargetUserID,
                TargetPopulationID = not.TargetPopulationID,
                TargetPopulationAdmins = not.TargetPopulationAdmins,
                TargetAll = not.TargetAll,
                TargetApp = not.TargetApp
            };

            return newNotification;
        }

        public static DbNotification ToDbContract(this Notification not)
        {
            var newNotification = new DbNotification()
            {
                TimeText = not.TimeText,
                NotificationID = not.NotificationID,
                AddedOn = not.AddedOn,
                Text = not.Text,
                NotificationTypeID = not.NotificationTypeID,
                CallbackParams = not.CallbackParams,
                Thumbnail = not.Thumbnail,
                PosterUserID = not.PosterUserID,
                PosterPopulationID = not.PosterPopulationID,
                PosterPharmacyID = not.PosterPharmacyID,
                TargetUserID = not.TargetUserID,
                TargetPopulationID = not.TargetPopulationID,
                TargetPopulationAdmins = not.TargetPopulationAdmins,
                TargetAll = not.TargetAll,
                TargetApp = not.TargetApp
            };

            return newNotification;
        }

        /// <summary>
        /// Alias that delegates to ToDbContract, so both names produce the same DbNotification.
        /// </summary>
        public static DbNotification ToDbNotification(this Notification not)
        {
            return not.ToDbContract();
        }

        /// <summary>
        /// Message variant of the notification copy, adding Title and IsRead.
        /// </summary>
        public static DbNotificationMessage ToDbContract(this NotificationMessage message)
        {
            var newNotification = new DbNotificationMessage()
            {
                TimeText = message.TimeText,
                NotificationID = message.NotificationID,
                AddedOn = message.AddedOn,
                Text = message.Text,
                NotificationTypeID = message.NotificationTypeID,
                CallbackParams = message.CallbackParams,
                Thumbnail = message.Thumbnail,
                PosterUserID = message.PosterUserID,
                PosterPopulationID = message.PosterPopulationID,
                PosterPharmacyID = message.PosterPharmacyID,
                TargetUserID = message.TargetUserID,
                TargetPopulationID = message.TargetPopulationID,
                TargetPopulationAdmins = message.TargetPopulationAdmins,
                TargetAll = message.TargetAll,
                TargetApp = message.TargetApp,
                Title = message.Title,
                IsRead = message.IsRead
            };

            return newNotification;
        }

        public static NotificationMessage ToServiceContract(this DbNotificationMessage message)
        {
            var newNotification = new NotificationMessage()
            {
                TimeText = message.TimeText,
                NotificationID = message.NotificationID,
                AddedOn = message.AddedOn,
                Text = message.Text,
                NotificationTypeID = message.NotificationTypeID,
                CallbackParams = message.CallbackParams,
                Thumbnail = message.Thumbnail,
                PosterUserID = message.PosterUserID,
                PosterPopulationID = message.PosterPopulationID,
                PosterPharmacyID = message.PosterPharmacyID,
                TargetUserID = message.TargetUserID,
                TargetPopulationID = message.TargetPopulationID,
                TargetPopulationAdmins = message.TargetPopulationAdmins,
                TargetAll = message.TargetAll,
                TargetApp = message.TargetApp,
                Title = message.Title,
                IsRead = message.IsRead
            };

            return newNotification;
        }

        public static DbGoal ToDbContract(this Goal goal)
        {
            // The DbGoal is built from the imperial value only, with a missing value giving 0f.
            // DateTime.Parse throws on a null or unparseable GoalTrackingStart, and the subtype is
            // always stored as 0.
            var dbGoal = new DbGoal((float)(goal.ValueImperial.GetValueOrDefault()))
            {
                GoalTrackingStart = DateTime.Parse(goal.GoalTrackingStart),
                GoalId = (int)goal.GoalId,
                GoalSubtypeId = 0,
                GoalTypeId = goal.GoalTypeId
            };

            return dbGoal;
        }

        public static DbMiniGroup ToDbContract(this MiniGroup team)
        {
            // Flattens the goal type bytes into a comma list: [1, 4] becomes "1,4," and then "1,4"
            // after the trailing comma is cut, while an empty list stays "" and skips the trim.
            var goalTypesStr = "";
            foreach (byte goalType in team.GoalTypes)
                goalTypesStr += goalType + ",";
            if (goalTypesStr != string.Empty)
                goalTypesStr = goalTypesStr.Substring(0, goalTypesStr.Length - 1);

            var miniGoal = new DbMiniGroup()
            {
                GroupId = team.GroupId,
                Name = team.Name,
                MembersCount = team.MembersCount,
                GroupPicThumbnail = team.GroupPicThumbnail,
                GoalTypes = goalTypesStr,
                IsMsgBoardLocked = team.MsgBoardLocked,
                AdminId = team.Leader.UserId
            };
            return miniGoal;
        }

        /// <summary>
        /// Returns the current date and time both for null input and for text that fails to parse;
        /// the exception is only written to the console.
        /// </summary>
        public static DateTime parseDateTimeFromString(String stringDate)
        {
            DateTime parsedResult = DateTime.Now;
            if (stringDate != null)
            {
                try
                {
                    parsedResult = DateTime.Parse(stringDate);
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.ToString());
                }
            }

            return parsedResult;
        }

        /// <summary>
        /// Differs from parseDateTimeFromString only on a parse failure, where it returns today at
        /// midnight; null input still returns the current time of day.
        /// </summary>
        public static DateTime parseDateTimeForSync(String stringDate)
        {
            DateTime parsedResult = DateTime.Now;
            if (stringDate != null)
            {
                try
                {
                    parsedResult = DateTime.Parse(stringDate);
                }
                catch (Exception e)
                {
                    parsedResult = new DateTime(parsedResult.Year, parsedResult.Month, parsedResult.Day, 0, 0, 0);
                    Console.WriteLine(e.ToString());
                }
            }

            return parsedResult;
        }


        public static MiniGroup ToServiceContract(this DbMiniGroup miniGroup)
        {
            // Splitting on commas and skipping empty pieces turns "" into an empty list and "1,4"
            // into [1, 4]. Convert.ToByte throws on non-numeric pieces or values above 255. The
            // leader is not restored on this side.
            string[] goalsTypesStr = miniGroup.GoalTypes.Split(',');
            List<byte> goalsTypesNum = new List<byte>();
            foreach (string digits in goalsTypesStr)
            {
                if (digits != "") goalsTypesNum.Add(Convert.ToByte(digits));
            }
            var newMiniGroup = new MiniGroup()
            {
                GroupId = miniGroup.GroupId,
                Name = miniGroup.Name,
                MembersCount = miniGroup.MembersCount,
                GroupPicThumbnail = miniGroup.GroupPicThumbnail,
                GoalTypes = goalsTypesNum,
                MsgBoardLocked = miniGroup.IsMsgBoardLocked,
            };
            return newMiniGroup;
        }

        /// <summary>
        /// Static initializers run once when the class is first used, so both dates keep that day
        /// and do not move forward; morningDate is midnight and afternoonDate is 15:00.
        /// </summary>
        private static DateTime morningDate = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 0, 0, 0);
        private static DateTime afternoonDate = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 15, 0, 0);
    }
}
