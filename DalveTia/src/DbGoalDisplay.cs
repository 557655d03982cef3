/*
 * Table row for a displayed goal, with metric and imperial values, a score, and dates stored as
 * strings. The profile, population and default ids can be null.
 */
using SQLite;

namespace DalveTia
{
	public class DbGoalDisplay
	{
		#region Propeties

		[AutoIncrement]
		[PrimaryKey]
		public long GoalID { get; set; }
		public int? FitnessProfileID { get; set; }
		public int? PopulationID { get; set; }
		public byte GoalTypeID { get; set; }
		public bool IsDaySpecific { get; set; }
		public string GoalTrackingStart { get; set; }
		public decimal ValueMetric { get; set; }
		public decimal ValueImperial { get; set; }
		public string FetchDate { get; set; }
		public decimal Score { get; set; }
		public int? GoalsDefaultID { get; set; }

		#endregion
	}
}
