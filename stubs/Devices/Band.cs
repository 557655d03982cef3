// Stands in for the band (LifeTracker / Pivotal Tracker): System ID in 180A/2A23, and the FFF0/FFF1 link that
// answers epoch requests (AA A1 k .. checksum) with the k-th newest epoch of the readings file and takes the
// units and settings packets.
using System;
using System.Collections.Generic;
using Android.Bluetooth;
using Java.Util;

namespace Devices
{
    public sealed class Band : StandInDevice
    {
        static readonly UUID DeviceInformation = Uuid16("180a"), SystemIdUuid = Uuid16("2a23");
        static readonly UUID Link = Uuid16("fff0"), LinkCharacteristic = Uuid16("fff1"), Cccd = Uuid16("2902");

        public struct Epoch
        {
            public DateTime Start;
            public int Steps, Calories, Movement;
        }

        internal Band(string name, string address) : base(name, address) { }

        public byte[] SystemId { get; internal set; }

        public int Battery { get; internal set; }

        // Newest first: epoch request k is answered with Epochs[k].
        public IReadOnlyList<Epoch> Epochs { get; internal set; } = new Epoch[0];

        public override IList<BluetoothGattService> DiscoverServices() => new List<BluetoothGattService>
        {
            Service(DeviceInformation, Characteristic(SystemIdUuid)),
            Service(Link, Characteristic(LinkCharacteristic, Cccd))
        };

        public override byte[] Read(UUID service, UUID characteristic) =>
            service.Equals(DeviceInformation) && characteristic.Equals(SystemIdUuid) ? (byte[])SystemId.Clone() : null;

        public override void WriteDescriptor(UUID service, UUID characteristic, UUID descriptor, byte[] value) { }

        protected override void OnWrite(UUID service, UUID characteristic, byte[] value)
        {
            if (!service.Equals(Link) || !characteristic.Equals(LinkCharacteristic) || value.Length != 20
                || value[0] != 0xAA || value[1] != 0xA1 || value[19] != Checksum(value))
                return;
            var reply = new byte[20];
            reply[0] = 0xAA;
            reply[1] = 0xA1;
            var epochs = Epochs;
            int k = value[2];
            // Past the last stored epoch the band answers an empty record with time zero.
            if (k < epochs.Count)
            {
                var e = epochs[k];
                reply[2] = (byte)e.Steps;
                reply[3] = (byte)(e.Steps >> 8);
                reply[4] = (byte)e.Calories;
                reply[5] = (byte)(e.Calories >> 8);
                reply[6] = (byte)e.Movement;
                PutTime(reply, 8, e.Start);
            }
            reply[7] = (byte)Battery;
            reply[19] = Checksum(reply);
            Notify(Link, LinkCharacteristic, reply);
        }

        static byte Checksum(byte[] packet)
        {
            int sum = 0;
            for (int i = 0; i < 19; i++)
                sum += packet[i];
            return (byte)sum;
        }
    }
}
