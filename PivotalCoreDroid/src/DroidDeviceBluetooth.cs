/*
 * Runs Bluetooth LE scanning, connection and data exchange with two kinds of device, bands and
 * scales, and steers every GATT callback by one shared "working task" value. Public entry points
 * set that task and the per-run fields, then either start an LE scan, whose results reach OnLeScan
 * and lead to a connect, or reuse the held connection by calling the service-discovered handler
 * directly. GattCallback events come back through the handlers wired in the constructor: a connect
 * starts service discovery, discovery writes settings, enables notifications or reads an
 * identifier, and notifications are decoded into device codes or MeasurementRecord lists. One
 * System.Timers timer bounds a run; when it fires it disconnects and reports failure, while
 * success paths stop it. Results reach callers only through the delegates stored by the
 * Set...Delegate methods, so those must be set before a task starts.
 */
using System;
using System.Collections.Generic;
using Android.Bluetooth;
using Java.Util;
using System.Timers;
using Android.OS;
using System.Linq;
using Android.Content;
using Pivotal.Core.Droid;

namespace Pivotal.Core.Droid
{
	/// <summary>
	/// Adapter.
	/// </summary>
	public class DroidDeviceBluetooth : Java.Lang.Object, IDeviceBluetooth, BluetoothAdapter.ILeScanCallback
	{

		/// <summary>
		/// Timeout for the current run. At most one exists, because StartTimerToHandelTimedOut
		/// disposes any earlier timer before making a new one and StopTimer nulls the field.
		/// </summary>
		System.Timers.Timer timerHandelTimedOut;
		

		#region Properties
		/// <summary>
		/// Gets the adapter
		/// </summary>
		private readonly BluetoothAdapter _adapter;
		/// <summary>
		/// A single callback object is passed to every ConnectGatt call, so every connection raises
		/// the handlers wired in the constructor.
		/// </summary>
		private BluetoothManager _manager;
		private readonly GattCallback _gattCallback;
		/// <summary>
		/// Set true once the wanted device is matched. The timeout handler reports failure when
		/// this is still false, and both StartScanningForDevices and StartTimerToHandelTimedOut
		/// reset it.
		/// </summary>
		public bool IsFound{ get; set; }
		public bool IsScanning{ get; set; }
		public bool IsConfirming{get;set;}
		/// <summary>
		/// Decides which advertised names OnLeScan accepts, through isValidDeviceType; set by
		/// ScanningForDevicesWithoutIdentifier or SetDeviceTypeLookingFor.
		/// </summary>
		private BluetoothConstant.DeviceType scanningDeviceType; // device we are looking for Band or Scale

		/// <summary>
		/// Set in OnLeScan only when the advertised address equals BluetoothId; the read and write
		/// entry points reconnect to it when no discovered connection is held.
		/// </summary>
		private BluetoothDevice currentDevice; // last device connected
		/// <summary>
		/// Gatt of the latest ConnectGatt or connect event, disconnected and closed by
		/// DisconnectAllDevices and the disconnect handler.
		/// </summary>
		private BluetoothGatt currentGatt;
		/// <summary>
		/// Gatt that has finished discovery and reported its code; while it is non-null the read
		/// and write entry points skip reconnecting and run the discovery handler on it directly.
		/// </summary>
		private BluetoothGatt currentConnectGatt;
		/// <summary>
		/// Code of the device last reported; cleared by DisconnectAllDevices, which stops
		/// ScanningForDevicesWithDeviceIdentifier from reusing the connection.
		/// </summary>
		private string currentDeviceId; // Last connect device. Device identifier
		/// <summary>
		/// List handed to actionSuccess. ReadMeasurement and ReadWeightValue clear the same
		/// instance when it exists, so a caller that kept the earlier list sees it emptied.
		/// </summary>
		protected List<MeasurementRecord> listRawMeasurement;
		protected Action<string> actionFailed;
		/// <summary>
		/// Declared with List, but SetSuccessDelegate stores an Action taking IList; this
		/// assignment works because Action is contravariant in its argument.
		/// </summary>
		protected Action<List<MeasurementRecord>> actionSuccess;
		protected Action<float> actionValueChange;
		protected Action<string> actionDiscoveredDevice;

		protected Action<string, string, BluetoothConstant.DeviceType> actionConnectedDevice;

		protected Action<string, string> actionDisconnectedDevice;


		/// <summary>
		/// Set by StoreData when a packet starts later than the last stored record; while true,
		/// packets with an equal start time are merged. Reset only in ReadMeasurement.
		/// </summary>
		bool isMeasurementNotOder = false;

		/// <summary>
		/// Device code being sought; compared with codes read from devices in the SCAN_FOR_DEVICE
		/// branch.
		/// </summary>
		public string DeviceId;
		/// <summary>
		/// MAC address being sought; compared with advertised addresses in OnLeScan and with the
		/// connected address after the code is read.
		/// </summary>
		public string BluetoothId;
		/// <summary>
		/// Almost every callback switches on this, so it must be set before the scan or connect it
		/// is meant to steer.
		/// </summary>
		BluetoothConstant.BluetoothTask task;
		private BluetoothGattCharacteristic settingsCharacteristic;
		private string deviceName = null;
		private bool skipHandleWriteDone = false;

		/// <summary>
		/// Index of the epoch being processed; 0 marks the first packet of a read, which raises
		/// actionConnectedDevice.
		/// </summary>
		private int epochCounter;
		private byte[][] epochDataMatrix;
		/// <summary>
		/// Gatt remembered for the delayed ContinueSaveSettings write.
		/// </summary>
		private BluetoothGatt myGatt;
		public int EpochNumber{ get; set; }
		public bool IsConnectingDevice{ get; set; }
		/// <summary>
		/// When true, a restarted scan keeps the discovered and connected lists, so a device
		/// already tried is not connected again.
		/// </summary>
		public bool IsScanningForDevice{ get; set; }

		/// <summary>
		/// Used to skip repeat advertisements by address; emptied at the start of a fresh scan.
		/// </summary>
		private IList<BluetoothDevice> _discoveredDevices = new List<BluetoothDevice>();
		private IList<BluetoothDevice> _connectedDevices = new List<BluetoothDevice>();
		/// <summary>
		/// Codes or MAC addresses of devices to pass over; a match sends the scan on to the next
		/// device.
		/// </summary>
		private IList<string> ignoredDeviceList = new List<string>();
		/// <summary>
		/// Serialises OnLeScan so two advertisements cannot both pass the duplicate check and
		/// connect.
		/// </summary>
		private object scanDeviceLock = new object();

		public IList<BluetoothDevice> DiscoveredDevices
		{
			get{ 
				return _discoveredDevices;
			}
		}

