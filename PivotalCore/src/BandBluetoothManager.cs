/*
 * Runs one Bluetooth operation at a time on top of an IDeviceBluetooth platform object. Each
 * public start method stores the operation kind in bluetoothProgress and the caller's callback in
 * _actionResult, sets the device type and starts a scan. The platform then calls the private
 * handlers registered in the constructor. Those handlers switch on bluetoothProgress to pick the
 * next platform call and report progress to the caller as BluetoothResponse objects. Progress and
 * callback are single fields, so starting a new operation replaces whatever the previous one was
 * waiting for. A failure, or a final success, clears the callback.
 */
using System;
using System.Collections.Generic;

namespace Pivotal.Core
{
    public class BandBluetoothManager
    {
        /// <summary>
        /// Callback for the current operation. Each start method overwrites it, and ActionFailed,
        /// ActionSuccess and StopKeepConnectionAndResetTime set it to null, so every handler checks
        /// it for null before invoking it.
        /// </summary>
        private Action<BluetoothResponse> _actionResult;
        /// <summary>
        /// Current operation kind, read by the discovery, connection and success handlers. Until a
        /// start method sets it, it holds SYNC_DATA, the first enum value.
        /// </summary>
        private BluetoothConstant.BluetoothProgress bluetoothProgress;
        /// <summary>
        /// Computed by SyncData from the last sync date and passed to ReadMeasurement once the band
        /// is discovered or connected.
        /// </summary>
        private int epochNumber;

        private IDeviceBluetooth deviceBluetooth;

        /// <summary>
        /// Identifier for the targeted scans. ResetTimeOnDevice and SetSettingOnScale return when
        /// it is null, while the other start methods pass it on unchecked.
        /// </summary>
        public string DeviceId { get; set; }

        public string BluetoothId
        {
            set;
            private get;
        }

        /// <summary>
        /// These settings buffers are filled by the start methods and written out later, when the
        /// device is discovered or connected.
        /// </summary>
        public byte[] DatetimeSettings { get; set; }

        public byte[] AlarmSettings { get; set; }
        public byte[] UnitSettings { get; set; }

        /// <summary>
        /// Registers the handlers once, at construction, so every later event from this platform
        /// object is routed through this instance's fields.
        /// </summary>
        public BandBluetoothManager(IDeviceBluetooth deviceBluetooth)
        {
            this.deviceBluetooth = deviceBluetooth;

            SetDelegateForBluetoothLE();
        }

        private void SetDelegateForBluetoothLE()
        {
            deviceBluetooth.SetDiscoveredDelegate(ActionDiscoveredDevice);
            deviceBluetooth.SetConnectedDeviceDelegate(ActionConnectedDevice);
            deviceBluetooth.SetDisconnectedDeviceDelegate(ActionDisconnectedDevice);
            deviceBluetooth.SetFailedDelegate(ActionFailed);
            deviceBluetooth.SetSuccessDelegate(ActionSuccess);
            deviceBluetooth.SetValueChangeDelegate(ActionValueChange);
        }

        /// <summary>
        /// Runs when a targeted scan finds the device. Scanning is stopped first, then the next
        /// step is chosen by the current operation. REGISTRATION and REPLACE_DEVICE have no case
        /// here, so for them discovery only stops the scan.
        /// </summary>
        private void ActionDiscoveredDevice(string bluetoothId)
        {
            var information = new BluetoothResponse
            {
                StatusCode = BluetoothConstant.BluetoothStatus.STATE_CHANGE,
                StringMessage = "Band found",
                BluetoothId = bluetoothId
            };
            deviceBluetooth.StopScanningForDevices();

            switch (bluetoothProgress)
            {
                case BluetoothConstant.BluetoothProgress.SYNC_DATA:
                    deviceBluetooth.ReadMeasurement(epochNumber);
                    if (_actionResult != null)
                    {
                        _actionResult(information);
                    }
                    break;
                case BluetoothConstant.BluetoothProgress.READ_WEIGHT_VALUE:
                    // The response keeps STATE_CHANGE but changes its wording. For this operation
                    // the caller is told before ReadWeightValue starts, while the other cases make
                    // the platform call first.
                    information.StringMessage = "Scale found";
                    if (_actionResult != null)
                    {
                        _actionResult(information);
                    }
                    deviceBluetooth.ReadWeightValue();
                    break;
                case BluetoothConstant.BluetoothProgress.RESET_TIME_ON_DEVICE:
                    deviceBluetooth.WriteSettingsToDevice(DatetimeSettings, UnitSettings);
                    if (_actionResult != null)
                    {
                        _actionResult(information);
                    }
                    break;
                case BluetoothConstant.BluetoothProgress.SET_SETTINGS_ON_DEVICE:
                    deviceBluetooth.WriteSettingsToDevice(AlarmSettings, UnitSettings);
                    if (_actionResult != null)
                    {
                        _actionResult(information);
                    }
                    break;
            }
        }

