/*
 * Gives averages for one goal type and timescale across three groups: the user, the user's friends
 * and all users. Each average is given in both metric and imperial form.
 */
using System.Runtime.Serialization;

namespace GalriVel
{
    /// <summary>
    /// User stat
    /// </summary>
    [DataContract]
    public class UserGoalTypeStat
    {
        [DataMember]
        public byte GoalTypeID { get; set; }
        [DataMember]
        public byte Timescale { get; set; }
        
        /// <summary>
        /// Each group has a metric and an imperial value, and nothing here ties one to the other.
        /// </summary>
        [DataMember]
        public decimal AvgUserMetric { get; set; }
        [DataMember]
        public decimal AvgUserImperial { get; set; }
        [DataMember]
        public decimal AvgFriendsMetric { get; set; }
        [DataMember]
        public decimal AvgFriendsImperial { get; set; }
        [DataMember]
        public decimal AvgAllMetric { get; set; }
        [DataMember]
        public decimal AvgAllImperial { get; set; }
    }
}
