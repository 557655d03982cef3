/*
 * Relays one GATT connection's Android callbacks as C# events. Each override wraps the
 * BluetoothGatt, plus the device or characteristic where there is one, in an EventArgs object and
 * raises the matching event right inside that callback. The four EventArgs classes at the end only
 * carry these values, with settable properties and no logic.
 */
using System;
using Android.Bluetooth;

namespace Pivotal.Core.Droid
{
    /// <summary>
    /// Turns the GATT callbacks of one connection into the events DroidDeviceBluetooth listens to;
    /// characteristic reads and notifications both arrive as CharacteristicValueUpdated.
    /// </summary>
    public class GattCallback : BluetoothGattCallback
    {
        readonly DroidDeviceBluetooth parent;

        /// <summary>
        /// Each event starts out holding an empty delegate, so raising it needs no null check and
        /// is a no-op when nobody has subscribed; removing every handler still leaves that delegate
        /// in place.
        /// </summary>
        public event EventHandler<DeviceConnectionEventArgs> DeviceConnected = delegate { };
        public event EventHandler<DeviceConnectionEventArgs> DeviceDisconnected = delegate { };
        public event EventHandler<ServiceDiscoveredEventArgs> ServicesDiscovered = delegate { };
        public event EventHandler<CharacteristicEventArgs> CharacteristicValueUpdated = delegate { };
        public event EventHandler<CharacteristicEventArgs> WroteCharacteristicValue = delegate { };
        public event EventHandler<WroteDescriptorEventArgs> WroteDescriptor = delegate { };

        public GattCallback(DroidDeviceBluetooth parent)
        {
            this.parent = parent;
        }

        /// <summary>
        /// Only Connected and Disconnected raise events, so Connecting and Disconnecting pass
        /// without notice. The status argument is not passed on to listeners.
        /// </summary>
        public override void OnConnectionStateChange(BluetoothGatt gatt, GattStatus status, ProfileState newState)
        {
            var args = new DeviceConnectionEventArgs { Device = gatt.Device, Gatt = gatt };
            if (newState == ProfileState.Connected)
            {
                DeviceConnected(this, args);
            }
            else if (newState == ProfileState.Disconnected)
            {
                DeviceDisconnected(this, args);
            }
        }

        public override void OnServicesDiscovered(BluetoothGatt gatt, GattStatus status)
        {
            ServicesDiscovered(this, new ServiceDiscoveredEventArgs { Gatt = gatt });
        }

        /// <summary>
        /// The status is not passed on here either, so listeners receive the characteristic
        /// whatever the outcome of the read.
        /// </summary>
        public override void OnCharacteristicRead(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic, GattStatus status)
        {
            CharacteristicValueUpdated(this, new CharacteristicEventArgs { Gatt = gatt, Characteristic = characteristic });
        }

        public override void OnCharacteristicChanged(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic)
        {
            CharacteristicValueUpdated(this, new CharacteristicEventArgs { Gatt = gatt, Characteristic = characteristic });
        }

        public override void OnCharacteristicWrite(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic, GattStatus status)
        {
            WroteCharacteristicValue(this, new CharacteristicEventArgs { Gatt = gatt, Characteristic = characteristic });
        }

        public override void OnDescriptorWrite(BluetoothGatt gatt, BluetoothGattDescriptor descriptor, GattStatus status)
        {
            // Only the Gatt is passed on, not the descriptor or the status, so a listener learns
            // that some descriptor write finished but not which one.
            WroteDescriptor(this, new WroteDescriptorEventArgs { Gatt = gatt });
        }
    }

    public class DeviceConnectionEventArgs : EventArgs
    {
        public BluetoothDevice Device { get; set; }
        public BluetoothGatt Gatt { get; set; }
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

    public class WroteDescriptorEventArgs : EventArgs
    {
        public BluetoothGatt Gatt { get; set; }
    }
}