		/// <summary>
		/// Each event starts with an empty delegate, so raising it needs no null check.
		/// </summary>
		public event EventHandler<ServiceDiscoveredEventArgs> ServiceDiscovered = delegate { };
		public event EventHandler<CharacteristicEventArgs> CharacteristicChanged = delegate { };
		public event EventHandler<CharacteristicEventArgs> WroteCharacteristicValue = delegate { };
		public event EventHandler<CharacteristicEventArgs> ReadCharacteristic = delegate { };
		public event EventHandler<WroteDescriptorEventArgs> WroteDescriptor = delegate { };
	
		/// <summary>
		/// True between the connect event and a disconnect. It decides whether DisconnectAllDevices
		/// calls Disconnect and makes the timeout report failure even after a device was found.
		/// </summary>
		bool isConnectedDevice = false;
		#endregion
		public DroidDeviceBluetooth()
		{
			// Manager and adapter come from the application context, so no Activity is needed.
			var context = Android.App.Application.Context;
			_manager = (BluetoothManager)context.GetSystemService(Android.App.Application.BluetoothService);
			_adapter = _manager.Adapter;
			_gattCallback = new GattCallback(this);
			// On connect the in-progress flag is cleared and service discovery starts on the new
			// gatt; the results come back through ServicesDiscovered.
			_gattCallback.DeviceConnected +=  (object sender, DeviceConnectionEventArgs e) =>
			{
				isDoneTask = false;
				_connectedDevices.Add(e.Device);
				currentGatt = e.Gatt;
				isConnectedDevice = true;
				currentGatt.DiscoverServices(); // find BT services for the device

			};

			// Removes currentDevice rather than e.Device from the connected list, then closes the
			// gatt and drops both gatt references so the next read reconnects.
			_gattCallback.DeviceDisconnected += (object sender, DeviceConnectionEventArgs e) =>
			{
				
				if (this._connectedDevices.Contains(currentDevice))
				{
					_connectedDevices.Remove(currentDevice);
				}
				// Close can throw when the gatt is already closed; the exception is only logged so
				// the task check below still runs.
				try
				{
					isConnectedDevice = false;
					if (currentGatt != null)
						currentGatt.Close();
					currentGatt = null;
					currentConnectGatt = null;
				}
				catch (Exception ex)
				{
					Console.WriteLine("Disconnect" + ex.Message);
				}
				// Only reads report a failure on disconnect, and only if their packet has not
				// already completed them; scans and writes rely on the timeout.
				switch (GetWorkingTask())
				{
					case BluetoothConstant.BluetoothTask.READ_MEASUREMENT:
					case BluetoothConstant.BluetoothTask.READ_WEIGHT_VALUE:
						if (!isDoneTask)
						{
							if (actionFailed != null)
							{
								actionFailed("Read data failed");
							}
						}
						break;
				}

			};
			_gattCallback.ServicesDiscovered += (sender, e) => 
			{
				
				// Re-raising the public event runs DroidDeviceBluetooth_ServiceDiscovered,
				// subscribed at the end of the constructor, as well as any outside listener.
				ServiceDiscovered(sender, e); // other code can listen and react to this event
			};
			_gattCallback.WroteCharacteristicValue += (sender, e) =>
			{ 
				DroidDeviceBluetooth_WroteCharacteristicValue(sender, e);				
			};
			InitCharacteristicValueUpdatedEvent();
			// Writing the notification descriptor completes the band setup, so the first epoch
			// request is sent here with the current epochCounter, 0 right after ReadMeasurement.
			_gattCallback.WroteDescriptor += (sender, e) => 
			{
				Console.WriteLine ("WroteDescriptor complete");
				if(!isDoneTask){// stop read data if has recived data
					if (BluetoothHelper.IsBand (e.Gatt.Device.Name))
					{
						WriteCharacteristic (e.Gatt, BLEGlobal.GetMesurementServiceUuid (e.Gatt.Device.Name), BLEGlobal.GetMesurementCharacteristicUuid (e.Gatt.Device.Name), BluetoothHelper.RequestBLE20MinData (epochCounter));
					}
				}
			};
			// register for the event thaty is fired by our delegate callback
			ServiceDiscovered += DroidDeviceBluetooth_ServiceDiscovered;
		}

		#region Private methods

		/// <summary>
		/// Gets the device code: the upper-case MAC address for a scale,
		/// otherwise the system id converted to a string.
		/// </summary>
		/// <returns>The device code.</returns>
		/// <param name="sysId"></param>
		/// <param name="macAddress"></param>
		/// <param name="deviceType"></param>

		private string GetDeviceCode (byte[] sysId, string macAddress, BluetoothConstant.DeviceType deviceType)
		{
			// Scale example: "dd:dd:62:05:b9:a8" becomes "DD:DD:62:05:B9:A8". For bands the raw
			// system-id bytes are turned into text by the helper.
			string deviceCode = string.Empty;
			/************DIFFERENCE Band and scale***** ****/
			if(deviceType == BluetoothConstant.DeviceType.SCALE){
				//With scale we use MAC address to get Device Code (BluetoothId)
				deviceCode = macAddress.ToUpper();
			}
			else{
				deviceCode = BluetoothHelper.ByteArrayToStringAndroid (sysId);
			}
			return deviceCode;
		}

		private void InitCharacteristicValueUpdatedEvent ()
		{
			// Every characteristic value arriving from the callback comes here. It is first
			// treated as an identifier to build the device code, then handled according to the
			// working task.
			_gattCallback.CharacteristicValueUpdated += (object sender, CharacteristicEventArgs e) =>
			{
				BluetoothConstant.DeviceType deviceType = BluetoothHelper.GetDeviceType(e.Gatt.Device.Name);
                
				string macAddress = e.Gatt.Device.Address;
				byte[] sysId = e.Characteristic.GetValue();
				string deviceCode = String.Empty;
				if(sysId != null && sysId.Length > 0){
					deviceCode = GetDeviceCode (sysId, e.Gatt.Device.Address, deviceType);
				}
				//save mac address for speed read time scale
				//key = deviceCode, value = MacAddress. Example: key = 01260785, value = DD:DD:62:05:B9:A8
				SetStringForKey (macAddress, deviceCode);
				// Marks this gatt as ready, so later read and write calls reuse it instead of
				// reconnecting.
				currentConnectGatt = e.Gatt;
				switch (GetWorkingTask ())
				{
					case BluetoothConstant.BluetoothTask.SEARCH_AND_KEEP_CONNECTION:
						// An ignored code restarts the scan with IsScanningForDevice set, so this
						// device stays in the discovered list and is passed over; any other code
						// is reported and ends the search.
						if (ignoredDeviceList != null && ignoredDeviceList.Count > 0 && ignoredDeviceList.Contains(deviceCode))
						{
							IsScanningForDevice = true;
							StartScanningForDevices();
						}
						else
						{
							IsFound = true; // set flag to stop scanning
							// Called without a null check, so the connected delegate must be set
							// before this task runs.
							actionConnectedDevice(deviceCode, macAddress, deviceType);
							StopTimer("InitCharacteristicValueUpdatedEvent");
							currentDeviceId = deviceCode;
						}
						break;
					case BluetoothConstant.BluetoothTask.SCAN_FOR_DEVICE:
						/* Scanning for device information*/
                        
						if ((string.IsNullOrEmpty(BluetoothId) && deviceCode == DeviceId) || (macAddress == BluetoothId))
						{
							/**Device ID and device identifier is null: Choose lastest device */
							IsFound = true; // set flag to stop scanning
							StopTimer("InitCharacteristicValueUpdatedEvent");
							actionDiscoveredDevice(deviceCode);
						}
						else
						{
							IsScanningForDevice = true;
							StartScanningForDevices();
						}
						break;
					case BluetoothConstant.BluetoothTask.READ_MEASUREMENT:
					case BluetoothConstant.BluetoothTask.READ_WEIGHT_VALUE:
						// Band packets are parsed only until the run is complete; scale packets
						// always go on, and the scale parser checks the completion flag itself for
						// the final frame.
						switch (deviceType)
						{
							case BluetoothConstant.DeviceType.BAND:
								if(!isDoneTask){// stop read data if has recived data
									GetBandMesurementValue(e, deviceType);
								}
							break;
							case BluetoothConstant.DeviceType.SCALE:
								GetScaleMesurementValue(e, deviceType);
						    break;
						}
						break;
                }
			};
		}

