/*
 * Supplies the weekly bar fragment with a StepsBarChart drawn from the root view and the week's
 * data stored by NewInstance.
 */
using Android.Views;

namespace DalveTia
{
    public class StepsBarFragment : WeeklyBarFragment
    {
        public static StepsBarFragment NewInstance(WeeklyDisplayData weekDisplayData)
        {
            return new StepsBarFragment { WeekDisplayData = weekDisplayData };
        }

        protected override BarChart CreateBarChart(View rootView)
        {
            return new StepsBarChart(rootView, WeekDisplayData);
        }
    }
}
