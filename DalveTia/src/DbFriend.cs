/*
 * Defines the SQLite table row for a friend as plain properties over backing fields. FriendId is
 * an auto-increment primary key that SQLite assigns on insert, so a new row needs no FriendId set.
 * Score and RelationshipToUser are nullable columns that may hold no value.
 */
using SQLite;
namespace DalveTia
{
	public class DbFriend
	{
		int friendId;
		int userId;
		string profileName;
		string about;
		string userPicThumbnail;
		decimal? score;
		byte? relationshipToUser;


		[PrimaryKey,AutoIncrement]
		public int FriendId {
			get {
				return friendId;
			}
			set {
				friendId = value;
			}
		}

		public int UserId {
			get {
				return userId;
			}
			set {
				userId = value;
			}
		}

		public string ProfileName {
			get {
				return profileName;
			}
			set {
				profileName = value;
			}
		}

		public string About {
			get {
				return about;
			}
			set {
				about = value;
			}
		}

		public string UserPicThumbnail {
			get {
				return userPicThumbnail;
			}
			set {
				userPicThumbnail = value;
			}
		}

		public decimal? Score {
			get {
				return score;
			}
			set {
				score = value;
			}
		}

		public byte? RelationshipToUser {
			get {
				return relationshipToUser;
			}
			set {
				relationshipToUser = value;
			}
		}

	}
}
