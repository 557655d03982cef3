/*
 * Turns one day's progress into the strings and arc angles a circular progress display needs. One
 * constructor reads a database progress record and formats weight and hydration by the user's unit
 * setting. The other reads a DailyDisplayData and takes each measurement's GoalPercentage. Both
 * fill in percentages first and then derive each angle from them, scaling 0 to 100 percent to 0 to
 * 360 degrees. The static helpers format minute counts as hours and minutes and build a random
 * record for testing.
 */
using System;
using Com.Pivotal.Arogyha.Arogyasdk.Plat.DB;
using ObbeTecBusiness.ReportingHelpers;
using System.Linq;
using ObbeTecBusiness.Utilities;

namespace DalveTia
{
	public class FlowerProgress
	{		
		// Default Percentages
		public int StepsPercent { get; set; }
		public int CaloriesPercent { get; set; }
		public int WeightPercent { get; set; }
		public int HydrationPercent { get; set; }
		public int SleepTimePercent { get; set; }
		public int ActivityPercent { get; set; }
		public int MyResultPercent { get; set; }

		// Default Values (in appropriate units)
		public string StepsValue { get; set; }
		public string CaloriesBurnedValue { get; set; }
		public string WeightValue { get; set; }
		public string HydrationValue { get; set; }
		public string SleepTimeValue { get; set; }
		public string ActivityValue { get; set; }
		public string MyResultValue { get; set; }
		public string NutritionValue { get; set; }

		//Arc Angles
		public int StepsAngle { get; set; }
		public int CaloriesAngle { get; set; }
		public int WeightAngle { get; set; }
		public int HydrationAngle { get; set; }
		public int SleepTimeAngle { get; set; }
		public int ActivityAngle { get; set; }
		public int MyResultAngle { get; set; }
		public int NutritionAngle { get; set; }

		/// <summary>
		/// Holds the source record only when the database constructor is used; the DailyDisplayData
		/// constructor leaves it null.
		/// </summary>
		public DbDailyProgress Progress;

		/// <summary>
		/// This Constructor is for data from the dataSDKAgent's DB
		/// </summary>
		/// <param name="dbProgress">Database progress.</param>
		public FlowerProgress (DbDailyProgress dbProgress)
		{
			Progress = dbProgress;
			StepsPercent = dbProgress.StepsPercent;
			CaloriesPercent = dbProgress.CaloriesPercent;
			WeightPercent = dbProgress.WeightPercent;
			HydrationPercent = dbProgress.HydrationPercent;
			SleepTimePercent = dbProgress.SleepTimePercent;
			ActivityPercent = dbProgress.ActivityPercent;

			StepsValue = dbProgress.StepsValue.ToString ();
			CaloriesBurnedValue = dbProgress.CaloriesBurnedValue.ToString ();
			// Weight always shows one decimal, so 72.46 becomes "72.5". The unit setting is read
			// separately here and again for hydration on the next line.
			WeightValue = UserDefaultsHelper.GetMeasurementUnit() == "Imperial" ? string.Format("{0:0.0}", MeasurementsHelper.GetImperialWeightNumber(dbProgress.WeightValue)) : string.Format("{0:0.0}", dbProgress.WeightValue);
			HydrationValue = UserDefaultsHelper.GetMeasurementUnit() == "Imperial" ? MeasurementsHelper.GetImperialHydrationRound(Convert.ToInt32(dbProgress.HydrationValue)).ToString() : dbProgress.HydrationValue.ToString();
			SleepTimeValue = MeasurementsHelper.GetHoursValueString (dbProgress.SleepTimeValue);
			ActivityValue = GetProgressHoursFromInt( dbProgress.ActivityValue);
			NutritionValue = dbProgress.NutritionValue.ToString();

			StepsAngle = GetArcPercentage (StepsPercent);
			CaloriesAngle = GetArcPercentage (CaloriesPercent);
			WeightAngle = GetArcPercentage (WeightPercent);
			HydrationAngle = GetArcPercentage (HydrationPercent);
			SleepTimeAngle = GetArcPercentage (SleepTimePercent);
			ActivityAngle = GetArcPercentage (ActivityPercent);
			// Nutrition's angle comes straight from the record's percent, since this class keeps
			// no nutrition percent property.
			NutritionAngle = GetArcPercentage (dbProgress.NutritionPercent);
		}

