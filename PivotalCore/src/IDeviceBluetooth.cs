/*
 * Abstracts the platform Bluetooth stack. The manager registers six callbacks through the
 * Set…Delegate methods, then drives scans, reads, writes and connections through the remaining
 * calls, and the platform reports results back through those callbacks.
 */
using System;
using System.Collections.Generic;

namespace Pivotal.Core
{
    public interface IDeviceBluetooth
    {
        void SetDiscoveredDelegate(Action<string> _actionDiscoveredDevice);
        void SetConnectedDeviceDelegate(Action<string, string, BluetoothConstant.DeviceType> actionConnectedDevice);
        void SetDisconnectedDeviceDelegate(Action<string, string> actionDisconnectedDevice);
        void SetFailedDelegate(Action<string> actionFailed);
        void SetSuccessDelegate(Action<IList<MeasurementRecord>> actionSuccess);
        void SetValueChangeDelegate(Action<float> actionValueChange);

        void DisconnectAllDevices();
        void ScanningForDevicesWithDeviceIdentifier(string deviceIndentifier);
        /// <summary>
        /// Overload that also hands a settings array to the scan. In the manager, only
        /// ReadValueFromDevice uses it.
        /// </summary>
        void ScanningForDevicesWithDeviceIdentifier(string deviceIndentifier, byte[] setting);
        void ScanningForDevicesWithoutIdentifier(BluetoothConstant.DeviceType deviceType);
        void StopScanningForDevices();
        void SetWorkingTask(BluetoothConstant.BluetoothTask task);
        BluetoothConstant.BluetoothTask GetWorkingTask();
        void ReadMeasurement(int epochNum);
        void WriteSettingsToDevice(byte[] settings, byte[] unitSettings);
        void SetIgnoreList(IList<string> ignoreList);
        void ContinueScanningForDevice();
        void KeepConnectionToDevice();
        void SetDeviceTypeLookingFor(BluetoothConstant.DeviceType deviceType);
        void ReadWeightValue();
        void StartTimerToHandelTimedOut(int timeout);
    }
}
