/*
 * Carries a single status, progress message, value, device identity or measurement list from the
 * manager to the caller.
 */
using System.Collections.Generic;

namespace Pivotal.Core
{
    public class BluetoothResponse
    {
        public BluetoothConstant.BluetoothStatus StatusCode { get; set; }
        public string StringMessage { get; set; }
        public float Value { get; set; }
        public string DeviceId { get; set; }
        public string BluetoothId { get; set; }
        public IList<MeasurementRecord> MeasurementData { get; set; }
        public BluetoothConstant.DeviceType DeviceType { get; set; }

        /// <summary>
        /// Only DeviceType gets an explicit default. StatusCode defaults to STATE_CHANGE and Value
        /// to 0 unless set.
        /// </summary>
        public BluetoothResponse()
        {
            DeviceType = BluetoothConstant.DeviceType.INVALID;
        }
    }
}
