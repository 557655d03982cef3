// Stands in for Android.Widget.ScrollView and HorizontalScrollView: one child, scrolled within its measured size.
using System;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
    /// <summary>
    /// Scrolling is set at once and never by touch: SmoothScrollTo jumps without Android's
    /// animation, OnTouchEvent swallows each event without scrolling, and FullScroll gives true
    /// even when nothing moves.
    /// </summary>
    public class ScrollView : FrameLayout
    {
        public ScrollView(Context context) : base(context) { }

        public ScrollView(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public ScrollView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs) { }

        protected ScrollView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        internal virtual bool Horizontal => false;

        // The child is not limited along the scroll direction.
        protected override int ChildSpec(int parentSpec, int padding, int childDimension, bool horizontal)
        {
            if (horizontal == Horizontal && childDimension < 0)
            {
                return MeasureSpec.MakeMeasureSpec(0, MeasureSpecMode.Unspecified);
            }
            return base.ChildSpec(parentSpec, padding, childDimension, horizontal);
        }

        int MaxScroll
        {
            get
            {
                var c = GetChildAt(0);
                return c == null ? 0 : Math.Max(0, Horizontal ? c.Width - Width : c.Height - Height);
            }
        }

        // Scrolling stays within the child, as on a device (0 before the first layout).
        public override void ScrollTo(int x, int y)
        {
            int max = MaxScroll;
            base.ScrollTo(Horizontal ? Math.Clamp(x, 0, max) : 0, Horizontal ? 0 : Math.Clamp(y, 0, max));
        }

        public void SmoothScrollTo(int x, int y) => ScrollTo(x, y);

        public bool FullScroll(FocusSearchDirection direction)
        {
            bool toEnd = direction == FocusSearchDirection.Right || direction == FocusSearchDirection.Down;
            int target = toEnd ? MaxScroll : 0;
            ScrollTo(target, target);
            return true;
        }

        public override bool OnTouchEvent(MotionEvent e) => true;
    }

    public class HorizontalScrollView : ScrollView
    {
        public HorizontalScrollView(Context context) : base(context) { }

        public HorizontalScrollView(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public HorizontalScrollView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs) { }

        protected HorizontalScrollView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        internal override bool Horizontal => true;
    }
}
