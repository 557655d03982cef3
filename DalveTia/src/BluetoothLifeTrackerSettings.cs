/*
 * Holds band settings values and writes them to a Bluetooth LE band by reacting to
 * BluetoothLEManager events. Once InitializeBLEManager subscribes the handlers, the flow is:
 * device discovered, connect, connected, service discovery, settings packet written, write
 * confirmed, an optional units packet, then done. The flags writeDone, writeDoneInvoked,
 * connectedFlag and initializing carry state between these handlers, which run on manager
 * callbacks and post UI work through parentActivity. Results go out through WriteDoneAction,
 * ScanTimeoutElapsedAction and the writeFailAction event, which gets status 1 for missing
 * connection, service or characteristic and 0 for the other failures.
 */
namespace DalveTia
{
    using System;
    using System.Linq;
    using Android.App;
    using Android.Bluetooth;
    using Android.Text.Format;
    using Android.Widget;
    using AndroidHUD;
    using Pivotal.Core;
    using Toast = Android.Widget.Toast;
    using Pivotal.Core.Droid;

    public class BluetoothLifeTrackerSettings
    {
        /// <summary>
        /// Static, so every instance and its manager share one DroidDeviceBluetooth.
        /// </summary>
        private static DroidDeviceBluetooth bluetoothLE = new DroidDeviceBluetooth();
        /// <summary>
        /// Starts with an empty delegate, so raising it never needs a null check.
        /// </summary>
        public event EventHandler<int> writeFailAction = delegate { };

        private Action writeDoneAction;
        private Action scanTimeoutElapsedAction;
        private Action deviceDisconnectedAction;

        private BluetoothGatt connectedGatt;
        private BluetoothDevice connectedPeripheral;
        private BluetoothGattCharacteristic settingsCharacteristic;

        /// <summary>
        /// Set once a write completes; the disconnect and timeout handlers read it to decide
        /// whether they end in failure.
        /// </summary>
        private bool writeDone;
        /// <summary>
        /// Keeps writeDoneAction to a single call even if more than one success path reaches
        /// handleWriteDone.
        /// </summary>
        private bool writeDoneInvoked;
        /// <summary>
        /// When true, the first confirmed write is followed by one units packet; it is cleared
        /// before that write so only one extra write happens.
        /// </summary>
        private bool setImperialSettings;
        private bool connectedFlag;
        /// <summary>
        /// When set, the next disconnect event is consumed without any retry or failure handling.
        /// </summary>
        private bool initializing;
        private bool wroteDateTime;
        private bool wroteImperial;
        /// <summary>
        /// Passed to the settings packet when services are found; only ScanAndWrite takes a reset
        /// argument, and it stores it here.
        /// </summary>
        private bool reset = false;

        public int Height;
        public int Weight;
        public int AlarmHour;
        public int AlarmMinute;
        public int AlarmDays;
        public int ActiveAlarmStartHour;
        public int ActiveAlarmEndHour;
        public int ActiveAlarmDays;
        public int ActiveAlarmInterval;
        public int DistanceValue;
        public int IntelligentAwakeInterval;
        private int scansLeft;
        private string deviceAddress = string.Empty;
        private string ownDeviceCode;

        /// <summary>
        /// Must be set before ScanAndWrite or any event handler runs, because they read the 24-hour
        /// setting and post toasts and calls through it.
        /// </summary>
        public Activity parentActivity;
        private Pivotal.Core.BandBluetoothManager manager = new BandBluetoothManager(bluetoothLE);

        public BluetoothLifeTrackerSettings(string address, bool setImperialSettings = false, int height = 170, int weight = 60)
        {
            // A null or empty address throws before any state is set.
            if (string.IsNullOrEmpty(address))
            {
                throw new Exception("No identifiers specified");
            }            

            this.deviceAddress = address;            
            this.Height = height;
            this.Weight = weight;
            this.setImperialSettings = setImperialSettings;
            this.writeDone = false;
            this.writeDoneInvoked = false;
            this.connectedFlag = false;

            // The step distance comes from the height, so a new Height assigned later does not
            // update DistanceValue.
            int calculatedDistanceValue = HelperMethods.calculateStepDistance(height);
            DistanceValue = calculatedDistanceValue;

            // Any scan already running is stopped before the manager is reset.
            if (BluetoothLEManager.Current.IsScanning)
            {
                BluetoothLEManager.Current.StopScanningForDevices();
            }

            if (connectedPeripheral != null)
            {
                this.initializing = true;

                this.parentActivity.RunOnUiThread(() =>
                {
                    BluetoothLEManager.Current.DisconnectAll();
                });
            }
            BluetoothLEManager.Reset();            
        }

