// Stands in for the PL Smart Scale: FFE0/FFE4 notifies a weighing (live readings, then the final reading)
// while a phone is connected and someone stands on it (the readings file's last weigh line); FFE5/FFE9 takes
// the setup and reset packets.
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using Android.Bluetooth;
using Java.Util;

namespace Devices
{
    public sealed class Scale : StandInDevice
    {
        static readonly UUID GenericAccess = Uuid16("1800"), DeviceName = Uuid16("2a00");
        static readonly UUID Data = Uuid16("ffe0"), DataCharacteristic = Uuid16("ffe4");
        static readonly UUID Settings = Uuid16("ffe5"), SettingsCharacteristic = Uuid16("ffe9");
        const int ReadingIntervalMs = 300, PauseMs = 1000;

        public struct Weighing
        {
            public double Kg, FatPercent;
            public int Impedance;
        }

        bool streaming;

        internal Scale(string name, string address) : base(name, address) { }

        // The person standing on the scale (the file's last weigh line), or null for nobody.
        public Weighing? OnScale { get; internal set; }

        public override IList<BluetoothGattService> DiscoverServices() => new List<BluetoothGattService>
        {
            Service(GenericAccess, Characteristic(DeviceName)),
            Service(Data, Characteristic(DataCharacteristic, Uuid16("2901"), Uuid16("2902"))),
            Service(Settings, Characteristic(SettingsCharacteristic))
        };

        public override byte[] Read(UUID service, UUID characteristic) =>
            service.Equals(GenericAccess) && characteristic.Equals(DeviceName) ? Encoding.UTF8.GetBytes(Name) : null;

        protected override void OnWrite(UUID service, UUID characteristic, byte[] value) { }

        public override void WriteDescriptor(UUID service, UUID characteristic, UUID descriptor, byte[] value) { }

        protected override void OnConnected()
        {
            lock (this)
            {
                if (streaming)
                    return;
                streaming = true;
            }
            Task.Run(Weigh);
        }

        // While a phone is connected, weighs whoever stands on the scale again and again: live readings, then
        // the final reading. The scale notifies without a subscription; only a subscribed phone passes them on.
        async Task Weigh()
        {
            try
            {
                while (Connected)
                {
                    await Task.Delay(PauseMs);
                    if (!(OnScale is Weighing w))
                        continue;
                    foreach (var share in new[] { 0.4, 0.75, 0.95, 1.0 })
                    {
                        if (!Connected)
                            return;
                        var live = new byte[8];
                        Put16(live, 6, w.Kg * share * 100);
                        Notify(Data, DataCharacteristic, live);
                        await Task.Delay(ReadingIntervalMs);
                    }
                    var final = new byte[17];
                    final[1] = 0x82;
                    PutTime(final, 3, DateTime.Now);
                    Put16(final, 11, w.Kg * 100);
                    Put16(final, 13, w.Impedance);
                    Put16(final, 15, w.FatPercent * 100);
                    if (Connected)
                        Notify(Data, DataCharacteristic, final);
                }
            }
            finally
            {
                lock (this)
                    streaming = false;
            }
        }

        // Big-endian 16 bits.
        static void Put16(byte[] packet, int at, double value)
        {
            int v = (int)Math.Round(value);
            packet[at] = (byte)(v >> 8);
            packet[at + 1] = (byte)v;
        }
    }
}
