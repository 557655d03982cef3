/*
 * Drives BandBluetoothManager against FakeBluetooth, which logs each platform call as a short
 * string and keeps the delegates the manager registers, so a test can raise discovery, connection,
 * data and failure by hand. Each test then compares the call log and the responses in order. xUnit
 * makes a new test class instance per test, so every test starts with a fresh fake, an empty
 * response list and a manager aimed at "band-7". The manager reports through responses.Add, so a
 * callback that has been dropped shows up as a response count that stops growing. One theory
 * checks BluetoothHelper's epoch count on its own.
 */
using System;
using System.Collections.Generic;
using Pivotal.Core;
using Xunit;
using Status = Pivotal.Core.BluetoothConstant.BluetoothStatus;
using DeviceType = Pivotal.Core.BluetoothConstant.DeviceType;
using Task = Pivotal.Core.BluetoothConstant.BluetoothTask;

namespace Tests
{
    /// <summary>
    /// Records what the manager asks of the platform and raises the platform events on demand.
    /// </summary>
    class FakeBluetooth : IDeviceBluetooth
    {
        /// <summary>
        /// Entries take the form "Name:argument" in call order. Tests compare whole sequences and
        /// also pick entries by position, so adding a log line to any fake method shifts what they
        /// compare.
        /// </summary>
        public readonly List<string> Calls = new List<string>();
        /// <summary>
        /// Keeps the exact arrays the manager writes, so the test can check them by identity with
        /// Assert.Same.
        /// </summary>
        public byte[] WrittenSettings, WrittenUnits;
        /// <summary>
        /// Tests set this directly to stand for the task the platform reports, for example a write
        /// in progress.
        /// </summary>
        public Task WorkingTask = Task.NONE;
        /// <summary>
        /// Each delegate stays null until the manager registers it, so raising an event before the
        /// manager's first call would throw.
        /// </summary>
        public Action<string> Discovered, Failed;
        public Action<string, string, DeviceType> Connected;
        public Action<IList<MeasurementRecord>> Success;
        public Action<float> ValueChange;

        public void SetDiscoveredDelegate(Action<string> a) { Discovered = a; }
        public void SetConnectedDeviceDelegate(Action<string, string, DeviceType> a) { Connected = a; }
        /// <summary>
        /// The disconnection delegate is thrown away, so no test can raise a disconnect.
        /// </summary>
        public void SetDisconnectedDeviceDelegate(Action<string, string> a) { }
        public void SetFailedDelegate(Action<string> a) { Failed = a; }
        public void SetSuccessDelegate(Action<IList<MeasurementRecord>> a) { Success = a; }
        public void SetValueChangeDelegate(Action<float> a) { ValueChange = a; }
        public void DisconnectAllDevices() { Calls.Add("Disconnect"); }
        public void ScanningForDevicesWithDeviceIdentifier(string id) { Calls.Add("Scan:" + id); }
        /// <summary>
        /// Logs the same entry as the overload without settings, so the log cannot tell the two
        /// apart.
        /// </summary>
        public void ScanningForDevicesWithDeviceIdentifier(string id, byte[] setting) { Calls.Add("Scan:" + id); }
        public void ScanningForDevicesWithoutIdentifier(DeviceType type) { Calls.Add("ScanAny:" + type); }
        public void StopScanningForDevices() { Calls.Add("StopScan"); }
        public void SetWorkingTask(Task task) { WorkingTask = task; Calls.Add("Task:" + task); }
        public Task GetWorkingTask() { return WorkingTask; }
        public void ReadMeasurement(int epochNum) { Calls.Add("Read:" + epochNum); }
        public void WriteSettingsToDevice(byte[] settings, byte[] units)
        {
            WrittenSettings = settings;
            WrittenUnits = units;
            Calls.Add("Write");
        }
        /// <summary>
        /// A null ignore list is logged as a count of 0, which is what registration with null
        /// produces.
        /// </summary>
        public void SetIgnoreList(IList<string> ignoreList) { Calls.Add("Ignore:" + (ignoreList == null ? 0 : ignoreList.Count)); }
        public void ContinueScanningForDevice() { Calls.Add("Continue"); }
        public void KeepConnectionToDevice() { Calls.Add("Keep"); }
        public void SetDeviceTypeLookingFor(DeviceType type) { Calls.Add("Type:" + type); }
        public void ReadWeightValue() { Calls.Add("ReadWeight"); }
        /// <summary>
        /// The timeout timer does nothing, so timeouts are never exercised here.
        /// </summary>
        public void StartTimerToHandelTimedOut(int timeout) { }
    }

