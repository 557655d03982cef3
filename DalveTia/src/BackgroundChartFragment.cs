/*
 * Computes a rounded chart ceiling from a goal and writes evenly spaced gridline labels into an
 * inflated layout. The goal's leading one or two digits go through FindClosestDivisible, which
 * picks a divisor of 5, 4 or 3 and rounds the prefix up to a multiple of it. MaxValue then scales
 * that back to the goal's size, and Offset is the ceiling divided by the divisor. DevidedByValue
 * is set inside FindClosestDivisible, so that call must come before Offset is computed.
 * OnActivityCreated and UpdateBackgroundChartFragment look up the views, then show rows and fill
 * labels according to the divisor.
 */
using System;
using System.Collections.Generic;

using Android.App;
using Android.OS;

using Android.Views;
using Android.Widget;
using System.Linq;

namespace DalveTia
{
    public class BackgroundChartFragment : Fragment
    {
        /// <summary>
        /// Row containers are bound in reverse order: relative1 is the layout5 view and relative5
        /// is layout1. Only relative3 and relative4 are ever set to Gone below.
        /// </summary>
        private RelativeLayout relative1;
        private RelativeLayout relative2;
        private RelativeLayout relative3;
        private RelativeLayout relative4;
        private RelativeLayout relative5;
        /// <summary>
        /// lineText1 and lineText1R are looked up but never given text. The other labels receive
        /// multiples of Offset, and each R label mirrors its left twin.
        /// </summary>
        private TextView lineText1;
        private TextView lineText2;
        private TextView lineText3;
        private TextView lineText4;
        private TextView lineText5;
        private TextView lineText1R;
        private TextView lineText2R;
        private TextView lineText3R;
        private TextView lineText4R;
        private TextView lineText5R;
        /// <summary>
        /// Running total used while filling labels. It is reset to 0 before each pass, so the first
        /// label is one Offset rather than a continuation of the last pass.
        /// </summary>
        private int ChartValue = 0;
        /// <summary>
        /// Rounded chart ceiling. It stays a multiple of DevidedByValue because MaxValue only adds
        /// the divisor to an already divisible value and then multiplies by a power of ten.
        /// </summary>
        private int MaxChartValue;
        /// <summary>
        /// Number of intervals (5, 4 or 3) chosen by FindClosestDivisible. It stays 0 until a
        /// positive goal is processed, which sends both label switches to their default branch.
        /// </summary>
        private int DevidedByValue;
        /// <summary>
        /// Gap between labels. The division is exact because MaxChartValue is a multiple of
        /// DevidedByValue.
        /// </summary>
        private int Offset;
        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // Keeps this instance, and with it the computed scale fields, across activity
            // re-creation, so OnActivityCreated can redraw the labels from them.
            RetainInstance = true;
        }
        public override void OnDestroy()
        {
            base.OnDestroy();
        }
        /// <summary>
        /// Fragments re-created by the framework go through this parameterless constructor, which
        /// leaves every scale field at 0, so no labels get written.
        /// </summary>
        public BackgroundChartFragment()
        {
        }
        public BackgroundChartFragment(int MaxGoal)
        {
            // A goal of zero or less skips the calculation and leaves DevidedByValue at 0.
            if (MaxGoal > 0)
            {
                var length = MaxGoal.ToString().Length;
                var chartMaxValue = Convert.ToInt32(MaxGoal.ToString().Substring(0, 1));
                // && binds tighter than ||, so two digits are used when the goal has three or more
                // digits or lies between 10 and 19; other two-digit goals keep one digit. Example:
                // 45 keeps 4, giving divisor 4, ceiling 80 and Offset 20, while 1234 uses 12.
                if (chartMaxValue == 1 && length > 1 || length > 2)
                {
                    chartMaxValue = Convert.ToInt32(MaxGoal.ToString().Substring(0, 2));
                }
                // Must run before the division below, because it is what sets DevidedByValue.
                var closestDivisible = FindClosestDivisible(chartMaxValue);
                MaxChartValue = MaxValue(closestDivisible, length, MaxGoal);
                Offset = MaxChartValue / DevidedByValue;
            }
            
        }