        /// <summary>
        /// Runs on connection and copies the platform's device type and ids into the response. For
        /// reads and writes, the caller is notified before scanning stops and the platform call is
        /// made.
        /// </summary>
        private void ActionConnectedDevice(string deviceId, string bluetoothId, BluetoothConstant.DeviceType deviceType)
        {
            var informationDevice = new BluetoothResponse
            {
                DeviceType = deviceType,
                DeviceId = deviceId,
                BluetoothId = bluetoothId
            };
            switch (bluetoothProgress)
            {
                case BluetoothConstant.BluetoothProgress.SYNC_DATA:
                    if (_actionResult != null)
                    {
                        informationDevice.StatusCode = BluetoothConstant.BluetoothStatus.STATE_CHANGE;
                        informationDevice.StringMessage = "Reading measurement";
                        _actionResult(informationDevice);
                    }
                    deviceBluetooth.StopScanningForDevices();
                    deviceBluetooth.ReadMeasurement(epochNumber);
                    break;
                case BluetoothConstant.BluetoothProgress.RESET_TIME_ON_DEVICE:
                    if (_actionResult != null)
                    {
                        informationDevice.StatusCode = BluetoothConstant.BluetoothStatus.STATE_CHANGE;
                        informationDevice.StringMessage = "Band found";
                        _actionResult(informationDevice);
                    }
                    deviceBluetooth.StopScanningForDevices();
                    deviceBluetooth.WriteSettingsToDevice(DatetimeSettings, UnitSettings);
                    break;
                case BluetoothConstant.BluetoothProgress.SET_SETTINGS_ON_DEVICE:
                    if (_actionResult != null)
                    {
                        informationDevice.StatusCode = BluetoothConstant.BluetoothStatus.STATE_CHANGE;
                        informationDevice.StringMessage = "Band found";
                        _actionResult(informationDevice);
                    }
                    deviceBluetooth.StopScanningForDevices();
                    deviceBluetooth.WriteSettingsToDevice(AlarmSettings, UnitSettings);
                    break;
                // From the caller's side, registration and replacement complete here with SUCCESS
                // and the ids. The callback is not cleared, so later events from the kept
                // connection still reach it.
                case BluetoothConstant.BluetoothProgress.REGISTRATION:
                case BluetoothConstant.BluetoothProgress.REPLACE_DEVICE:
                    if (_actionResult != null)
                    {
                        informationDevice.DeviceId = deviceId;
                        informationDevice.BluetoothId = bluetoothId;
                        informationDevice.StatusCode = BluetoothConstant.BluetoothStatus.SUCCESS;
                        informationDevice.StringMessage = "Band found";
                        _actionResult(informationDevice);
                    }
                    deviceBluetooth.KeepConnectionToDevice();
                    break;
                // For weight reads the connection is only reported. The read itself is started
                // from ActionDiscoveredDevice.
                case BluetoothConstant.BluetoothProgress.READ_WEIGHT_VALUE:
                    if (_actionResult != null)
                    {
                        informationDevice.StatusCode = BluetoothConstant.BluetoothStatus.STATE_CHANGE;
                        informationDevice.StringMessage = "Connected device";
                        _actionResult(informationDevice);
                    }
                    break;
            }
        }

        /// <summary>
        /// A disconnect produces no response and leaves both the progress and the callback
        /// unchanged.
        /// </summary>
        private void ActionDisconnectedDevice(string deviceId, string bluetoothId)
        {
        }