        /// <summary>
        /// Maps a manager response to UI on the UI thread: success dismisses the progress HUD,
        /// shows a toast and completes the write; failure dismisses and reports no band; a state
        /// change only shows a saving toast. Other statuses are ignored.
        /// </summary>
        private void SaveSettingCallBack(BluetoothResponse response)
        {
            switch (response.StatusCode)
            {
                case BluetoothConstant.BluetoothStatus.SUCCESS:
                    {
                        parentActivity.RunOnUiThread(() =>
                        {
                            AndHUD.Shared.Dismiss(null);
                            Toast.MakeText(parentActivity, "Settings successfully saved!", ToastLength.Long).Show();
                            this.handleWriteDone();
                        });
                        break;
                    }
                case BluetoothConstant.BluetoothStatus.FAILED:
                    {
                        parentActivity.RunOnUiThread(() =>
                        {
                            AndHUD.Shared.Dismiss(null);
                            Toast.MakeText(parentActivity, "No band found. Please try again.", ToastLength.Long).Show();
                        });
                        break;
                    }
                case BluetoothConstant.BluetoothStatus.STATE_CHANGE:
                    {
                       parentActivity.RunOnUiThread(() =>
                       {
                           Toast.MakeText(parentActivity, "Saving...", ToastLength.Long).Show();
                       });                        
                        break;
                    }
            }
        }

        /// <summary>
        /// Builds the settings packet from the current public fields, chooses the units packet from
        /// the stored measurement unit and the device's 24-hour setting, and records the user's
        /// band code.
        /// </summary>
        public void ScanAndWrite(bool reset = false)
        {
            // The reset flag from the argument is kept in the field, so the packet built later in
            // DiscoveredServiceEvent uses the same value.
            this.reset = reset;
            byte[] settingsForLifeTracker = BluetoothHelper.GetSettingsForLifeTracker(Height, Weight, AlarmHour, AlarmMinute, AlarmDays, ActiveAlarmStartHour, ActiveAlarmEndHour, ActiveAlarmDays, ActiveAlarmInterval, IntelligentAwakeInterval, reset, this.DistanceValue);
            byte[] settingsForUnits;
            bool is24Hour = DateFormat.Is24HourFormat(parentActivity);

            // Only the exact string Imperial selects imperial units; any other stored value gives
            // metric.
            if (UserDefaultsHelper.GetMeasurementUnit() == "Imperial")
            {
                settingsForUnits = BluetoothHelper.GetSettingsForUnits(true,is24Hour);
            }
            else
            {
                settingsForUnits = BluetoothHelper.GetSettingsForUnits(false,is24Hour);
            }

            // Requires GlobalBundle.loginReturn.User to be set. When the user has devices but none
            // is a band, ownDeviceCode keeps its earlier value.
            if (GlobalBundle.loginReturn.User.Devices != null && GlobalBundle.loginReturn.User.Devices.Count > 0)
            {
                // If several band devices are registered, the last one in the list is used.
                var castDevice = GlobalBundle.loginReturn.User.Devices.LastOrDefault(i => i.DeviceTypeId == (int)DBEnums.DeviceType.Band);
                if (castDevice != null)
                {
                    ownDeviceCode = castDevice.DeviceCode;
                }
            }
            else
            {
                ownDeviceCode = string.Empty;

            }           
        }

        /// <summary>
        /// Zeroes the shared connection counter, resets the manager, then subscribes the five
        /// handlers and passes the target address to the manager.
        /// </summary>
        private void InitializeBLEManager()
        {
            GlobalBundle.connectionCounter = 0;
            BluetoothLEManager.Reset();
            BluetoothLEManager.Current.DeviceDiscovered += this.DeviceDiscoveredEvent;
            BluetoothLEManager.Current.DeviceConnected += DeviceConnectedEvent;
            BluetoothLEManager.Current.DeviceDisconnected += DeviceDisconnectedEvent;
            BluetoothLEManager.Current.ScanTimeoutElapsed += this.ScanTimeoutElapsedEvent;            
            BluetoothLEManager.Current.ServiceDiscovered += DiscoveredServiceEvent;
            BluetoothLEManager.Current.deviceAddress = this.deviceAddress;
        }

        public Action WriteDoneAction
        {
            get
            {
                return writeDoneAction;
            }
            set
            {
                this.writeDoneAction = value;
            }
        }

        public Action ScanTimeoutElapsedAction
        {
            get
            {
                return scanTimeoutElapsedAction;
            }
            set
            {
                this.scanTimeoutElapsedAction = value;
            }
        }

