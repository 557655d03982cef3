/*
 * Plain data holders for one day's health figures and for a week of them. DailyMeasurement pairs a
 * goal with a measured value and derives the percent of goal from them. Each metric subclass adds
 * its own list or subtype. DailyDisplayData groups one object of every metric under a date.
 * WeeklyDisplayData keeps a list of those days and returns a zero-filled day when a date is
 * missing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ObbeTecBusiness.Utilities;

namespace DalveTia
{
	public class DailyMeasurement
	{
		public float GoalValue;
		public float MeasurementValue;

		public int GoalPercentage
		{ 
			get
			{
				// If either value is zero the result is 0, which also keeps the division below
				// from running with a zero goal.
				if (GoalValue == 0 || MeasurementValue == 0)
				{
					return 0;
				}
				else
				{

					// Example: a goal of 8000 steps with 6000 measured gives 0.75 * 100 = 75.
					// Math.Round uses banker's rounding by default, so 62.5 becomes 62 and 63.5
					// becomes 64. Results above 100 are kept when the goal is exceeded.
					return (int)Math.Round(MeasurementValue / GoalValue * 100);
				}
			}
			set { GoalPercentage = value; }
		}

		public DailyMeasurement()
		{
			GoalValue = 0;
			MeasurementValue = 0;
		}

		public DailyMeasurement(float goalVal, float measurementVal)
		{
			GoalValue = goalVal;
			MeasurementValue = measurementVal;
		}
	}

	public class DailyActivity : DailyMeasurement
	{
		public DailyActivity()
		{
		}

		public DailyActivity(float goalVal, float measurementVal) : base(goalVal, measurementVal)
		{

		}
	}

	public class DailyCalories : DailyMeasurement
	{
		public DailyCalories()
		{

		}

		public DailyCalories(float goalVal, float measurementVal) : base(goalVal, measurementVal)
		{

		}
	}

	public class DailyDisplayData
	{
		public DateTime dayOfWeek;

		public DailyActivity Activity;
		public DailyCalories Calories;
		public DailyHydration Hydration;
		public DailySteps Steps;
		public DailySleep Sleep;
		public DailyWeight Weight;

		/// <summary>
		/// Every metric object is created up front so callers can read GoalPercentage without null
		/// checks. The lists inside Hydration, Sleep and Steps are still null, and dayOfWeek keeps
		/// DateTime's default.
		/// </summary>
		public DailyDisplayData()
		{
			Activity = new DailyActivity();
			Calories = new DailyCalories();
			Hydration = new DailyHydration();
			Steps = new DailySteps();
			Sleep = new DailySleep();
			Weight = new DailyWeight();
		}

		public DailyDisplayData(DateTime date)
		{
			dayOfWeek = date;
			Activity = new DailyActivity();
			Calories = new DailyCalories();
			Hydration = new DailyHydration();
			Steps = new DailySteps();
			Sleep = new DailySleep();
			Weight = new DailyWeight();
		}
	}

	public class DailyHydration : DailyMeasurement
	{
		// Note: This list is not populated on WEEKLY TAB, need SetDay SDK call
		public List<DbDailyMeasurement> HourBasedMeasurements;

		public DailyHydration()
		{

		}

		public DailyHydration(float goalVal, float measurementVal) : base(goalVal, measurementVal)
		{

		}
	}

	public class DailySleep : DailyMeasurement
	{
		public List<DbDailyMeasurement> SleepPerEpoch;

		public DailySleep()
		{

		}

		public DailySleep(float goalVal, float measurementVal) : base(goalVal, measurementVal)
		{

		}
	}

	public class DailySteps : DailyMeasurement
	{
		public List<DbDailyMeasurement> StepsPerHour;

		public DailySteps()
		{

		}

		public DailySteps(float goalVal, float measurementVal) : base(goalVal, measurementVal)
		{

		}
	}

	public class DailyWeight : DailyMeasurement
	{
		/// <summary>
		/// Stays 0 unless the three-argument constructor is used; the weight bar chart treats every
		/// value other than 4 alike.
		/// </summary>
		public int MeasurementSubType;

		public DailyWeight()
		{
		}

		public DailyWeight(float goalVal, float mesurementVal)
			: base(goalVal, mesurementVal)
		{

		}

		public DailyWeight(float goalVal, float mesurementVal, int subType)
			: base(goalVal, mesurementVal)
		{
			MeasurementSubType = subType;
		}
	}

	public class WeeklyDisplayData
	{
		public UserAverageData UserAverageData;
		public List<DailyDisplayData> DisplayData;

		public WeeklyDisplayData()
		{
			DisplayData = new List<DailyDisplayData>();
		}

		/// <summary>
		/// Only the calendar date is compared, and if the list holds duplicates the first match
		/// wins.
		/// </summary>
		public DailyDisplayData GetDisplayDataForDay(DateTime date)
		{
			// filter out indifferent timezone (TimeOfDay)
			var  tempDailydata = DisplayData.FirstOrDefault(dd => DateTime.Compare(dd.dayOfWeek.Date, date.Date) == 0);
			// When no day matches, a zero-goal, zero-value day for the requested date is returned.
			// It is not added to DisplayData, so each call builds a new object.
			if (tempDailydata == null)
			{
				tempDailydata = new DailyDisplayData()
				{
					Activity = new DailyActivity (0, 0),
					Calories = new DailyCalories (0, 0),
					dayOfWeek = date,
					Hydration = new DailyHydration (0, 0),
					Sleep = new DailySleep (0, 0),
					Steps = new DailySteps (0, 0),
					Weight = new DailyWeight (0, 0),
				};
			}
			return tempDailydata;
		}
	}
}
