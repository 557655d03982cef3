/*
 * Keeps one lazily created manager whose GattCallback records a device's GATT connection in
 * connectedDevices when the platform reports Connected, removes it on Disconnected, and raises
 * DeviceConnected or DeviceDisconnected. Service discovery and characteristic writes are passed on
 * as events that carry the GATT object. ConnectToDevice only starts a connection, and the
 * dictionary is filled later by the callback, so callers learn of the link through
 * DeviceConnected. Both disconnect methods walk a copy of the dictionary because Disconnect
 * removes entries from it.
 */
using System;
using System.Collections.Generic;
using Android.Bluetooth;

namespace DalveTia
{
    /// <summary>
    /// One shared Bluetooth LE connection manager: connects to a device, keeps its GATT connection
    /// and raises the connection, service and write events of it. Reset drops the shared instance
    /// so that handlers are added to a fresh one.
    /// </summary>
    public class BluetoothLEManager
    {
        static BluetoothLEManager current;

        public static BluetoothLEManager Current
        {
            // Created on first read; after Reset, the next read builds a new manager with an empty
            // dictionary and only the no-op handlers.
            get { return current ?? (current = new BluetoothLEManager()); }
        }

        public static void Reset()
        {
            if (current != null)
            {
                // Disconnects and closes every GATT the old instance holds before it is dropped;
                // handlers added to the old instance stay on it.
                current.StopScanningForDevices();
                current.DisconnectAll();
            }
            current = null;
        }

        /// <summary>
        /// Each event starts with an empty handler, so the callback can invoke it with no null
        /// check even when nobody has subscribed.
        /// </summary>
        public event EventHandler<DeviceDiscoveredEventArgs> DeviceDiscovered = delegate { };
        public event EventHandler<DeviceConnectionEventArgs> DeviceConnected = delegate { };
        public event EventHandler<DeviceConnectionEventArgs> DeviceDisconnected = delegate { };
        public event EventHandler<ServiceDiscoveredEventArgs> ServiceDiscovered = delegate { };
        public event EventHandler<CharacteristicEventArgs> WroteCharacteristicValue = delegate { };
        public event EventHandler ScanTimeoutElapsed = delegate { };

        /// <summary>The address of the device the caller is looking for.</summary>
        public string deviceAddress;

        /// <summary>
        /// An entry exists from the Connected callback until a Disconnected callback or one of the
        /// disconnect methods removes it.
        /// </summary>
        readonly Dictionary<BluetoothDevice, BluetoothGatt> connectedDevices = new Dictionary<BluetoothDevice, BluetoothGatt>();
        readonly GattCallback gattCallback;

        BluetoothLEManager()
        {
            // One callback object serves every connection this manager opens, so each callback
            // identifies its device through the GATT it receives.
            gattCallback = new GattCallback(this);
        }

        public bool IsScanning { get; private set; }

        public Dictionary<BluetoothDevice, BluetoothGatt> ConnectedDevices
        {
            get { return connectedDevices; }
        }

        /// <summary>The manager only connects to devices its callers found; it runs no scan of its own.</summary>
        public void StopScanningForDevices()
        {
            IsScanning = false;
        }

        public void stopTimer()
        {
            StopScanningForDevices();
        }

        public void ConnectToDevice(BluetoothDevice device)
        {
            // autoConnect is false, so the platform tries a direct connection; the returned GATT
            // is not kept here and is recorded only when OnConnectionStateChange reports
            // Connected.
            device.ConnectGatt(Android.App.Application.Context, false, gattCallback);
        }

        /// <summary>Disconnects the device being looked for, if it is connected.</summary>
        public void DisConnect()
        {
            // Iterates a copy because Disconnect removes from connectedDevices; every connected
            // device whose Address equals deviceAddress is disconnected.
            foreach (var pair in new List<KeyValuePair<BluetoothDevice, BluetoothGatt>>(connectedDevices))
            {
                if (pair.Key.Address == deviceAddress)
                {
                    Disconnect(pair.Key, pair.Value);
                }
            }
        }

        public void DisconnectAll()
        {
            foreach (var pair in new List<KeyValuePair<BluetoothDevice, BluetoothGatt>>(connectedDevices))
            {
                Disconnect(pair.Key, pair.Value);
            }
        }

        /// <summary>
        /// Removes the entry before disconnecting and closing the GATT; after Close that GATT
        /// object is not used again.
        /// </summary>
        void Disconnect(BluetoothDevice device, BluetoothGatt gatt)
        {
            connectedDevices.Remove(device);
            gatt.Disconnect();
            gatt.Close();
        }

        class GattCallback : BluetoothGattCallback
        {
            readonly BluetoothLEManager manager;

            public GattCallback(BluetoothLEManager manager)
            {
                this.manager = manager;
            }

            public override void OnConnectionStateChange(BluetoothGatt gatt, GattStatus status, ProfileState newState)
            {
                // Connecting and disconnecting states are ignored, and status is not checked, so a
                // Connected report is recorded whatever status comes with it.
                if (newState == ProfileState.Connected)
                {
                    // The indexer replaces any GATT already stored for the same device instead of
                    // throwing.
                    manager.connectedDevices[gatt.Device] = gatt;
                    manager.DeviceConnected(manager, new DeviceConnectionEventArgs { Device = gatt.Device });
                }
                else if (newState == ProfileState.Disconnected)
                {
                    manager.connectedDevices.Remove(gatt.Device);
                    manager.DeviceDisconnected(manager, new DeviceConnectionEventArgs { Device = gatt.Device });
                }
            }

            public override void OnServicesDiscovered(BluetoothGatt gatt, GattStatus status)
            {
                manager.ServiceDiscovered(manager, new ServiceDiscoveredEventArgs { Gatt = gatt });
            }

            public override void OnCharacteristicWrite(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic, GattStatus status)
            {
                // Handlers get the GATT and the characteristic; the write's GattStatus is not
                // passed on.
                manager.WroteCharacteristicValue(manager, new CharacteristicEventArgs { Gatt = gatt, Characteristic = characteristic });
            }
        }

        public class DeviceDiscoveredEventArgs : EventArgs
        {
            public BluetoothDevice Device { get; set; }
        }

        public class DeviceConnectionEventArgs : EventArgs
        {
            public BluetoothDevice Device { get; set; }
        }

        public class ServiceDiscoveredEventArgs : EventArgs
        {
            public BluetoothGatt Gatt { get; set; }
        }

        public class CharacteristicEventArgs : EventArgs
        {
            public BluetoothGatt Gatt { get; set; }
            public BluetoothGattCharacteristic Characteristic { get; set; }
        }
    }
}
