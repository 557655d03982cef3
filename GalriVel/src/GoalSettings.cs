/*
 * Holds a goal's editable settings: ids for the goal, profile, population, goal type and default,
 * the tracking start, the start weights, and lists of target values in metric and imperial units.
 * Because the targets are lists, one goal can carry several values per unit system. The copy
 * constructor duplicates another instance member by member, so callers can change the scalar
 * settings on the copy without touching the source.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using PivotalData;

namespace GalriVel
{
	[DataContract]
    public class GoalSettings
    {
        private long _GoalID;        [DataMember]
        public long GoalID
        {
            get { return _GoalID; }
            set { _GoalID = value; }
        }

        private int? _FitnessProfileID;
        [DataMember]
        public int? FitnessProfileID
        {
            get { return _FitnessProfileID; }
            set { _FitnessProfileID = value; }
        }

        private int? _PopulationID;
        [DataMember]
        public int? PopulationID
        {
            get { return _PopulationID; }
            set { _PopulationID = value; }
        }

        private byte _GoalTypeID;
        [DataMember]
        public byte GoalTypeID
        {
            get { return _GoalTypeID; }
            set
            {
                _GoalTypeID = value;
            }
        }

        private bool _IsDaySpecific;
        [DataMember]
        public bool IsDaySpecific
        {
            get { return _IsDaySpecific; }
            set { _IsDaySpecific = value; }
        }

        private string _GoalTrackingStart;
        [DataMember]
        public string GoalTrackingStart
        {
            get
            {
                return _GoalTrackingStart;
            }

            set
            {
                _GoalTrackingStart = value;
            }
        }

        /// <summary>
        /// ValMetric and ValImperial start null on a new instance. Code reading them must check for
        /// null before iterating, and must assign a list before calling Add.
        /// </summary>
        private List<decimal> _ValMetric;
        [DataMember]
        public List<decimal> ValMetric
        {
            get 
            {
                return _ValMetric;
            }
            set 
            {
                _ValMetric = value; 
            }
        }

        private List<decimal> _ValImperial;
        [DataMember]
        public List<decimal> ValImperial
        {
            get 
            { 
                return _ValImperial;
            }
            set 
            {
                _ValImperial = value;
            }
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

        /// <summary>
        /// Leaves every member at its default: the ids are 0 or null and the lists are null.
        /// </summary>
        public GoalSettings() {}

        /// <summary>
        /// Throws NullReferenceException if otherGoalSettings is null, since it reads its members
        /// without a check.
        /// </summary>
        public GoalSettings(GoalSettings otherGoalSettings)
        {
            this.GoalID = otherGoalSettings.GoalID;
            this.FitnessProfileID = otherGoalSettings.FitnessProfileID;
            this.PopulationID = otherGoalSettings.PopulationID;
            this.GoalTypeID = otherGoalSettings.GoalTypeID;
            this.IsDaySpecific = otherGoalSettings.IsDaySpecific;
            this.GoalTrackingStart = otherGoalSettings.GoalTrackingStart;
            // Copies the list references, not their contents. Both objects then share the same
            // ValMetric and ValImperial lists, so adding or changing a value through either shows
            // in the other. Assign a new list to make the two diverge.
            this.ValMetric = otherGoalSettings.ValMetric;                //value sets
            this.ValImperial = otherGoalSettings.ValImperial;
            this.GoalsDefaultID = otherGoalSettings.GoalsDefaultID;
            this.StartWeightMetric = otherGoalSettings.StartWeightMetric;
            this.StartWeightImperial = otherGoalSettings.StartWeightImperial;
        }
    }
}