		/// <summary>
		/// Scale frames hold big-endian 16-bit fields in hundredths. In a 17-byte frame whose
		/// second byte is 0x82, bytes 11–12 0x1C,0x52 give 7250, so 72.5; bytes 15–16 give fat the
		/// same way, bytes 13–14 the raw impedance, and bytes 3–6 the date.
		/// </summary>
		private void GetScaleMesurementValue(CharacteristicEventArgs characteristicEventArgs, BluetoothConstant.DeviceType deviceType){
			byte[] mesurementValues = characteristicEventArgs.Characteristic.GetValue ();
			if(mesurementValues.Length == 17 && mesurementValues[1] == 0x82 && !isDoneTask){
				uint header = uint.Parse (mesurementValues [1].ToString());
				int weight = 0;
				/**Weight */
				weight = (mesurementValues [11] << 8) + mesurementValues [12];
				if (header == 0x82) {
					// Set before disconnecting so the disconnect handler and later notifications
					// do not report this run again.
					isDoneTask = true;
					StopTimer("GetScaleMesurementValue success");
					listRawMeasurement = new List<MeasurementRecord> ();
					MeasurementRecord record = new MeasurementRecord ();
					record.ScaleValue = weight / 100.0f;
					DateTime storageTime = BluetoothHelper.GetDateFromBand ((int)mesurementValues [3], (int)mesurementValues [4], (int)mesurementValues [5], (int)mesurementValues [6]);
					record.end = storageTime;
					record.fat = ((mesurementValues[15] << 8) + mesurementValues[16])/100.0f;
					record.ElectricImpedance = (float)((mesurementValues[13] << 8) + mesurementValues[14]);
					// The disconnect comes before the success callback; the disconnect handler
					// sees the run done and reports no failure.
					DisconnectAllDevices ();
					if (actionSuccess != null) {
						listRawMeasurement.Add (record);
						actionSuccess (listRawMeasurement);
					}
				} else {
					float weightSacle = weight / 100.0f;
					if (weightSacle > 0 && weightSacle < 200) {
						if (actionValueChange != null) {
							actionValueChange (weightSacle);
						}
					}
				}
			}
			else{
				// Live 8-byte frames carry the weight in bytes 6–7, so 0x1B,0x58 gives 7000 and
				// 70.0. A value is reported only between 0 and 200 exclusive, and frames of other
				// lengths report nothing.
				float weightSacle = 0;
				float test = 0;
				if (mesurementValues.Length == 8) {
					test = (mesurementValues [6] << 8) + mesurementValues [7];
					weightSacle = (float)(test / 100.0f);
				}
				if (weightSacle > 0 && weightSacle < 200) {
					if (actionValueChange != null) {
						actionValueChange (weightSacle);
					}
				}
			}
		}
		/// <summary>
		/// Each band notification is one epoch packet with little-endian fields. Steps bytes
		/// 0x10,0x02 give 16 + 2×256 = 528. The reply is stored and either the next epoch is
		/// requested or the run ends.
		/// </summary>
		private void GetBandMesurementValue(CharacteristicEventArgs characteristicEventArgs, BluetoothConstant.DeviceType deviceType)
		{
			byte[] mesurementValues = characteristicEventArgs.Characteristic.GetValue(); 
			// The first packet announces the connection using the stored DeviceId and BluetoothId.
			if (epochCounter == 0)
			{
				System.Console.WriteLine("******************* ******************* ******************");
				System.Console.WriteLine("****************** actionConnectedDevice *****************");
				System.Console.WriteLine("******************* ******************* ******************");
				if (actionConnectedDevice != null)
				{
					//deviceId = oldDeviceCode. Ex: "50637898"
					actionConnectedDevice (DeviceId, BluetoothId, deviceType); // notify pm-sdk
				}
			}
			System.Console.WriteLine("-------------Read data end "+epochCounter+" limit: "+EpochNumber);
			try
			{
				byte[] data = mesurementValues;
				// Parsing each byte's text gives back its numeric value; a packet shorter than 12
				// bytes throws and ends in the catch below.
				int step = int.Parse(data[2].ToString()) + (int.Parse(data[3].ToString()) * 256); //step
				int calories = int.Parse(data[4].ToString()) + (int.Parse(data[5].ToString()) * 256); // calories
				int sleep = int.Parse(data[6].ToString()); // sleep
				int battery = int.Parse(data[7].ToString()); // battery
				int cDay = data[8];
				int cMonth = int.Parse(data[9].ToString());
				int cYear = int.Parse(data[10].ToString());
				int cSeconds = int.Parse(data[11].ToString());
                
				DateTime packetTime = BluetoothHelper.GetDateFromBand(cDay, cMonth, cYear, cSeconds);
                DateTime actualStepStartTime = BluetoothHelper.GetStartTime(packetTime);
				DateTime actualStepEndTime = BluetoothHelper.GetEndTime(packetTime);
				// The counter is checked before it is increased, so EpochNumber + 1 packets are
				// handled: with EpochNumber 3, packets at counters 0, 1 and 2 request more and the
				// packet at 3 ends the read.
				bool isEnd = epochCounter >= EpochNumber ? true : false;
				StoreData(step, calories, sleep, battery, actualStepStartTime, actualStepEndTime, isEnd);
                
				if (!isEnd)
				{
					epochCounter++;
					// Later requests use the common service and characteristic UUIDs, while the
					// first one, sent from the descriptor handler, uses the per-name UUIDs.
					WriteCharacteristic(characteristicEventArgs.Gatt, BLEGlobal.UUID_SERVICE, BLEGlobal.UUID_CHARACTERISTIC_COMMUNICATION, BluetoothHelper.RequestBLE20MinData(epochCounter));
				} else {
					System.Console.WriteLine("-------------Read data end ");
					if(!isDoneTask){
						isDoneTask = true;
						// Flags the last stored record as the end of the batch.
						if (listRawMeasurement.Count > 0) {
							MeasurementRecord eachMesurement = listRawMeasurement [listRawMeasurement.Count - 1];
							eachMesurement.isEnd = true;
						}
						DisconnectAllDevices ();
						if (actionSuccess != null) {
							//fix when receive same data at first and second packages
							if(listRawMeasurement.Count > 1){
								MeasurementRecord firstMeasure = listRawMeasurement[0];
								MeasurementRecord secondMeasure = listRawMeasurement[1];
								if(firstMeasure.start == secondMeasure.start){
									listRawMeasurement.RemoveAt(1);
								}
							}
							actionSuccess(listRawMeasurement);
						}
					}
				}
			}
			catch (Exception)
			{
				DisconnectAllDevices();
				if (actionFailed != null && !isDoneTask)
				{
					isDoneTask = true;
					actionFailed("Read data failed");
				}

			}
		}

