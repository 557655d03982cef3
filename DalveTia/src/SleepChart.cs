/*
 * Builds the geometry for a smooth sleep curve: one knot per sleep measurement spaced evenly
 * across the given width, plus cubic Bezier control points from BezierSpline so drawing code can
 * join the knots with a continuous curve. The SleepChart constructor does all the work: it picks
 * the number of vertical levels, maps each value to a y coordinate through GlobalConverter, pads
 * the knot list with two extra points at each edge, then asks BezierSpline for control points and
 * clamps every point into 0..height. Along the way it fills start and end time labels and
 * durations for light sleep, deep sleep and time after the alarm, counting each sample as 20
 * minutes. With fewer than two measurements it prepares only a flat line, or nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Graphics;
using GalriVel;
using Pivotal.Core.DTO.ApiModels.UserModels;

namespace DalveTia
{
    /// <summary>
    /// Computes control points for a chain of cubic Bezier segments through given knots so that
    /// neighbouring segments meet with matching slope and curvature.
    /// </summary>
    public static class BezierSpline
    {
        /// <summary>
        /// For n + 1 knots returns n first and n second control points; segment i runs from
        /// knots[i] via firstControlPoints[i] and secondControlPoints[i] to knots[i + 1]. Throws on
        /// null or fewer than two knots.
        /// </summary>
        public static void GetCurveControlPoints(PointF[] knots, out PointF[] firstControlPoints, out PointF[] secondControlPoints)
        {
            if (knots == null)
                throw new ArgumentNullException("knots");
            int n = knots.Length - 1;
            if (n < 1)
                throw new ArgumentException("At least two knot points required", "knots");
            if (n == 1)
            { // Special case: Bezier curve should be a straight line.
                firstControlPoints = new PointF[1];
                // 3P1 = 2P0 + P3
                firstControlPoints[0] = new PointF();
                // Example: knots (0,0) and (3,6) give a first control point (1,2) and a second
                // (2,4), a third and two thirds of the way along.
                firstControlPoints[0].X = (2 * knots[0].X + knots[1].X) / 3;
                firstControlPoints[0].Y = (2 * knots[0].Y + knots[1].Y) / 3;

                secondControlPoints = new PointF[1];
                // P2 = 2P1 – P0
                secondControlPoints[0] = new PointF();
                secondControlPoints[0].X = 2 * firstControlPoints[0].X - knots[0].X;
                secondControlPoints[0].Y = 2 * firstControlPoints[0].Y - knots[0].Y;
                return;
            }

            // Calculate first Bezier control points
            // Right hand side vector
            double[] rhs = new double[n];

            // Set right hand side X values
            for (int i = 1; i < n - 1; ++i)
                rhs[i] = 4 * knots[i].X + 2 * knots[i + 1].X;
            // The end rows follow different equations from the interior 4·K[i] + 2·K[i+1] rows,
            // matching the 2 and 3.5 diagonal entries in GetFirstControlPoints; rhs is rebuilt the
            // same way for Y.
            rhs[0] = knots[0].X + 2 * knots[1].X;
            rhs[n - 1] = (8 * knots[n - 1].X + knots[n].X) / 2.0;
            // Get first control points X-values
            double[] x = GetFirstControlPoints(rhs);

            // Set right hand side Y values
            for (int i = 1; i < n - 1; ++i)
                rhs[i] = 4 * knots[i].Y + 2 * knots[i + 1].Y;
            rhs[0] = knots[0].Y + 2 * knots[1].Y;
            rhs[n - 1] = (8 * knots[n - 1].Y + knots[n].Y) / 2.0;
            // Get first control points Y-values
            double[] y = GetFirstControlPoints(rhs);

            // Fill output arrays.
            firstControlPoints = new PointF[n];
            secondControlPoints = new PointF[n];
            // Each second control point mirrors the next segment's first control point through
            // their shared knot, so the curve has no kink there; the last segment takes the
            // midpoint of the end knot and its own first control point.
            for (int i = 0; i < n; ++i)
            {
                // First control point
                firstControlPoints[i] = new PointF((float)x[i], (float)y[i]);
                // Second control point
                if (i < n - 1)
                    secondControlPoints[i] = new PointF((float)(2 * knots[i + 1].X - x[i + 1]), (float)(2 * knots[i + 1].Y - y[i + 1]));
                else
                    secondControlPoints[i] = new PointF((float)((knots[n].X + x[n - 1]) / 2), (float)((knots[n].Y + y[n - 1]) / 2));
            }
        }

        /// <summary>
        /// Solves the tridiagonal system with 1 on both off-diagonals and 2, 4, …, 4, 3.5 on the
        /// diagonal by forward elimination then back substitution; tmp keeps each elimination
        /// factor for the back pass. With one row it returns rhs[0] / 2.
        /// </summary>
        private static double[] GetFirstControlPoints(double[] rhs)
        {
            int n = rhs.Length;
            double[] x = new double[n]; // Solution vector.
            double[] tmp = new double[n]; // Temp workspace.

            double b = 2.0;
            x[0] = rhs[0] / b;
            for (int i = 1; i < n; i++) // Decomposition and forward substitution.
            {
                tmp[i] = 1 / b;
                b = (i < n - 1 ? 4.0 : 3.5) - tmp[i];
                x[i] = (rhs[i] - x[i - 1]) / b;
            }
            for (int i = 1; i < n; i++)
                x[n - i - 1] -= tmp[n - i] * x[n - i]; // Backsubstitution.

            return x;
        }
    }

    public class SleepChart
    {
        /// <summary>
        /// Level count used when the data gives none, when a single value is 0 or less, or when any
        /// value is negative.
        /// </summary>
        private const int MaxNumberOfLevelSleepChart = 6;

        /// <summary>
        /// Points the curve passes through; in the multi-sample case there are count + 4 of them,
        /// and each control array has one entry per segment, one fewer than knots.
        /// </summary>
        public PointF[] knots;
        public PointF[] firstControlPoints;
        public PointF[] secondControlPoints;

        public String StartTimeString;
        public String EndTimeString;
        public String LightSleepTimeString;
        public String DeepSleepTimeString;
        public String WakeupSleepTimeString;
        /// <summary>
        /// Number of vertical levels used to turn values into y coordinates.
        /// </summary>
        public Int32 numberLevel;
        /// <summary>
        /// Marker points: StartSleep and EndSleep are the first and last control points,
        /// StartDeepSleep the start of deep sleep, StartAlarm the last sample inside the alarm
        /// window; each stays null when its case does not arise.
        /// </summary>
        public PointF StartSleep;
        public PointF StartDeepSleep;
        public PointF StartAlarm;
        public PointF EndSleep;

        private float width;
        private float height;
        /// <summary>
        /// Set only in the multi-sample branch; of these only paddingBottom and paddingTop are
        /// read, by GetYCoordinate.
        /// </summary>
        private float paddingLeft;
        private float paddingRight;
        private float paddingBottom;
        private float paddingTop;
        /// <summary>
        /// setPadding is 10 plus the caller's extra left padding and is applied as an inset at both
        /// ends.
        /// </summary>
        private float setWidth;
        private float setHeight;
        private float setPadding;

        /// <summary>
        /// Calculates data for drawing the sleep chart. Distribute equally along width.
        /// </summary>
        /// <param name="sleepMeasurements">Data for drawing</param>
        /// <param name="xMax">pixels, width for drawing</param>
        /// <param name="yMax">pixels, height for drawing</param>
        /// <param name="selectedDate">Date whose alarm time is used</param>
        /// <param name="left">pixels, additional left padding</param>
        public SleepChart(List<DbDailyMeasurement> sleepMeasurements, float xMax, float yMax, DateTime selectedDate, float left)
        {
            width = xMax;
            height = yMax;
            setWidth = width;
            setHeight = height;
            setPadding = 10 + left;

            // With null or empty input nothing is computed and every point array stays null; a
            // single sample becomes a flat line across the padded width.
            if (sleepMeasurements == null || sleepMeasurements.Count <= 1)
            {
                if (sleepMeasurements != null && sleepMeasurements.Count == 1)
                {
                    var numberLevelSleep = MaxNumberOfLevelSleepChart;

                    if (sleepMeasurements[0].Value > 0)
                    {
                        numberLevelSleep = GalriVel.GlobalConverter.GetNumberOfLevelSleepChart((Int32)sleepMeasurements[0].Value);
                    }

                    this.numberLevel = numberLevelSleep;

                    // y comes from the value, the level count and the height of one level.
                    var y1 = GalriVel.GlobalConverter.GetYSleepChartAndroid(sleepMeasurements[0].Value, (float)numberLevelSleep, this.height / numberLevelSleep);

                    this.knots = new PointF[5];

                    var point = new PointF(setPadding, y1);
                    this.knots[0] = point;

                    point = new PointF(setWidth - setPadding, y1);
                    this.knots[1] = point;

                    this.firstControlPoints = new PointF[1];

                    this.firstControlPoints[0] = new PointF(setPadding, y1);

                    this.secondControlPoints = new PointF[1];

                    this.secondControlPoints[0] = new PointF(setWidth - setPadding, y1);
              }
            }
            else
            {
                paddingLeft = 5;
                paddingBottom = 10;
                paddingTop = 10;
                paddingRight = 5;

                var numberLevelSleep = MaxNumberOfLevelSleepChart;

                int countKnots = sleepMeasurements.Count;
                // Two extra knots at each end keep the curve flat at the edges.
                this.knots = new PointF[countKnots + 4];

                List<float> sleepMeasurementsList = new List<float>();

                for (int i = 0; i < sleepMeasurements.Count; i++)
                {
                    sleepMeasurementsList.Add(sleepMeasurements[i].Value);
                }

                int maxSleepMeasurements = 0;
                if (sleepMeasurementsList.Count > 0)
                {
                    maxSleepMeasurements = (int)sleepMeasurementsList.Max();
                }

                // Level count follows the largest value, but any negative value, such as -1,
                // forces the full six levels.
                if (!(maxSleepMeasurements < 0))
                {
                    numberLevelSleep = GalriVel.GlobalConverter.GetNumberOfLevelSleepChart(maxSleepMeasurements);
                }

                if (sleepMeasurementsList.Any(c => c < 0))
                {
                    numberLevelSleep = MaxNumberOfLevelSleepChart;
                }

                this.numberLevel = numberLevelSleep;

                if (sleepMeasurements.Count > 0)
                {
                    this.StartTimeString = sleepMeasurements[0].SyncTime.ToString(UserDefaultsHelper.HOUR_FORMAT_SHORT_VIEW_LOCAL);
                    this.EndTimeString = sleepMeasurements[sleepMeasurements.Count - 1].SyncTime.ToString(UserDefaultsHelper.HOUR_FORMAT_SHORT_VIEW_LOCAL);
                }

                StartDeepSleep = null;

                // The alarm is expected as "H:M". hour stays -1, which disables alarm matching,
                // when the string is empty or does not split into exactly two parts; if a part
                // fails to parse, TryParse sets it to 0, so a bad hour becomes 0.
                string selectedDateAlarmTime = DatabaseHelper.GetAlarmTimeForDate(selectedDate);

                int hour = -1;
                int minute = 0;
                if (!string.IsNullOrEmpty(selectedDateAlarmTime))
                {
                    string[] splitTime = selectedDateAlarmTime.Split(':');

                    if (splitTime.Length == 2)
                    {
                        int.TryParse(splitTime[0], out hour);
                        int.TryParse(splitTime[1], out minute);
                    }
                }

                if (sleepMeasurementsList != null)
                {
                    // Each sample gets an equal slot and sits at its centre. Example: width 620
                    // with setPadding 10 leaves 600; six samples give 100 px slots with x at 60,
                    // 160, …, 560.
                    var widthPoint = (setWidth - 2 * setPadding) / sleepMeasurementsList.Count;
                    var x = setPadding + widthPoint / 2;

                    List<float> coordinateX = new List<float>();
                    List<float> coordinateY = new List<float>();

                    float value = sleepMeasurementsList[0];

                    var y1 = GalriVel.GlobalConverter.GetYSleepChartAndroid(value,
                                                                                       (float)numberLevelSleep,
                                                                                       this.height / numberLevelSleep);

                    // The two leading knots share the left edge x and the first sample's y.
                    coordinateX.Add(setPadding);
                    coordinateY.Add(y1);

                    var point = new PointF(coordinateX[0], coordinateY[0]);
                    this.knots[0] = point; 
                    

                    coordinateX.Add(setPadding);
                    coordinateY.Add(y1);

                    point = new PointF(coordinateX[1], coordinateY[1]);
                    this.knots[1] = point;

                    int alarmIndex = 0;
                    int lastIndex = sleepMeasurements.Count - 1;

                    int beginDeepSleep = 0;

                    // The first sample with subtype 2 or 3 marks the start of deep sleep; if none
                    // has one, the index stays 0.
                    for (int i = 0; i < sleepMeasurements.Count; i++)
                    {
                        if (sleepMeasurements[i].MeasurementSubtype == 2 ||
                            sleepMeasurements[i].MeasurementSubtype == 3)
                        {
                            beginDeepSleep = i;
                            break;
                        }
                    }

                    TimeSpan differentTime = new TimeSpan();

                    for (int i = 0; i < sleepMeasurementsList.Count; i++)
                    {
                        value = sleepMeasurementsList[i];

                        // Values of 100 and above are all drawn at the level of 110.
                        if (value >= 100)
                        {
                            value = 110;
                        }

                        y1 = GalriVel.GlobalConverter.GetYSleepChartAndroid(value,
                                                                                       (float)numberLevelSleep,
                                                                                       this.height / numberLevelSleep);

                        // A value of -1 is placed 5 px below the chart; ShiftUpperBound later
                        // pulls it to the bottom edge.
                        if (value == -1)
                        {
                            y1 = setHeight + 5;
                        }

                        coordinateY.Add(y1);
                        coordinateX.Add(x + i * widthPoint);
                        // Offset by 2 for the two leading knots.
                        point = new PointF(coordinateX[i + 2], coordinateY[i + 2]);

                        this.knots[i + 2] = point;

                        if (i == beginDeepSleep)
                        {
                            // At index 0 the marker is the left-edge knot rather than the sample;
                            // alarmIndex records this deep-sleep start, which the total below
                            // counts from.
                            StartDeepSleep = i == 0 ? knots[i] : point;
                            alarmIndex = i;

                            if (i > 0)
                            {
                                // Each sample counts as 20 minutes, so deep sleep starting at
                                // index 4 gives 80 minutes, shown as "1h 20m".
                                LightSleepTimeString = GetSpanString(new TimeSpan(0, 0, i * 20, 0));
                            }
                        }

                        // A sample matches the alarm when it is in the alarm hour with a minute in
                        // (minute, minute + 20]; for 6:30 that is 6:31 to 6:50. If several match,
                        // the last one wins.
                        if (hour >= 0 && sleepMeasurements[i].SyncTime.Hour == hour
                               && sleepMeasurements[i].SyncTime.Minute > minute && sleepMeasurements[i].SyncTime.Minute <= minute + 20
                           )
                        {
                            StartAlarm = point;
                            lastIndex = i;

                            var lastTime = sleepMeasurements[sleepMeasurements.Count - 1].SyncTime;
                            if (i == sleepMeasurements.Count - 1)
                            {
                                // Time from the alarm, placed on the last sample's date, to the
                                // last sample.
                                differentTime = lastTime - new DateTime(lastTime.Year, lastTime.Month, lastTime.Day, hour, minute, 0);
                                WakeupSleepTimeString = GetSpanString(differentTime);
                            }
                            else
                            {
                                differentTime = lastTime - new DateTime(lastTime.Year, lastTime.Month, lastTime.Day, hour, minute, 0);
                                WakeupSleepTimeString = GetSpanString(differentTime);
                            }
                        }
                    }

                    // Deep sleep is 20 minutes for each sample from its start onward that is not
                    // -1, minus the time after the alarm. Example: a start at index 3 of 20
                    // samples with no gaps gives 340 minutes; 40 minutes after the alarm leaves
                    // 300, shown as "5h".
                    int totalMinuts = 0;
                    if(sleepMeasurementsList != null && sleepMeasurementsList.Count > 0)
                    for(int i = alarmIndex; i < sleepMeasurements.Count; i++)
                     {
                          if(sleepMeasurements[i].Value != -1)
                          {
                              totalMinuts += 20;
                          }
                     }

                     totalMinuts = totalMinuts - (int)differentTime.TotalMinutes;
                     DeepSleepTimeString = GetSpanString(new TimeSpan(0, 0, totalMinuts, 0)); 

                    // The two trailing knots sit at the right edge with the last sample's y,
                    // mirroring the leading pair.
                    coordinateX.Add(setWidth - setPadding);
                    coordinateY.Add(y1);

                    point = new PointF(setWidth - setPadding, y1);
                    this.knots[sleepMeasurements.Count + 2] = point;

                    coordinateX.Add(setWidth - setPadding);
                    coordinateY.Add(y1);

                    point = new PointF(setWidth - setPadding, y1);
                    this.knots[sleepMeasurements.Count + 3] = point;

                    this.firstControlPoints = new PointF[countKnots + 4];
                    this.secondControlPoints = new PointF[countKnots + 4];

                    // Control points are computed from the unclamped knots, so clamping below does
                    // not change the curve's shape between points.
                    BezierSpline.GetCurveControlPoints(knots, out firstControlPoints, out secondControlPoints);

                    PointF[] shiftedKnots = new PointF[knots.Length];

                    // Clamping changes the PointF objects in place and hands back the same array;
                    // afterwards every knot and control point has y within 0..height.
                    ShiftLowerBound(knots, out shiftedKnots);
                    knots = shiftedKnots;

                    ShiftUpperBound(knots, out shiftedKnots);
                    knots = shiftedKnots;

                    shiftedKnots = new PointF[firstControlPoints.Length];

                    ShiftLowerBound(firstControlPoints, out shiftedKnots);
                    firstControlPoints = shiftedKnots;

                    ShiftUpperBound(firstControlPoints, out shiftedKnots);
                    firstControlPoints = shiftedKnots;

                   
                    ShiftLowerBound(secondControlPoints, out shiftedKnots);
                    secondControlPoints = shiftedKnots;

                    ShiftUpperBound(secondControlPoints, out shiftedKnots);
                    secondControlPoints = shiftedKnots;

                    // Markers for the ends of the curve come from the first and last control
                    // points.
                    if (firstControlPoints.Length > 0)
                    {
                        StartSleep = firstControlPoints[0];

                        // With no deep-sleep subtype found, deep sleep is marked at the start.
                        if (beginDeepSleep == 0)
                        {
                            StartDeepSleep = StartSleep;
                        }

                        EndSleep = secondControlPoints[secondControlPoints.Length - 1];
                    }
                }
            }
        }

        /// <summary>
        /// Joins whole hours and minutes, so 80 minutes gives "1h 20m" and 60 gives "1h". Only the
        /// Hours and Minutes components are read, so days are dropped and zero or negative spans
        /// give an empty string.
        /// </summary>
        private string GetSpanString(TimeSpan span)
        {
            string res = string.Empty;

            if (span.Hours > 0)
            {
                res += string.Format("{0}h", span.Hours);
            }

            if (span.Minutes > 0)
            {
                if (!string.IsNullOrEmpty(res))
                {
                    res += " ";
                }

                res += string.Format("{0}m", span.Minutes);
            }

            return res;
        }

        /// <summary>
        /// Maps subtype 1 to the bottom padding, 3 to the height minus the top padding and 2 to
        /// halfway between; other values give 0.
        /// </summary>
        private float GetYCoordinate(Int32 sleepType)
        {
            switch (sleepType)
            {
                case 1:
                    return this.paddingBottom;
                case 3:
                    return this.height - this.paddingTop;
                case 2:
                    return this.paddingBottom + (this.height - (this.paddingTop + this.paddingBottom)) / 2;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Smallest y among the points, starting from 1000, so it returns 1000 when the array is
        /// empty or every y is larger.
        /// </summary>
        private float GetMinY(PointF[] knots)
        {
            float result = 1000;

            for (int i = 0; i < knots.Length; i++)
            {
                if (knots[i].Y < result) result = knots[i].Y;
            }

            return result;
        }

        /// <summary>
        /// Raises every y below 0 to 0 in place; the out array is the input array itself, and null
        /// passes through.
        /// </summary>
        private void ShiftLowerBound(PointF[] knots, out PointF[] shiftedKnots)
        {
            shiftedKnots = knots;
            if (knots != null)
            {
                if (knots.Length > 0)
                {
                    for (int i=0; i<knots.Length; i++)
                    {
                        if (knots[i].Y < 0)
                        {
                            shiftedKnots[i].Set(knots[i].X, 0);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Lowers every y above height to height, in place like ShiftLowerBound.
        /// </summary>
        private void ShiftUpperBound(PointF[] knots, out PointF[] shiftedKnots)
        {
            shiftedKnots = knots;
            if (knots != null)
            {
                if (knots.Length > 0)
                {
                    for (int i = 0; i < knots.Length; i++)
                    {
                        if (knots[i].Y > height)
                        {
                            shiftedKnots[i].Set(knots[i].X, height);
                        }
                    }
                }
            }
        }
    }
}
