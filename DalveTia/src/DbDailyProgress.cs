/*
 * Holds daily progress for seven categories (steps, calories, weight, hydration, sleep, activity,
 * nutrition), each as a percentage paired with a raw value. The properties only store and return
 * what they are given, with no computation, clamping or validation.
 */
namespace DalveTia
{
	public class DbDailyProgress {
		/// <summary>
		/// Percentages are whole numbers and are not limited to 0 to 100 here; whoever fills them
		/// decides the range.
		/// </summary>
		private int stepsPercent;
		private int caloriesPercent;
		private int weightPercent;
		private int hydrationPercent;
		private int sleepTimePercent;
		private int activityPercent;
		private int nutritionPercent;
		
		/// <summary>
		/// Raw totals matching the percentages above; weight is the only float, while the other six
		/// are integers.
		/// </summary>
		private int stepsValue;
		private int caloriesBurnedValue;
		private float weightValue;
		private int hydrationValue;
		private int sleepTimeValue;
		private int activityValue;
		private int nutritionValue;
		
		public int StepsPercent {
			get {
				return stepsPercent;
			}
			set {
				this.stepsPercent = value;
			}
		}

		public int CaloriesPercent {
			get {
				return caloriesPercent;
			}
			set {
				this.caloriesPercent = value;
			}
		}

		public int WeightPercent {
			get {
				return weightPercent;
			}
			set {
				this.weightPercent = value;
			}
		}

		public int HydrationPercent {
			get {
				return hydrationPercent;
			}
			set {
				this.hydrationPercent = value;
			}
		}

		public int SleepTimePercent {
			get {
				return sleepTimePercent;
			}
			set {
				this.sleepTimePercent = value;
			}
		}

		public int ActivityPercent {
			get {
				return activityPercent;
			}
			set {
				this.activityPercent = value;
			}
		}

		public int NutritionPercent {
			get {
				return nutritionPercent;
			}
			set {
				this.nutritionPercent = value;
			}
		}
		
		public int StepsValue {
			get {
				return stepsValue;
			}
			set {
				this.stepsValue = value;
			}
		}

		public int CaloriesBurnedValue {
			get {
				return caloriesBurnedValue;
			}
			set {
				this.caloriesBurnedValue = value;
			}
		}

		public float WeightValue {
			get {
				return weightValue;
			}
			set {
				this.weightValue = value;
			}
		}

		public int HydrationValue {
			get {
				return hydrationValue;
			}
			set {
				this.hydrationValue = value;
			}
		}

		public int SleepTimeValue {
			get {
				return sleepTimeValue;
			}
			set {
				this.sleepTimeValue = value;
			}
		}

		public int ActivityValue {
			get {
				return activityValue;
			}
			set {
				this.activityValue = value;
			}
		}

		public int NutritionValue {
			get {
				return nutritionValue;
			}
			set {
				this.nutritionValue = value;
			}
		}
	}
}
