using Com.Nostra13.Universalimageloader.Utils;
using Pivotal.Core.DTO.ProjectLayerDTOs;
using GalriVel;

namespace DalveTia
{
    /// <summary>
    /// Groups the per-metric averages. Every field is created in the constructor, so none is null
    /// after construction.
    /// </summary>
    public class UserAverageData
    {
        /// <summary>
        /// Average of the respective measurement for user this week (usually 7 days)
        /// </summary>
        public AverageActivity AvgActivity;

        /// <summary>
        /// Average of the respective measurement for user this week (usually 7 days)
        /// </summary>
        public AverageCalories AvgCalories;

        /// <summary>
        /// Average of the respective measurement for user this week (usually 7 days)
        /// </summary>
        public AverageHydration AvgHydration;

        /// <summary>
        /// Average of the respective measurement for user this week (usually 7 days)
        /// </summary>
        public AverageSteps AvgSteps;

        /// <summary>
        /// Average of the respective measurement for user this week (usually 7 days)
        /// </summary>
        public AverageSleep AvgSleep;

        /// <summary>
        /// Average of the respective measurement for user this week (usually 7 days)
        /// </summary>
        public AverageWeight AvgWeight;

        public UserAverageData()
        {
            AvgActivity = new AverageActivity();
            AvgCalories = new AverageCalories();
            AvgHydration = new AverageHydration();
            AvgSteps = new AverageSteps();
            AvgSleep = new AverageSleep();
            AvgWeight = new AverageWeight();
        }
    }


    /// <summary>
    /// The base class for the per-metric figures. All values are ints that start at 0, so 0 can
    /// mean either no data or a real zero.
    /// </summary>
    public class AverageMeasurements
    {
        /// <summary>
        /// Average of the respective measurement for user this week (usually 7 days)
        /// </summary>
        public int WeekAverage;

        /// <summary>
        /// Comparation between this week average and this week before average (usually 14 days ago)
        /// </summary>
        public int VSweekBefore;

        /// <summary>
        /// Personal average over all the users measurements
        /// </summary>
        public int PersonalAverage;

        /// <summary>
        /// Average over all the respective measurements for all users in USER Group
        /// </summary>
        public int UserGroupAverage;

        /// <summary>
        /// All the time best value for user in respective measurement
        /// </summary>
        public int PersonalBest;

        public AverageMeasurements()
        {
            WeekAverage = 0;
            VSweekBefore = 0;
            PersonalAverage = 0;
            UserGroupAverage = 0;
            PersonalBest = 0;
        }
    }

    public class AverageActivity : AverageMeasurements
    {
        public AverageActivity()
            : base()
        {

        }
    }
    public class AverageCalories : AverageMeasurements
    {
        public AverageCalories()
            : base()
        {

        }
    }
    public class AverageHydration : AverageMeasurements
    {
        public AverageHydration()
            : base()
        {

        }
    }
    public class AverageSleep : AverageMeasurements
    {
        public AverageSleep()
            : base()
        {

        }
    }
    public class AverageSteps : AverageMeasurements
    {
        public AverageSteps()
            : base()
        {

        }
    }
    public class AverageWeight : AverageMeasurements
    {
        public AverageWeight()
            : base()
        {

        }
    }
}
