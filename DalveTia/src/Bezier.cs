/*
 * Custom view that draws one fixed S-shaped curve from (10,20) to (500,100). It builds the curve
 * as two quadratic Bezier segments joined at the midpoint of the two points. OnDraw strokes the
 * same path twice with 10-pixel paints, black first and blue on top. drawCurve builds a separate
 * single-segment path from a start point derived from the w and h fields.
 */
using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Views;

namespace DalveTia
{
    public class Bezier : View
    {
        private int w = 200;
        private int h = 300;

        public Bezier( Context context , IAttributeSet attrs )
            :base(context,attrs)
        {
        }

        protected override void OnDraw( Canvas canvas )
        {
            Paint paint = new Paint();
            paint.AntiAlias = true;
            paint.SetStyle(Paint.Style.Stroke);
            paint.StrokeWidth = 10;
            paint.Color = Color.Blue;

            Paint p1 = new Paint();
            p1.AntiAlias = true;
            p1.SetStyle(Paint.Style.Stroke);
            p1.StrokeWidth = 10;
            p1.Color = Color.Black;

            Path path = new Path();
            Point middle = new Point();
            Point point1 = new Point(10,20);
            Point point2 = new Point(500,100);

            // Integer midpoint: ((10+500)/2, (20+100)/2) = (255, 60).
            middle.Set((point1.X + point2.X) / 2 , (point1.Y+point2.Y)/2);

            path.Reset();
            path.MoveTo(point1.X , point1.Y);
            // Control point ((10+255)/2, 20) = (132, 20) keeps the y of point1, so the curve
            // leaves point1 horizontally and bends into the midpoint.
            path.QuadTo((point1.X + middle.X) / 2 , point1.Y , middle.X, middle.Y);
            // Control point ((255+500)/2, 100) = (377, 100) keeps the y of point2, so the curve
            // arrives at point2 horizontally.
            path.QuadTo((middle.X + point2.X) / 2, point2.Y, point2.X , point2.Y);

            canvas.DrawPath( path, p1);
            // Drawn last with the same width, so the blue stroke lies over the black one.
            canvas.DrawPath(path, paint);
        }

        /// <summary>
        /// Starts at (63*w/64, h/10), which with the defaults is (12600/64, 30) = (196, 30) after
        /// integer division, then curves to mPointb with mPointa as the control point.
        /// </summary>
        private Path drawCurve(Canvas canvas, Paint paint, PointF mPointa , PointF mPointb)
        {
            Path path = new Path();

            path.MoveTo( (( 63 ) * w )/64, h / 10);

            path.QuadTo(mPointa.X, mPointa.Y, mPointb.X , mPointb.Y);

            return path;
        }
    }
}
