/*
 * Picks the Bluetooth GATT service, characteristic and descriptor UUIDs to use for a device, based
 * on its name. Every getter asks Pivotal.Core.BluetoothHelper.IsScale about the name and returns a
 * scale-specific UUID if it says yes, or a general one otherwise. Non-scale devices use one
 * service and characteristic for both settings and measurements, while scales have separate pairs
 * for each. The UUIDs are built when the class is first used, and the getters keep no other state.
 */
using Java.Util;

namespace Pivotal.Core.Droid
{
    public class BLEGlobal
    {
        /// <summary>
        /// For non-scale devices, both GetServiceSettingUuid and GetMesurementServiceUuid fall back
        /// to this service.
        /// </summary>
        public static UUID UUID_SERVICE
        = UUID.FromString("0000fff0-0000-1000-8000-00805f9b34fb");
        public static UUID UUID_CHARACTERISTIC_COMMUNICATION
            = UUID.FromString("0000fff1-0000-1000-8000-00805f9b34fb");

        /// <summary>
        /// GetDescriptiorUuid returns this for non-scale devices and UUID_DESCRIPTOR_DATA_SCALE for
        /// scales.
        /// </summary>
        public static readonly UUID UUID_DESCRIPTOR_CONFIGURATION = UUID.FromString("00002902-0000-1000-8000-00805f9b34fb");

        public static readonly UUID UUID_DEVICE_INFORMATION = UUID.FromString("0000180a-0000-1000-8000-00805f9b34fb");
        public static readonly UUID UUID_CHARACTERISTIC_SYSTEMID = UUID.FromString("00002a23-0000-1000-8000-00805f9b34fb");

        public static readonly UUID UUID_SCALE_SERVICE_DEVICE_INFORMATION = UUID.FromString("00001800-0000-1000-8000-00805f9b34fb");
        public static readonly UUID UUID_SCALE_CHARACTERISTIC_SYSTEMID = UUID.FromString("00002a00-0000-1000-8000-00805f9b34fb");
        public static readonly UUID UUID_SCALE_SERVICE_DATA = UUID.FromString("0000ffe0-0000-1000-8000-00805f9b34fb");
        public static readonly UUID UUID_SCALE_CHARACTERISTIC_COMMUNICATION = UUID.FromString("0000ffe4-0000-1000-8000-00805f9b34fb");
        public static readonly UUID UUID_DESCRIPTOR_DATA_SCALE = UUID.FromString("00002901-0000-1000-8000-00805f9b34fb");

        /// <summary>
        /// Scales read and write settings through this service and characteristic, kept apart from
        /// the UUID_SCALE_SERVICE_DATA pair that carries measurements.
        /// </summary>
        public static readonly UUID ScaleSettingsServiceUuid = UUID.FromString("0000ffe5-0000-1000-8000-00805f9b34fb");
        public static readonly UUID ScaleSettingsCharacteristicUuid = UUID.FromString("0000ffe9-0000-1000-8000-00805f9b34fb");

        /// <summary>
        /// A name that IsScale accepts gives ScaleSettingsServiceUuid, and any other name gives
        /// UUID_SERVICE; how a null name is handled is up to IsScale.
        /// </summary>
        public static UUID GetServiceSettingUuid(string deviceName)
        {
            if(Pivotal.Core.BluetoothHelper.IsScale(deviceName))
                return ScaleSettingsServiceUuid;

            return UUID_SERVICE;
        }

        public static UUID GetCharacteristicSettingUuid(string deviceName)
        {
            if (Pivotal.Core.BluetoothHelper.IsScale(deviceName))
                return ScaleSettingsCharacteristicUuid;

            return UUID_CHARACTERISTIC_COMMUNICATION;
        }

        public static UUID GetDescriptiorUuid(string deviceName)
        {
            if (Pivotal.Core.BluetoothHelper.IsScale(deviceName))
                return UUID_DESCRIPTOR_DATA_SCALE;

            return UUID_DESCRIPTOR_CONFIGURATION;
        }

        public static UUID GetDeviceIinformationServiceUuid(string deviceName)
        {
            if (Pivotal.Core.BluetoothHelper.IsScale(deviceName))
                return UUID_SCALE_SERVICE_DEVICE_INFORMATION;

            return UUID_DEVICE_INFORMATION;
        }

        public static UUID GetMesurementServiceUuid(string deviceName)
        {
            if (Pivotal.Core.BluetoothHelper.IsScale(deviceName))
                return UUID_SCALE_SERVICE_DATA;

            return UUID_SERVICE;
        }
        
        /// <summary>
        /// For a non-scale name this returns the same UUID as GetCharacteristicSettingUuid, so
        /// settings and measurement traffic share one characteristic.
        /// </summary>
        public static UUID GetMesurementCharacteristicUuid(string deviceName)
        {
            if (Pivotal.Core.BluetoothHelper.IsScale(deviceName))
                return UUID_SCALE_CHARACTERISTIC_COMMUNICATION;

            return UUID_CHARACTERISTIC_COMMUNICATION;
        }

        /// <summary>
        /// Pass the same name used with GetDeviceIinformationServiceUuid, so the characteristic is
        /// looked up in the matching service.
        /// </summary>
        public static UUID GetDeviceIinformationCharacteristicUuid(string deviceName)
        {
            if (Pivotal.Core.BluetoothHelper.IsScale(deviceName))
                return UUID_SCALE_CHARACTERISTIC_SYSTEMID;

            return UUID_CHARACTERISTIC_SYSTEMID;
        }
    }
}
