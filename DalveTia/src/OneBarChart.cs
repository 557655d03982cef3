/*
 * Holds one day's bar: its date label, layouts, goal and measured values, and display data.
 */
using Android.Widget;

namespace DalveTia
{
    public class OneBarChart
    { 
        public TextView DateTextView;
        public RelativeLayout GoalLayout;
        public LinearLayout PercentageLayout;

        public float GoalValue;
        public float MesurementValue;


        public float PercentageValue
        {
            get
            {
                if (GoalValue == 0 && MesurementValue == 0)
                    return 0;

                // The getter overwrites a zero goal with the measured value, so goal 0 and value
                // 30 give 1 and leave GoalValue at 30.
                if (GoalValue == 0 && MesurementValue != 0)
                    GoalValue = MesurementValue;

                return MesurementValue / GoalValue;
            }
            set
            {
                PercentageValue = value;
            }
        }

        public DailyDisplayData DailyData;
    }
}
