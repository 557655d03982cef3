// Stands in for the Java BLE library's com.obbetec.android.ble.PivotalTrackerIdentifier: scans for a band,
// connects, reads its System ID (180A/2A23) and reports (MAC, System ID) to NotifyIdentifierFound; (null, null)
// when the band could not be read.
using Android.App;
using Android.Bluetooth;
using Android.Content;
using Java.Util;

namespace Com.Obbetec.Android.Ble
{
    public class PivotalTrackerIdentifier : Java.Lang.Object, BluetoothAdapter.ILeScanCallback
    {
        static readonly UUID DeviceInformation = UUID.FromString("0000180a-0000-1000-8000-00805f9b34fb");
        static readonly UUID SystemId = UUID.FromString("00002a23-0000-1000-8000-00805f9b34fb");

        readonly Activity activity;
        readonly IPivotalTrackerIdentifierCallback callback;
        readonly Link link;
        BluetoothAdapter adapter;
        BluetoothGatt gatt;
        bool autoDisconnect = true, scanning, reading, skipped;
        string lastFound;

        public PivotalTrackerIdentifier(Activity activity, IPivotalTrackerIdentifierCallback callback, Java.Lang.Object options)
        {
            this.activity = activity;
            this.callback = callback;
            link = new Link(this);
        }

        public bool Initialize()
        {
            adapter = (activity.GetSystemService(Context.BluetoothService) as BluetoothManager)?.Adapter;
            return adapter != null;
        }

        public void SetAutoDisconnect(bool autoDisconnect)
        {
            this.autoDisconnect = autoDisconnect;
        }

        public void StartScanning()
        {
            StopScanning();
            lock (this)
            {
                skipped = false;
                scanning = adapter.StartLeScan(this);
            }
        }

        public void StopScanning()
        {
            lock (this)
            {
                if (!scanning)
                    return;
                scanning = false;
            }
            adapter.StopLeScan(this);
        }

        public void Disconnect()
        {
            gatt?.Disconnect();
        }

        public void Close()
        {
            lock (this)
            {
                reading = false;
                gatt?.Close();
                gatt = null;
            }
        }

        public void OnLeScan(BluetoothDevice device, int rssi, byte[] scanRecord)
        {
            string name = device.Name ?? "";
            if (!name.Contains("LifeTracker1") && !name.Contains("Pivotal Tracker 1") && !name.Contains("ObbeTecBand"))
                return;
            lock (this)
            {
                if (!scanning)
                    return;
                // The band reported last time is passed over once, so a new scan can find another band first.
                if (device.Address == lastFound && !skipped)
                {
                    skipped = true;
                    return;
                }
            }
            StopScanning();
            lock (this)
            {
                gatt?.Close();
                reading = true;
                gatt = device.ConnectGatt(activity, false, link);
            }
        }

        void Found(BluetoothGatt g, byte[] systemId)
        {
            lock (this)
            {
                if (!reading || g != gatt)
                    return;
                reading = false;
                if (systemId != null)
                    lastFound = g.Device.Address;
            }
            if (systemId != null && autoDisconnect)
                g.Disconnect();
            callback.NotifyIdentifierFound(systemId == null ? null : g.Device.Address, systemId);
        }

        sealed class Link : BluetoothGattCallback
        {
            readonly PivotalTrackerIdentifier owner;

            public Link(PivotalTrackerIdentifier owner)
            {
                this.owner = owner;
            }

            public override void OnConnectionStateChange(BluetoothGatt gatt, GattStatus status, ProfileState newState)
            {
                if (newState != ProfileState.Connected || !gatt.DiscoverServices())
                    owner.Found(gatt, null);
            }

            public override void OnServicesDiscovered(BluetoothGatt gatt, GattStatus status)
            {
                var c = gatt.GetService(DeviceInformation)?.GetCharacteristic(SystemId);
                if (c == null || !gatt.ReadCharacteristic(c))
                    owner.Found(gatt, null);
            }

            public override void OnCharacteristicRead(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic, GattStatus status)
            {
                owner.Found(gatt, status == GattStatus.Success ? characteristic.GetValue() : null);
            }
        }
    }
}
