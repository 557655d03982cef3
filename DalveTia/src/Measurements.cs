namespace DalveTia
{
    /// <summary>
    /// The measurement types and subtypes as Converter numbers them on the app's side: ToDBMeasurementType and
    /// ToMeasurementType (and the subtype pair) are each other's inverse under these values, so a measurement
    /// sent to the service comes back with the type and subtype it was stored with.
    /// </summary>
    public static class Measurements
    {
        public enum MeasurementType
        {
            CaloriesBurned = 2,
            Steps = 3,
            ActivityRunning = 4,
            ActivityBiking = 5,
            Weight = 6,
            SleepTime = 9,
            Hydration = 10
        }

        public enum NutritionSubType
        {
            Fruit = 1,
            Dairy = 2,
            Grain = 3,
            Protein = 4,
            Vegetable = 5
        }

        public enum ActivitySubType
        {
            Cardio = 6,
            Strength = 7,
            Endurance = 8,
            Flexibility = 9
        }
    }
}
