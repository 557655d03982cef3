/*
 * Describes one goal as a data-contract object: its id and type, a tracking start kept as a
 * string, a target value in metric and imperial form, a day-specific flag, and optional links to a
 * user and a population. Each property just reads or writes its private field, with no checks or
 * conversion.
 */
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;

namespace GalriVel {
    [DataContract]
    public class Goal {
        private long _GoalId;
        private int _GoalTypeId;
        /// <summary>
        /// Text, not a DateTime; no parsing or format check happens here, so callers must parse it
        /// themselves.
        /// </summary>
        private string _GoalTrackingStart;
        /// <summary>
        /// Both values are nullable and stored separately, so one may be set while the other stays
        /// null, and nothing here keeps them in step.
        /// </summary>
        private decimal? _ValueMetric;
        private decimal? _ValueImperial;
        private bool _IsDaySpecific;
        private int? _UserId;
        private int? _PopulationId;

        [DataMember]
        public long GoalId {
            get { return _GoalId; }
            set { _GoalId = value; }
        }

        [DataMember]
        public int GoalTypeId {
            get { return _GoalTypeId; }
            set { _GoalTypeId = value; }
        }

        [DataMember]
        public string GoalTrackingStart {
            get { return _GoalTrackingStart; }
            set { _GoalTrackingStart = value; }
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
        public bool IsDaySpecific {
            get { return _IsDaySpecific; }
            set { _IsDaySpecific = value; }
        }

        [DataMember]
        public int? UserId {
            get { return _UserId; }
            set { _UserId = value; }
        }

        [DataMember]
        public int? PopulationId {
            get { return _PopulationId; }
            set { _PopulationId = value; }
        }


    }
}