		/// <summary>
		/// Turns on local notifications, then writes the enable value to the given descriptor; that
		/// write's completion raises WroteDescriptor, which sends the first band request. The loop
		/// only logs the descriptor UUIDs.
		/// </summary>
		private void SetCharactoristicNotifyAndWriteDescriptor(UUID uuid_service, UUID uuid_characteristic, UUID uuid_descriptor){
			// setting up band notifications
			// enable notifications
			BluetoothGattService mBluetoothGattService = getBluetoothGattService(currentGatt, uuid_service);
			BluetoothGattCharacteristic mBluetoothGattCharacteristic = getBluetoothGattCharacteristic(mBluetoothGattService, uuid_characteristic);
			if (currentGatt != null && mBluetoothGattCharacteristic != null)
			{
				currentGatt.SetCharacteristicNotification(mBluetoothGattCharacteristic, true);
				foreach (BluetoothGattDescriptor descriptor in mBluetoothGattCharacteristic.Descriptors)
				{
					System.Console.WriteLine("Descriptor" + descriptor.Uuid.ToString());
				}
				
				BluetoothGattDescriptor descriptor2 = mBluetoothGattCharacteristic.GetDescriptor(uuid_descriptor);
				if (descriptor2 != null)
				{
					descriptor2.SetValue(BluetoothGattDescriptor.EnableNotificationValue.ToArray());
					currentGatt.WriteDescriptor(descriptor2);
				}
			}
		}

        public void SetNotifyTrue(string _deviceName)
        {
			SetCharactoristicNotifyAndWriteDescriptor(BLEGlobal.GetMesurementServiceUuid(_deviceName),BLEGlobal.GetMesurementCharacteristicUuid(_deviceName),BLEGlobal.GetDescriptiorUuid(_deviceName));
        }

		public byte[] settings { get; set; }
		/// <summary>
		/// Central dispatcher after discovery. Read and write entry points also call it directly
		/// with currentConnectGatt to reuse a connection; a null gatt returns at once and leaves
		/// the outcome to the timer.
		/// </summary>
		private void DroidDeviceBluetooth_ServiceDiscovered(object sender, ServiceDiscoveredEventArgs e)
		{
			if (e.Gatt == null)
			{
				return;
			}
			System.Console.WriteLine("ServiceDiscovered STart task");
			deviceName = e.Gatt.Device.Name;
			switch (GetWorkingTask ())
			{
				case BluetoothConstant.BluetoothTask.READ_MEASUREMENT:
				case BluetoothConstant.BluetoothTask.READ_WEIGHT_VALUE:
					// unit setting
					if(settings != null){ // unit Setting band not set
						
						var service = e.Gatt.GetService(BLEGlobal.GetServiceSettingUuid(deviceName));
						var characteristic = service.GetCharacteristic (BLEGlobal.GetCharacteristicSettingUuid(deviceName));
						characteristic.SetValue (settings);
						e.Gatt.WriteCharacteristic (characteristic);
					}
				
					// added for reading weight
					if(GetWorkingTask()!= BluetoothConstant.BluetoothTask.READ_WEIGHT_VALUE){
						// read weight value do not need timeout
						StopTimer("DroidDeviceBluetooth_ServiceDiscovered");
					}else{
						//call ConnectedEvent. Because, some mg device can't recive call actionConnectedDevice
						if(actionConnectedDevice != null){
							actionConnectedDevice(DeviceId, BluetoothId, BluetoothConstant.DeviceType.SCALE);
						}
					}
					// Notifications are enabled only when the measurement service and
					// characteristic both exist on this device.
					var service2 = e.Gatt.GetService(BLEGlobal.GetMesurementServiceUuid(deviceName));
					if (service2 != null)
					{
						var characteristic2 = service2.GetCharacteristic(BLEGlobal.GetMesurementCharacteristicUuid(deviceName));
						if (characteristic2 != null)
						{
							SetNotifyTrue(deviceName);
						}
					}
				break;
				case BluetoothConstant.BluetoothTask.SEARCH_AND_KEEP_CONNECTION: // just we have deviceId and need to ConnectToDevice only
				case BluetoothConstant.BluetoothTask.SCAN_FOR_DEVICE:
					System.Console.WriteLine("DroidDeviceBluetooth_ServiceDiscovered:"+GetWorkingTask());
					BluetoothConstant.DeviceType deviceType = BluetoothHelper.GetDeviceType(deviceName);
					// A scale is identified by its MAC address, so the address becomes both code
					// and identifier and is reported at once. For a band the device-information
					// characteristic is read so its value can become the code.
					if(deviceType == BluetoothConstant.DeviceType.SCALE){
						//Should stop full flow.No need to GetDeviceInformation and unsubcrice notify for Scale
						currentConnectGatt = e.Gatt;
						currentDeviceId = e.Gatt.Device.Address;
						StopTimer("DroidDeviceBluetooth_ServiceDiscovered 1");
						if (GetWorkingTask() == BluetoothConstant.BluetoothTask.SCAN_FOR_DEVICE){
							actionDiscoveredDevice(currentDeviceId); // notify pm-sdk. To shar
						}else{
							//send method actionConnectedDevice when get mac address. This method very important.
							//if don't send it, can't conenct to mg - Ex: mg ww053
							//deviceId,bluetoothId = macAddres. Ex: "DD:DD:63:05:2D:6E"
							actionConnectedDevice(currentDeviceId, currentDeviceId, deviceType); // notify pm-sdk. To shar
						}
					}else{
						//Band
						var bluetothDeviceInfoService = e.Gatt.GetService(BLEGlobal.GetDeviceIinformationServiceUuid(deviceName));
						if (bluetothDeviceInfoService != null)
						{
							System.Console.WriteLine("DroidDeviceBluetooth_ServiceDiscovered: infoService"+ (Object)bluetothDeviceInfoService);
							var characteristic = bluetothDeviceInfoService.GetCharacteristic(BLEGlobal.GetDeviceIinformationCharacteristicUuid(deviceName));
							if (characteristic != null)
							{
								e.Gatt.ReadCharacteristic(characteristic);
							}
						}
					}                
					break;
				// The settings characteristic must exist; if it does not, failure is reported with
				// an empty message, with no null check on the delegate.
				case BluetoothConstant.BluetoothTask.WRITE_DATA_TO_DEVICE:
					System.Console.WriteLine("DroidDeviceBluetooth_ServiceDiscovered:"+GetWorkingTask());
					var service3 = e.Gatt.GetService(BLEGlobal.GetServiceSettingUuid(deviceName));
					if (service3 != null)
					{
						var characteristic2 = service3.GetCharacteristic(BLEGlobal.GetCharacteristicSettingUuid(deviceName));
						if (characteristic2 == null)
						{
							actionFailed(string.Empty);
							break;

						}
						else
						{
							settingsCharacteristic = characteristic2;// set setting
							// Unit settings go first when present; their write completion then
							// schedules the main settings three seconds later.
							if (unitSettings != null) {
								WriteCharacteristic (e.Gatt, BLEGlobal.GetServiceSettingUuid (deviceName), BLEGlobal.GetCharacteristicSettingUuid (deviceName), unitSettings);
							} else {
								WriteCharacteristic (e.Gatt, BLEGlobal.GetServiceSettingUuid (deviceName), BLEGlobal.GetCharacteristicSettingUuid (deviceName), settings);
							}
						}
					}
					break;
			}
		}
		public byte[] unitSettings { get; set; }
		/// <summary>
		/// Runs on the main looper three seconds after the unit-settings write finishes, sending
		/// the main settings to the common communication characteristic through myGatt.
		/// </summary>
		void ContinueSaveSettings ()
		{
			WriteCharacteristic (myGatt, BLEGlobal.UUID_SERVICE, BLEGlobal.UUID_CHARACTERISTIC_COMMUNICATION, settings);
		}
		/// <summary>
		/// First completion after unit settings: clears them and schedules the main settings. The
		/// next completion falls to the else branch, where reads return at once and writes wait 1.5
		/// s, blocking the callback thread, before finishing.
		/// </summary>
		void DroidDeviceBluetooth_WroteCharacteristicValue (object sender, CharacteristicEventArgs e)
		{
			Console.WriteLine ("wrote done " + isWriteUnitSetting);

			if (unitSettings != null) { // set unt setting old band
				isWriteUnitSetting = false;
				unitSettings = null;
				if (e != null && e.Gatt != null) {
					myGatt = e.Gatt;
					Handler handler = new Handler(Looper.MainLooper);
					handler.PostDelayed (ContinueSaveSettings, 3000);
				}
			} else {
				switch (GetWorkingTask()){
					case BluetoothConstant.BluetoothTask.READ_MEASUREMENT:
					case BluetoothConstant.BluetoothTask.READ_WEIGHT_VALUE:
						//must be return. If being continued, WriteAndReadData will get an exception: Read data failed  
						return;
				}
				
				/**will handle write data to mobie computing?**/
				Java.Lang.Thread.Sleep(1500);//sleep some miliseconds to finish writing process
				HandleWriteDone();//work with pm2 - mobile computing
			}
		}
			