        /// <summary>
        /// Ends the current operation on any failure. The message is reported first if a callback
        /// exists. After that the working task is reset, the scan is stopped, all devices are
        /// disconnected and the callback is cleared, so later events are dropped until a new start
        /// call.
        /// </summary>
        private void ActionFailed(string message)
        {
            if (_actionResult != null)
            {
                var response = new BluetoothResponse();
                // The comparison is exact and case-sensitive. Any other text, including a reworded
                // powered-off message, is reported as FAILED.
                if (message == "Bluetooth is currently powered off, please turn on it and try again.")
                {
                    response.StatusCode = BluetoothConstant.BluetoothStatus.BLUETOOTH_OFF;
                }
                else response.StatusCode = BluetoothConstant.BluetoothStatus.FAILED;
                response.StringMessage = message;
                _actionResult(response);
            }
            deviceBluetooth.SetWorkingTask(BluetoothConstant.BluetoothTask.NONE);
            deviceBluetooth.StopScanningForDevices();
            deviceBluetooth.DisconnectAllDevices();
            _actionResult = null;
        }

        /// <summary>
        /// During REGISTRATION, measurements arrive as STATE_CHANGE and the callback is kept,
        /// because the connection stays open. Every other operation, including REPLACE_DEVICE,
        /// takes the else branch: scanning stops, SUCCESS is sent, and the callback is cleared,
        /// making it the final response.
        /// </summary>
        private void ActionSuccess(IList<MeasurementRecord> listData)
        {
            if (bluetoothProgress == BluetoothConstant.BluetoothProgress.REGISTRATION)
            {
                if (_actionResult != null)
                {
                    var response = new BluetoothResponse
                    {
                        StatusCode = BluetoothConstant.BluetoothStatus.STATE_CHANGE,
                        MeasurementData = listData
                    };
                    _actionResult(response);
                }
            }
            else
            {
                deviceBluetooth.StopScanningForDevices();
                if (_actionResult != null)
                {
                    var response = new BluetoothResponse
                    {
                        StatusCode = BluetoothConstant.BluetoothStatus.SUCCESS,
                        MeasurementData = listData
                    };
                    _actionResult(response);
                    _actionResult = null;
                }
            }
        }

        /// <summary>
        /// Forwards each float the platform reports as VALUE_CHANGE. The callback is not cleared,
        /// so this can fire any number of times.
        /// </summary>
        private void ActionValueChange(float value)
        {
            if (_actionResult != null)
            {
                var information = new BluetoothResponse
                {
                    StatusCode = BluetoothConstant.BluetoothStatus.VALUE_CHANGE,
                    Value = value
                };
                _actionResult(information);
            }
        }

        /// <summary>
        /// Asks the band for a number of epochs derived from lastSyncDate. That number lies in
        /// 3..216, or is 72 when the computation goes negative; see GetNumberOfEpochs. DeviceId is
        /// not checked for null here.
        /// </summary>
        public void SyncData(Action<BluetoothResponse> actionResult, DateTime lastSyncDate)
        {
            bluetoothProgress = BluetoothConstant.BluetoothProgress.SYNC_DATA;
            _actionResult = actionResult;
            epochNumber = BluetoothHelper.GetNumberOfEpochs(lastSyncDate);
            deviceBluetooth.SetDeviceTypeLookingFor(BluetoothConstant.DeviceType.BAND);
            deviceBluetooth.ScanningForDevicesWithDeviceIdentifier(DeviceId);
        }

        /// <summary>
        /// Always looks for a SCALE, whatever process is given. It is the only start method that
        /// uses the scan overload with a settings array, which is null by default.
        /// </summary>
        public void ReadValueFromDevice(Action<BluetoothResponse> actionResult,
            BluetoothConstant.BluetoothProgress process, byte[] arraySettings = null)
        {
            bluetoothProgress = process;
            _actionResult = actionResult;
            deviceBluetooth.SetDeviceTypeLookingFor(BluetoothConstant.DeviceType.SCALE);
            deviceBluetooth.ScanningForDevicesWithDeviceIdentifier(DeviceId, arraySettings);
        }

        public void ReadScaleData(Action<BluetoothResponse> actionResult)
        {
            ReadValueFromDevice(actionResult, BluetoothConstant.BluetoothProgress.READ_WEIGHT_VALUE);
        }

        /// <summary>
        /// When DeviceId is null this returns without calling actionResult, so the caller receives
        /// no response at all.
        /// </summary>
        public void ResetTimeOnDevice(byte[] dateTimeSettings, byte[] unitsSettings,
            Action<BluetoothResponse> actionResult)
        {
            if (DeviceId == null)
                return;
            _actionResult = actionResult;
            bluetoothProgress = BluetoothConstant.BluetoothProgress.RESET_TIME_ON_DEVICE;
            DatetimeSettings = dateTimeSettings;
            UnitSettings = unitsSettings;
            deviceBluetooth.SetDeviceTypeLookingFor(BluetoothConstant.DeviceType.BAND);
            deviceBluetooth.ScanningForDevicesWithDeviceIdentifier(DeviceId);
        }

