/*
 * Supplies the weekly bar fragment with a SleepBarChart drawn from the root view and the week's
 * data stored by NewInstance.
 */
using Android.Views;

namespace DalveTia
{
    public class SleepBarFragment : WeeklyBarFragment
    {
        public static SleepBarFragment NewInstance(WeeklyDisplayData weekDisplayData)
        {
            return new SleepBarFragment { WeekDisplayData = weekDisplayData };
        }

        protected override BarChart CreateBarChart(View rootView)
        {
            return new SleepBarChart(rootView, WeekDisplayData);
        }
    }
}
