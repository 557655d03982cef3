/*
 * Defines a fitness profile's notification preferences and a small notification record, both for
 * serialized transfer. NotificationSetting pairs its own ID with the owning profile's ID and holds
 * one on/off flag per notification kind, along with nullable created and modified times.
 * MiniNotification carries only two IDs and a callback parameter string.
 */
using System;
using System.Runtime.Serialization;

namespace GalriVel
{
    public class NotificationSetting
    {
        [DataMember]
        public int NotificationSettingID { get; set; }
        [DataMember]
        public int FitnessProfileID { get; set; }
        [DataMember]
        public bool IsHydration { get; set; }
        [DataMember]
        public bool IsWeight { get; set; }
        [DataMember]
        public bool IsSyncNSave { get; set; }
        [DataMember]
        public bool IsCoaching { get; set; }
        /// <summary>
        /// These are nullable, so a record with no stored time leaves them empty.
        /// </summary>
        [DataMember]
        public DateTime? CreatedDate { get; set; }
        [DataMember]
        public DateTime? ModifiedDate { get; set; }
        [DataMember]
        public int UnitSystemType { get; set; }
    }
    [DataContract]
    public class MiniNotification
    {
        [DataMember]
        public int NotificationID { get; set; }
        [DataMember]
        public int NotificationTypeID { get; set; }

        
        /// <summary>
        /// This is a free-form string that the class neither parses nor checks.
        /// </summary>
        [DataMember]
        public string CallbackParams { get; set; }
    }
}
