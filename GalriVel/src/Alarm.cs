/*
 * Holds one user's alarm settings for a device as a bag of nullable fields marked for
 * data-contract serialization, with no logic of its own. Every member is nullable, so a field that
 * was never set stays null rather than defaulting to 0 or false. A reader can therefore tell "not
 * given" apart from "off".
 */
using System.Runtime.Serialization;

namespace GalriVel
{
    /// <summary>
    /// alarm object
    /// </summary>
    public class Alarm
    {
        [DataMember]
        public int? UserId { get; set; }
        [DataMember]
        public int? DeviceId { get; set; }
        [DataMember]
        public int? Height { get; set; }
        [DataMember]
        public int? Weight { get; set; }
        /// <summary>
        /// The alarm time is kept as separate hour and minute bytes, and nothing here checks their
        /// range, so any value from 0 to 255 is accepted.
        /// </summary>
        [DataMember]
        public byte? AlarmHour { get; set; }
        [DataMember]
        public byte? AlarmMinute { get; set; }
        /// <summary>
        /// This day byte sits alongside the per-day wake-up switches below, and the class does
        /// nothing to keep the two in step.
        /// </summary>
        [DataMember]
        public byte? AlarmDays { get; set; }
        /// <summary>
        /// The start hour, end hour, day byte and interval for the active alarm are also unchecked
        /// bytes.
        /// </summary>
        [DataMember]
        public byte? ActiveAlarmStartHour { get; set; }
        [DataMember]
        public byte? ActiveAlarmEndHour { get; set; }
        [DataMember]
        public byte? ActiveAlarmDays { get; set; }
        [DataMember]
        public byte? ActiveAlarmInterval { get; set; }
        [DataMember]
        public bool? WakeUpSwitchOn { get; set; }
        [DataMember]
        public bool? WakeUpEveryDaySwitchOn { get; set; }
        [DataMember]
        public bool? WakeUpMondaySwitchOn { get; set; }
        [DataMember]
        public bool? WakeUpTuesdaySwitchOn { get; set; }
        [DataMember]
        public bool? WakeUpWednesdaySwitchOn { get; set; }
        [DataMember]
        public bool? WakeUpThursdaySwitchOn { get; set; }
        [DataMember]
        public bool? WakeUpFridaySwitchOn { get; set; }
        [DataMember]
        public bool? WakeUpSaturdaySwitchOn { get; set; }
        [DataMember]
        public bool? WakeUpSundaySwitchOn { get; set; }
        [DataMember]
        public bool? ActiveSwitchOn { get; set; }
        [DataMember]
        public bool? ActiveEveryDaySwitchOn { get; set; }
        [DataMember]
        public bool? ActiveMondaySwitchOn { get; set; }
        [DataMember]
        public bool? ActiveTuesdaySwitchOn { get; set; }
        [DataMember]
        public bool? ActiveWednesdaySwitchOn { get; set; }
        [DataMember]
        public bool? ActiveThursdaySwitchOn { get; set; }
        [DataMember]
        public bool? ActiveFridaySwitchOn { get; set; }
        [DataMember]
        public bool? ActiveSaturdaySwitchOn { get; set; }
        [DataMember]
        public bool? ActiveSundaySwitchOn { get; set; }
        [DataMember]
        public bool? IntelligentAwakeSwitchOn { get; set; }
        [DataMember]
        public byte? IntelligentAwake { get; set; }

        /// <summary>
        /// Leaves every member null.
        /// </summary>
        public Alarm()
        { }
    }
}
