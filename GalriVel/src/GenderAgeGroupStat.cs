/*
 * Holds one statistic for a measurement type, with each value carried in both metric and imperial
 * form.
 */
using System.Runtime.Serialization;

namespace GalriVel
{
    /// <summary>
    /// User stat
    /// </summary>
    [DataContract]
    public class GenderAgeGroupStat
    {
        [DataMember]
        public byte MeasurementTypeID { get; set; }
        [DataMember]
        public decimal ValueMetric { get; set; }
        [DataMember]
        public decimal ValueImperial { get; set; }
    }
}
