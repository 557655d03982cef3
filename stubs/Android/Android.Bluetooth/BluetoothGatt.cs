// Stands in for Android.Bluetooth.BluetoothGatt and BluetoothGattCallback: a GATT client link to an
// IBluetoothPeripheral of BluetoothRadio. Each operation goes to the peripheral and its callback runs in
// order on a background thread (Android's binder thread); after Close no callback runs.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Java.Util;

namespace Android.Bluetooth
{
    public enum ProfileState
    {
        Disconnected = 0,
        Connecting = 1,
        Connected = 2,
        Disconnecting = 3
    }

    public enum GattStatus
    {
        Success = 0,
        Failure = 257
    }

    public abstract class BluetoothGattCallback : Java.Lang.Object
    {
        public virtual void OnConnectionStateChange(BluetoothGatt gatt, GattStatus status, ProfileState newState) { }

        public virtual void OnServicesDiscovered(BluetoothGatt gatt, GattStatus status) { }

        public virtual void OnCharacteristicRead(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic, GattStatus status) { }

        public virtual void OnCharacteristicWrite(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic, GattStatus status) { }

        public virtual void OnCharacteristicChanged(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic) { }

        public virtual void OnDescriptorWrite(BluetoothGatt gatt, BluetoothGattDescriptor descriptor, GattStatus status) { }
    }

    public sealed class BluetoothGatt : Java.Lang.Object, IGattLink
    {
        readonly BluetoothGattCallback callback;
        readonly object gate = new object();
        Task queue = Task.CompletedTask;
        IBluetoothPeripheral peripheral;
        IList<BluetoothGattService> services = new List<BluetoothGattService>();
        bool connecting, closed;
        // As on Android, one operation at a time: a request made while another is pending is refused.
        bool busy;

        internal BluetoothGatt(BluetoothDevice device, BluetoothGattCallback callback)
        {
            Device = device;
            this.callback = callback;
        }

        public BluetoothDevice Device { get; }

        public bool Connect()
        {
            lock (gate)
            {
                if (closed)
                    return false;
                if (peripheral != null || connecting)
                    return true;
                connecting = true;
            }
            Run(() =>
            {
                var p = BluetoothRadio.Find(Device.Address);
                bool ok = p != null && p.Connect(this);
                lock (gate)
                {
                    connecting = false;
                    peripheral = ok ? p : null;
                }
                callback.OnConnectionStateChange(this, ok ? GattStatus.Success : GattStatus.Failure,
                    ok ? ProfileState.Connected : ProfileState.Disconnected);
            });
            return true;
        }

        public void Disconnect()
        {
            Run(() =>
            {
                var p = Drop();
                if (p != null)
                    callback.OnConnectionStateChange(this, GattStatus.Success, ProfileState.Disconnected);
            });
        }

        public void Close()
        {
            lock (gate)
                closed = true;
            Task.Run(() => Drop());
        }

        IBluetoothPeripheral Drop()
        {
            IBluetoothPeripheral p;
            lock (gate)
            {
                p = peripheral;
                peripheral = null;
            }
            p?.Disconnect();
            return p;
        }

        public bool DiscoverServices() => Operate(p =>
        {
            services = p.DiscoverServices();
            Done();
            callback.OnServicesDiscovered(this, GattStatus.Success);
        });

        public BluetoothGattService GetService(UUID uuid) => services.FirstOrDefault(s => s.Uuid.Equals(uuid));

        public bool ReadCharacteristic(BluetoothGattCharacteristic characteristic) => Operate(p =>
        {
            var value = p.Read(characteristic.Service.Uuid, characteristic.Uuid);
            if (value != null)
                characteristic.SetValue(value);
            Done();
            callback.OnCharacteristicRead(this, characteristic, value != null ? GattStatus.Success : GattStatus.Failure);
        });

        /// <summary>
        /// Every write reports Success, and the characteristic's WriteType is never consulted. On
        /// Android the peripheral can reject a write with an error status, and WriteType chooses
        /// between a write with a response and one without.
        /// </summary>
        public bool WriteCharacteristic(BluetoothGattCharacteristic characteristic)
        {
            var value = characteristic.GetValue();
            return value != null && Operate(p =>
            {
                p.Write(characteristic.Service.Uuid, characteristic.Uuid, value);
                Done();
                callback.OnCharacteristicWrite(this, characteristic, GattStatus.Success);
            });
        }

        public bool WriteDescriptor(BluetoothGattDescriptor descriptor)
        {
            var value = descriptor.GetValue();
            var c = descriptor.Characteristic;
            return value != null && Operate(p =>
            {
                p.WriteDescriptor(c.Service.Uuid, c.Uuid, descriptor.Uuid, value);
                Done();
                callback.OnDescriptorWrite(this, descriptor, GattStatus.Success);
            });
        }

        // Only the phone's side: which characteristics' notifications reach the callback.
        public bool SetCharacteristicNotification(BluetoothGattCharacteristic characteristic, bool enable)
        {
            characteristic.Notifying = enable;
            return true;
        }

        void IGattLink.Notify(UUID service, UUID characteristic, byte[] value) => Run(() =>
        {
            var c = GetService(service)?.GetCharacteristic(characteristic);
            if (c == null || !c.Notifying)
                return;
            c.SetValue(value);
            callback.OnCharacteristicChanged(this, c);
        });

        bool Operate(Action<IBluetoothPeripheral> action)
        {
            lock (gate)
            {
                if (peripheral == null || closed || busy)
                    return false;
                busy = true;
            }
            Run(() =>
            {
                IBluetoothPeripheral p;
                lock (gate)
                    p = peripheral;
                if (p != null)
                    action(p);
                else
                    Done();
            });
            return true;
        }

        void Done()
        {
            lock (gate)
                busy = false;
        }

        void Run(Action action)
        {
            lock (gate)
            {
                queue = queue.ContinueWith(_ =>
                {
                    lock (gate)
                    {
                        if (closed)
                            return;
                    }
                    try
                    {
                        action();
                    }
                    catch (Exception e)
                    {
                        Console.Error.WriteLine("E/BluetoothGatt: " + e);
                    }
                }, TaskScheduler.Default);
            }
        }
    }
}
