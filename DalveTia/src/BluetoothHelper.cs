/*
 * Builds the 20-byte command packets sent to the band and holds one shared BandBluetoothManager.
 * Each packet builder fills a new zeroed array with 0xAA in byte 0, a command byte in byte 1 and
 * parameters after that. It then stores in byte 19 the sum of bytes 0 to 18 modulo 256.
 * GlobalBandBluetoothManager creates the manager on first access, and ReleaseBluetoothManager
 * clears it so the next access builds a new one. The settings packet also carries the current date
 * and time and a step length looked up from the height.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Pivotal.Core.Droid;
using Pivotal.Core;

namespace DalveTia
{
    public static class BluetoothHelper
    {
        static BandBluetoothManager bandBluetoothManager;
        /// <summary>
        /// Keeps only the last 36 characters of the identifier. A shorter identifier is returned
        /// unchanged, and a null identifier throws on the Length access.
        /// </summary>
        public static string GetDeviceCode(string identifier)
        {
            return identifier.Length >= 36 ? identifier.Substring(identifier.Length - 36, 36) : identifier;
        }

        public static BandBluetoothManager GlobalBandBluetoothManager
        {
            get
            {
                // The same instance is returned on every access until ReleaseBluetoothManager sets
                // the field back to null.
                if (bandBluetoothManager == null)
                {
                    var deviceBluetooth = new DroidDeviceBluetooth();
                    bandBluetoothManager = new BandBluetoothManager(deviceBluetooth);
                }
                return bandBluetoothManager;
            }
        }

        public static void ReleaseBluetoothManager()
        {
            bandBluetoothManager = null;
        }

        /// <summary>
        /// Builds the same 0xAA 0xA1 header as requestBLE20MinData, with the epoch value truncated
        /// to its low byte in byte 2.
        /// </summary>
        public static byte[] GetEpochData(int epoch)
        {
            byte[] value = new byte[20];
            value[0] = 0xAA; //command
            value[1] = 0xA1; //command
            value[2] = (byte)(epoch); //battery - epoch time
         
            //Calculate checksum value
            var checksum = value.Aggregate(0, (current, val) => current + val);
            value[19] = (byte)(checksum % 256);

            return value;
        }


        /// <summary>
        /// Maps a height to a step length in bands: below 145 gives 45, 145–164 gives 55, 165–179
        /// gives 65, 180–194 gives 75, and 195 or more gives 85.
        /// </summary>
        static int CalculateStepDistance(int height)
        {
            if (height < 145) return 45;
            else if (height >= 145 && height < 165) return 55;
            else if (height >= 165 && height < 180) return 65;
            else if (height >= 180 && height < 195) return 75;
            else if (height >= 195) return 85;
            else return 65;
        }

        public static byte[] GetSettingsForLifeTracker(int height, int weight, int alarmHour, int alarmMinute, int alarmDays, int activeAlarmStartHour, int activeAlarmEndHour, int activeAlarmDays, int activeAlarmInterval, int intelligentAwakeInterval, bool reset = false, int distance = 0)
        {
            // A height or weight below 1 is replaced by a default of 170 or 60 before it is packed
            // into the packet.
            if (height < 1)
                height = 170;
            
            if (weight < 1)
                weight = 60;

            byte[] value = new byte[20];
            //value[0] is command
            //for each value set
            value[0] = 0xaa;
            value[1] = 0x00;

            // Byte 1 is 0x01 when reset is requested and 0x00 otherwise.
            if (reset)
            {
                value[1] = 0x01;
            }

            var dateTime =UserDefaultsHelper.GetCurrentDateTime();

            //year, month, day, hour, minute
            int year = dateTime.Year - 2000;
            int month = dateTime.Month;
            int day = dateTime.Day;
            int hour =dateTime.Hour;  //지역설정
            int minute = dateTime.Minute;

            Console.WriteLine("year:" + year + "- month:" + month + "- day:" + day + "- hour:" + hour + "- minute:" + minute);

            Console.WriteLine("distance:" + distance);

            value[2] = (byte)year;
            value[3] = (byte)month;
            value[4] = (byte)day;
            value[5] = (byte)hour;
            value[6] = (byte)minute;

            value[7] = (byte)height;
            value[8] = (byte)weight;
            // The step length uses the public calculateStepDistance. For the default height of 170
            // it gives 65.
            value[9] = (byte)calculateStepDistance(height);

            value[10] = (byte)alarmDays;
            value[11] = (byte)alarmHour;
            value[12] = (byte)alarmMinute;
            value[13] = (byte)intelligentAwakeInterval;

            value[14] = (byte)activeAlarmDays;
            value[15] = (byte)activeAlarmStartHour;
            value[16] = (byte)activeAlarmEndHour;
            value[17] = (byte)activeAlarmInterval;

            value[18] = (byte)distance;

            //Calculate checksum value
            int checksum = 0;
            // Checksum over bytes 0 to 18. Byte 19 receives the sum modulo 256, so the band can
            // check the first 19 bytes against it.
            for (int i = 0; i < 19; i++)
            {
                if (value[i] >= 0)
                {
                    checksum += (int)value[i];
                }
                else
                {
                    checksum = checksum + 256 + (int)value[i];
                }
            }
            value[19] = (byte)(checksum % 256);

            Console.WriteLine("GetSettingsForLifeTracker");
            // Prints each byte as an unseparated decimal number on one line.
            foreach (byte b in value)
                Console.Write(b);
            Console.WriteLine();
            
            return value;
        }


        public static byte[] requestBLE20MinData(int hourLabel)
        {

            byte[] value = new byte[20];
            value[0] = 0xAA; // Command
            value[1] = 0xA1; // Command
            // Byte 2 carries the hour label, 0 to 23. Every other parameter byte stays 0.
            value[2] = (byte)hourLabel;  // hour label , 0 ~ 23

            //Calculate checksum value
            var checksum = 0;
            for (int i = 0; i < 19; i++)
            {
                if (value[i] >= 0)
                {
                    checksum += (int)value[i];
                }
                else
                {
                    checksum = checksum + 256 + (int)value[i];
                }
            }
            value[19] = (byte)(checksum % 256);

            return value;
        }

        public static byte[] GetSettingsForUnits(bool imperial = false, bool is24HourFormat = false)
        {
            //0 :24h, 1= 12h
            //0:KG, 1 : Pound

            byte[] value = new byte[20];
            //value[0] is command
            value[0] = 0xAA;
            value[1] = 0xD1;
            // Byte 2 is 0x00 for 24-hour format and 0x01 for 12-hour format. Byte 3 is 0x01 for
            // imperial units and 0x00 for metric.
            if (is24HourFormat)
            {
                value[2] = 0x00;
            }
            else
            {
                value[2] = 0x01;
            }

            if (imperial)
            {
                value[3] = 0x01;
            }
            else
            {
                value[3] = 0x00;
            }

            //Calculate checksum value
            int checksum = 0;
            // With both flags false, the sum is 0xAA + 0xD1 + 0x01 = 380, and 380 % 256 = 124, so
            // byte 19 becomes 0x7C.
            for (int i = 0; i < 19; i++)
            {
                if (value[i] >= 0)
                {
                    checksum = checksum + (int)value[i];
                }
                else
                {
                    checksum = checksum + 256 + (int)value[i];
                }
            }
            value[19] = (byte)(checksum % 256);
            return value;
        }

        /// <summary>
        /// Sums the first 19 elements, so the list must hold at least 19 bytes or the indexer
        /// throws.
        /// </summary>
        private static byte CalculateChecksum(IList<byte> valueArray)
        {
            var checksum = 0;
            for (var i = 0; i < 19; i++)
                checksum += valueArray[i];
            var checksumValue = (byte)(checksum % 256);
            return checksumValue;
        }

        /// <summary>
        /// Same height bands as CalculateStepDistance. For example, a height of 180 falls into the
        /// 180–194 band and returns 75.
        /// </summary>
        public static int calculateStepDistance(int height)
        {
            if (height < 145)
            {
                return 45;
            }
            if (height >= 145 && height < 165)
            {
                return 55;
            }
            if (height >= 165 && height < 180)
            {
                return 65;
            }
            if (height >= 180 && height < 195)
            {
                return 75;
            }
            if (height >= 195)
            {
                return 85;
            }
            return 65;
        }

       
    }
}
