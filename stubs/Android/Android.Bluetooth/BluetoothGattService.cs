// Stands in for Android.Bluetooth.BluetoothGattService, BluetoothGattCharacteristic and BluetoothGattDescriptor:
// the phone's copy of a peripheral's services, with the last value read, written or notified.
using System.Collections.Generic;
using System.Linq;
using Java.Util;

namespace Android.Bluetooth
{
    public enum GattWriteType
    {
        NoResponse = 1,
        Default = 2
    }

    public class BluetoothGattService : Java.Lang.Object
    {
        readonly List<BluetoothGattCharacteristic> characteristics = new List<BluetoothGattCharacteristic>();

        public BluetoothGattService(UUID uuid)
        {
            Uuid = uuid;
        }

        public UUID Uuid { get; }

        public bool AddCharacteristic(BluetoothGattCharacteristic characteristic)
        {
            characteristic.Service = this;
            characteristics.Add(characteristic);
            return true;
        }

        public BluetoothGattCharacteristic GetCharacteristic(UUID uuid) => characteristics.FirstOrDefault(c => c.Uuid.Equals(uuid));
    }

    public class BluetoothGattCharacteristic : Java.Lang.Object
    {
        readonly List<BluetoothGattDescriptor> descriptors = new List<BluetoothGattDescriptor>();
        byte[] value;

        public BluetoothGattCharacteristic(UUID uuid)
        {
            Uuid = uuid;
        }

        public UUID Uuid { get; }

        public BluetoothGattService Service { get; internal set; }

        public GattWriteType WriteType { get; set; } = GattWriteType.Default;

        public IList<BluetoothGattDescriptor> Descriptors => descriptors.AsReadOnly();

        internal bool Notifying { get; set; }

        public bool AddDescriptor(BluetoothGattDescriptor descriptor)
        {
            descriptor.Characteristic = this;
            descriptors.Add(descriptor);
            return true;
        }

        public BluetoothGattDescriptor GetDescriptor(UUID uuid) => descriptors.FirstOrDefault(d => d.Uuid.Equals(uuid));

        public byte[] GetValue() => value;

        public bool SetValue(byte[] value)
        {
            // This stores a copy of the array, so later changes to the caller's array do not show
            // up here. Android's BluetoothGattCharacteristic keeps the caller's array itself.
            this.value = (byte[])value?.Clone();
            return true;
        }
    }

    public class BluetoothGattDescriptor : Java.Lang.Object
    {
        public static readonly IList<byte> EnableNotificationValue = new byte[] { 0x01, 0x00 }.ToList().AsReadOnly();

        byte[] value;

        public BluetoothGattDescriptor(UUID uuid)
        {
            Uuid = uuid;
        }

        public UUID Uuid { get; }

        public BluetoothGattCharacteristic Characteristic { get; internal set; }

        public byte[] GetValue() => value;

        public bool SetValue(byte[] value)
        {
            this.value = (byte[])value?.Clone();
            return true;
        }
    }
}