		/// <summary>
		/// Ends a write: stops scanning, disconnects unless a weight read is waiting, reports
		/// success with a null list and stops the timer.
		/// </summary>
		private void HandleWriteDone()
		{
			StopScanningForDevices();
			if(GetWorkingTask() != BluetoothConstant.BluetoothTask.READ_WEIGHT_VALUE){
				// not disconnect - waiting get weight
				DisconnectAllDevices ();
			}
			if (actionSuccess != null && !skipHandleWriteDone)
			{
				actionSuccess(null);
			}
			StopTimer("HandleWriteDone");
		}
			
		/// <summary>
		/// Gets the bluetooth gatt service.
		/// </summary>
		/// <returns>The bluetooth gatt service.</returns>
		/// <param name="mBluetoothGatt">M bluetooth gatt.</param>
		/// <param name="UUID_SERVICE">UU i d_ service.</param>
		private BluetoothGattService getBluetoothGattService(BluetoothGatt mBluetoothGatt, UUID UUID_SERVICE)
		{
			// Returns null for a null gatt or a missing service, so callers need only one null
			// check.
			if (mBluetoothGatt != null)
			{
				BluetoothGattService mBluetoothGattService = mBluetoothGatt.GetService(UUID_SERVICE);
				if (mBluetoothGattService != null)
				{
					return mBluetoothGattService;
				}
			}
			return null;
		}
		/// <summary>d
		/// Gets the bluetooth gatt characteristic.
		/// </summary>
		/// <returns>The bluetooth gatt characteristic.</returns>
		/// <param name="mBluetoothGattService">M bluetooth gatt service.</param>
		/// <param name="UUID_CHARACTERISTIC">UU i d_ characteristic.</param>
		private BluetoothGattCharacteristic getBluetoothGattCharacteristic(BluetoothGattService mBluetoothGattService, UUID UUID_CHARACTERISTIC)
		{
			
			// Returns null when the service is null; otherwise whatever the service gives for the
			// UUID, which may also be null.
			if (mBluetoothGattService != null)
			{
				BluetoothGattCharacteristic mBluetoothGattCharacteristic = mBluetoothGattService.GetCharacteristic(UUID_CHARACTERISTIC);
				return mBluetoothGattCharacteristic;
			}
			return null;
		}


        
		#region shared prerences
        
		/// <summary>
		/// Stores code → MAC in the app's private preferences, for example key 01260785 with value
		/// DD:DD:62:05:B9:A8. Commit writes synchronously, and a null key or value stores nothing.
		/// </summary>
		private void SetStringForKey(string value, string key)
		{
			if(key == null || value ==null){
				return;
			}
			
			var prefs = Android.App.Application.Context.GetSharedPreferences("ObbeTec", FileCreationMode.Private);
			var prefEditor = prefs.Edit();
			prefEditor.PutString(key, value);
			prefEditor.Commit(); 
		}
        
		/// <summary>
		/// Reads the MAC stored for a code; an unknown or empty key gives an empty string.
		/// </summary>
		private string GetStringForKey(string key)
		{
			if (string.IsNullOrEmpty(key))
			{
				return string.Empty;
			}
			
			var prefs = Android.App.Application.Context.GetSharedPreferences("ObbeTec", FileCreationMode.Private);
			string deviceIdentigfier = prefs.GetString(key, string.Empty);
			return deviceIdentigfier;
		}
		#endregion

