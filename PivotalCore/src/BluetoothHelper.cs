/*
 * Static helpers for the Bluetooth layer: identifier strings, device classification by advertised
 * name, a checksummed 20-byte request, decoding of a band timestamp, hex formatting, 20-minute
 * window bounds, and the epoch count used by SyncData.
 */
using System;

namespace Pivotal.Core
{
    public static class BluetoothHelper
    {
        public static readonly string VALUE_CHARACTERISTIC = "fff1";

        public static readonly string SETTINGS_CHARACTERISTIC = "fff1";

        public static readonly string DEVICE_SYSTEM_ID_CHARACTERISTIC = "2a23";

        public static readonly string VALUE_SERVICE = "fff0";

        public static readonly string DEVICE_INFO_SERVICE = "180a";

        public static readonly string SCALE_INFO_SERVICE = "1800";
        public static readonly string SCALE_SYSTEM_ID_CHARACTERISTIC = "2a00";

        public static readonly string WEIGHT_INFO_SERVICE_ID = "ffe0";
        public static readonly string WEIGHT_CHARACTERISTIC_ID = "ffe4";

        public static readonly string SCALE_SETTINGS_SERVICE_UUID = "ffe5";
        public static readonly string SCALE_SETTINGS_CHARACTERISTIC_UUID = "ffe9";

        /// <summary>
        /// Classification is by substring, so any name containing the marker matches. A null name
        /// throws.
        /// </summary>
        public static bool IsScale(string deviceName)
        {
            return deviceName.Contains("PL Smart Scale");
        }

        /// <summary>
        /// The scale check runs first, so a name that contains both scale and band markers is
        /// classed as SCALE.
        /// </summary>
        public static BluetoothConstant.DeviceType GetDeviceType(string deviceName)
        {
            if (IsScale(deviceName))
            {
                return BluetoothConstant.DeviceType.SCALE;
            }

            if (IsBand(deviceName))
            {
                return BluetoothConstant.DeviceType.BAND;
            }

            return BluetoothConstant.DeviceType.INVALID;
        }

        public static bool IsBand(string deviceName)
        {
            return deviceName.Contains("LifeTracker1") || deviceName.Contains("Pivotal Tracker 1")
                                                       || deviceName.Contains("ObbeTecBand");
        }

        /// <summary>
        /// Builds a 20-byte request: two fixed header bytes, hourLabel in byte 2 (cast to byte, so
        /// 300 becomes 44), zeros, and a checksum in byte 19 equal to the sum of bytes 0 to 18 mod
        /// 256. For hourLabel 5 that is (170 + 161 + 5) % 256 = 80.
        /// </summary>
        public static byte[] RequestBLE20MinData(int hourLabel)
        {
            var array = new byte[20];
            array[0] = 0xAA;
            array[1] = 0xA1;
            array[2] = ((byte) hourLabel);

            var sum = 0;
            for (int i = 0; i < 19; i++)
            {
                if (array[i] >= 0)
                {
                    sum = sum + array[i];
                }
                else
                {
                    sum = sum + 256 + array[i];
                }
            }

            array[19] = (byte) (sum%256);
            return array;
        }

        /// <summary>
        /// Treats a as the lowest byte and d as the highest, joins their 8-bit binary strings into
        /// one number of seconds since 2000-01-01 00:00, then subtracts a minute. For example, a=60
        /// and b=c=d=0 gives 60 s, which is 00:01:00, returned as 00:00:00.
        /// </summary>
        public static DateTime GetDateFromBand(int a, int b, int c, int d)
        {
            var tmp1 = byteToBinaryString(a);
            var tmp2 = byteToBinaryString(b);
            var tmp3 = byteToBinaryString(c);
            var tmp4 = byteToBinaryString(d);

            var tmp = tmp4 + tmp3 + tmp2 + tmp1;


            var seconds = Convert.ToInt64(tmp, 2);
            var result = new DateTime(2000, 1, 1, 0, 0, 0, 0);
            result = result.AddMilliseconds(seconds*1000);

            result = result.AddMinutes(-1);
            return result;
        }


        /// <summary>
        /// Lowercase, two hex digits per byte, with no separator. For example, {0x0A, 0xFF} becomes
        /// "0aff".
        /// </summary>
        public static string ByteArrayToStringAndroid(byte[] ba)
        {
            var hex = new System.Text.StringBuilder(ba.Length*2);
            foreach (var b in ba)
                hex.AppendFormat("{0:x2}", b);
            return hex.ToString();
        }


        /// <summary>
        /// Left-pads with zeros to at least 8 digits. For example, 5 becomes "101", then
        /// "00000101".
        /// </summary>
        private static string byteToBinaryString(int b)
        {
            var result = Convert.ToString(b, 2);
            if (result != null)
            {
                var length = result.Length;
                if (length < 8)
                {
                    for (var i = 0; i < 8 - length; i++)
                        result = "0" + result;
                }
            }
            return result;
        }

        /// <summary>
        /// Windows start at minutes 59, 19 and 39. Minutes 0 to 18 map to :59 of the previous hour,
        /// so 10:05 gives 09:59:00, while 10:59 gives 10:59:00. Seconds are dropped.
        /// </summary>
        public static DateTime GetStartTime(DateTime currentTime)
        {
            var minute = 59;
            if (currentTime.Minute >= 19 && currentTime.Minute < 39)
                minute = 19;
            else if (currentTime.Minute >= 39 && currentTime.Minute < 59)
                minute = 39;

            var startTime = new DateTime(currentTime.Year, currentTime.Month, currentTime.Day, currentTime.Hour,
                minute, 0);

            if (currentTime.Minute >= 0 && currentTime.Minute < 19)
                startTime = startTime.Subtract(TimeSpan.FromHours(1));

            return startTime;
        }

        /// <summary>
        /// Pairs with GetStartTime. Minutes 0 to 18 end at :18:59, and minute 59 ends at :18:59 of
        /// the next hour. For example, 10:05 gives 10:18:59 and 10:59 gives 11:18:59.
        /// </summary>
        public static DateTime GetEndTime(DateTime currentTime)
        {
            var minute = 18;
            if (currentTime.Minute >= 19 && currentTime.Minute < 39)
                minute = 38;
            else if (currentTime.Minute >= 39 && currentTime.Minute < 59)
                minute = 58;

            var endTime = new DateTime(currentTime.Year, currentTime.Month, currentTime.Day, currentTime.Hour,
                minute, 59);
            if (currentTime.Minute == 59)
                endTime = endTime.Add(TimeSpan.FromHours(1));

            return endTime;
        }

        /// <summary>
        /// Counts whole 20-minute epochs since date and adds 3, plus 1 more when the minutes
        /// component of the gap is not a multiple of 20. For a gap of 65 minutes: 3 + 1 + 3 = 7.
        /// For a gap of 60 minutes: 3 + 0 + 3 = 6. A negative result becomes 72, and the result is
        /// capped at 216, which is 72 hours of epochs.
        /// </summary>
        public static int GetNumberOfEpochs(DateTime date)
        {
            // Uses local time, so date should also be local for the gap to be right.
            var now = DateTime.Now;

            var totalDuration = now - date;

            var durationExcludeFromFraction = (totalDuration.Minutes%20 > 0 ? 1 : 0) + 3;

            var numberOfEpochs =
                (int) (totalDuration.TotalMinutes/20) + durationExcludeFromFraction;

            if (numberOfEpochs < 0)
                numberOfEpochs = 72;
            else if (numberOfEpochs > 216)
                numberOfEpochs = 216;
            return numberOfEpochs;
        }
    }
}
