/*
 * Draws a battery icon: a fixed outline with a terminal nub on the right, plus a coloured fill
 * whose shape and colour follow a stored charge percentage. Each constructor calls Initialize,
 * which builds the outline path and stroke paint once, scaled to screen density. OnDraw reads the
 * percentage again on every draw, then picks a colour and shape and builds the fill path with the
 * same scaling. It paints the fill before the outline.
 */
using System;

using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace DalveTia
{
    public class BatteryView: View
    {
        /// <summary>
        /// Outline vertices in unscaled design units, traced clockwise from the top-left and ending
        /// on the start point to close the shape; the nub spans y 35 to 90 on the right.
        /// </summary>
        private readonly PointF[] _points = new PointF[]
        { 
            new PointF(28, 15), 
            new PointF(202, 15),
            new PointF(205, 18),
            new PointF(205, 32),
            new PointF(208, 35),
            new PointF(217, 35),
            new PointF(220, 38),
            new PointF(220, 87),
            new PointF(217, 90),
            new PointF(208, 90),
            new PointF(205, 93),
            new PointF(205, 107),
            new PointF(202, 110),
            new PointF(28, 110),
            new PointF(25, 108),
            new PointF(25, 18),
            new PointF(28, 15),
        };

        private Path pathBorder;
        private Paint paintBorder;
        /// <summary>
        /// Charge level, set afresh in every OnDraw; 0 means no fill is drawn.
        /// </summary>
        private float batteryPercent;
        private Path pathFill;

        private Paint paintFill;
        private PointF[] _points2;
        private float density;

        public BatteryView(Context context): base(context)
        {
            Initialize();            
        }

        public BatteryView(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
            Initialize();
        }

        public BatteryView(Context context, IAttributeSet attrs, int defStyle)
            : base(context, attrs, defStyle)
        {
            Initialize();
        }


        private void Initialize()
        {
            // Design units assume a display density of 3. At density 3 the factor is 1 and x 220
            // lands at pixel 220; at density 1.5 it is 0.5 and that point lands at 110.
            density = Resources.DisplayMetrics.Density / 3;

            pathBorder = new Path();
            pathBorder.MoveTo(_points[0].X * density, _points[0].Y * density);
            for (int i = 1; i < _points.Length; i++)
            {
                pathBorder.LineTo(_points[i].X * density, _points[i].Y * density);
            }

            paintBorder = new Paint {Color = new Color(200, 200, 205)};
            paintBorder.SetStyle(Paint.Style.Stroke);
            paintBorder.StrokeWidth = 4*density;
        }

        protected override void OnDraw(Android.Graphics.Canvas canvas)
        {
            base.OnDraw(canvas);


            // With at least one device the level comes from the stored string, and a null or empty
            // value gives 0. A user with no devices is shown full at 100.
            if (GlobalBundle.loginReturn.User.Devices.Count > 0)
            {
                if (UserDefaultsHelper.GetBatteryLevel() != null && UserDefaultsHelper.GetBatteryLevel() != "")
                    batteryPercent = (float) Convert.ToDouble(UserDefaultsHelper.GetBatteryLevel());
                else
                    batteryPercent = 0;

            }
            else
                batteryPercent = 100;

            if (batteryPercent > 0)
            {
                paintFill = new Paint {Color = new Color(76, 217, 100)};
                // The checks run in order and later ones overwrite earlier ones. 100 gives grey,
                // 65 up to below 100 keeps green, 35 up to below 65 gives orange and below 35
                // gives red, so 50 ends orange and 20 ends red.
                if (batteryPercent == 100)
                {
                    paintFill = new Paint {Color = new Color(128, 128, 128)};
                }
                if (batteryPercent < 65)
                    paintFill = new Paint {Color = new Color(255, 140, 0)};
                if (batteryPercent < 35)
                    paintFill = new Paint { Color = new Color(255, 45, 85) };

                paintFill.SetStyle(Paint.Style.Fill);

                // Above 93 the fill follows an inset copy of the outline, nub included, so a
                // nearly full battery looks filled up to its terminal.
                if (batteryPercent > 93)
                {
                    _points2 = new PointF[]
                    {
                        new PointF(32, 19), 
                        new PointF(198, 19),
                        new PointF(201, 22),
                        new PointF(201, 37),
                        new PointF(205, 39),
                        new PointF(213, 39),
                        new PointF(216, 42),
                        new PointF(216, 83),
                        new PointF(212, 86),
                        new PointF(204, 86),
                        new PointF(201, 89),
                        new PointF(201, 103),
                        new PointF(198, 106),
                        new PointF(32, 106),
                        new PointF(28, 102),
                        new PointF(28, 22),
                        new PointF(32, 19)
                    };
                }
                else
                {
                    // The fill's right edge is that percentage of 220 design units, so 50 percent
                    // puts it at 110 and the rectangle runs from x 30 to 110 between y 20 and 105.
                    Double xx = 220 * batteryPercent / 100;
                    float fillX = (float) xx;
                    _points2 = new PointF[]
                    {
                        new PointF(30, 20), 
                        new PointF(fillX, 20),
                        new PointF(fillX, 105),
                        new PointF(30, 105),
                        new PointF(30, 20)
                    };
                }

                pathFill = new Path();
                pathFill.MoveTo(_points2[0].X*density, _points2[0].Y*density);
                for (int i = 1; i < _points2.Length; i++)
                {
                    pathFill.LineTo(_points2[i].X*density, _points2[i].Y*density);
                }

                pathFill = new Path();
                pathFill.MoveTo(_points2[0].X*density, _points2[0].Y*density);
                for (int i = 1; i < _points2.Length; i++)
                {
                    pathFill.LineTo(_points2[i].X*density, _points2[i].Y*density);
                }

                canvas.DrawPath(pathFill, paintFill);
            }

            // The border is drawn last in every case, so it sits on top of the fill and still
            // shows when no fill is drawn.
            canvas.DrawPath(pathBorder, paintBorder);
        }

        protected override void OnSizeChanged(int w, int h, int oldw, int oldh)
        {
            base.OnSizeChanged(w, h, oldw, oldh);
        }
    }
}