    public class BandBluetoothManagerTests
    {
        readonly FakeBluetooth device = new FakeBluetooth();
        readonly List<BluetoothResponse> responses = new List<BluetoothResponse>();
        readonly BandBluetoothManager manager;

        public BandBluetoothManagerTests()
        {
            // Sync and time reset target this stored id. The time-reset test clears it to check
            // the guard.
            manager = new BandBluetoothManager(device) { DeviceId = "band-7" };
        }

        [Fact]
        public void SyncData_ScansForBand_ReadsEpochsOnDiscovery_AndReportsRecordsOnce()
        {
            manager.SyncData(responses.Add, DateTime.Now.AddHours(-1));
            // Sync sets the device type, then scans for the stored id, with no ignore list.
            Assert.Equal(new[] { "Type:BAND", "Scan:band-7" }, device.Calls);

            device.Discovered("bt-1");
            // On sync, discovery alone is enough to stop the scan and read. Here an hour back
            // gives 6 epochs, and the range skips the two start entries.
            Assert.Equal(new[] { "StopScan", "Read:6" }, device.Calls.GetRange(2, 2));
            Assert.Equal(Status.STATE_CHANGE, responses[0].StatusCode);
            Assert.Equal("bt-1", responses[0].BluetoothId);

            var records = new List<MeasurementRecord> { new MeasurementRecord { steps = 120 } };
            device.Success(records);
            Assert.Equal(Status.SUCCESS, responses[1].StatusCode);
            // The records reach the caller as the same list, not a copy.
            Assert.Same(records, responses[1].MeasurementData);

            // The callback is dropped after final success.
            device.Success(records);
            Assert.Equal(2, responses.Count);
        }

        [Fact]
        public void SyncData_ReadsEpochsOnConnect()
        {
            manager.SyncData(responses.Add, DateTime.Now.AddDays(-30));
            device.Connected("band-7", "bt-1", DeviceType.BAND);
            // Thirty days back gives 216 epochs, the cap the theory below also pins.
            Assert.Equal("Read:216", device.Calls[device.Calls.Count - 1]);
            Assert.Equal(Status.STATE_CHANGE, responses[0].StatusCode);
            Assert.Equal(DeviceType.BAND, responses[0].DeviceType);
        }

        [Theory]
        [InlineData(0, 3)]
        [InlineData(-70, 7)]
        [InlineData(-60 * 24 * 30, 216)]
        [InlineData(60 * 24, 72)]
        public void GetNumberOfEpochs_CountsTwentyMinuteEpochsWithinBounds(int minutesFromNow, int expected)
        {
            // Besides the 216 cap, which at 20 minutes an epoch is 72 hours, a start a day ahead
            // gives 72, and 70 minutes back gives 7.
            Assert.Equal(expected, BluetoothHelper.GetNumberOfEpochs(DateTime.Now.AddMinutes(minutesFromNow)));
        }

        [Fact]
        public void Registration_ReportsConnectedDevice_KeepsLink_AndKeepsCallbackOnData()
        {
            manager.SearchAndKeepConnection(null, responses.Add, DeviceType.BAND);
            // Registration sets the ignore list, then the type, and then scans for any band
            // without an id.
            Assert.Equal(new[] { "Ignore:0", "Type:BAND", "ScanAny:BAND" }, device.Calls);

            device.Discovered("bt-2");
            Assert.Empty(responses);
            // Unlike sync, discovery during registration reports nothing and reads nothing; only a
            // connection counts.
            Assert.DoesNotContain(device.Calls, c => c.StartsWith("Read"));

            device.Connected("band-9", "bt-2", DeviceType.BAND);
            var found = Assert.Single(responses);
            Assert.Equal(Status.SUCCESS, found.StatusCode);
            Assert.Equal("band-9", found.DeviceId);
            Assert.Equal("bt-2", found.BluetoothId);
            Assert.Equal(DeviceType.BAND, found.DeviceType);
            // A connection gives one SUCCESS carrying both ids and the type, and the manager then
            // asks the platform to keep the link.
            Assert.Equal("Keep", device.Calls[device.Calls.Count - 1]);

            device.Success(new List<MeasurementRecord>());
            device.Success(new List<MeasurementRecord>());
            // Both deliveries add a response (1 + 2 = 3), so registration keeps its callback after
            // data arrives.
            Assert.Equal(3, responses.Count);
            Assert.Equal(Status.STATE_CHANGE, responses[2].StatusCode);
        }

