/*
 * Plain data holder for a measurement entry: a float value, an optional hour, a type and optional
 * subtype id, a sync time, and a nested list of entries of the same type.
 */
using System;
using System.Collections.Generic;

namespace DalveTia
{
	public class DbDailyMeasurement {
		private float value;
		private int? hour;
		private int measurementType;
		private int? measurementSubtype;
		private DateTime syncTime;
		/// <summary>
		/// Null until assigned, because no constructor creates it.
		/// </summary>
		private List<DbDailyMeasurement> listCurrent;
		
		public float Value {
			get {
				return value;
			}
			set {
				this.value = value;
			}
		}

		public int? Hour {
			get {
				return hour;
			}
			set {
				this.hour = value;
			}
		}

		public int MeasurementType {
			get {
				return measurementType;
			}
			set {
				this.measurementType = value;
			}
		}

		public int? MeasurementSubtype {
			get {
				return measurementSubtype;
			}
			set {
				this.measurementSubtype = value;
			}
		}

		public DateTime SyncTime {
			get {
				return syncTime;
			}
			set {
				this.syncTime = value;
			}
		}
		
		public List<DbDailyMeasurement> ListCurrent {
			get {
				return listCurrent;
			}
			set {
				this.listCurrent = value;
			}
		}
	}
}