        /// <summary>
        /// Uses the parameterless constructor and then fills the fields by the same steps as the
        /// int constructor. UpdateBackgroundChartFragment repeats this calculation too, so a change
        /// to it must be made in all three places.
        /// </summary>
        public static BackgroundChartFragment NewInstance(int MaxGoal)
        {
            var backgroundChartFragment = new BackgroundChartFragment();
            if (MaxGoal > 0)
            {
                var length = MaxGoal.ToString().Length;
                var chartMaxValue = Convert.ToInt32(MaxGoal.ToString().Substring(0, 1));
                if (chartMaxValue == 1 && length > 1 || length > 2)
                {
                    chartMaxValue = Convert.ToInt32(MaxGoal.ToString().Substring(0, 2));
                }
                var closestDivisible = backgroundChartFragment.FindClosestDivisible(chartMaxValue);
                backgroundChartFragment.MaxChartValue = backgroundChartFragment.MaxValue(closestDivisible, length, MaxGoal);
                backgroundChartFragment.Offset = backgroundChartFragment.MaxChartValue / backgroundChartFragment.DevidedByValue;
            }

            return backgroundChartFragment;
        }

        /// <summary>
        /// Looks up every row and label in the fragment's root View. Before OnCreateView has
        /// produced a view, View is null and the empty catch swallows the exception, leaving the
        /// fields unchanged. A lookup that fails partway keeps the fields already assigned.
        /// </summary>
        void InitComponents()
        {
            try
            {
                relative1 = (RelativeLayout)View.FindViewById(Resource.Id.layout5);
                relative2 = (RelativeLayout)View.FindViewById(Resource.Id.layout4);
                relative3 = (RelativeLayout)View.FindViewById(Resource.Id.layout3);
                relative4 = (RelativeLayout)View.FindViewById(Resource.Id.layout2);
                relative5 = (RelativeLayout)View.FindViewById(Resource.Id.layout1);
                lineText1 = (TextView)View.FindViewById(Resource.Id.textView1);
                lineText2 = (TextView)View.FindViewById(Resource.Id.textView2);
                lineText3 = (TextView)View.FindViewById(Resource.Id.textView3);
                lineText4 = (TextView)View.FindViewById(Resource.Id.textView4);
                lineText5 = (TextView)View.FindViewById(Resource.Id.textView5);
                lineText1R = (TextView)View.FindViewById(Resource.Id.textView1R);
                lineText2R = (TextView)View.FindViewById(Resource.Id.textView2R);
                lineText3R = (TextView)View.FindViewById(Resource.Id.textView3R);
                lineText4R = (TextView)View.FindViewById(Resource.Id.textView4R);
                lineText5R = (TextView)View.FindViewById(Resource.Id.textView5R);
            }
            catch { }
        }

