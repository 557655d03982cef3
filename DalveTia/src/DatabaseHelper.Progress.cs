/*
 * Turns stored measurement records into chart and progress figures: hourly series for a day,
 * 20-minute sleep series with gap placeholders, daily goal percentages, Sunday-to-Saturday weekly
 * series, and all-time average, best, lowest and tracked-day counts. GetDailyBasedMeasurements is
 * the hub, and GetDailyProgress and GetWeeklyProgress call it for each day they need. In both
 * callers, sleep and activity minutes come from counting positive entries and multiplying by 20.
 * The evening-run method joins a day's records with a backward walk through the previous evening's
 * 20-minute slots. The query methods each open their own connection from the shared
 * connectionString and catch exceptions, returning whatever they had built.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SQLite;

namespace DalveTia
{
    public static partial class DatabaseHelper
    {

        /// <summary>
        /// Walks backwards from 23:39 through consecutive 20-minute slot starts (23:39, 23:19,
        /// 22:59, 22:39, ... down to 00:19). It collects the unbroken run of records whose start
        /// matches each slot and whose Value is below 255. Only hour and minute are compared, not
        /// the date; the one caller here passes only records starting on the day before. The walk
        /// stops at the first record that misses its slot, so if the newest record does not start
        /// at 23:39 the result is empty.
        /// </summary>
        private static List<DbDailyMeasurement> GetMidnightSleepMeasurements(List<DbMeasurement> sleepMeasurements)
        {
            // Newest first, so the first record checked must fill the 23:39 slot and each
            // following one the slot 20 minutes earlier.
            sleepMeasurements = sleepMeasurements.OrderByDescending(i => i.MeasurementStart).ToList();
            List<DbDailyMeasurement> result = new List<DbDailyMeasurement>();

            // Slot cursor, starting at the last slot start of the day.
            int hour = 23;
            int minute = 39;

            if (sleepMeasurements.Count > 0)
            {
                foreach (DbMeasurement sleepmeasurement in sleepMeasurements)
                {
                    // A second record for a slot already taken fails this test, because the cursor
                    // has already moved on, and so ends the run.
                    if (sleepmeasurement.MeasurementStart.Hour == hour && sleepmeasurement.MeasurementStart.Minute == minute && sleepmeasurement.Value<255)
                    {
                        DbDailyMeasurement dailyMeasure =new DbDailyMeasurement
                        {
                            SyncTime = sleepmeasurement.MeasurementStart,
                            Value = (float)sleepmeasurement.Value,
                            MeasurementType = sleepmeasurement.MeasurementTypeId,
                            MeasurementSubtype = sleepmeasurement.MeasurementSubtypeId
                        };

                        
                        result.Add(dailyMeasure);

                        // Steps the cursor back 20 minutes: minute cycles 39 → 19 → 59, and the
                        // hour drops on the 19 → 59 step, e.g. 23:19 becomes 22:59.
                        switch (minute)
                        {
                            case 39:
                                minute = 19;
                                break;
                            case 19:
                                minute = 59;
                                hour--;
                                break;
                            case 59:
                                minute = 39;
                                break;
                        }

                        // After the 00:19 slot the cursor moves to hour -1, so no earlier slot
                        // exists and the walk ends.
                        if (hour < 0)
                        {
                            break;
                        }
                    }
                    else
                    {
                        // Any gap, any start outside the expected slot, or a Value of 255 or more
                        // ends the run; earlier slots are not searched.
                        break;
                    }
                }
            }

            // Restores chronological order so the run can be placed in front of later entries.
            result = result.OrderBy(i => i.SyncTime).ToList();

            return result;
        }


        /// <summary>
        /// Converts the given day's records into daily entries ordered by end time. When the
        /// earliest record looks like a continuation of a 23:xx run from the evening before, the
        /// previous evening's slot run from GetMidnightSleepMeasurements is put in front of them.
        /// measurements is the pool searched for that run, and only its records starting on the day
        /// before currentDate are used.
        /// </summary>
        public static List<DbDailyMeasurement> GetDailyMeasurementsWithEveningRun(List<DbMeasurement> measurements, List<DbMeasurement> todaysMeasurements, DateTime currentDate, bool useStartTime = true)
        {
            List<DbDailyMeasurement> result = new List<DbDailyMeasurement>();

            // Sorted by MeasurementEnd; the first element decides whether the evening run is
            // fetched.
            List<DbMeasurement> newMeasurement = todaysMeasurements.OrderBy(i => i.MeasurementEnd).ToList();

            bool midnightMeasuresFound = false;


            // Midnight of the previous day, which opens the window [dayBefore, currentDate.Date).
            DateTime dayBefore = currentDate.AddDays(-1).Date;
            
            // Only records starting on the day before are candidates for the evening run.
            List<DbMeasurement> sleeps = (measurements.Where((s) => s.MeasurementStart >= dayBefore && s.MeasurementStart < currentDate.Date)).ToList();

            foreach (DbMeasurement measurement in newMeasurement)
            {
                // IndexOf returns the first position where Equals matches, so this branch handles
                // the earliest record of the sorted list.
                if (newMeasurement.IndexOf(measurement) == 0)
                {
                    // The earliest record must start in hour 23 at any minute except 59 and have a
                    // Value below 255. For example, a start of 23:39 qualifies, while 23:59 or
                    // 00:19 does not.
                    if (measurement.Value < 255 && measurement.MeasurementStart.Hour == 23 && measurement.MeasurementStart.Minute != 59)
                    {
                        midnightMeasuresFound = true;
                    }
                }

                DbDailyMeasurement newMeasure = new DbDailyMeasurement
                {
                    MeasurementType = measurement.MeasurementTypeId,
                    MeasurementSubtype = measurement.MeasurementSubtypeId,
                    SyncTime = measurement.MeasurementEnd,
                    Value = (float)measurement.Value
                };
                // When useStartTime is true, only the first entry takes its start time, so the
                // series begins where the first record began; every later entry uses its end time.
                if (result.Count == 0 && useStartTime)
                {
                    newMeasure.SyncTime = measurement.MeasurementStart;
                }

                result.Add(newMeasure);
            }
            // The evening run goes first and the day's entries follow unchanged; the joined list
            // is not re-sorted.
            if (midnightMeasuresFound)
            {
                //get midnight measurements
                List<DbDailyMeasurement> midnightMeasurements = GetMidnightSleepMeasurements(sleeps);
                midnightMeasurements.AddRange(result);
                result = midnightMeasurements;
            }
            return result;
        }

        //changes at middle of sleeping (witch took place, when switching from day to night)
        public static List<DbDailyMeasurement> GetDailyBasedMeasurements(int measurementType, DateTime date)
        {
            // The query spans all of dayBefore, currentDate and dayAfter by MeasurementEnd date,
            // so the sleep processing can see records on either side of the requested day.
            DateTime currentDate = date.Date;
            DateTime dayAfter = currentDate.AddDays(1).Date;
            DateTime dayBefore = currentDate.AddDays(-1).Date;

            List<DbDailyMeasurement> measurements = new List<DbDailyMeasurement>();
            try
            {

                SQLiteConnection sqlConnection = new SQLiteConnection(connectionString, false);

                // strftime keeps only the date part of MeasurementEnd. The bounds are passed as
                // "yyyy-MM-dd" strings, whose text order follows calendar order, and both bounds
                // are inclusive.
                List<DbMeasurement> allData = sqlConnection.Query<DbMeasurement>("SELECT * FROM DbMeasurement Where MeasurementTypeId=? and strftime('%Y-%m-%d',MeasurementEnd)>=? and strftime('%Y-%m-%d',MeasurementEnd)<=?",
                    measurementType.ToString(), dayBefore.ToString("yyyy-MM-dd"), dayAfter.ToString("yyyy-MM-dd"));
                // allData keeps deleted rows because the sleep branch passes it on; data is the
                // filtered set used for the hourly sums.
                List<DbMeasurement> data = allData.Where(m => !m.IsDeleted).ToList();

                // Food, water, calories and steps always produce exactly 24 hourly entries for the
                // requested day. Empty hours get the value 0. For types other than these and
                // sleep, the result is an empty list.
                if (measurementType == (byte)DBEnums.MeasurementType.Food || measurementType == (byte)DBEnums.MeasurementType.Water || measurementType == (byte)DBEnums.MeasurementType.Calories || measurementType == (byte)DBEnums.MeasurementType.Steps)
                {
                    List<DbMeasurement> dailyActivityData;
                    for (int i = 0; i < 24; i++)
                    {
                        // Buckets by the hour of MeasurementEnd within currentDate, so records
                        // from the neighbouring days fetched above drop out here. Example: a
                        // record ending at 14:45 lands in bucket 14.
                        dailyActivityData = data.Where(item => item.MeasurementEnd.Date == currentDate.Date && item.MeasurementEnd.Hour == i && !item.IsDeleted).ToList();

                        float value = 0;
                        if (dailyActivityData.Count > 0)
                            value = (float)dailyActivityData.Sum(item => item.Value);

                        DbDailyMeasurement dailyMeasurement = new DbDailyMeasurement
                        {
                            Hour = i,
                            MeasurementType = measurementType,
                            Value = value
                        };
                        measurements.Add(dailyMeasurement);
                    }
                    sqlConnection.Close();
                    return measurements;
                }
                else if (measurementType == (byte)DBEnums.MeasurementType.Sleep)
                {

                    // Sleep entries for the requested day from GetSleepMeasurements; its last
                    // argument differs from the day-after call below.
                    measurements = GetSleepMeasurements(allData, data, currentDate, true);

                    // Records starting before the midnight that ends the requested day. They are
                    // drawn from allData, so deleted rows are included.
                    List<DbMeasurement> measureDayAfterMidnight = allData.Where(m => m.MeasurementStart < dayAfter).ToList();
                    List<DbDailyMeasurement> measurementsDayAfter = GetSleepMeasurements(allData, measureDayAfterMidnight, dayAfter, false);

                    //Delete day after measurements fro starting date
                    foreach (DbDailyMeasurement measurement in measurementsDayAfter)
                    {
                        // Any entry that also appears in the next day's series, matched by an
                        // identical SyncTime, is removed from this day's list. Each day-after
                        // entry removes at most one match.
                        DbDailyMeasurement sleepMeasurement = measurements.Where(m => m.SyncTime == measurement.SyncTime).FirstOrDefault();

                        if (sleepMeasurement != null)
                        {
                            measurements.Remove(sleepMeasurement);
                        }
                    }

                    // The gap filling below relies on ascending SyncTime.
                    measurements = measurements.OrderBy(m => m.SyncTime).ToList();

                    //insert empty sleep measurements
                    List<DbDailyMeasurement> tempList = new List<DbDailyMeasurement>();
                    // Copies each entry and, between neighbours more than one 20-minute slot
                    // apart, inserts placeholder entries for the missing slots. The last entry is
                    // appended after the loop.
                    for (int i = 0; i < measurements.Count - 1; i++)
                    {
                        tempList.Add(measurements[i]);
                        // Counts whole 20-minute slots between neighbours, truncated. Example:
                        // 23:00 and 00:20 are 80 minutes apart, so diff is 4 and three
                        // placeholders are inserted; 23:00 and 23:35 give diff 1 and none.
                        int diff = (int)((measurements[i + 1].SyncTime - measurements[i].SyncTime).TotalMinutes / 20);
                        if (diff > 1)
                        {
                            // Every placeholder gets the same SyncTime, five minutes after the
                            // entry before the gap, and copies that entry's type, subtype and
                            // Hour. Value -1 keeps placeholders out of the Value > 0 counts used
                            // for sleep minutes.
                            for (int j = 1; j < diff; j++)
                            {
                                tempList.Add(new DbDailyMeasurement
                                {
                                    MeasurementType = measurements[i].MeasurementType,
                                    MeasurementSubtype = measurements[i].MeasurementSubtype,
                                    Hour = measurements[i].Hour,
                                    SyncTime = measurements[i].SyncTime.AddMinutes(5),
                                    Value = -1
                                });
                            }
                        }
                    }


                    // The loop stops one short of the end, so the last entry is added here; with
                    // no entries the result stays empty.
                    if (measurements.Count > 0)
                    {
                        tempList.Add(measurements.ElementAt(measurements.Count - 1));
                    }
                    measurements = tempList;
                }

                sqlConnection.Close();
            }
            catch (Exception e)
            {
                // The exception is only written to the console, and the caller receives whatever
                // measurements held at that point, possibly empty or partly built.
                System.Console.WriteLine(e.Message);
            }
            return measurements;
        }

        /// <summary>
        /// Builds one day's progress against goals: steps, sleep minutes, hydration, nutrition
        /// share, activity minutes, latest weight and burned calories. If goals is null, a fresh
        /// DbDailyProgress comes back with nothing filled in. Each percent is set only when its
        /// goal is non-zero, so a zero goal leaves that percent at its default. When sleepMoves is
        /// given, it replaces the sleep series lookup.
        /// </summary>
        public static DbDailyProgress GetDailyProgress(DateTime date, DbGoalValues goals, List<DbDailyMeasurement> sleepMoves = null)
        {
            DbDailyProgress dailyProgress = new DbDailyProgress();

            //No goal values for this date
            if (goals == null)
            {
                return dailyProgress;
            }

            //steps
            List<DbMeasurement> steps = GetDailySteps(date);
            // Sum of all step records for the day; the same list feeds the activity count further
            // down.
            decimal stepsValue = steps.Sum(i => i.Value);
            decimal stepsPercent;
            if (goals.StepsGoal != 0)
            {
                // Decimal division, then truncation: 7,500 steps against a goal of 10,000 give 75,
                // and above the goal the percent exceeds 100.
                stepsPercent = stepsValue * 100 / goals.StepsGoal;
                dailyProgress.StepsPercent = (int)stepsPercent;
            }
            dailyProgress.StepsValue = (int)stepsValue;

            //sleeptime
            List<DbDailyMeasurement> sleepDailyMeasurements = new List<DbDailyMeasurement>();
            if (sleepMoves != null)
            {
                sleepDailyMeasurements = sleepMoves;
            }
            else
            {
                sleepDailyMeasurements = GetDailyBasedMeasurements(((byte)DBEnums.MeasurementType.Sleep), date);
            }
            int sleepTimeValue = 0;
            if (sleepDailyMeasurements != null && sleepDailyMeasurements.Count > 0)
            {
                // Each positive entry counts as one 20-minute slot; placeholders (-1) and zero
                // entries are not counted. Example: 24 positive entries give 480 minutes.
                int sleepCount = sleepDailyMeasurements.Where(i => i.Value > 0).Count();
                sleepTimeValue = sleepCount * 20;
            }
            double sleepTimePercent;
            if (goals.SleepTimeGoal != 0)
            {
                sleepTimePercent = sleepTimeValue * 100d / goals.SleepTimeGoal;
                dailyProgress.SleepTimePercent = (int)sleepTimePercent;
            }
            dailyProgress.SleepTimeValue = sleepTimeValue;
            //hydration
            List<DbDailyMeasurement> hydrationDailyMeasurements = GetDailyBasedMeasurements(((byte)DBEnums.MeasurementType.Water), date);
            if (hydrationDailyMeasurements != null)
            {
                float hydrationValue = hydrationDailyMeasurements.Sum(i => i.Value);
                if(goals.HydrationGoal != 0)
                {
                    // Both amounts pass through the same MeasurementsHelper conversion before
                    // dividing, and the result is rounded rather than truncated.
                    double hydrationPercent = MeasurementsHelper.GetImperialHydrationNumber(hydrationValue)*100d/MeasurementsHelper.GetImperialHydrationNumber(goals.HydrationGoal);
                    dailyProgress.HydrationPercent = (int)(Math.Round(hydrationPercent));
                }
                // The stored value is the unconverted sum, truncated to an int.
                dailyProgress.HydrationValue = (int)hydrationValue;
            }
            else
            {
                dailyProgress.HydrationValue = 0;
            }

            //Nutrition
            int age = 1;
            // Without a current user, the default targets are computed for age 1 and male.
            DBUser currentUser = GetCurrentUser();
            bool isMale = true;
            if (currentUser != null)
            {
                age = currentUser.Age;
                isMale = currentUser.Gender==((byte)DBEnums.Gender.Male);
            }
            float grainsGoal;
            float VegetablesGoal;
            float DairyGoal;
            float protientGoal;
            float fruitsgoal;

            // Stored goals are used once nutrition goals have been set. Otherwise, targets come
            // from GalriVel.CommonBusiness using gender and age, with dairy using age only.
            if (GlobalBundle.IsNutritionGoalsSet)
            {
                grainsGoal = goals.NutritionGrainGoal;
                VegetablesGoal = goals.NutritionVegetableGoal;
                DairyGoal = goals.NutritionDairyGoal;
                protientGoal = goals.NutritionProteinGoal;
                fruitsgoal = goals.NutritionFruitGoal;
            }
            else
            {
                grainsGoal = GalriVel.CommonBusiness.GrainsTarget(isMale, age);
                VegetablesGoal = GalriVel.CommonBusiness.VegetablesTarget(isMale, age);
                DairyGoal = GalriVel.CommonBusiness.DairyTarget(age);
                protientGoal = GalriVel.CommonBusiness.ProteinsTarget(isMale, age);
                fruitsgoal = GalriVel.CommonBusiness.FruitsTarget(isMale, age);
            }

            List<DbMeasurement> grainItems = GetDailyNutritionSubtype(date, DBEnums.MeasureSubtype.Grains);
            float grainValue = 0;
            if (grainItems != null)
            {
                grainValue = (float)grainItems.Sum(i => i.Value);
            }

            List<DbMeasurement> fruitItems = GetDailyNutritionSubtype(date, DBEnums.MeasureSubtype.Fruits);
            float fruitsValue = (float)fruitItems.Sum(i => i.Value);

            List<DbMeasurement> dairyItems = GetDailyNutritionSubtype(date, DBEnums.MeasureSubtype.Dairy);
            float dairyValue = 0;
            if (dairyItems != null)
            {
                dairyValue = (float)dairyItems.Sum(i => i.Value);
            }

            List<DbMeasurement> vegetablesItems = GetDailyNutritionSubtype(date, DBEnums.MeasureSubtype.Vegetables);
            float vegetablesValue = 0;
            if (vegetablesItems != null)
            {
                vegetablesValue = (float)vegetablesItems.Sum(i => i.Value);
            }

            List<DbMeasurement> proteinItems = GetDailyNutritionSubtype(date, DBEnums.MeasureSubtype.Proteins);
            float proteinValue = 0;
            if (proteinItems != null)
            {
                proteinValue = (float)proteinItems.Sum(i => i.Value);
            }

            // One combined figure: the intake of all five groups over the goals of all five
            // groups, as a rounded percent, not an average of separate percents. Example: intake
            // 3+2+2+3+5 = 15 against goals 6+2+3+3+6 = 20 gives 75.
            dailyProgress.NutritionValue = (int)Math.Round((grainValue + fruitsValue + dairyValue + vegetablesValue + proteinValue) * 100d / (grainsGoal + fruitsgoal + DairyGoal + VegetablesGoal + protientGoal));
            // The percent is the same number as the value.
            dailyProgress.NutritionPercent = (int)dailyProgress.NutritionValue;

            //activity
            List<DbMeasurement> dailySessions = steps;
            // Activity reuses the step records: each record with a positive value counts as 20
            // minutes, so 9 such records give 180.
            if (dailySessions != null && dailySessions.Count > 0)
            {
                int activityCount = dailySessions.Where(i => i.Value > 0).Count();
                int activityValue = activityCount * 20;
                double activityPercent;
                if (goals.ActivityGoal != 0)
                {
                    activityPercent = activityValue*100d/goals.ActivityGoal;
                    dailyProgress.ActivityPercent = (int)activityPercent;
                }
                dailyProgress.ActivityValue = activityValue;
            }
            //weight
            DbMeasurement lastWeightMeasurement = GetLastWeightForDate(date);
            // Weight has no goal percent; the value is the last weight record for the date.
            dailyProgress.WeightPercent = 0;
            dailyProgress.WeightValue = (float)lastWeightMeasurement.Value;

            //CalBurned
            List<DbDailyMeasurement> burnedCalMeasurements = GetDailyBasedMeasurements(((byte)DBEnums.MeasurementType.Calories), date);
            // The calories total is the sum of the 24 hourly buckets, truncated, and its percent
            // is truncated too.
            if (burnedCalMeasurements != null && burnedCalMeasurements.Count > 0)
            {
                int calValue = (int)burnedCalMeasurements.Sum(i => i.Value);
                if (goals.CaloriesBurnedGoal != 0)
                {
                    dailyProgress.CaloriesPercent = (int)(calValue*100d/goals.CaloriesBurnedGoal);
                }
                dailyProgress.CaloriesBurnedValue = calValue;
            }

            return dailyProgress;
        }

        /// <summary>
        /// Looks up the goals stored for the date and delegates; with no goals the progress comes
        /// back empty.
        /// </summary>
        public static DbDailyProgress GetDailyProgress(DateTime date)
        {

            DbGoalValues goals = GetGoalValuesForDate(date);

            DbDailyProgress dailyProgress = GetDailyProgress(date, goals);
            return dailyProgress;
        }


        /// <summary>
        /// Builds one entry per day, in order, for the Sunday-to-Saturday week that contains date.
        /// Sleep days hold minutes (positive 20-minute entries × 20), and activity days hold
        /// minutes from positive step records. Weight days hold the last weight for that date, and
        /// other types hold the day's sum of hourly buckets. ListCurrent carries the hourly list
        /// only for types other than activity and weight.
        /// </summary>
        public static List<DbDailyMeasurement> GetWeeklyProgress(DateTime date, DBEnums.MeasurementType type)
        {
            List<DbDailyMeasurement> weeklyItems = new List<DbDailyMeasurement>();
            try
            {
                // DayOfWeek numbers Sunday as 0, so this is how many days date lies after the
                // week's Sunday.
                int dayPosition = (int)date.DayOfWeek;

                List<DateTime> sevenDays = new List<DateTime>();
                // Adds the week's Sunday through date itself; the second loop adds the following
                // days up to Saturday. Example: for a Wednesday dayPosition is 3, giving Sun–Wed
                // here and Thu–Sat below, seven days in all. Each date keeps date's time of day.
                for (int i = 0; i <= dayPosition; i++)
                {
                    DateTime newDate = date.AddDays(-(dayPosition - i));
                    sevenDays.Add(newDate);
                }
                for (int i = 1; i < 7 - dayPosition; i++)
                {
                    DateTime newDate = date.AddDays(i);
                    sevenDays.Add(newDate);
                }
                foreach(DateTime currentDate in sevenDays){
                    // Types with hourly or sleep series go through GetDailyBasedMeasurements;
                    // activity and weight are handled separately below.
                    if (type != DBEnums.MeasurementType.Activity && type != DBEnums.MeasurementType.Weight)
                    {
                    List<DbDailyMeasurement> hourlyBasedMeasurements = GetDailyBasedMeasurements((byte)type, currentDate);
                    float value = 0;
                    if (type == DBEnums.MeasurementType.Sleep)
                    {
                        int sleepValue =0;
                        if (hourlyBasedMeasurements.Count > 0)
                        {
                            int sleepCount = hourlyBasedMeasurements.Where(i => i.Value > 0).Count();
                            sleepValue = sleepCount * 20;
                        }

                        value = sleepValue;
                    }
                    else
                    {
                        value = hourlyBasedMeasurements.Sum(i => i.Value);
                    }
                                            
                    DbDailyMeasurement currentday = new DbDailyMeasurement
                    {
                        Value=value,
                        SyncTime = currentDate,
                        MeasurementType = (byte)type,
                        ListCurrent = hourlyBasedMeasurements
                    };
                    weeklyItems.Add(currentday);
                    }
                    else if (type == DBEnums.MeasurementType.Activity)
                    {
                        List<DbMeasurement> dailySessions = GetDailySteps(currentDate);
                        int activityValue =0;
                        if (dailySessions.Count > 0)
                        {
                            int activityCount = dailySessions.Where(i => i.Value > 0).Count();
                            activityValue = activityCount * 20;
                        }

                        DbDailyMeasurement currentday = new DbDailyMeasurement
                        {
                            Value = activityValue,
                            SyncTime = currentDate,
                            MeasurementType = (byte)type
                        };
                        weeklyItems.Add(currentday);
                    }
                    else if (type == DBEnums.MeasurementType.Weight)
                    {
                        DbMeasurement lastWeightMeasurement = GetLastWeightForDate(currentDate);
                        // For weight, SyncTime is the record's synchronization time, not the
                        // calendar day being filled.
                        DbDailyMeasurement currentday = new DbDailyMeasurement
                        {
                            Value = (float)lastWeightMeasurement.Value,
                            SyncTime = lastWeightMeasurement.SynchronizationTime,
                            MeasurementType = lastWeightMeasurement.MeasurementTypeId
                        };
                        weeklyItems.Add(currentday);
                    }
                }
            }
            catch (Exception e)
            {
                // Errors are printed and the days built so far are returned, so the list can hold
                // fewer than seven entries.
                System.Console.WriteLine(e.Message);
            }
            return weeklyItems;
        }

        /// <summary>
        /// Plain mean over the returned days, including days whose value is 0. An empty list gives
        /// 0 divided by 0, which for float is NaN.
        /// </summary>
        public static float GetWeeklyAverage(DateTime date, DBEnums.MeasurementType type)
        {
            List<DbDailyMeasurement> items = GetWeeklyProgress(date, type);
            float sumValue = items.Sum(i => i.Value);
            return sumValue / items.Count;
        }

        /// <summary>
        /// Average of all stored daily totals for the type; any exception is swallowed and 0 is
        /// returned.
        /// </summary>
        public static decimal GetPersonalAverage(DBEnums.MeasurementType type)
        {
            decimal value = 0;
            try
            {
                SQLiteConnection sqlConnection = new SQLiteConnection(connectionString, false);

                // The type id is passed as text, and the column aliases map onto Wrapper's Value
                // and Count.
                List<Wrapper> query = sqlConnection.Query<Wrapper>("Select avg(DailyTotal) as 'Value',Count(*) as 'Count' FROM DBDailyTotal Where MeasurementTypeId=?", ((byte)type).ToString());

                Wrapper item = query.FirstOrDefault();

                if (item != null)
                {
                    value = item.Value;
                }

                sqlConnection.Close();
            }
            catch (Exception e)
            {
            }
            return value;
        }

        /// <summary>
        /// Highest value for the type, with the date it was reached. Daily types use the largest
        /// stored daily total. Weight uses the heaviest weight record, then the user's stored
        /// weight if that is higher. Exceptions are swallowed, and the result keeps whatever was
        /// set before the error, at least the type id.
        /// </summary>
        public static DBDailyTotal GetPersonalBest(DBEnums.MeasurementType type)
        {
            DBDailyTotal result = new DBDailyTotal
            {
                
                MeasurementTypeId = (byte)type
                
            };

            try
            {
                SQLiteConnection sqlConnection = new SQLiteConnection(connectionString, false);

                //weight is measured dicreetly so not in daily manner as steps, water or food for example
                if (type != DBEnums.MeasurementType.Weight)
                {
                    // With max() as the only aggregate, SQLite takes the bare Date column from the
                    // row holding the maximum, so the date belongs to the best day.
                    List<Wrapper> query = sqlConnection.Query<Wrapper>("Select max(DailyTotal) as 'Value',Date as 'Date' FROM DBDailyTotal Where MeasurementTypeId=?", ((byte)type).ToString());

                    Wrapper item = query.FirstOrDefault();

                    if (item != null)
                    {
                        result.DailyTotal = (float)item.Value;
                        result.Date = Convert.ToDateTime(item.Date);
                    }

                }
                else
                {
                    
                    List<DbMeasurement> sqlResult = GetAllWeightMeasurements().ToList();

                    // DefaultIfEmpty keeps Max from throwing when there are no records. In that
                    // case best is 0, no item matches, and DailyTotal keeps its initial value.
                    decimal best = sqlResult.Select(i => i.Value).DefaultIfEmpty(0).Max();
                    DbMeasurement item = sqlResult.Where(i => i.Value == best).FirstOrDefault();

                    if (item != null)
                    {
                        result.DailyTotal = (float)item.Value;
                        result.Date = item.MeasurementEnd;
                    }
                    
                }

                // The user's stored weight and registration date act as one more weight reading
                // and replace the best found when larger.
                if (type == DBEnums.MeasurementType.Weight)
                {
                    DBUser currentUser = GetCurrentUser();
                    if (result.DailyTotal < (float)currentUser.Weight)
                    {
                        result.DailyTotal = (float)currentUser.Weight;
                        result.Date = currentUser.RegistrationDate;
                    }
                }

                sqlConnection.Close();
            }
            catch (Exception e)
            {
            }
            return result;
        }

        /// <summary>
        /// Mirror of GetPersonalBest using the smallest daily total or the lightest weight record;
        /// the user's stored weight replaces the result when it is smaller.
        /// </summary>
        public static DBDailyTotal GetPersonalLowestResult(DBEnums.MeasurementType type)
        {
            DBDailyTotal result = new DBDailyTotal
            {
                
                MeasurementTypeId = (byte)type
                
            };

            try
            {
                SQLiteConnection sqlConnection = new SQLiteConnection(connectionString, false);

                //weight is measured dicreetly so not in daily manner as steps, water or food for example
                if (type != DBEnums.MeasurementType.Weight)
                {
                    // As with max(), SQLite takes the bare Date from the row holding the minimum.
                    List<Wrapper> query = sqlConnection.Query<Wrapper>("Select min(DailyTotal) as 'Value',Date as 'Date' FROM DBDailyTotal Where MeasurementTypeId=?", ((byte)type).ToString());

                    Wrapper item = query.FirstOrDefault();

                    if (item != null)
                    {
                        result.DailyTotal = (float)item.Value;
                        result.Date = Convert.ToDateTime(item.Date);
                    }

                }
                else
                {
                    
                     List<DbMeasurement> sqlResult = GetAllWeightMeasurements().ToList();

                    // With no weight records, best is 0 and nothing matches, so DailyTotal keeps
                    // its initial value going into the comparison below.
                    decimal best = sqlResult.Select(i => i.Value).DefaultIfEmpty(0).Min();
                    DbMeasurement item = sqlResult.Where(i => i.Value == best).FirstOrDefault();

                    if (item != null)
                    {
                        result.DailyTotal = (float)item.Value;
                        result.Date = item.MeasurementEnd;
                    }
                    
                }

                // The user's stored weight replaces the result only when it is lower.
                if (type == DBEnums.MeasurementType.Weight)
                {
                    DBUser currentUser = GetCurrentUser();
                    if (result.DailyTotal > (float)currentUser.Weight)
                    {
                        result.DailyTotal = (float)currentUser.Weight;
                        result.Date = currentUser.RegistrationDate;
                    }
                }

                sqlConnection.Close();
            }
            catch (Exception e)
            {
            }
            return result;
        }

        /// <summary>
        /// Counts the distinct dates on which the type has at least one daily total above zero;
        /// returns 0 when there are none or on any exception.
        /// </summary>
        public static int GetTrackRate(DBEnums.MeasurementType type)
        {
            int result = 0;
            try
            {
                SQLiteConnection sqlConnection = new SQLiteConnection(connectionString, false);

                // Grouping by Date in the subquery leaves one row per qualifying date, so several
                // totals on the same date count once.
                List<Wrapper> query = sqlConnection.Query<Wrapper>("Select Count(*) as 'Count' FROM (Select * FROM DBDailyTotal Where MeasurementTypeId=? and DailyTotal>0 group by Date)", ((byte)type).ToString());

                Wrapper item = query.FirstOrDefault();

                if (item != null)
                {
                    result = item.Count;
                }

                sqlConnection.Close();
            }
            catch (Exception e)
            {
            }
            return result;
        }
    }
}
