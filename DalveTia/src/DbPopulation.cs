/*
 * Holds one group's stored record as a SQLite-net row, covering its description, picture,
 * membership rules and contact details. It has no behaviour, only properties that the table
 * columns map to.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Support.V4.App;

namespace DalveTia
{
	public class DbPopulation
	{
		/* General */
		[SQLite.PrimaryKey, SQLite.AutoIncrement]
		public int PopulationId {get;set;}
		public string Name {get;set;}
		public string Description {get;set;}
		/// <summary>
		/// The nullable ints link optional related records. Null means no link, rather than the id
		/// 0.
		/// </summary>
		public int? ContactInfoId {get;set;}
		public string DateCreated {get;set;}
		public int MemberCount {get;set;}
		/* Picture */
		public int? PopulationPicId {get;set;}
		/// <summary>
		/// The thumbnail bytes are stored in the row itself, next to the separate picture id.
		/// </summary>
		public byte[] PopulationPicThumbnail {get;set;}
		/* Application */
		public int? PopulationAppId {get;set;}
		public bool IsPublic {get;set;}
		/* Membership */
		public int? AdminId {get;set;}
		public bool MsgBoardLocked {get;set;}
		public bool ApproveMembers {get;set;}
		/* Contact Info */
		public string PhoneNo1 {get;set;}
		public string PhoneNo2 {get;set;}
		public string PhoneNo3 {get;set;}
		public string Email {get;set;}
		public string Address {get;set;}
		/// <summary>
		/// Nullable so that a group without a location stores no coordinates instead of 0,0.
		/// </summary>
		public decimal? GPSLattitude {get;set;}
		public decimal? GPSLongitude {get;set;}
		public int? LocationId {get;set;}
		public string City {get;set;}
		public string State {get;set;}
	}
}
