/*
 * Supplies the weekly bar fragment with a HydrationBarChart drawn from the root view and the
 * week's data that NewInstance stores on the new fragment.
 */
using Android.Views;

namespace DalveTia
{
    public class HydrationBarFragment : WeeklyBarFragment
    {
        public static HydrationBarFragment NewInstance(WeeklyDisplayData weekDisplayData)
        {
            return new HydrationBarFragment { WeekDisplayData = weekDisplayData };
        }

        protected override BarChart CreateBarChart(View rootView)
        {
            return new HydrationBarChart(rootView, WeekDisplayData);
        }
    }
}
