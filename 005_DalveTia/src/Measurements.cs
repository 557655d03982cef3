namespace DalveTia
{
    /// <summary>
    /// The app's measurement types and subtypes as Converter maps the service's ids onto them; they
    /// are the codes the app's database stores (DBEnums).
    /// </summary>
    public static class Measurements
    {
        public enum MeasurementType
        {
            ActivityRunning = (int)DBEnums.MeasurementType.Activity,
            ActivityBiking = (int)DBEnums.MeasurementType.Activity,
            Hydration = (int)DBEnums.MeasurementType.Hydration,
            SleepTime = (int)DBEnums.MeasurementType.Sleep,
            Steps = (int)DBEnums.MeasurementType.Steps,
            Weight = (int)DBEnums.MeasurementType.Weight,
            CaloriesBurned = (int)DBEnums.MeasurementType.Calories
        }

        public enum NutritionSubType
        {
            Grain = (int)DBEnums.MeasureSubtype.Grains,
            Fruit = (int)DBEnums.MeasureSubtype.Fruits,
            Dairy = (int)DBEnums.MeasureSubtype.Dairy,
            Vegetable = (int)DBEnums.MeasureSubtype.Vegetables,
            Protein = (int)DBEnums.MeasureSubtype.Proteins
        }

        /// <summary>Activity subtypes have no code of their own in the app's database.</summary>
        public enum ActivitySubType
        {
            Cardio = 10,
            Strength,
            Endurance,
            Flexibility
        }
    }
}
