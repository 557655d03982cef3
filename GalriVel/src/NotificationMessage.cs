/*
 * Data contract for one notification record. Every property is marked DataMember, so all of them
 * are serialized, and the nullable ones can stay null when absent from the input.
 */
using System.Runtime.Serialization;

namespace GalriVel
{
    [DataContract]
    public class NotificationMessage
    {
        [DataMember]
        public string TimeText { get; set; }
        [DataMember]
        public long? NotificationID { get; set; }
        /// <summary>
        /// AddedOn and TimeText remain strings; nothing here parses them into dates.
        /// </summary>
        [DataMember]
        public string AddedOn { get; set; }
        [DataMember]
        public string Text { get; set; }
        [DataMember]
        public int NotificationTypeID { get; set; }
        [DataMember]
        public string CallbackParams { get; set; }
        [DataMember]
        public string Thumbnail { get; set; }
        [DataMember]
        public int? PosterUserID { get; set; }
        [DataMember]
        public int? PosterPopulationID { get; set; }
        [DataMember]
        public int? PosterPharmacyID { get; set; }
        [DataMember]
        public int? TargetUserID { get; set; }
        [DataMember]
        public int? TargetPopulationID { get; set; }
        [DataMember]
        public bool? TargetPopulationAdmins { get; set; }
        /// <summary>
        /// TargetAll and NotificationTypeID are not nullable, so a missing value reads as false or
        /// 0 rather than null.
        /// </summary>
        [DataMember]
        public bool TargetAll { get; set; }
        [DataMember]
        public byte? TargetApp { get; set; }
        [DataMember]
        public string Title { get; set; }
        [DataMember]
        public bool? IsRead { get; set; }
    }
}
