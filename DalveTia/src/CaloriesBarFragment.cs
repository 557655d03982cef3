/*
 * Supplies the weekly bar fragment with a CaloriesBarChart drawn from the root view and the week's
 * data that NewInstance stores on the new fragment.
 */
using Android.Views;

namespace DalveTia
{
    public class CaloriesBarFragment : WeeklyBarFragment
    {
        public static CaloriesBarFragment NewInstance(WeeklyDisplayData weekDisplayData)
        {
            return new CaloriesBarFragment { WeekDisplayData = weekDisplayData };
        }

        protected override BarChart CreateBarChart(View rootView)
        {
            return new CaloriesBarChart(rootView, WeekDisplayData);
        }
    }
}
