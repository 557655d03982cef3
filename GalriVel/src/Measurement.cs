/*
 * Holds a single measurement reading as a data-contract object: whose it is, when it started and
 * ended, its value in two unit systems, the device and type that produced it, when it was
 * synchronized and its GPS position. Every property reads or writes its backing field directly
 * with no conversion or validation. Times stay as strings for callers to parse.
 */
using System.Runtime.Serialization;

namespace GalriVel
{
    [DataContract]
    public class Measurement
    {

        /// <summary>
        /// Nullable, so a reading can exist without an id, while UserId is a plain int that reads 0
        /// when unset.
        /// </summary>
        private long? _MeasurementId;
        private int _UserId;
        /// <summary>
        /// MeasurementStart, MeasurementEnd and SynchronizationTime are plain text; nothing here
        /// parses them or checks that the end comes after the start.
        /// </summary>
        private string _MeasurementStart;
        private string _MeasurementEnd;
        /// <summary>
        /// ValueMetric and ValueImperial are independent; nothing here converts one into the other
        /// or checks that they agree, so either may be null on its own.
        /// </summary>
        private decimal? _ValueMetric;
        private decimal? _ValueImperial;
        private int? _DeviceId;
        private short? _MeasurementTypeId;
        private short? _MeasurementSubtypeId;
        private string _SynchronizationTime;
        /// <summary>
        /// Latitude and longitude are separate nullable decimals, so a reading may carry one
        /// without the other; no range check is applied.
        /// </summary>
        private decimal? _GPSLatitude;
        /// <summary>
        /// The serialized member name is taken from the property name, so renaming GPSLongitute
        /// changes the name on the wire and breaks senders and readers that use the current name.
        /// </summary>
        private decimal? _GPSLongitute;
        private short? _Timezone;

        [DataMember]
        public long? MeasurementId {
            get { return _MeasurementId; }
            set { _MeasurementId = value; }
        }

        [DataMember]
        public int UserId {
            get { return _UserId; }
            set { _UserId = value; }
        }

        [DataMember]
        public string MeasurementStart {
            get { return _MeasurementStart; }
            set { _MeasurementStart = value; }
        }

        [DataMember]
        public string MeasurementEnd {
            get { return _MeasurementEnd; }
            set { _MeasurementEnd = value; }
        }

        [DataMember]
        public decimal? ValueMetric {
            get { return _ValueMetric; }
            set { _ValueMetric = value; }
        }

        [DataMember]
        public decimal? ValueImperial {
            get { return _ValueImperial; }
            set { _ValueImperial = value; }
        }

        [DataMember]
        public int? DeviceId {
            get { return _DeviceId; }
            set { _DeviceId = value; }
        }

        [DataMember]
        public short? MeasurementTypeId {
            get { return _MeasurementTypeId; }
            set { _MeasurementTypeId = value; }
        }

        [DataMember]
        public short? MeasurementSubtypeId {
            get { return _MeasurementSubtypeId; }
            set { _MeasurementSubtypeId = value; }
        }

        [DataMember]
        public string SynchronizationTime {
            get { return _SynchronizationTime; }
            set { _SynchronizationTime = value; }
        }

        [DataMember]
        public decimal? GPSLatitude {
            get { return _GPSLatitude; }
            set { _GPSLatitude = value; }
        }

        [DataMember]
        public decimal? GPSLongitute {
            get { return _GPSLongitute; }
            set { _GPSLongitute = value; }
        }

        [DataMember]
        public short? Timezone {
            get { return _Timezone; }
            set { _Timezone = value; }
        }

    }
}
