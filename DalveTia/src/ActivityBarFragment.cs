/*
 * Supplies the weekly bar fragment with an ActivityBarChart drawn from the root view and the
 * week's data that NewInstance stores on the new fragment.
 */
using Android.Views;

namespace DalveTia
{
    public class ActivityBarFragment : WeeklyBarFragment
    {
        public static ActivityBarFragment NewInstance(WeeklyDisplayData weekDisplayData)
        {
            return new ActivityBarFragment { WeekDisplayData = weekDisplayData };
        }

        protected override BarChart CreateBarChart(View rootView)
        {
            return new ActivityBarChart(rootView, WeekDisplayData);
        }
    }
}
