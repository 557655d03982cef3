/*
 * Holds the Bluetooth LE UUIDs used by the app as static fields: a service with its communication
 * characteristic, the configuration descriptor, and the device information service with its system
 * ID characteristic.
 */
using Android.Bluetooth;
using Java.Util;

namespace DalveTia
{
	public class BLEGlobal {

		public BLEGlobal () {
		}

		public static UUID UUID_SERVICE = UUID.FromString("0000fff0-0000-1000-8000-00805f9b34fb");
		public static UUID UUID_CHARACTERISTIC_COMMUNICATION = UUID.FromString("0000fff1-0000-1000-8000-00805f9b34fb");
		public readonly static UUID UUID_DESCRIPTOR_CONFIGURATION = UUID.FromString("00002902-0000-1000-8000-00805f9b34fb");
		public readonly static UUID UUID_DEVICE_INFORMATION = UUID.FromString("0000180a-0000-1000-8000-00805f9b34fb");
		public readonly static UUID UUID_CHARACTERISTIC_SYSTEMID =  UUID.FromString("00002a23-0000-1000-8000-00805f9b34fb");

	}
}