		bool isWriteUnitSetting = true;
		/// <summary>
		/// Write value a characteristic.
		/// </summary>
		/// <param name="gatt">Gatt.</param>
		/// <param name="uuidService">Uuid service.</param>
		/// <param name="uuidCharacter">Uuid character.</param>
		/// <param name="value">Value.</param>
		private void WriteCharacteristic(BluetoothGatt gatt, UUID uuidService, UUID uuidCharacter, byte[] value)
		{
			var service = gatt.GetService(uuidService);    
			BluetoothGattCharacteristic character = null;
			if (service != null)
			{
				character = service.GetCharacteristic(uuidCharacter);
			}
			switch (GetWorkingTask ()){
				case BluetoothConstant.BluetoothTask.WRITE_DATA_TO_DEVICE:
					if (character != null) {
						character.SetValue (value);
						character.WriteType = GattWriteType.NoResponse;
						gatt.WriteCharacteristic (character);
					}
					break;
				case BluetoothConstant.BluetoothTask.READ_MEASUREMENT:
				case BluetoothConstant.BluetoothTask.READ_WEIGHT_VALUE:
					if (gatt != null && character != null)
					{
						var s = getBluetoothGattService(gatt, uuidService);
						var c = getBluetoothGattCharacteristic(s, uuidCharacter);
						if (character != null)
						{
							c.SetValue(value);
							c.WriteType = GattWriteType.NoResponse;
							gatt.WriteCharacteristic(c);
						}
					}
					break;
			}
			
		}

		/// <summary>
		/// Starts the 20 s timer before anything else. With no discovered connection it reconnects
		/// to currentDevice; otherwise it runs the dispatcher on the held gatt. With neither, the
		/// dispatcher returns on the null gatt and only the timeout reports.
		/// </summary>
		public void ReadWeightValue(){
			StartTimerToHandelTimedOut (20000);
			SetWorkingTask(BluetoothConstant.BluetoothTask.READ_WEIGHT_VALUE);
			if (listRawMeasurement != null) 
				listRawMeasurement.Clear ();
			else 
				listRawMeasurement = new List<MeasurementRecord> ();
			
			if (currentDevice != null && currentConnectGatt == null) { // new connect without discover services
				System.Console.WriteLine ("Start connect to write settings ");
				ConnectToDevice (currentDevice);
			} else {
				System.Console.WriteLine ("Start write settings to dv 1");
				DroidDeviceBluetooth_ServiceDiscovered (this, new ServiceDiscoveredEventArgs{ Gatt = currentConnectGatt });
			}
		}
		#endregion
		#region Public methods
		/// <summary>
		/// The epoch count is clamped: below 1 becomes 3 and above 215 becomes 215, so 0 gives 3
		/// and 300 gives 215. The timer is started only when a reconnect is needed.
		/// </summary>
		public void ReadMeasurement(int epochNum)
		{
			isMeasurementNotOder = false;
			StopTimer("ReadMeasurement");
			
			if(listRawMeasurement != null) listRawMeasurement.Clear();
			else listRawMeasurement = new List<MeasurementRecord>();
			epochCounter = 0;
			SetWorkingTask(BluetoothConstant.BluetoothTask.READ_MEASUREMENT);
			EpochNumber = epochNum;
			if(EpochNumber < 1){
				EpochNumber = 3;
			}else {
				if(EpochNumber > 215){
					EpochNumber = 215;
				}
			}
			//new data matrix with epochNumber
			epochDataMatrix = new byte[EpochNumber][];
			
			if (currentDevice != null && currentConnectGatt == null) { // new connect without discover services
				System.Console.WriteLine ("Start connect to write settings ");
				StartTimerToHandelTimedOut (20000);
				ConnectToDevice (currentDevice);
			} else {
				System.Console.WriteLine ("Start write settings to dv 1");
				DroidDeviceBluetooth_ServiceDiscovered (this, new ServiceDiscoveredEventArgs{ Gatt = currentConnectGatt });
			}
		}

		public void KeepConnectionToDevice(){
			//do nothing
		}
		/// <summary>
		/// Scanning for devices with bluetooth identifier.
		/// </summary>
		/// <param name="bluetoothIndentifier">Bluetooth indentifier.</param>
		public void ScanningForDevicesWithBluetoothIdentifier(string bluetoothIndentifier)
		{
			SetWorkingTask(BluetoothConstant.BluetoothTask.SCAN_FOR_DEVICE);
			IsScanningForDevice = false;
			BluetoothId = bluetoothIndentifier;
			DeviceId = string.Empty;
			this.StartScanningForDevices();

		}

		/// <summary>
		/// Scanning for devices with device identifier.
		/// </summary>
		/// <param name="deviceIndentifier">Device indentifier.</param>
		public void ScanningForDevicesWithDeviceIdentifier(string deviceIndentifier, byte[] setting)
		{
			settings = setting;
			// Already connected to the same code: reports it at once without scanning.
			if(currentConnectGatt != null && !string.IsNullOrEmpty(currentDeviceId) && deviceIndentifier == currentDeviceId){
				//check current device identifier != "" and connect + discover services
				Console.WriteLine ("device is connected - continue to read data" + BluetoothId);
				actionDiscoveredDevice(currentDeviceId);
			}else{
				SetWorkingTask(BluetoothConstant.BluetoothTask.SCAN_FOR_DEVICE);
				this.IsScanningForDevice = false;
				this.DeviceId = deviceIndentifier;
				// The MAC comes from the code-to-address map saved earlier; for scales the code
				// already is the MAC, so it is used directly.
				BluetoothId = GetStringForKey(this.DeviceId);
				if(scanningDeviceType == BluetoothConstant.DeviceType.SCALE){
					BluetoothId = deviceIndentifier;
				}
				this.StartScanningForDevices ();
			}
			
		}

		/// <summary>
		/// Scanning for devices with device identifier.
		/// </summary>
		/// <param name="deviceIndentifier">Device indentifier.</param>
		public void ScanningForDevicesWithDeviceIdentifier(string deviceIndentifier){
			ScanningForDevicesWithDeviceIdentifier(deviceIndentifier,null);
		}
        
		/// <summary>
		/// Scannings for devices without identifier.
		/// </summary>
		public void ScanningForDevicesWithoutIdentifier(BluetoothConstant.DeviceType deviceType)
		{
			IsScanningForDevice = false;
			scanningDeviceType = deviceType;
			SetWorkingTask(BluetoothConstant.BluetoothTask.SEARCH_AND_KEEP_CONNECTION);
			this.StartScanningForDevices();
			
		}

