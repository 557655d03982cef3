/*
 * Table row for a goal, keyed by an auto-incremented id, with one float target for each weekday.
 * One constructor copies another goal's targets and another fills every day from one number.
 * IsEqualTo compares the type, the subtype and the seven targets.
 */
using System;
using SQLite;

namespace DalveTia
{
    public class DbGoal
    {
		[PrimaryKey]
		[AutoIncrement]
		public int GoalId { get; set; }

		public int GoalTypeId { get; set; }
		public int GoalSubtypeId { get; set; }
		public DateTime GoalTrackingStart { get; set; }

		public float MondayValue { get; set; }
		public float TuesdayValue { get; set; }
		public float WednesdayValue { get; set; }
		public float ThursdayValue { get; set; }
		public float FridayValue { get; set; }
		public float SaturdayValue { get; set; }
		public float SundayValue { get; set; }

		public DbGoal()
		{ }

		/// <summary>
		/// Copies type, subtype and the weekday values only; GoalId and GoalTrackingStart keep
		/// their defaults until set.
		/// </summary>
		public DbGoal(DbGoal othergoal)
		{
			this.GoalTypeId = othergoal.GoalTypeId;
			this.GoalSubtypeId = othergoal.GoalSubtypeId;
			this.MondayValue = othergoal.MondayValue;
			this.TuesdayValue = othergoal.TuesdayValue;
			this.WednesdayValue = othergoal.WednesdayValue;
			this.ThursdayValue = othergoal.ThursdayValue;
			this.FridayValue = othergoal.FridayValue;
			this.SaturdayValue = othergoal.SaturdayValue;
			this.SundayValue = othergoal.SundayValue;
		}

		/// <summary>
		/// Gives all seven days the same target, while the type and subtype ids stay 0.
		/// </summary>
		public DbGoal(float value)
		{
			MondayValue = value;
			TuesdayValue = value;
			WednesdayValue = value;
			ThursdayValue = value;
			FridayValue = value;
			SaturdayValue = value;
			SundayValue = value;
		}

		/// <summary>
		/// GoalId and GoalTrackingStart are not compared, so rows with different ids and start
		/// dates can still be equal. Floats are compared exactly, and a null othergoal throws.
		/// </summary>
		public bool IsEqualTo(DbGoal othergoal)
		{
			if (		(this.GoalTypeId != othergoal.GoalTypeId) 
					|| (this.GoalSubtypeId != othergoal.GoalSubtypeId) 
					|| (this.MondayValue != othergoal.MondayValue) 
					|| (this.TuesdayValue != othergoal.TuesdayValue) 
					|| (this.WednesdayValue != othergoal.WednesdayValue)
					|| (this.ThursdayValue != othergoal.ThursdayValue)
					|| (this.FridayValue != othergoal.FridayValue)
					|| (this.SaturdayValue != othergoal.SaturdayValue)
					|| (this.SundayValue != othergoal.SundayValue))
				return false;
			else
				return true;
		}
	}
}
