using Android.App;
using Android.OS;
using Android.Views;

namespace DalveTia
{
    /// <summary>
    /// Seven-day bar chart of one metric: a goal bar and a measured bar per day, scaled by
    /// ChartHelper.SetCharts. Each metric's fragment names the ReportingDrawing chart that picks
    /// its values.
    /// </summary>
    public abstract class WeeklyBarFragment : Fragment
    {
        protected WeeklyDisplayData WeekDisplayData;

        protected abstract BarChart CreateBarChart(View rootView);

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            RetainInstance = true;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            return inflater.Inflate(Resource.Layout.BarChartFragment, container, false);
        }

        public override void OnActivityCreated(Bundle savedInstanceState)
        {
            base.OnActivityCreated(savedInstanceState);
            var barChart = CreateBarChart(View);
            ChartHelper.SetCharts(View, barChart);
            AnimationHelper.AnimateBarCharts(Activity, barChart);
        }
    }
}
