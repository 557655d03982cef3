using System.Linq;

namespace DBEnums
{
    //Membership status
    public enum MembershipStatus : byte
    {
        /// <summary>
        /// Numbers are shared with stored data and the backend; changing an existing value changes
        /// how saved records are read.
        /// </summary>
        Requested = 1,		// Request submitted
        Confirmed = 2,		// Request confirmed
        Banned = 3,		// Request denied
        Admin = 4, // May not remove
        Invited = 5, // Friend request for example from SMS
        Creator = 6	// group or person creator
    }

    public enum FriendshipStatus : byte
    {
        Requested = 1,		// Request submitted
        Confirmed = 2,		// Request confirmed
        Ignored = 3,		// Request ignored
    }
    /// <summary>
    /// Backed by int, unlike most enums here, which use byte.
    /// </summary>
    public enum NotificationStatus : int
    {
        New = 1,
        Accepted = 2,
        Confirmed = 3,
        Declined = 4
    }

    public enum NotificationType : int
    {
        SystemInfo = 1,
        AdminAlert = 2,
        AdminInfo = 3,
        DeviceAlert = 4,
        DeviceInfo = 5,
        JoinGroupRequest = 6,
        JoinGroupInvitation = 7,
        FriendRequest = 8,
        PopulationUpdate = 9,
        JoinedGroup = 10,
    }

    //Measurement unit
    public enum MeasurementUnit : byte
    {
        Metric = 1,
        Imperial = 2,
        // Steps and values that have no unit.
        Count = 3,
        Value = 4
    }

    //Device type
    public enum DeviceType : byte
    {
        /// <summary>
        /// Only this enum uses 0, as its none value; in the others a default of 0 matches no
        /// member.
        /// </summary>
        None = 0,
        Band = 1,
        Scale = 2,
        PillOrganiser = 3
    }

    public enum Provider : byte
    {
        Google = 1,
        Facebook = 2,
        iCloud = 3,
        Dedicated = 4
    }

    public enum Gender : byte
    {
        Male = 1,
        Female = 2
    }

    //Visibility
    public enum Visibility : byte
    {
        Public = 1,
        FriendsOnly = 2,
        Private = 3
    }

    public enum GoalType : byte
    {
        CalorieBurn = 1,
        Hydration = 2,
        Sleep = 3,
        Steps = 4,
        Weight = 5,
        Activity = 6,
        NutritionGrain = 7,
        NutritionFruit = 8,
        NutritionDairy = 9,
        NutritionVegetable = 10,
        NutritionProtein = 11,
        // Other names the code uses for the same goals.
        Calories = CalorieBurn,
        Grain = NutritionGrain,
        Fruit = NutritionFruit,
        Dairy = NutritionDairy,
        Vegatable = NutritionVegetable,
        Protein = NutritionProtein,
        SleepDuration = Sleep,
        ModerateOrGreaterActivity = Activity,
        WeightLoseOrGain = Weight,
        NutritionGeneral = CalorieBurn,
        // Kinds of team challenge a team's goal list may name; no goal of this app has them.
        Time = 12,
        Event = 13,
        Sponsor = 14,
        Recurring = 15,
        Donation = 16,
        Basic = 17
    }

    public enum GoalSubtype : byte
    {
        /// <summary>
        /// Goal direction for a goal, either losing or gaining.
        /// </summary>
        Loose = 1,
        Gain = 2
    }

    public enum MeasurementType : byte
    {
        Activity = 1,
        Hydration = 2,
        Sleep = 3,
        Steps = 4,
        Weight = 5,
        Calories = 6,
        SleepMinutes = 7,
        SleepMovement = 8,
        Fat = 9,
        Nutrition = 10,
        // Other names the code uses for the same types.
        Food = Nutrition,
        MealsServings = Nutrition,
        Water = Hydration,
        StepCount = Steps,
        CaloriesBurn = Calories,
        SleepState = Sleep
    }

    public enum MeasureSubtype : byte
    {
        //Sleep
        Light = 1,
        Medium = 2,
        Deep = 3,
        //Weight
        Scale = 4,
        //Nutrition
        Grains = 5,
        Fruits = 6,
        Dairy = 7,
        Vegetables = 8,
        Proteins = 9,
        // Other names the code uses for the same subtypes.
        Grain = Grains,
        Fruit = Fruits,
        Vegatable = Vegetables,
        Protein = Proteins
    }

    /// <summary>Sleep movement subtypes as the int codes stored with a sleep measurement.</summary>
    public static class SleepMovements
    {
        public const int Light = (int)MeasureSubtype.Light;
        public const int Medium = (int)MeasureSubtype.Medium;
        public const int Deep = (int)MeasureSubtype.Deep;
    }

    public enum CallerApp : byte
    {
        Fitness = 1,
        Medical = 2,
        AdminSite = 3,
        PharmacistSite = 4
    }
}
