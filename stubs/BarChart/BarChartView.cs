// Stands in for the BarChart component's BarChartView: keeps its settings and data set; draws nothing.
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Views;

namespace BarChart
{
    public class BarChartView : View
    {
        public BarChartView(Context context) : base(context)
        {
        }

        public BarChartView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public float BarWidth { get; set; } = 20;
        public float BarOffset { get; set; } = 2;
        public Color LegendColor { get; set; } = Color.Black;
        public float LegendFontSize { get; set; } = 10;
        public float MaximumValue { get; set; }

        IEnumerable<BarModel> itemsSource;

        public IEnumerable<BarModel> ItemsSource
        {
            get => itemsSource;
            set
            {
                itemsSource = value;
                Invalidate();
            }
        }
    }

    public class BarModel
    {
        public float Value { get; set; }
        public Color Color { get; set; }
        public int GroupIndex { get; set; }
        public string GroupHeader { get; set; }
    }
}