        public Action DeviceDisconnectedAction
        {
            get
            {
                return deviceDisconnectedAction;
            }
            set
            {
                this.deviceDisconnectedAction = value;
            }
        }

        /// <summary>
        /// Connects to the device the manager reports, on the UI thread, and keeps it as the
        /// peripheral that the disconnect handler checks.
        /// </summary>
        private void DeviceDiscoveredEvent(object sender, BluetoothLEManager.DeviceDiscoveredEventArgs e)
        {
            string discoveredDeviceAddress = e.Device.Address;
            connectedPeripheral = e.Device;
            parentActivity.RunOnUiThread(() => { BluetoothLEManager.Current.ConnectToDevice(e.Device); });
            System.Console.WriteLine("Discovered device that has been registered!");
        }

        /// <summary>
        /// Tears down scanning, all connections and the manager's timer before raising
        /// writeFailAction, so listeners see a stopped manager.
        /// </summary>
        private void handelWriteFailed(int status)
        {           
            BluetoothLEManager.Current.StopScanningForDevices(); 
            BluetoothLEManager.Current.DisConnect();
            BluetoothLEManager.Current.DisconnectAll();
            BluetoothLEManager.Current.stopTimer();
            this.writeFailAction(this, status);
        }

        /// <summary>
        /// writeDone is set even when no action is assigned yet; a later completion then still
        /// invokes an action assigned in the meantime, once.
        /// </summary>
        private void handleWriteDone()
        {
            writeDone = true;
            if (writeDoneAction != null && !writeDoneInvoked)
            {
                System.Console.WriteLine("Invoked writeDoneAction!");
                writeDoneAction();
                writeDoneInvoked = true;
            }
        }

        /// <summary>
        /// A connection counts as the point of no retry: connectedFlag stops the disconnect handler
        /// from calling ScanAndWrite again.
        /// </summary>
        private void DeviceConnectedEvent(object sender, BluetoothLEManager.DeviceConnectionEventArgs e)
        {            
            this.connectedFlag = true;
            BluetoothLEManager.Current.StopScanningForDevices();
            System.Console.WriteLine("Device has been connected!");                       
            // InitializeBLEManager already adds this handler. It is removed first so that it is
            // attached only once.
            BluetoothLEManager.Current.ServiceDiscovered -= DiscoveredServiceEvent;
            BluetoothLEManager.Current.ServiceDiscovered += DiscoveredServiceEvent;

            BluetoothGatt gatt;
            // The gatt comes from the manager's connected device map; without an entry the write
            // fails with status 1.
            if (BluetoothLEManager.Current.ConnectedDevices.TryGetValue(e.Device, out gatt))
            {
                connectedGatt = gatt;
                // The result comes back through the ServiceDiscovered event, handled by
                // DiscoveredServiceEvent.
                connectedGatt.DiscoverServices();
            }            
            else
            {
                handelWriteFailed(1);
            }
        }

        private void DeviceDisconnectedEvent(object sender, BluetoothLEManager.DeviceConnectionEventArgs e)
        {
            // Consumes one disconnect and clears the flag, so only the next disconnect event is
            // skipped.
            if (this.initializing)
            {
                this.initializing = false;
            }
            else
            {
                // If the band dropped before ever connecting, the settings step runs again with
                // the same reset flag.
                if (!this.connectedFlag)
                {
                    this.ScanAndWrite(this.reset);
                }

                string disconnectedDeviceAddress = e.Device.Address;

                if (connectedPeripheral != null)
                {
                    this.parentActivity.RunOnUiThread(() => BluetoothLEManager.Current.DisconnectAll());  
                    // A disconnect before the write is confirmed ends in failure with status 0;
                    // after success the peripheral is cleared, so later disconnects skip this
                    // block.
                    if (!this.writeDone)
                    {
                        this.handelWriteFailed(0);
                    }
                    else
                    {
                        connectedPeripheral = null;
                    }
                }

                System.Console.WriteLine("Device with identifier " + disconnectedDeviceAddress + " has been disconnected!");
            }
        }        
        
