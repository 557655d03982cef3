// Stands in for Android.Graphics.Canvas: the size of the bitmap it draws into; drawing is a no-op, except that
// drawing a bitmap makes the target bitmap carry the source image.
namespace Android.Graphics
{
    public class Canvas : Java.Lang.Object
    {
        readonly Bitmap bitmap;

        public Canvas() { }

        public Canvas(Bitmap bitmap)
        {
            this.bitmap = bitmap;
        }

        public int Width => bitmap?.Width ?? 0;

        public int Height => bitmap?.Height ?? 0;

        public bool ClipPath(Path path) => true;

        public void DrawArc(RectF oval, float startAngle, float sweepAngle, bool useCenter, Paint paint) { }

        public void DrawLine(float startX, float startY, float stopX, float stopY, Paint paint) { }

        public void DrawPath(Path path, Paint paint) { }

        public void DrawRect(float left, float top, float right, float bottom, Paint paint) { }

        public void DrawRect(RectF rect, Paint paint) { }

        public void DrawText(string text, float x, float y, Paint paint) { }

        public void DrawBitmap(Bitmap source, Rect src, Rect dst, Paint paint) => Take(source);

        public void DrawBitmap(Bitmap source, Rect src, RectF dst, Paint paint) => Take(source);

        void Take(Bitmap source)
        {
            if (bitmap != null && source != null)
                bitmap.Encoded = source.Encoded;
        }
    }
}
