// Stands in for the phone's Bluetooth radio: the seam the stand-in devices join. A device registers an
// IBluetoothPeripheral here; scans report the advertising ones and BluetoothGatt talks to them.
// With no peripheral registered a scan finds nothing and a connection fails.
using System.Collections.Generic;
using System.Linq;
using Java.Util;

namespace Android.Bluetooth
{
    public interface IBluetoothPeripheral
    {
        string Name { get; }

        string Address { get; }

        // True while the device is in range and advertising: scans report it only then.
        bool IsAdvertising { get; }

        byte[] ScanRecord { get; }

        // The phone connects; the device sends notifications through the link. False refuses the connection.
        bool Connect(IGattLink link);

        void Disconnect();

        // A new set of services (with their characteristics and descriptors) for each discovery.
        IList<BluetoothGattService> DiscoverServices();

        // The value of a characteristic, or null when it cannot be read.
        byte[] Read(UUID service, UUID characteristic);

        void Write(UUID service, UUID characteristic, byte[] value);

        void WriteDescriptor(UUID service, UUID characteristic, UUID descriptor, byte[] value);
    }

    public interface IGattLink
    {
        // A notification or indication of a characteristic's new value.
        void Notify(UUID service, UUID characteristic, byte[] value);
    }

    public static class BluetoothRadio
    {
        static readonly List<IBluetoothPeripheral> peripherals = new List<IBluetoothPeripheral>();

        public static void Add(IBluetoothPeripheral peripheral)
        {
            lock (peripherals)
                peripherals.Add(peripheral);
        }

        public static void Remove(IBluetoothPeripheral peripheral)
        {
            lock (peripherals)
                peripherals.Remove(peripheral);
        }

        internal static IBluetoothPeripheral Find(string address)
        {
            lock (peripherals)
                return peripherals.FirstOrDefault(p => p.Address == address);
        }

        internal static List<IBluetoothPeripheral> Advertising()
        {
            lock (peripherals)
                return peripherals.Where(p => p.IsAdvertising).ToList();
        }
    }
}
