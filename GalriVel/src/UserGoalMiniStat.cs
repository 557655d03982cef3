/*
 * Summarizes one user's goal scores as a day average and a week average, for data-contract
 * serialization.
 */
using System.Runtime.Serialization;

namespace GalriVel
{
    /// <summary>
    /// User stat
    /// </summary>
    [DataContract]
    public class UserGoalMiniStat
    {
        [DataMember]
        public MiniUser User { get; set; }
        [DataMember]
        public decimal AverageScoreDay { get; set; }
        [DataMember]
        public decimal AverageScoreWeek { get; set; }
    }
}
