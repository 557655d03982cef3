/*
 * Defines the SQLite table row for a notification kept on the device. NotifId is a local
 * auto-increment key, while NotificationID carries the notification's own id under a unique index.
 * A second insert with the same NotificationID therefore fails instead of duplicating the row.
 * Times are held as strings, and the nullable poster and target ids and flags stay null when a
 * notification lacks them.
 */
using SQLite;
namespace DalveTia
{
	public class DbNotification
	{
		int notifId;
		string timeText;
		long? notificationID;
		string addedOn;
		string text;
		int notificationTypeID;
		string callbackParams;
		string thumbnail;
		int? posterUserID;
		int? posterPopulationID;
		int? posterPharmacyID;
		int? targetUserID;
		int? targetPopulationID;
		bool? targetPopulationAdmins;
		/// <summary>
		/// TargetAll is not nullable, so every row stores true or false here.
		/// </summary>
		bool targetAll;
		byte? targetApp;

		[AutoIncrement,PrimaryKey]
		public int NotifId {
			get {
				return notifId;
			}
			set {
				notifId = value;
			}
		}

		public string TimeText {
			get {
				return timeText;
			}
			set {
				timeText = value;
			}
		}

		/// <summary>
		/// SQLite lets several rows hold NULL under a unique index, so only non-null ids are kept
		/// distinct.
		/// </summary>
		[Unique]
		public long? NotificationID {
			get {
				return notificationID;
			}
			set {
				notificationID = value;
			}
		}

		public string AddedOn {
			get {
				return addedOn;
			}
			set {
				addedOn = value;
			}
		}

		public string Text {
			get {
				return text;
			}
			set {
				text = value;
			}
		}

		public int NotificationTypeID {
			get {
				return notificationTypeID;
			}
			set {
				notificationTypeID = value;
			}
		}

		public string CallbackParams {
			get {
				return callbackParams;
			}
			set {
				callbackParams = value;
			}
		}

		public string Thumbnail {
			get {
				return thumbnail;
			}
			set {
				thumbnail = value;
			}
		}

		public int? PosterUserID {
			get {
				return posterUserID;
			}
			set {
				posterUserID = value;
			}
		}

		public int? PosterPopulationID {
			get {
				return posterPopulationID;
			}
			set {
				posterPopulationID = value;
			}
		}

		public int? PosterPharmacyID {
			get {
				return posterPharmacyID;
			}
			set {
				posterPharmacyID = value;
			}
		}

		public int? TargetUserID {
			get {
				return targetUserID;
			}
			set {
				targetUserID = value;
			}
		}

		public int? TargetPopulationID {
			get {
				return targetPopulationID;
			}
			set {
				targetPopulationID = value;
			}
		}

		public bool? TargetPopulationAdmins {
			get {
				return targetPopulationAdmins;
			}
			set {
				targetPopulationAdmins = value;
			}
		}

		public bool TargetAll {
			get {
				return targetAll;
			}
			set {
				targetAll = value;
			}
		}

		public byte? TargetApp {
			get {
				return targetApp;
			}
			set {
				targetApp = value;
			}
		}
	}
}
