/*
 * Stores which health goals a user has switched on, and for most of them whether the goal is
 * tracked per day, as a row mapped by SQLite-net. The copy constructor and IsEqualTo both handle
 * the same eleven flags and ignore SettingsId. A caller can therefore take a copy, let the user
 * edit it, and compare it with the stored row to see whether anything changed, whatever the row
 * ids are.
 */
namespace DalveTia
{
	public class DbGoalSettings
	{
		/// <summary>
		/// SQLite assigns this key on insert, so a new or copied instance keeps 0 until it is
		/// saved.
		/// </summary>
		[SQLite.PrimaryKey, SQLite.AutoIncrement]
		public int SettingsId { get; set; }
		public bool IsSleepGoalOn { get; set; }
		public bool IsSleepDaySpecific { get; set; }
		public bool IsHydrationGoalOn { get; set; }
		public bool IsHydrationDaySpecific { get; set; }
		public bool IsActivityGoalOn { get; set; }
		public bool IsActivityDaySpecific { get; set; }
		public bool IsStepsGoalOn { get; set; }
		public bool IsStepsDaySpecific { get; set; }
		/// <summary>
		/// Weight has only an on/off flag and no day-specific flag, unlike the other five goals.
		/// </summary>
		public bool IsWeightGoalOn { get; set; }
		public bool IsCaloriesGoalOn { get; set; }
		public bool IsCaloriesDaySpecific { get; set; }
		
		public DbGoalSettings ()
		{
		}

		/// <summary>
		/// Copies the eleven flags but not SettingsId, so the copy starts with id 0. A null
		/// argument throws a NullReferenceException.
		/// </summary>
		public DbGoalSettings (DbGoalSettings goalSetting)
		{
			IsSleepGoalOn = goalSetting.IsSleepGoalOn;
			IsSleepDaySpecific = goalSetting.IsSleepDaySpecific;
			IsHydrationGoalOn = goalSetting.IsHydrationGoalOn;
			IsHydrationDaySpecific = goalSetting.IsHydrationDaySpecific;
			IsActivityGoalOn = goalSetting.IsActivityGoalOn;
			IsActivityDaySpecific = goalSetting.IsActivityDaySpecific;
			IsStepsGoalOn = goalSetting.IsStepsGoalOn;
			IsStepsDaySpecific = goalSetting.IsStepsDaySpecific;
			IsWeightGoalOn = goalSetting.IsWeightGoalOn;
			IsCaloriesGoalOn = goalSetting.IsCaloriesGoalOn;
			IsCaloriesDaySpecific = goalSetting.IsCaloriesDaySpecific;

		}

		/// <summary>
		/// Returns false for null or if any of the eleven flags differ. SettingsId is not compared,
		/// so rows with different ids but the same flags count as equal.
		/// </summary>
		public bool IsEqualTo(DbGoalSettings otherSettings)
		{
			if (otherSettings == null)
				return false;
			else if (IsSleepGoalOn != otherSettings.IsSleepGoalOn ||
			         IsSleepDaySpecific != otherSettings.IsSleepDaySpecific ||
			         IsHydrationGoalOn != otherSettings.IsHydrationGoalOn ||
			         IsHydrationDaySpecific != otherSettings.IsHydrationDaySpecific ||
			         IsActivityGoalOn != otherSettings.IsActivityGoalOn ||
			         IsActivityDaySpecific != otherSettings.IsActivityDaySpecific ||
			         IsStepsGoalOn != otherSettings.IsStepsGoalOn ||
			         IsStepsDaySpecific != otherSettings.IsStepsDaySpecific ||
			         IsWeightGoalOn != otherSettings.IsWeightGoalOn ||
			         IsCaloriesGoalOn != otherSettings.IsCaloriesGoalOn ||
			         IsCaloriesDaySpecific != otherSettings.IsCaloriesDaySpecific)
				return false;
			else
				return true;
		}
	}
}
