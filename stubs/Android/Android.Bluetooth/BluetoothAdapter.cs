// Stands in for Android.Bluetooth.BluetoothAdapter and BluetoothManager: the radio's on/off state with its
// broadcasts, and LE scans that report the advertising peripherals of BluetoothRadio once a second.
using System;
using System.Collections.Generic;
using System.Threading;
using Android.App;
using Android.Content;

namespace Android.Bluetooth
{
    public enum State
    {
        Off = 10,
        TurningOn = 11,
        On = 12,
        TurningOff = 13
    }

    public class BluetoothManager : Java.Lang.Object
    {
        public BluetoothAdapter Adapter => BluetoothAdapter.DefaultAdapter;
    }

    public sealed class BluetoothAdapter : Java.Lang.Object
    {
        public const string ActionStateChanged = "android.bluetooth.adapter.action.STATE_CHANGED";
        public const string ActionRequestEnable = "android.bluetooth.adapter.action.REQUEST_ENABLE";
        public const string ExtraState = "android.bluetooth.adapter.extra.STATE";

        const int AdvertisingIntervalMs = 1000;
        const int SwitchMs = 200;
        // Signal strength of a device lying beside the phone.
        const int Rssi = -60;

        public interface ILeScanCallback : Android.Runtime.IJavaObject
        {
            void OnLeScan(BluetoothDevice device, int rssi, byte[] scanRecord);
        }

        public static BluetoothAdapter DefaultAdapter { get; } = new BluetoothAdapter();

        readonly Dictionary<ILeScanCallback, Timer> scans = new Dictionary<ILeScanCallback, Timer>();
        readonly Dictionary<string, BluetoothDevice> devices = new Dictionary<string, BluetoothDevice>();
        State state = State.On;

        BluetoothAdapter() { }

        public bool IsEnabled => state == State.On;

        public bool Enable() => Switch(State.TurningOn, State.On);

        public bool Disable()
        {
            lock (scans)
            {
                foreach (var timer in scans.Values)
                    timer.Dispose();
                scans.Clear();
            }
            return Switch(State.TurningOff, State.Off);
        }

        bool Switch(State through, State to)
        {
            if (state == to || state == through)
                return true;
            Announce(through);
            AndroidHost.PostDelayed(() => Announce(to), SwitchMs);
            return true;
        }

        void Announce(State s)
        {
            state = s;
            Application.Context?.SendBroadcast(new Intent(ActionStateChanged).PutExtra(ExtraState, (int)s));
        }

        public bool StartLeScan(ILeScanCallback callback)
        {
            if (!IsEnabled)
                return false;
            lock (scans)
            {
                if (!scans.ContainsKey(callback))
                    scans[callback] = new Timer(_ => Report(callback), null, 0, AdvertisingIntervalMs);
            }
            return true;
        }

        public void StopLeScan(ILeScanCallback callback)
        {
            lock (scans)
            {
                if (scans.Remove(callback, out var timer))
                    timer.Dispose();
            }
        }

        void Report(ILeScanCallback callback)
        {
            foreach (var p in BluetoothRadio.Advertising())
            {
                lock (scans)
                {
                    if (!scans.ContainsKey(callback))
                        return;
                }
                try
                {
                    callback.OnLeScan(Device(p.Address, p.Name), Rssi, p.ScanRecord);
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine("E/BluetoothAdapter: scan callback threw " + e);
                }
            }
        }

        // One BluetoothDevice per address, as the same remote device.
        BluetoothDevice Device(string address, string name)
        {
            lock (devices)
            {
                if (!devices.TryGetValue(address, out var d))
                    devices[address] = d = new BluetoothDevice(address);
                d.Name = name;
                return d;
            }
        }
    }

    public sealed class BluetoothDevice : Java.Lang.Object
    {
        internal BluetoothDevice(string address)
        {
            Address = address;
        }

        public string Address { get; }

        public string Name { get; internal set; }

        /// <summary>
        /// The context and autoConnect arguments are ignored, and the connection is attempted once,
        /// straight away. On Android, autoConnect true waits in the background and connects
        /// whenever the device becomes available.
        /// </summary>
        public BluetoothGatt ConnectGatt(Context context, bool autoConnect, BluetoothGattCallback callback)
        {
            var gatt = new BluetoothGatt(this, callback);
            gatt.Connect();
            return gatt;
        }

        public override string ToString() => Address;
    }
}
