/*
 * Table row for one reading: its start and end times, a value with its unit code, the source
 * device, and optional position and time zone data.
 */
using System;
using SQLite;

namespace DalveTia
{
	public class DbMeasurement
    {
		[PrimaryKey]
		[AutoIncrement]
		public int MeasurementId { get; set; }
		public DateTime MeasurementStart { get; set; }
		public DateTime MeasurementEnd { get; set; }
		public decimal Value { get; set; }
		public int MeasurementUnit { get; set; }
		public string DeviceCode { get; set; }
		/// <summary>
		/// DeviceId can be null, which leaves DeviceCode as the only link to a device.
		/// </summary>
		public int? DeviceId { get; set; }
		public short MeasurementTypeId { get; set; }
		public short? MeasurementSubtypeId { get; set; }

		public DateTime SynchronizationTime { get; set; }
		public decimal? GPSLatitude { get; set; }
		public decimal? GPSLongitute { get; set; }
		public short? Timezone { get; set; }
		/// <summary>A deleted reading stays in the table until the service has dropped it.</summary>
		public bool IsDeleted { get; set; }
    }
}
