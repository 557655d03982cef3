// Stands in for Android.Views.GestureDetector: turns a down/up pair of touch events into down, tap and fling callbacks.
using System;
using Android.Content;

namespace Android.Views
{
    public class GestureDetector : Java.Lang.Object
    {
        /// <summary>
        /// Has only three of the six callbacks in Android's listener; long press, scroll and show
        /// press are missing.
        /// </summary>
        public interface IOnGestureListener
        {
            bool OnDown(MotionEvent e);
            bool OnFling(MotionEvent e1, MotionEvent e2, float velocityX, float velocityY);
            bool OnSingleTapUp(MotionEvent e);
        }

        public class SimpleOnGestureListener : Java.Lang.Object, IOnGestureListener
        {
            public virtual bool OnDown(MotionEvent e) => false;

            public virtual bool OnFling(MotionEvent e1, MotionEvent e2, float velocityX, float velocityY) => false;

            public virtual bool OnSingleTapUp(MotionEvent e) => false;
        }

        const float MinFlingVelocity = 50, TouchSlop = 8;
        readonly IOnGestureListener listener;
        MotionEvent down;

        public GestureDetector(Context context, IOnGestureListener listener)
        {
            this.listener = listener;
        }

        /// <summary>
        /// Velocity comes from the down and up points alone, with no Move events, whereas Android
        /// tracks every move.
        /// </summary>
        public bool OnTouchEvent(MotionEvent e)
        {
            switch (e.Action)
            {
                case MotionEventActions.Down:
                    down = e;
                    return listener.OnDown(e);
                case MotionEventActions.Up when down != null:
                    var d = down;
                    down = null;
                    float dx = e.GetX() - d.GetX(), dy = e.GetY() - d.GetY();
                    if (Math.Abs(dx) < TouchSlop && Math.Abs(dy) < TouchSlop)
                    {
                        return listener.OnSingleTapUp(e);
                    }
                    float secs = Math.Max(1, e.EventTime - d.EventTime) / 1000f;
                    float vx = dx / secs, vy = dy / secs;
                    return (Math.Abs(vx) > MinFlingVelocity || Math.Abs(vy) > MinFlingVelocity) && listener.OnFling(d, e, vx, vy);
            }
            return false;
        }
    }
}
