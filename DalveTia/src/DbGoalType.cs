/*
 * Table row naming a goal type and the measurement type and subtype it maps to.
 */
using SQLite;

namespace DalveTia
{
	public class DbGoalType
    {
		[PrimaryKey]
		[AutoIncrement]
		public int GoalTypeId { get; set; }

		public string TypeName { get; set; }
		public byte MeasurementTypeId { get; set; }
		public byte MeasurementSubtypeId { get; set; }
    }
}
