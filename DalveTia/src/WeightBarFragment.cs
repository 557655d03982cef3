/*
 * Weight metric's fragment: NewInstance stores the week's data, which the base class's
 * OnActivityCreated hands to the WeightBarChart built here.
 */
using Android.Views;

namespace DalveTia
{
    public class WeightBarFragment : WeeklyBarFragment
    {
        public static WeightBarFragment NewInstance(WeeklyDisplayData weekDisplayData)
        {
            return new WeightBarFragment { WeekDisplayData = weekDisplayData };
        }

        protected override BarChart CreateBarChart(View rootView)
        {
            return new WeightBarChart(rootView, WeekDisplayData);
        }
    }
}
