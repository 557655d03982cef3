/*
 * A row type for the sqlite-net ORM: each public property maps to a column of a local table,
 * holding a notification's text, timing, poster, target audience and read or deleted state.
 */
using SQLite;

namespace ObbeTec
{
    public class DbNotificationMessage
    {
        /// <summary>
        /// Local key assigned by SQLite on insert, separate from NotificationID, which is nullable
        /// and indexed for lookups.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int NotifId { get; set; }
        public string TimeText { get; set; }
        [Indexed]
        public long? NotificationID { get; set; }
        public string AddedOn { get; set; }
        public string Text { get; set; }
        public int NotificationTypeID { get; set; }
        public string CallbackParams { get; set; }
        public string Thumbnail { get; set; }
        public int? PosterUserID { get; set; }
        public int? PosterPopulationID { get; set; }
        public int? PosterPharmacyID { get; set; }
        public int? TargetUserID { get; set; }
        public int? TargetPopulationID { get; set; }
        public bool? TargetPopulationAdmins { get; set; }
        public bool TargetAll { get; set; }
        public byte? TargetApp { get; set; }
        public string Title { get; set; }
        public bool? IsRead { get; set; }
        public bool? IsDeleted { get; set; }
    }
}
