/*
 * Enumerations shared by the Bluetooth code: the operation kind that the manager switches on, the
 * status sent back in responses, platform working tasks, and device categories. STATE_CHANGE and
 * INVALID are the zero values, which unset fields take.
 */
namespace Pivotal.Core
{
    public static class BluetoothConstant
    {
        /// <summary>
        /// Set by each start method on BandBluetoothManager and read in its callbacks.
        /// </summary>
        public enum BluetoothProgress
        {
            SYNC_DATA,
            RESET_TIME_ON_DEVICE,
            SET_SETTINGS_ON_DEVICE,
            REGISTRATION,
            READ_WEIGHT_VALUE,
            REPLACE_DEVICE
        }

        public enum BluetoothStatus
        {
            STATE_CHANGE,
            SUCCESS,
            FAILED,
            BLUETOOTH_OFF,
            VALUE_CHANGE
        }

        /// <summary>
        /// Passed to the platform's Set/GetWorkingTask. The manager itself only uses NONE and
        /// WRITE_DATA_TO_DEVICE.
        /// </summary>
        public enum BluetoothTask
        {
            SCAN_FOR_DEVICE,
            SCAN_FOR_BAND,
            SCAN_FOR_SCALE,
            READ_DEVICE_CODE,
            READ_MEASUREMENT,
            WRITE_DATA_TO_DEVICE,
            SEARCH_AND_KEEP_CONNECTION,
            READ_WEIGHT_VALUE,
            SEARCH_SCALE_AND_KEEP_CONNECTION,
            NONE
        }

        /// <summary>
        /// GetDeviceType returns INVALID for an unrecognised name, and ALL is the default filter
        /// for SearchAndKeepConnection.
        /// </summary>
        public enum DeviceType
        {
            INVALID,
            BAND,
            SCALE,
            ALL
        }
    }
}