		/// <summary>
		/// Resumes with the discovered list kept, so devices already tried are passed over, and
		/// starts a fresh 20 s timeout.
		/// </summary>
		public void ContinueScanningForDevice(){
			IsScanningForDevice = true;
			StartTimerToHandelTimedOut (20000);
			SetWorkingTask(BluetoothConstant.BluetoothTask.SEARCH_AND_KEEP_CONNECTION);
			this.StartScanningForDevices();
		}
		/// <summary>
		/// Stops the scanning for devices.
		/// </summary>
		public void StopScanningForDevices()
		{
			Console.WriteLine ("Adapter: Stopping the scan for devices: "+IsScanning);
			
			if (!IsScanning)
				return;
			IsScanning = false;
			Handler mainHandler = new Handler(Looper.MainLooper);
			mainHandler.Post(() => _adapter.StopLeScan(this));
			Console.WriteLine ("Stop the scan for devices.");
		}

        
		/// <summary>
		/// Starts the scanning for devices.
		/// </summary>
		public async void StartScanningForDevices()
		{
			StopScanningForDevices ();
			IsFound = false;
			isDoneTask = false;
			StopTimer ("StartScanningForDevices");
			if (this._discoveredDevices == null)
			{
				this._discoveredDevices = new List<BluetoothDevice>();
			}
			if (!IsScanningForDevice)
			{
				_discoveredDevices.Clear();
			}
			DisconnectAllDevices();
			Handler mainHandler = new Handler(Looper.MainLooper);
			var action = new Action (() => 
				{
					_adapter.StartLeScan (this);
				}); 
			mainHandler.Post(action);
			IsScanning = true;
			StartTimerToHandelTimedOut(20000);

		}

		/// <summary>
		/// Replaces any running timer. Elapsed is raised on a thread-pool thread, so the timeout
		/// handler runs alongside Bluetooth callbacks.
		/// </summary>
		public void StartTimerToHandelTimedOut(int timeout){
			isTimedOut = false;
			IsFound = false;
			if(timerHandelTimedOut != null){
				timerHandelTimedOut.Stop ();
				timerHandelTimedOut.Dispose ();
				timerHandelTimedOut = null;
			}
			timerHandelTimedOut = new System.Timers.Timer ();
			timerHandelTimedOut.Interval = timeout;
			timerHandelTimedOut.Elapsed += OnFindBandTimedOutEvent;
			timerHandelTimedOut.Enabled = true;
			timerHandelTimedOut.Start ();
			Console.WriteLine("Start timeout");
		}

		private void StopTimer(string from){
			Console.WriteLine("Stop timeout"+from);
			if (timerHandelTimedOut != null) {
				timerHandelTimedOut.Stop ();
				timerHandelTimedOut.Dispose ();
				timerHandelTimedOut = null;
			}
		}

		private bool isTimedOut = false;
		private bool isDoneTask = false;
		/// <summary>
		/// The isTimedOut flag makes a second Elapsed a no-op. Failure is reported when no device
		/// was found, or when one is still connected even though it was found.
		/// </summary>
		void OnFindBandTimedOutEvent (object sender, ElapsedEventArgs e)
		{
			if (isTimedOut)
				return;
			isTimedOut = true;
			//disconnected all and stop scanning
			this._connectedDevices.Clear();
			//fix got data but dont report
			if (!IsFound ||isConnectedDevice) {
				DisconnectAllDevices();
				ScanTimeoutElapsed();
				isTimedOut = true;
			}
			StopTimer("OnFindBandTimedOutEvent");
		}

		/// <summary>
		/// Scans the timeout elapsed.
		/// </summary>
		private void ScanTimeoutElapsed()
		{
			StopScanningForDevices();
			string error = "Band not found";
			if (GetWorkingTask() == BluetoothConstant.BluetoothTask.READ_WEIGHT_VALUE) {
				error = "Weight not recorded, please stand on Scale";
			}
			if (actionFailed != null)
			{
                actionFailed(error);
			}
		}
		/// <summary>
		/// ALL accepts a scale or a band; any other type value accepts nothing.
		/// </summary>
		bool isValidDeviceType(string name){
			bool result = false;
			switch (scanningDeviceType) {
				case BluetoothConstant.DeviceType.SCALE:
					result = BluetoothHelper.IsScale (name);
					break;
				case BluetoothConstant.DeviceType.BAND:
					result =  BluetoothHelper.IsBand (name);
					break;
				case BluetoothConstant.DeviceType.ALL:
					result = BluetoothHelper.IsScale (name) || BluetoothHelper.IsBand (name);
					break;
			}
			return result;
		}
		/// <summary>
		/// Runs for every advertisement. It ignores results once scanning has stopped and handles
		/// each address only once per scan.
		/// </summary>
		public void OnLeScan(BluetoothDevice device, int rssi, byte[] scanRecord)
		{
            
			Console.WriteLine("LeScanCallback1: Address "+ device.Address + " Name:" + device.Name + "bltId:"+BluetoothId);
			if (!IsScanning)
				return;
            
			lock(scanDeviceLock)
			{
				// Devices without a name are skipped, since the type check works from the name.
				if(device.Name != null && isValidDeviceType(device.Name)){
					//fix: app can't recive mesurement value if deviceidetifier not same bltidentifier
					if(!DeviceExistsInDiscoveredList(device))
					{
						// Scanning stops at the first new valid device; each branch below then
						// connects to it or restarts the scan.
						StopScanningForDevices ();
						Console.WriteLine ("start check dv!");
						this._discoveredDevices.Add(device);
						
						// Address match: an ignored scale restarts the scan, while any other match
						// is remembered as currentDevice and connected.
						if(!string.IsNullOrEmpty(BluetoothId) && BluetoothId == device.Address){
							if(BluetoothHelper.IsScale(device.Name) && ignoredDeviceList.Count > 0 && ignoredDeviceList.Contains(device.Address)){
								IsScanningForDevice = true;
								StartScanningForDevices();
							}else{
								currentDevice = device;
								ConnectToDevice(device);
							}
						}else if(!string.IsNullOrEmpty(BluetoothId) && GetWorkingTask() == BluetoothConstant.BluetoothTask.SCAN_FOR_DEVICE){ 
							//case app have blt identifier but device name != mac address
							IsScanningForDevice = true;
							StartScanningForDevices();
							
						}else if(GetWorkingTask() == BluetoothConstant.BluetoothTask.SEARCH_AND_KEEP_CONNECTION 
						        || GetWorkingTask() == BluetoothConstant.BluetoothTask.SCAN_FOR_DEVICE){
							// With no identifier, any valid device is connected and judged after
							// its code is read.
							ConnectToDevice(device);
						}
						                
					}
				}
			}
		}

		private bool DeviceExistsInDiscoveredList(BluetoothDevice device)
		{
			return _discoveredDevices.Any(d => d.Address == device.Address);
		}

