/*
 * Gathers one user's goal figures into a single object: a score plus one metric and one imperial
 * value for each of calorie burn, hydration, sleep, total steps, target weight and activity. The
 * properties are plain field wrappers with no conversion between the two unit systems, so each
 * pair is filled independently by whoever builds the object. All twelve unit values are nullable
 * decimals, so a missing figure stays null instead of reading as 0.
 */
using System.Runtime.Serialization;
using PivotalData;

namespace GalriVel
{
    public class GoalOverview
    {
        /// <summary>
        /// UserId is not nullable, so an overview built without it reports user 0, and Score
        /// likewise defaults to 0.
        /// </summary>
        private int _UserId;        [DataMember]
        public int UserId
        {
            get { return _UserId; }
            set { _UserId = value; }
        }

        private decimal _Score;        [DataMember]
        public decimal Score
        {
            get { return _Score; }
            set { _Score = value; }
        }

        /// <summary>
        /// The imperial values come first and the metric ones follow from CalorieBurnMetric on. A
        /// new measure needs a property in each group to keep the pairing.
        /// </summary>
        private decimal? _CalorieBurnImperial;        [DataMember]
        public decimal? CalorieBurnImperial
        {
            get { return _CalorieBurnImperial; }
            set { _CalorieBurnImperial = value; }
        }

        private decimal? _HydrationImperial;        [DataMember]
        public decimal? HydrationImperial
        {
            get { return _HydrationImperial; }
            set { _HydrationImperial = value; }
        }

        private decimal? _SleepImperial;        [DataMember]
        public decimal? SleepImperial
        {
            get { return _SleepImperial; }
            set { _SleepImperial = value; }
        }

        private decimal? _TotalStepsImperial;        [DataMember]
        public decimal? TotalStepsImperial
        {
            get { return _TotalStepsImperial; }
            set { _TotalStepsImperial = value; }
        }

        private decimal? _TargetWeightImperial;        [DataMember]
        public decimal? TargetWeightImperial
        {
            get { return _TargetWeightImperial; }
            set { _TargetWeightImperial = value; }
        }

        private decimal? _ActivityImperial;        [DataMember]
        public decimal? ActivityImperial
        {
            get { return _ActivityImperial; }
            set { _ActivityImperial = value; }
        }

        /// <summary>
        /// These are the metric counterparts of the imperial block above, in the same order. A null
        /// here says nothing about whether the matching imperial value is set.
        /// </summary>
        private decimal? _CalorieBurnMetric;        [DataMember]
        public decimal? CalorieBurnMetric
        {
            get { return _CalorieBurnMetric; }
            set { _CalorieBurnMetric = value; }
        }

        private decimal? _HydrationMetric;        [DataMember]
        public decimal? HydrationMetric
        {
            get { return _HydrationMetric; }
            set { _HydrationMetric = value; }
        }

        private decimal? _SleepMetric;        [DataMember]
        public decimal? SleepMetric
        {
            get { return _SleepMetric; }
            set { _SleepMetric = value; }
        }

        private decimal? _TotalStepsMetric;        [DataMember]
        public decimal? TotalStepsMetric
        {
            get { return _TotalStepsMetric; }
            set { _TotalStepsMetric = value; }
        }

        private decimal? _TargetWeightMetric;        [DataMember]
        public decimal? TargetWeightMetric
        {
            get { return _TargetWeightMetric; }
            set { _TargetWeightMetric = value; }
        }

        private decimal? _ActivityMetric;        [DataMember]
        public decimal? ActivityMetric
        {
            get { return _ActivityMetric; }
            set { _ActivityMetric = value; }
        }
    }
}