		public FlowerProgress (DailyDisplayData dailyData)
		{
			// With a null argument every property keeps its default: 0 for numbers and null for
			// strings.
			if (dailyData != null) {
				StepsPercent = dailyData.Steps.GoalPercentage;
				CaloriesPercent = dailyData.Calories.GoalPercentage;
				WeightPercent = dailyData.Weight.GoalPercentage;
				HydrationPercent = dailyData.Hydration.GoalPercentage;
				SleepTimePercent = dailyData.Sleep.GoalPercentage;
				ActivityPercent = dailyData.Activity.GoalPercentage;
		
				// Convert.ToInt32 rounds to the nearest integer, and halves go to the even
				// neighbour, so 72.5 becomes 72.
				StepsValue = Convert.ToInt32(dailyData.Steps.MeasurementValue).ToString ();
				CaloriesBurnedValue = Convert.ToInt32(dailyData.Calories.MeasurementValue).ToString ();
				WeightValue = Convert.ToInt32(dailyData.Weight.MeasurementValue).ToString ();
				HydrationValue = Convert.ToInt32(dailyData.Hydration.MeasurementValue).ToString ();
				// Sleep and activity are cast instead, which truncates: 90.9 minutes becomes 90
				// and then "1h30".
				SleepTimeValue = GetProgressHoursFromInt ((int)dailyData.Sleep.MeasurementValue);
				ActivityValue = GetProgressHoursFromInt ((int)dailyData.Activity.MeasurementValue);

				StepsAngle = GetArcPercentage (StepsPercent);
				CaloriesAngle = GetArcPercentage (CaloriesPercent);
				WeightAngle = GetArcPercentage (WeightPercent);
				HydrationAngle = GetArcPercentage (HydrationPercent);
				SleepTimeAngle = GetArcPercentage (SleepTimePercent);
				ActivityAngle = GetArcPercentage (ActivityPercent);
			}
		}

		/// <summary>
		/// Maps a percent to degrees of a full circle. For example, 25 gives 90, 33 gives 118.8
		/// which rounds to 119, and 100 gives 360. Percents above 100 give angles beyond a full
		/// turn.
		/// </summary>
		public static int GetArcPercentage (int mesurementValue)
		{
			int percentage = Convert.ToInt32 (3.6 * mesurementValue);
			return percentage;
		}

		private int GetArcPercentage(float mesurementValue)
		{
			int percentage = Convert.ToInt32 (3.6 * mesurementValue);
			return percentage;
		}

		/// <summary>
		/// Integer division and remainder split the minutes into hours and minutes with no zero
		/// padding: 135 gives "2h15" and 65 gives "1h5".
		/// </summary>
		private string GetProgressHoursFromInt (int progressMinutes)
		{
			return (progressMinutes / 60).ToString () + "h" + (progressMinutes % 60).ToString ();
		}

		public  static string GetHoursFromInt (int progressMinutes)
		{
			return (progressMinutes / 60).ToString () + "h" + (progressMinutes % 60).ToString ();
		}

		/// <summary>
		/// The cast drops the fraction before formatting, so 59.9 minutes shows as "0h59".
		/// </summary>
		public static string GetHoursFromFloat (float inputMinutes)
		{
			int progressMinutes = (int)inputMinutes;
			return (progressMinutes / 60).ToString () + "h" + (progressMinutes % 60).ToString ();
		}

		/// <summary>
		/// Random.Next excludes its upper bound, so most percents fall in 1 to 99, sleep percent in
		/// 0 to 99, and activity minutes in 1 to 1439.
		/// </summary>
		public static DbDailyProgress TestDbDailyProgressProgress()
		{
			Random rdm = new Random ();
			var progress = new DbDailyProgress ()
			{
				ActivityValue = rdm.Next (1, 1440),
				ActivityPercent = rdm.Next (1, 100),
				CaloriesBurnedValue = rdm.Next (1, 5000),
				CaloriesPercent = rdm.Next (1, 100),
				HydrationValue = rdm.Next (1, 3000),
				HydrationPercent = rdm.Next (1, 100),
				SleepTimeValue = rdm.Next (1, 3000),
				SleepTimePercent = rdm.Next (0, 100),
				StepsValue = rdm.Next (1, 3000),
				StepsPercent = rdm.Next (1, 100),
				WeightValue = rdm.Next (1, 3000),
				WeightPercent = rdm.Next (1, 100)
			};
			return progress;

		}
	}
}
