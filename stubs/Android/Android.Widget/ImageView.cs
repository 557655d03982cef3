// Stands in for Android.Widget.ImageView and ImageButton: the image shown (resource, bitmap or drawable) and its colour filter.
using System;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Util;

namespace Android.Widget
{
    public class ImageView : Android.Views.View
    {
        public ImageView(Context context) : base(context) { }

        public ImageView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            ImageResource = attrs.GetAttributeResourceValue(AttributeSet.AndroidNs, "src", 0);
        }

        public ImageView(Context context, IAttributeSet attrs, int defStyle) : this(context, attrs) { }

        protected ImageView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public int ImageResource { get; private set; }
        public Bitmap ImageBitmap { get; private set; }
        /// <summary>
        /// This stays null after SetImageResource or SetImageBitmap. Android's ImageView returns
        /// the drawable it built from the resource or bitmap.
        /// </summary>
        public Drawable Drawable { get; private set; }
        public Color? ColorFilter { get; private set; }

        public void SetImageResource(int resId)
        {
            ImageResource = resId;
            ImageBitmap = null;
            Drawable = null;
            Invalidate();
        }

        public void SetImageBitmap(Bitmap bm)
        {
            ImageResource = 0;
            ImageBitmap = bm;
            Drawable = null;
            Invalidate();
        }

        public void SetImageDrawable(Drawable drawable)
        {
            ImageResource = 0;
            ImageBitmap = null;
            Drawable = drawable;
            Invalidate();
        }

        public void SetColorFilter(Color color)
        {
            ColorFilter = color;
            Invalidate();
        }

        public void ClearColorFilter()
        {
            ColorFilter = null;
            Invalidate();
        }
    }

    public class ImageButton : ImageView
    {
        public ImageButton(Context context) : base(context) { }

        public ImageButton(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public ImageButton(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs) { }

        protected ImageButton(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
    }
}
