/*
 * Holds one goal as shown to a client: goal and goal type ids, profile and population ids, the
 * tracking start, target values in metric and imperial units, a score and a fetch date. Every
 * public property is a [DataMember] backed by its own private field, with no logic, so what is
 * sent is exactly what was assigned. FitnessProfileID, PopulationID, GoalsDefaultID and both start
 * weights are nullable and may be absent. The other value members fall back to 0 or false.
 */
using System.Runtime.Serialization;
using PivotalData;



namespace GalriVel
{
    [DataContract]
    public class GoalDisplay
    {
        private long _GoalID;        [DataMember]
        public long GoalID
        {
            get { return _GoalID; }
            set { _GoalID = value; }
        }

        private int? _FitnessProfileID;        [DataMember]
        public int? FitnessProfileID
        {
            get { return _FitnessProfileID; }
            set { _FitnessProfileID = value; }
        }

        private int? _PopulationID;        [DataMember]
        public int? PopulationID
        {
            get { return _PopulationID; }
            set { _PopulationID = value; }
        }

        private byte _GoalTypeID;        [DataMember]
        public byte GoalTypeID
        {
            get { return _GoalTypeID; }
            set { _GoalTypeID = value; }
        }

        private bool _IsDaySpecific;        [DataMember]
        public bool IsDaySpecific
        {
            get { return _IsDaySpecific; }
            set { _IsDaySpecific = value; }
        }

        /// <summary>
        /// GoalTrackingStart and FetchDate are strings, so their date format is set by whoever
        /// fills them; nothing here parses them.
        /// </summary>
        private string _GoalTrackingStart;        [DataMember]
        public string GoalTrackingStart
        {
            get { return _GoalTrackingStart; }
            set { _GoalTrackingStart = value; }
        }

        /// <summary>
        /// ValueMetric and ValueImperial are separate fields, and setting one does not update the
        /// other, so the producer must fill both to keep them consistent.
        /// </summary>
        private decimal _ValueMetric;        [DataMember]
        public decimal ValueMetric
        {
            get { return _ValueMetric; }
            set { _ValueMetric = value; }
        }

        private decimal _ValueImperial;        [DataMember]
        public decimal ValueImperial
        {
            get { return _ValueImperial; }
            set { _ValueImperial = value; }
        }

        private string _FetchDate;         [DataMember]
        public string FetchDate
        {
            get { return _FetchDate; }
            set { _FetchDate = value; }
        }

        private decimal _Score;        [DataMember]
        public decimal Score
        {
            get { return _Score; }
            set { _Score = value; }
        }

        private int? _GoalsDefaultID;       [DataMember]
        public int? GoalsDefaultID
        {
            get { return _GoalsDefaultID; }
            set { _GoalsDefaultID = value; }
        }

        private decimal? _StartWeightMetric;        [DataMember]
        public decimal? StartWeightMetric
        {
            get { return _StartWeightMetric; }
            set { _StartWeightMetric = value; }
        }

        private decimal? _StartWeightImperial;        [DataMember]
        public decimal? StartWeightImperial
        {
            get { return _StartWeightImperial; }
            set { _StartWeightImperial = value; }
        }
    }
}
