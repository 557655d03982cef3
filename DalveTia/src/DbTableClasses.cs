/*
 * Row classes mapped to SQLite tables through sqlite-net attributes, one table per class, with
 * each public property stored as a column. DBDirtyFlags keeps per-user change flags for goal, user
 * and measurement data, and DbLifeTracker holds height, weight and alarm settings as integers.
 * DbLifeTrackerSettings holds on/off switches for the wake-up and active alarms per weekday, and
 * DBDailyTotal holds one float total for a measurement type on a date.
 */
using SQLite;
using System;

namespace DalveTia
{
    /// <summary>
    /// One row of change flags; UserId, not the auto-assigned DirtyFlagId, names the user the flags
    /// belong to.
    /// </summary>
    public class DBDirtyFlags
    {
        /// <summary>
        /// The backing fields are not columns themselves; sqlite-net maps the public properties.
        /// </summary>
        private int dirtyFlagId;
        private bool isGoalDirty;
        private bool isUserDirty;
        private bool areMeasurementsDirty;

        // Primary Key with auto increment
        [PrimaryKey, AutoIncrement]
        public int DirtyFlagId
        {
            get { return this.dirtyFlagId; }
            set { this.dirtyFlagId = value; }
        }

        /// <summary>The user whose flags the row holds.</summary>
        public int UserId { get; set; }

        /// <summary>
        /// Each flag is false in a newly constructed row until set.
        /// </summary>
        public bool IsGoalDirty
        {
            get { return this.isGoalDirty; }
            set { this.isGoalDirty = value; }
        }

        public bool IsUserDirty
        {
            get { return this.isUserDirty; }
            set { this.isUserDirty = value; }
        }

        public bool AreMeasurementsDirty
        {
            get { return this.areMeasurementsDirty; }
            set { this.areMeasurementsDirty = value; }
        }
    }

    /// <summary>
    /// Height, weight and alarm settings kept as plain integers, with no range checks on any
    /// setter.
    /// </summary>
    public class DbLifeTracker
    {
        private int settingsId;
        private int height;
        private int weight;
        private int alarmHour;
        private int alarmMinute;
        private int alarmDays;
        private int activeAlarmStartHour;
        private int activeAlarmEndHour;
        private int activeAlarmDays;
        private int activeAlarmInterval;
        private int intelligentAwake;

        /// <summary>
        /// SQLite assigns SettingsId on insert, and sqlite-net writes the new id back to the
        /// object.
        /// </summary>
        [AutoIncrement, PrimaryKey]
        public int SettingsId
        {
            get { return this.settingsId; }
            set { this.settingsId = value; }
        }

        public int Height
        {
            get { return this.height; }
            set { this.height = value; }
        }

        public int Weight
        {
            get { return this.weight; }
            set { this.weight = value; }
        }

        public int AlarmHour
        {
            get { return this.alarmHour; }
            set { this.alarmHour = value; }
        }

        public int AlarmMinute
        {
            get { return this.alarmMinute; }
            set { this.alarmMinute = value; }
        }

        public int AlarmDays
        {
            get { return this.alarmDays; }
            set { this.alarmDays = value; }
        }

        public int ActiveAlarmStartHour
        {
            get { return this.activeAlarmStartHour; }
            set { this.activeAlarmStartHour = value; }
        }

        public int ActiveAlarmEndHour
        {
            get { return this.activeAlarmEndHour; }
            set { this.activeAlarmEndHour = value; }
        }

        public int ActiveAlarmDays
        {
            get { return this.activeAlarmDays; }
            set { this.activeAlarmDays = value; }
        }

        public int ActiveAlarmInterval
        {
            get { return this.activeAlarmInterval; }
            set { this.activeAlarmInterval = value; }
        }

        public int IntelligentAwake
        {
            get { return this.intelligentAwake; }
            set { this.intelligentAwake = value; }
        }

    }

    /// <summary>
    /// Switch states kept in a table of their own with a separate SettingsId key; nothing in these
    /// classes links this table to DbLifeTracker.
    /// </summary>
    public class DbLifeTrackerSettings
    {
        [PrimaryKey, AutoIncrement]
        public int SettingsId { get; set; }

        public bool WakeUpSwitchOn { get; set; }
        /// <summary>
        /// The every-day switch is stored separately from the seven weekday switches, so each is
        /// read and written on its own.
        /// </summary>
        public bool WakeUpEveryDaySwitchOn { get; set; }
        public bool WakeUpMondaySwitchOn { get; set; }
        public bool WakeUpTuesdaySwitchOn { get; set; }
        public bool WakeUpWednesdaySwitchOn { get; set; }
        public bool WakeUpThursdaySwitchOn { get; set; }
        public bool WakeUpFridaySwitchOn { get; set; }
        public bool WakeUpSaturdaySwitchOn { get; set; }
        public bool WakeUpSundaySwitchOn { get; set; }
        public bool ActiveSwitchOn { get; set; }
        public bool ActiveEveryDaySwitchOn { get; set; }
        public bool ActiveMondaySwitchOn { get; set; }
        public bool ActiveTuesdaySwitchOn { get; set; }
        public bool ActiveWednesdaySwitchOn { get; set; }
        public bool ActiveThursdaySwitchOn { get; set; }
        public bool ActiveFridaySwitchOn { get; set; }
        public bool ActiveSaturdaySwitchOn { get; set; }
        public bool ActiveSundaySwitchOn { get; set; }
        public bool IntelligentAwakeSwitchOn { get; set; }
    }

    /// <summary>
    /// One total per row; since no unique index is declared, the same MeasurementTypeId and Date
    /// may appear in several rows.
    /// </summary>
    public class DBDailyTotal
    {
        private int dailyTotalId;
        private float dailyTotal;
        private int measurementTypeId;
        private DateTime date;

        // Primary Key with auto increment
        [PrimaryKey, AutoIncrement]
        public int DailyTotalId
        {
            get { return this.dailyTotalId; }
            set { this.dailyTotalId = value; }
        }


        public float DailyTotal
        {
            get { return this.dailyTotal; }
            set { this.dailyTotal = value; }
        }


        public int MeasurementTypeId
        {
            get { return this.measurementTypeId; }
            set { this.measurementTypeId = value; }
        }


        /// <summary>
        /// Holds a full DateTime, so rows for the same day compare equal only if their time parts
        /// match too.
        /// </summary>
        public DateTime Date
        {
            get { return this.date; }
            set { this.date = value; }
        }
    }
}
