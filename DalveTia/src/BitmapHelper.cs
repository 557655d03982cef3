/*
 * Static bitmap helpers: a circular crop drawn into a new ARGB bitmap of a given size, a rotation
 * by an angle, and a darker shade of a color. Each one returns a new bitmap or color.
 */
namespace DalveTia
{
    using System;
    using Android.Graphics;

    public static class BitmapHelper
    {
        public static Bitmap getRoundedShape(Bitmap scaleBitmapImage, int width = 150, int heigth = 150)
        {
            int targetWidth = width;
            int targetHeight = heigth;
            Bitmap targetBitmap = Bitmap.CreateBitmap(targetWidth,targetHeight, Bitmap.Config.Argb8888);

            Canvas canvas = new Canvas(targetBitmap);
            Path path = new Path();

            // For the default 150 by 150, the center is at 74.5, 74.5 and the radius is 75; the
            // clip keeps only pixels inside this circle.
            path.AddCircle(((float)targetWidth - 1) / 2, ((float)targetHeight - 1) / 2, (Math.Min(((float)targetWidth), ((float)targetHeight)) / 2), Path.Direction.Ccw);

            canvas.ClipPath(path);

            Bitmap sourceBitmap = scaleBitmapImage;
            // The whole source is stretched to the target size, so a non-square source loses its
            // aspect ratio before clipping.
            canvas.DrawBitmap(sourceBitmap, new Rect(0, 0, sourceBitmap.Width, sourceBitmap.Height), new Rect(0, 0, targetWidth, targetHeight), null);

            return targetBitmap;
        }

        public static Bitmap rotate(Bitmap source, float angle)
        {
            Matrix matrix = new Matrix();
            matrix.PostRotate(angle);
            // The new bitmap is sized to the bounds of the rotated source, so a 90 degree turn
            // swaps width and height; filtering is off.
            return Bitmap.CreateBitmap(source, 0, 0, source.Width, source.Height, matrix, false);
        }

        public static Color GetDarkerColor(Color color)
        {
            float[] hsv = new float[3];
            Color.ColorToHSV(color, hsv);
            // Only brightness changes: a value of 0.8 becomes 0.6, while hue and saturation stay
            // the same.
            hsv[2] *= 0.75f;
            return Color.HSVToColor(hsv);
        }
    }
}
