// Stands in for a Bluetooth LE device's radio side: it advertises its name, accepts connections, serves its
// GATT services, notifies the connected phones and records every packet written to it.
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Android.Bluetooth;
using Java.Util;

namespace Devices
{
    public abstract class StandInDevice : IBluetoothPeripheral
    {
        readonly List<IGattLink> links = new List<IGattLink>();
        readonly List<byte[]> received = new List<byte[]>();

        protected StandInDevice(string name, string address)
        {
            Name = name;
            Address = address;
        }

        public string Name { get; internal set; }

        public string Address { get; }

        // False once the device is gone from the readings file (out of range).
        internal bool InRange { get; set; } = true;

        public bool IsAdvertising => InRange;

        // Advertising data: flags, then the complete local name.
        public byte[] ScanRecord
        {
            get
            {
                var name = Encoding.UTF8.GetBytes(Name);
                return new byte[] { 2, 0x01, 0x06, (byte)(name.Length + 1), 0x09 }.Concat(name).ToArray();
            }
        }

        // Every packet the phone wrote to the device, oldest first.
        public IReadOnlyList<byte[]> Received
        {
            get
            {
                lock (received)
                    return received.ToList();
            }
        }

        public bool Connect(IGattLink link)
        {
            StandInDevices.Refresh();
            if (!InRange)
                return false;
            lock (links)
                links.Add(link);
            OnConnected();
            return true;
        }

        protected virtual void OnConnected() { }

        // The radio does not say which phone left: links leave in the order they came.
        public void Disconnect()
        {
            lock (links)
            {
                if (links.Count > 0)
                    links.RemoveAt(0);
            }
        }

        protected bool Connected
        {
            get
            {
                lock (links)
                    return links.Count > 0;
            }
        }

        public abstract IList<BluetoothGattService> DiscoverServices();

        public abstract byte[] Read(UUID service, UUID characteristic);

        public void Write(UUID service, UUID characteristic, byte[] value)
        {
            lock (received)
                received.Add((byte[])value.Clone());
            OnWrite(service, characteristic, value);
        }

        protected abstract void OnWrite(UUID service, UUID characteristic, byte[] value);

        public abstract void WriteDescriptor(UUID service, UUID characteristic, UUID descriptor, byte[] value);

        // Notifications go to every connected phone; each phone passes on only those it subscribed to.
        protected void Notify(UUID service, UUID characteristic, byte[] value)
        {
            List<IGattLink> to;
            lock (links)
                to = links.ToList();
            foreach (var link in to)
                link.Notify(service, characteristic, value);
        }

        internal static UUID Uuid16(string id) => UUID.FromString("0000" + id + "-0000-1000-8000-00805f9b34fb");

        protected static BluetoothGattService Service(UUID uuid, params BluetoothGattCharacteristic[] characteristics)
        {
            var s = new BluetoothGattService(uuid);
            foreach (var c in characteristics)
                s.AddCharacteristic(c);
            return s;
        }

        protected static BluetoothGattCharacteristic Characteristic(UUID uuid, params UUID[] descriptors)
        {
            var c = new BluetoothGattCharacteristic(uuid);
            foreach (var d in descriptors)
                c.AddDescriptor(new BluetoothGattDescriptor(d));
            return c;
        }

        // Seconds since 2000-01-01 00:00 local time, least significant byte first (the devices' clock).
        protected static void PutTime(byte[] packet, int at, System.DateTime time)
        {
            uint s = (uint)(time - new System.DateTime(2000, 1, 1)).TotalSeconds;
            for (int i = 0; i < 4; i++)
                packet[at + i] = (byte)(s >> (8 * i));
        }
    }
}