		/// <summary>
		/// ConnectGatt runs on the main looper with autoConnect false; the returned gatt replaces
		/// currentGatt before the connect event arrives.
		/// </summary>
		private void ConnectToDevice(BluetoothDevice device)
		{
			Handler mainHandler = null;
			Action r = () =>
			{
				currentGatt = device.ConnectGatt(Android.App.Application.Context, false,this._gattCallback);
				if(currentGatt!= null){
					currentGatt.Connect();
				}
			};
			mainHandler = new Handler(Looper.MainLooper);
			mainHandler.Post(r);

		}


		public void SetDiscoveredDelegate(Action<string> _actionDiscoveredDevice){
			actionDiscoveredDevice = _actionDiscoveredDevice;
		}

		public void SetConnectedDeviceDelegate(Action<string,string,BluetoothConstant.DeviceType> actionConnectedDevice){
			this.actionConnectedDevice = actionConnectedDevice;
		}

		public void SetDisconnectedDeviceDelegate(Action<string,string> actionDisconnectedDevice){
			this.actionDisconnectedDevice = actionDisconnectedDevice;
		}

		public void SetFailedDelegate(Action<string> actionFailed){
			this.actionFailed = actionFailed;
		}

		public void SetSuccessDelegate(Action<IList<MeasurementRecord>> actionSuccess){
			this.actionSuccess = actionSuccess;
		}

		/// <summary>
		/// Forgets tried and connected devices, so the next scan can pick any of them again.
		/// </summary>
		public void Reset(){
			this._connectedDevices.Clear();
			this._discoveredDevices.Clear();
		}
            

		public void DisconnectAllDevices()
		{
			// Clearing the code stops ScanningForDevicesWithDeviceIdentifier from reusing the
			// connection. Both gatt fields keep their references here; the disconnect handler
			// nulls them.
			currentDeviceId = string.Empty;
			if (currentGatt != null)
			{
				try
				{
					// currentGatt is disconnected only while connected but always closed, as is
					// currentConnectGatt; each close is wrapped since the gatt may already be closed.
					if(isConnectedDevice){
						currentGatt.Disconnect();
					}
					currentGatt.Close();
				}
				catch (Exception ex)
				{
					Console.Write ("Disconnect ex:" + ex.StackTrace + ex.Message + ex.InnerException);
				}
			}
			if(currentConnectGatt != null){
				try
				{
					currentConnectGatt.Disconnect();
					currentConnectGatt.Close();
				}
				catch (Exception ex)
				{
					Console.Write ("Disconnect ex1:" + ex.StackTrace + ex.Message + ex.InnerException);
				}
			}
			isConnectedDevice = false;
			if (this._connectedDevices == null)
			{
				this._connectedDevices = new List<BluetoothDevice>();
			}
			// A continued scan keeps the connected list, matching how StartScanningForDevices
			// keeps the discovered list.
			if (!IsScanningForDevice)
			{
				_connectedDevices.Clear();
			}
		}
		//method for continue to read epoch data from band
		public void SetWorkingTask (BluetoothConstant.BluetoothTask task)
		{
			this.task = task;
		}
		public BluetoothConstant.BluetoothTask GetWorkingTask ()
		{
			return task;
		}

		/// <summary>
		/// A null list is replaced with an empty one, so the later Count and Contains calls always
		/// have a list.
		/// </summary>
		public void SetIgnoreList(IList<string> ignoreList){
			ignoredDeviceList = ignoreList;
			if(ignoredDeviceList == null){
				ignoredDeviceList = new List<string>();
			}
		}

		public void WriteSettingsToDevice(byte[] settings){
            
		}
		/// <summary>
		/// Sets the write task and the settings, then reuses a held connection or reconnects to
		/// currentDevice; no timeout is started here.
		/// </summary>
		public void WriteSettingsToDevice(byte[] settings,byte[] unitSettings)
		{
            
			skipHandleWriteDone = false;
			SetWorkingTask(BluetoothConstant.BluetoothTask.WRITE_DATA_TO_DEVICE);
			this.settings = settings;
			this.unitSettings = unitSettings;
			if(unitSettings != null){
				isWriteUnitSetting = true;
			}
			if (currentDevice != null && currentConnectGatt == null)
			{ // new connect without discover services
				ConnectToDevice(currentDevice);
			}
			else
			{
				DroidDeviceBluetooth_ServiceDiscovered(this, new ServiceDiscoveredEventArgs { Gatt = currentConnectGatt });
			}
		}

		/// <summary>
		/// Stores the data recieved from band.
		/// </summary>
		/// <param name="step">Step.</param>
		/// <param name="calories">Calories.</param>
		/// <param name="sleep">Sleep.</param>
		/// <param name="battery">Battery.</param>
		/// <param name="startTime">Start time.</param>
		/// <param name="endTime">End time.</param>
		void StoreData(int step, int calories, int sleep, int battery, DateTime startTime, DateTime endTime, bool isEnd){
			if (listRawMeasurement == null) 
			{
				listRawMeasurement = new List<MeasurementRecord> ();
			} else {
				if (listRawMeasurement.Count > 0) {
					MeasurementRecord firstMeasure = listRawMeasurement [listRawMeasurement.Count - 1];
					if (firstMeasure.start < startTime) {
						isMeasurementNotOder = true;
						if (firstMeasure.start.Day != startTime.Day) {
							return;
						}
					}
				}
			}
			if(startTime.Year < 2001){
				//invalid begin day - skip

			}else {
				//sometime band send duplicate data - fix step row
				//first epoch has duplicate data
				if(epochCounter == 1){
					if(listRawMeasurement.Count>0){
						MeasurementRecord firstItem = listRawMeasurement [0];
						if(firstItem.start == startTime){
							return;
						}
					}

				}else {
					if (isMeasurementNotOder) {
						for (int i = 0; i < listRawMeasurement.Count; i++) {
							MeasurementRecord measurementRecord = listRawMeasurement [i];
							if (measurementRecord.start == startTime) {
								//merge data if startTime same
								measurementRecord.steps += step;
								measurementRecord.calories += calories;
								measurementRecord.sleeps = sleep;
								return;
							}
						}
					}
				}

				
				MeasurementRecord newRecord = new MeasurementRecord {
					steps = step,
					calories = calories,
					sleeps = sleep,
					battery = battery,
					start = startTime,
					end = endTime,
					isEnd = isEnd
				};
				listRawMeasurement.Add (newRecord);
			}
					
		}
			
		#endregion
		/// <summary>
		/// Sets the type filter OnLeScan uses without starting a scan.
		/// </summary>
		public void SetDeviceTypeLookingFor(BluetoothConstant.DeviceType deviceType){
			scanningDeviceType = deviceType;
		}


		/// <summary>
		/// Receives live weights from the 8-byte scale frames, and from 17-byte 0x82 frames only in
		/// their non-final branch.
		/// </summary>
		public void SetValueChangeDelegate(Action<float> actionValueChange){
			this.actionValueChange = actionValueChange;
		}
    }
}