        /// <summary>
        /// attachToRoot is false because the framework adds the returned view to the container
        /// itself.
        /// </summary>
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container,
                                          Bundle savedInstanceState)
        {
            return inflater.Inflate(Resource.Layout.BackgroundChartFragment, container, false);
        }

        public override void OnActivityCreated(Bundle savedInstanceState)
        {
            base.OnActivityCreated(savedInstanceState);
            // The views are looked up here, after OnCreateView, so the switch below has them to
            // work on.
            this.InitComponents();
            try
            {
                ChartValue = 0;
                // Each case shows as many rows as the divisor and writes 1, 2, … times Offset
                // upward, so the top label is (divisor − 1) × Offset and MaxChartValue itself is
                // never written. With goal 45 (divisor 4, Offset 20), lineText2 gets 20, lineText3
                // 40 and lineText5 60, and relative4 is hidden.
                switch (DevidedByValue)
                {
                    case 4:
                        {
                            relative4.Visibility = ViewStates.Gone;
                            relative1.Visibility = ViewStates.Visible;
                            relative2.Visibility = ViewStates.Visible;
                            relative3.Visibility = ViewStates.Visible;
                            relative5.Visibility = ViewStates.Visible;
                            ChartValue += Offset;
                            lineText2.Text = ChartValue.ToString();
                            lineText2R.Text = ChartValue.ToString();
                            ChartValue += Offset;
                            lineText3.Text = ChartValue.ToString();
                            lineText3R.Text = ChartValue.ToString();
                            ChartValue += Offset;
                            lineText5.Text = ChartValue.ToString();
                            lineText5R.Text = ChartValue.ToString();
                        }
                        break;
                    case 3:
                        {
                            relative4.Visibility = ViewStates.Gone;
                            relative3.Visibility = ViewStates.Gone;
                            relative1.Visibility = ViewStates.Visible;
                            relative2.Visibility = ViewStates.Visible;
                            relative5.Visibility = ViewStates.Visible;
                            ChartValue += Offset;
                            lineText2.Text = ChartValue.ToString();
                            lineText2R.Text = ChartValue.ToString();
                            ChartValue += Offset;
                            lineText5.Text = ChartValue.ToString();
                            lineText5R.Text = ChartValue.ToString();
                        }
                        break;
                    case 5:
                        relative1.Visibility = ViewStates.Visible;
                        relative2.Visibility = ViewStates.Visible;
                        relative3.Visibility = ViewStates.Visible;
                        relative4.Visibility = ViewStates.Visible;
                        relative5.Visibility = ViewStates.Visible;
                        ChartValue += Offset;
                        lineText2.Text = ChartValue.ToString();
                        lineText2R.Text = ChartValue.ToString();
                        ChartValue += Offset;
                        lineText3.Text = ChartValue.ToString();
                        lineText3R.Text = ChartValue.ToString();
                        ChartValue += Offset;
                        lineText4.Text = ChartValue.ToString();
                        lineText4R.Text = ChartValue.ToString();
                        ChartValue += Offset;
                        lineText5.Text = ChartValue.ToString();
                        lineText5R.Text = ChartValue.ToString();
                        break;
                    // A divisor of 0 (no positive goal) changes nothing, so the layout keeps its
                    // inflated state.
                    default:
                        break;
                }
            }
            catch { }
        }

        /// <summary>
        /// Chooses DevidedByValue from the prefix's remainders by 5, 4 and 3 and returns the prefix
        /// rounded up to a multiple of it. If any remainder is 0, that divisor wins and the prefix
        /// comes back unchanged; otherwise the divisor with the largest remainder wins. Example: 97
        /// has remainders 2, 1, 1, so 5 is chosen and 100 returned; 7 has 2, 3, 1, so 4 is chosen
        /// and 8 returned.
        /// </summary>
        private int FindClosestDivisible(int value)
        {
            var divisiblesDict = new Dictionary<int, int>() { { 5, value % 5 }, { 4, value % 4 }, { 3, value % 3 } };
            var maxDivisible = divisiblesDict.Select(div => div.Value).ToList().DefaultIfEmpty(0).Max();
            var minDivisible = divisiblesDict.Select(div => div.Value).ToList().DefaultIfEmpty(0).Min();

            if (minDivisible == 0)
            {
                // When several remainders match, FirstOrDefault takes the first matching entry in
                // the dictionary's enumeration order.
                DevidedByValue = divisiblesDict.FirstOrDefault(div => div.Value == minDivisible).Key;
            }
            else
            {
                DevidedByValue = divisiblesDict.FirstOrDefault(div => div.Value == maxDivisible).Key;
            }
            var result = FindNextDivisibleValue(value, DevidedByValue);
            return result;
        }
        /// <summary>
        /// Counts up from value to the first multiple of divisibleNum. divisibleNum must not be
        /// zero, or % throws; the 5, 4 or 3 passed in meet this.
        /// </summary>
        private int FindNextDivisibleValue(int value, int divisibleNum)
        {
            while (value % divisibleNum != 0)
            {
                value++;
            }
            return value;
        }
        /// <summary>
        /// Multiplies by 10 until the digit count matches the goal's, after raising the value by
        /// the divisor until that is not below the goal, as ChartHelper.GetMaxChartValue does.
        /// Example: 80 with length 4 becomes 8000; 12 with length 4 from 1234 rises to 16 and
        /// becomes 1600.
        /// </summary>
        private int MaxValue(int value, int length, int maxGoal)
        {
            // A two-digit prefix that rounded up to 100 gained a digit, so the target gains one too.
            if (value.ToString().Length > 2)
            {
                length++;
            }
            // scale is 10 raised to the number of digits value lacks. Example: goal 9700 gives
            // prefix 97, which rounds to 100 with divisor 5; length becomes 5, scale 100 and the
            // result 10000.
            int scale = 1;
            for (int i = value.ToString().Length; i < length; i++)
                scale *= 10;
            // The long cast keeps the product from overflowing int during the comparison. Each
            // step adds the divisor, so value stays a multiple of it.
            while ((long)value * scale < maxGoal)
                value += DevidedByValue;
            return value * scale;
        }

        /// <summary>
        /// Recomputes the scale for a new goal and relabels the existing views. If no views were
        /// ever bound, InitComponents finds none and the switch throws into the empty catch, so
        /// only the fields change.
        /// </summary>
        public void UpdateBackgroundChartFragment(int MaxGoal)
        {
            this.InitComponents();

            // All four fields are cleared first. A goal of zero or less then leaves DevidedByValue
            // at 0, and the switch changes no view, so the previous labels stay on screen instead
            // of being recomputed from the old scale.
            MaxChartValue = 0;
            DevidedByValue = 0;
            ChartValue = 0;
            Offset = 0;

            if (MaxGoal > 0)
            {
                var length = MaxGoal.ToString().Length;
                var chartMaxValue = Convert.ToInt32(MaxGoal.ToString().Substring(0, 1));
                if (chartMaxValue == 1 && length > 1 || length > 2)
                {
                    chartMaxValue = Convert.ToInt32(MaxGoal.ToString().Substring(0, 2));
                }
                var closestDivisible = FindClosestDivisible(chartMaxValue);
                MaxChartValue = MaxValue(closestDivisible, length, MaxGoal);
                Offset = MaxChartValue / DevidedByValue;
            }
            try
            {
                // Unlike OnActivityCreated, only relative3 and relative4 are toggled here;
                // relative1, relative2 and relative5 keep whatever visibility they already had.
                switch (DevidedByValue)
                {
                    case 4:
                        {
                            relative4.Visibility = ViewStates.Gone;
                            relative3.Visibility = ViewStates.Visible;
                            ChartValue += Offset;
                            lineText2.Text = ChartValue.ToString();
                            lineText2R.Text = ChartValue.ToString();
                            ChartValue += Offset;
                            lineText3.Text = ChartValue.ToString();
                            lineText3R.Text = ChartValue.ToString();
                            ChartValue += Offset;
                            lineText5.Text = ChartValue.ToString();
                            lineText5R.Text = ChartValue.ToString();
                        }
                        break;
                    case 3:
                        {
                            relative4.Visibility = ViewStates.Gone;
                            relative3.Visibility = ViewStates.Gone;

                            ChartValue += Offset;
                            lineText2.Text = ChartValue.ToString();
                            lineText2R.Text = ChartValue.ToString();
                            ChartValue += Offset;
                            lineText5.Text = ChartValue.ToString();
                            lineText5R.Text = ChartValue.ToString();
                        }
                        break;
                    case 5:
                        relative3.Visibility = ViewStates.Visible;
                        relative4.Visibility = ViewStates.Visible;
                        ChartValue += Offset;
                        lineText2.Text = ChartValue.ToString();
                        lineText2R.Text = ChartValue.ToString();
                        ChartValue += Offset;
                        lineText3.Text = ChartValue.ToString();
                        lineText3R.Text = ChartValue.ToString();
                        ChartValue += Offset;
                        lineText4.Text = ChartValue.ToString();
                        lineText4R.Text = ChartValue.ToString();
                        ChartValue += Offset;
                        lineText5.Text = ChartValue.ToString();
                        lineText5R.Text = ChartValue.ToString();
                        break;
                    default:
                        break;
                }
            }
            catch { }
        }

    }
}