        /// <summary>
        /// The single array goes into AlarmSettings and UnitSettings is set to null, so the write
        /// on discovery or connection is WriteSettingsToDevice(settings, null).
        /// </summary>
        public void SetSettingOnScale(byte[] dateTimeSettings, Action<BluetoothResponse> actionResult)
        {
            if (DeviceId == null)
                return;
            _actionResult = actionResult;
            bluetoothProgress = BluetoothConstant.BluetoothProgress.SET_SETTINGS_ON_DEVICE;
            AlarmSettings = dateTimeSettings;
            UnitSettings = null;
            deviceBluetooth.SetDeviceTypeLookingFor(BluetoothConstant.DeviceType.SCALE);
            deviceBluetooth.ScanningForDevicesWithDeviceIdentifier(DeviceId);
        }

        /// <summary>
        /// Unlike SetSettingOnScale, the device type comes from the caller and DeviceId is not
        /// checked for null.
        /// </summary>
        public void SetSettingOnDevice(byte[] alarmSettings, byte[] unitsSettings, Action<BluetoothResponse> actionResult,
            BluetoothConstant.DeviceType deviceType)
        {
            _actionResult = actionResult;
            bluetoothProgress = BluetoothConstant.BluetoothProgress.SET_SETTINGS_ON_DEVICE;
            AlarmSettings = alarmSettings;
            UnitSettings = unitsSettings;
            deviceBluetooth.SetDeviceTypeLookingFor(deviceType);
            deviceBluetooth.ScanningForDevicesWithDeviceIdentifier(DeviceId);
        }

        /// <summary>
        /// A non-empty exclude list selects REPLACE_DEVICE, while a null or empty one selects
        /// REGISTRATION. The list is passed to SetIgnoreList as given, even when null, and the scan
        /// runs without an identifier.
        /// </summary>
        public void SearchAndKeepConnection(List<string> excludeDeviceIds, Action<BluetoothResponse> actionResult,
            BluetoothConstant.DeviceType deviceType = BluetoothConstant.DeviceType.ALL)
        {
            _actionResult = actionResult;
            if (excludeDeviceIds != null && excludeDeviceIds.Count > 0)
            {
                bluetoothProgress = BluetoothConstant.BluetoothProgress.REPLACE_DEVICE;
            }
            else
            {
                bluetoothProgress = BluetoothConstant.BluetoothProgress.REGISTRATION;
            }
            deviceBluetooth.SetIgnoreList(excludeDeviceIds);
            deviceBluetooth.SetDeviceTypeLookingFor(deviceType);
            deviceBluetooth.ScanningForDevicesWithoutIdentifier(deviceType);
        }


        /// <summary>
        /// Leaves the progress and the callback unchanged, so further events still go to the
        /// callback from the last start call.
        /// </summary>
        public void ResumeSearchAndKeepConnection()
        {
            deviceBluetooth.ContinueScanningForDevice();
        }

        /// <summary>
        /// Does nothing while the platform reports a write in progress. Otherwise it tears down the
        /// scan and the connections, but keeps the callback and the progress value.
        /// </summary>
        public void StopSearchAndKeepConnection()
        {
            if (deviceBluetooth.GetWorkingTask() == BluetoothConstant.BluetoothTask.WRITE_DATA_TO_DEVICE)
                return;
            deviceBluetooth.SetWorkingTask(BluetoothConstant.BluetoothTask.NONE);
            deviceBluetooth.StopScanningForDevices();
            deviceBluetooth.DisconnectAllDevices();
        }

        /// <summary>
        /// Only stops scanning. Connections and the callback stay as they are.
        /// </summary>
        public void StopScanForDevice()
        {
            deviceBluetooth.StopScanningForDevices();
        }

        /// <summary>
        /// The callback is cleared first, so this write produces no responses. It writes straight
        /// to the connected device without scanning and leaves bluetoothProgress unchanged.
        /// </summary>
        public void StopKeepConnectionAndResetTime(byte[] dateTimeSettings, byte[] unitsSettings)
        {
            _actionResult = null;
            deviceBluetooth.StopScanningForDevices();
            deviceBluetooth.WriteSettingsToDevice(dateTimeSettings, unitsSettings);
        }
    }
}