        private void DiscoveredServiceEvent(object sender, BluetoothLEManager.ServiceDiscoveredEventArgs e)
        {
            // A missing gatt, service or communication characteristic each ends the attempt with
            // status 1.
            if (e.Gatt == null)
            {
                handelWriteFailed(1);
                return;
            }

            BluetoothGattService service = e.Gatt.GetService(BLEGlobal.UUID_SERVICE);

            if (service == null)
            {
                handelWriteFailed(1);
                return;
            }

            BluetoothGattCharacteristic characterisitc = service.GetCharacteristic(BLEGlobal.UUID_CHARACTERISTIC_COMMUNICATION);
            if (characterisitc == null)
            {
                handelWriteFailed(1);
                return;
            }
            // Removed before it is added on every service discovery, so a repeated discovery keeps
            // a single handler.
            BluetoothLEManager.Current.WroteCharacteristicValue -= WroteCharacteristicValueEvent;
            BluetoothLEManager.Current.WroteCharacteristicValue += WroteCharacteristicValueEvent;
            this.settingsCharacteristic = characterisitc;

            // Built from the public fields as they are now, so callers must set them before the
            // connection reaches service discovery.
            byte[] settingsForLifeTracker = BluetoothHelper.GetSettingsForLifeTracker(Height, Weight, AlarmHour, AlarmMinute, AlarmDays, ActiveAlarmStartHour, ActiveAlarmEndHour, ActiveAlarmDays, ActiveAlarmInterval, IntelligentAwakeInterval, this.reset, this.DistanceValue);

            if (this.reset)
            {

                this.parentActivity.RunOnUiThread(() => {

                    Toast.MakeText(this.parentActivity, "User measurements are being reset", ToastLength.Long).Show();
                
                });
            }

            // Writes the settings packet; its confirmation arrives in
            // WroteCharacteristicValueEvent.
            WriteCharacteristic(e.Gatt, BLEGlobal.UUID_SERVICE, BLEGlobal.UUID_CHARACTERISTIC_COMMUNICATION, settingsForLifeTracker);
        }

        private void WroteCharacteristicValueEvent(object sender, BluetoothLEManager.CharacteristicEventArgs e)
        {

            System.Console.WriteLine("Write done, clear done?");
            // Example: with the flag true, the first confirmation clears it and sends the units
            // packet; the second confirmation finds it false and completes the write.
            if (this.setImperialSettings)
            {
                this.setImperialSettings = false;
                System.Console.WriteLine("Writing measurement units settings");

                bool is24Hour = DateFormat.Is24HourFormat(parentActivity);
                byte[] settingsForUnits;
                // The units packet follows the stored measurement unit, so it can be metric even
                // though this branch is taken for setImperialSettings.
                if (UserDefaultsHelper.GetMeasurementUnit() == "Imperial")
                {
                    settingsForUnits = BluetoothHelper.GetSettingsForUnits(true, is24Hour);
                }
                else
                {
                    settingsForUnits = BluetoothHelper.GetSettingsForUnits(false, is24Hour);
                }

                WriteCharacteristic(e.Gatt, BLEGlobal.UUID_SERVICE, BLEGlobal.UUID_CHARACTERISTIC_COMMUNICATION, settingsForUnits);
            }
            else
            {
                // Posted to the UI thread because writeDoneAction callers may update views.
                parentActivity.RunOnUiThread(() =>
                {
                    this.handleWriteDone();
                });
            }
        }

        /// <summary>
        /// Looks the characteristic up again on the given gatt, sets the bytes and starts the
        /// write; a missing characteristic ends in failure with status 0.
        /// </summary>
        private void WriteCharacteristic(BluetoothGatt gatt, Java.Util.UUID uuidService, Java.Util.UUID uuidCharacter, byte[] value)
        {
            BluetoothGattService service = gatt.GetService(uuidService);               
            BluetoothGattCharacteristic characteristic = service.GetCharacteristic(uuidCharacter);

            if (characteristic == null)
            {
                this.handelWriteFailed(0); return;
            }
            characteristic.SetValue(value);
            // Default is a write with response, so the band acknowledges the write before the
            // confirmation event arrives.
            characteristic.WriteType = GattWriteType.Default;
            gatt.WriteCharacteristic(characteristic);
        }

        /// <summary>
        /// Only stops scanning and disconnects; no success or failure action is raised.
        /// </summary>
        public void Stop()
        {
            BluetoothLEManager.Current.StopScanningForDevices();
            BluetoothLEManager.Current.DisConnect();
        }

        /// <summary>
        /// Tears everything down on timeout, but calls scanTimeoutElapsedAction only when no write
        /// has completed.
        /// </summary>
        private void ScanTimeoutElapsedEvent(object sender, EventArgs e)
        {
            BluetoothLEManager.Current.StopScanningForDevices();
            BluetoothLEManager.Current.DisConnect();
            BluetoothLEManager.Current.DisconnectAll();

            if (!writeDone)
            {                
                if (scanTimeoutElapsedAction != null)
                {
                    System.Console.WriteLine("Invoked scanTimeoutElapsedAction!");
                    scanTimeoutElapsedAction();
                }
            }
        }
    }
}