        [Fact]
        public void Replacement_ReportsConnectedDevice_ThenEndsOnData()
        {
            manager.SearchAndKeepConnection(new List<string> { "band-7" }, responses.Add, DeviceType.BAND);
            Assert.Equal("Ignore:1", device.Calls[0]);
            device.Connected("band-8", "bt-3", DeviceType.BAND);
            Assert.Equal(Status.SUCCESS, responses[0].StatusCode);
            Assert.Equal("band-8", responses[0].DeviceId);

            device.Success(new List<MeasurementRecord>());
            device.Success(new List<MeasurementRecord>());
            // With an ignore list, the first data after the connection ends the job with SUCCESS,
            // and the second delivery is dropped.
            Assert.Equal(2, responses.Count);
            Assert.Equal(Status.SUCCESS, responses[1].StatusCode);
        }

        [Theory]
        [InlineData("Connection lost", Status.FAILED)]
        [InlineData("Bluetooth is currently powered off, please turn on it and try again.", Status.BLUETOOTH_OFF)]
        public void Failure_ReportsStatus_ResetsDevice_AndClearsCallback(string message, Status expected)
        {
            manager.SyncData(responses.Add, DateTime.Now);
            // Clearing the log leaves only the calls the failure itself triggers.
            device.Calls.Clear();
            device.Failed(message);

            var failure = Assert.Single(responses);
            Assert.Equal(expected, failure.StatusCode);
            Assert.Equal(message, failure.StringMessage);
            // The failure reset runs in a fixed order: clear the task, stop scanning, then
            // disconnect. The exact powered-off message maps to BLUETOOTH_OFF, and any other text
            // maps to FAILED.
            Assert.Equal(new[] { "Task:NONE", "StopScan", "Disconnect" }, device.Calls);

            device.Discovered("bt-1");
            device.Success(new List<MeasurementRecord>());
            // After a failure the callback is gone, so later discovery and data add nothing.
            Assert.Single(responses);
        }

        [Fact]
        public void ResetTime_DoesNothingWithoutDevice_AndWritesTimeWithUnitsOnDiscovery()
        {
            var time = new byte[] { 1 };
            var units = new byte[] { 2 };
            manager.DeviceId = null;
            manager.ResetTimeOnDevice(time, units, responses.Add);
            // Without a device id the reset makes no platform call at all, not even setting the
            // type.
            Assert.Empty(device.Calls);

            manager.DeviceId = "band-7";
            manager.ResetTimeOnDevice(time, units, responses.Add);
            device.Discovered("bt-1");
            Assert.Same(time, device.WrittenSettings);
            Assert.Same(units, device.WrittenUnits);
            // Discovery writes the given time and units arrays as they are, and reports a single
            // STATE_CHANGE.
            Assert.Equal(Status.STATE_CHANGE, Assert.Single(responses).StatusCode);
        }

        [Fact]
        public void StopSearch_LeavesAWriteInProgressAlone()
        {
            device.WorkingTask = Task.WRITE_DATA_TO_DEVICE;
            manager.StopSearchAndKeepConnection();
            // While the platform reports a write in progress, stopping makes no call.
            Assert.Empty(device.Calls);

            device.WorkingTask = Task.SEARCH_AND_KEEP_CONNECTION;
            manager.StopSearchAndKeepConnection();
            // During a search, stopping performs the same three-step reset as a failure.
            Assert.Equal(new[] { "Task:NONE", "StopScan", "Disconnect" }, device.Calls);
        }
    }
}
