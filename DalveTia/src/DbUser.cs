/*
 * Holds a user's account and profile as a SQLite-net row with an auto-assigned key. It is data
 * only, with no validation or behaviour.
 */
using System;

namespace DalveTia
{
	public class DBUser
	{
		/* Account/Profile */
		[SQLite.PrimaryKey, SQLite.AutoIncrement]
		public int UserId { get; set; }
		public string Email { get; set; }
		public string Password { get; set; }
		public string FirstName { get; set; }
		public string LastName { get; set; }
		public string ProfileName { get; set; }
		/// <summary>
		/// Gender and MeasurementUnit are stored as integer codes. Nothing here maps them to names.
		/// </summary>
		public int Gender { get; set; }
		public decimal Height { get; set; }
		/// <summary>
		/// Height and weight are plain decimals with no unit attached.
		/// </summary>
		public decimal Weight { get; set; } 
		public int Age { get; set; }
		public int MeasurementUnit { get; set; }
		public bool IsPublic { get; set; }
		public string City { get; set; }
		public string State { get; set; }
		public DateTime RegistrationDate { get; set; }
		public DateTime BirthDate { get; set; }
		public string About { get; set; }

		public string ProfilePicture { get ; set;	}
	}
}
