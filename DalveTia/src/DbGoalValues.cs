/*
 * Stores goal targets per category, with nutrition split into five food groups (grain, fruit,
 * dairy, vegetable, protein) as floats, while steps, calories burned, hydration, sleep time and
 * activity are integers. Each property simply gets and sets its backing field, and every target
 * defaults to zero until set.
 */
namespace DalveTia
{
	public class DbGoalValues {
		
		private int stepsGoal;
		private int caloriesBurnedGoal;
		private float weightGoal;
		private int hydrationGoal;
		private int sleepTimeGoal;
		private int activityGoal;
		/// <summary>
		/// The five nutrition goals replace a single nutrition total, so a consumer has to combine
		/// them itself if it needs one.
		/// </summary>
		private float nutritionGrainGoal;
		private float nutritionFruitGoal;
		private float nutritionDairyGoal;
		private float nutritionVegetableGoal;
		private float nutritionProteinGoal;
		
		public int StepsGoal {
			get {
				return stepsGoal;
			}
			set {
				stepsGoal = value;
			}
		}

		public int CaloriesBurnedGoal {
			get {
				return caloriesBurnedGoal;
			}
			set {
				this.caloriesBurnedGoal = value;
			}
		}

		public float WeightGoal {
			get {
				return weightGoal;
			}
			set {
				this.weightGoal = value;
			}
		}

		public int HydrationGoal {
			get {
				return hydrationGoal;
			}
			set {
				this.hydrationGoal = value;
			}
		}

		public int SleepTimeGoal {
			get {
				return sleepTimeGoal;
			}
			set {
				this.sleepTimeGoal = value;
			}
		}

		public int ActivityGoal {
			get {
				return activityGoal;
			}
			set {
				this.activityGoal = value;
			}
		}

		public float NutritionGrainGoal {
			get {
				return nutritionGrainGoal;
			}
			set {
				this.nutritionGrainGoal = value;
			}
		}

		public float NutritionFruitGoal {
			get {
				return nutritionFruitGoal;
			}
			set {
				this.nutritionFruitGoal = value;
			}
		}

		public float NutritionDairyGoal {
			get {
				return nutritionDairyGoal;
			}
			set {
				this.nutritionDairyGoal = value;
			}
		}

		public float NutritionVegetableGoal {
			get {
				return nutritionVegetableGoal;
			}
			set {
				this.nutritionVegetableGoal = value;
			}
		}

		public float NutritionProteinGoal {
			get {
				return nutritionProteinGoal;
			}
			set {
				this.nutritionProteinGoal = value;
			}
		}
	}
}
