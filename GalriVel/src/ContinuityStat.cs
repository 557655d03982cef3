/*
 * Carries a user's scores for one fetch, one score per area, serialized as a data contract.
 */
using System.Runtime.Serialization;

namespace GalriVel
{
    /// <summary>
    /// User stat
    /// </summary>
    [DataContract]
    public class ContinuityStat
    {
        /// <summary>
        /// Kept as a string rather than a DateTime, so its format is whatever the producer writes.
        /// </summary>
        [DataMember]
        public string FetchDate { get; set; }
        /// <summary>
        /// The scores are decimal, so fractional values avoid binary floating-point rounding.
        /// </summary>
        [DataMember]
        public decimal CaloriesScore { get; set; }
        [DataMember]
        public decimal HydrationScore { get; set; }
        [DataMember]
        public decimal SleepScore { get; set; }
        [DataMember]
        public decimal StepsScore { get; set; }
        [DataMember]
        public decimal WeightScore { get; set; }
        [DataMember]
        public decimal DistanceScore { get; set; }
    }
}
