// Stands in for Android.Support.V4.View.GestureDetectorCompat: the support wrapper of GestureDetector.
using Android.Content;
using Android.Views;

namespace Android.Support.V4.View
{
    public class GestureDetectorCompat : Java.Lang.Object
    {
        readonly GestureDetector detector;

        public GestureDetectorCompat(Context context, GestureDetector.IOnGestureListener listener)
        {
            detector = new GestureDetector(context, listener);
        }

        public bool OnTouchEvent(MotionEvent e) => detector.OnTouchEvent(e);
    }
}
