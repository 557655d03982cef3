// Stands in for Universal Image Loader's bitmap displayers: they put the bitmap into the ImageView (no drawing of corners).
using Android.Graphics;
using Android.Widget;

namespace Com.Nostra13.Universalimageloader.Core.Display
{
    public interface IBitmapDisplayer
    {
        void Display(Bitmap bitmap, ImageView imageView);
    }

    public class SimpleBitmapDisplayer : IBitmapDisplayer
    {
        public virtual void Display(Bitmap bitmap, ImageView imageView) => imageView.SetImageBitmap(bitmap);
    }

    public class RoundedBitmapDisplayer : SimpleBitmapDisplayer
    {
        public RoundedBitmapDisplayer(int cornerRadiusPixels)
        {
            CornerRadius = cornerRadiusPixels;
        }

        public int CornerRadius { get; }
    }
}
