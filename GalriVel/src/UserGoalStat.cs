/*
 * Holds one user's score in each goal area for a single timescale, serialized as a data contract.
 */
using System.Runtime.Serialization;

namespace GalriVel
{
    /// <summary>
    /// User stat
    /// </summary>
    [DataContract]
    public class UserGoalStat
    {
        /// <summary>
        /// This is a byte code, and the class does not define which values are valid.
        /// </summary>
        [DataMember]
        public byte Timescale { get; set; }
        [DataMember]
        public MiniUser User { get; set; }
        [DataMember]
        public decimal ActivityScore { get; set; }
        [DataMember]
        public decimal CalorieBurnScore { get; set; }
        [DataMember]
        public decimal HydrationScore { get; set; }
        [DataMember]
        public decimal SleepScore { get; set; }
        [DataMember]
        public decimal TotalStepsScore { get; set; }
        [DataMember]
        public decimal TargetWeightScore { get; set; }
    }
}
