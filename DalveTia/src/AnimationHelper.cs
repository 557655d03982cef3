/*
 * Slides views up from the bottom using the SlideInBottomToTop animation resource with a
 * one-second duration. Each chart overload walks its collection and hands every bar layout to
 * AnimateFromBottomToTop, so all bars of a chart start their slide together.
 */
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using System.Collections.Generic;
using Android.Views.Animations;

namespace DalveTia
{
    public static class AnimationHelper
    {
        public static void AnimateFromBottomToTop(Context context, View view)
        {
            Animation animation = AnimationUtils.LoadAnimation(context, Resource.Animation.SlideInBottomToTop);
            // Set after loading, so it replaces whatever duration the resource itself carries:
            // 1000 ms.
            animation.Duration = 1000;
            view.Animation = animation;
            view.Animate();
            animation.Start();
        }

        /// <summary>
        /// Only the dictionary values are animated; the RelativeLayout keys are not touched.
        /// </summary>
        public static void AnimateBarCharts(Context context, Dictionary<RelativeLayout, LinearLayout> chartLines )
        {
            foreach ( var chart in chartLines )
            {
                var linearLayout = chart.Value;
                AnimateFromBottomToTop( context, linearLayout );
            }
        }

        public static void AnimateBarCharts( Context context , BarChart barChart )
        {
            foreach ( var chart in barChart.BarCharts )
            {
                AnimateFromBottomToTop( context , chart.PercentageLayout );
            }
        }

        public static void AnimateSmallBarCharts(Context context, SmallBarChart barChart)
        {
            foreach (var chart in barChart.BarCharts)
            {
                AnimateFromBottomToTop(context, chart.PercentageLayout);
            }
        }
    }
}
