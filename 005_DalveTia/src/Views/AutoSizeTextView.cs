using Android.Content;
using Android.Util;
using Android.Widget;

namespace DalveTia.Views
{
    /// <summary>
    /// TextView whose text size is an upper bound: text too wide for the view is shrunk until it
    /// fits on one line.
    /// </summary>
    public class AutoSizeTextView : TextView
    {
        const float MinTextSize = 8;

        /// <summary>
        /// Largest text size in pixels.
        /// </summary>
        float maxTextSize;

        public AutoSizeTextView(Context context)
            : base(context)
        {
            maxTextSize = TextSize;
        }

        public AutoSizeTextView(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
            maxTextSize = TextSize;
        }

        /// <summary>
        /// Sets the largest text size, in scaled pixels.
        /// </summary>
        public void SetTextSize(float size)
        {
            SetTextSize(ComplexUnitType.Sp, size);
            maxTextSize = TextSize;
            FitText();
        }

        public void SetText(string text)
        {
            Text = text;
            FitText();
        }

        protected override void OnSizeChanged(int w, int h, int oldw, int oldh)
        {
            base.OnSizeChanged(w, h, oldw, oldh);
            FitText();
        }

        /// <summary>
        /// Starts from the largest size and steps down one pixel at a time while the text is wider
        /// than the room inside the padding. Before layout the width is 0 and the largest size stays.
        /// </summary>
        void FitText()
        {
            float size = maxTextSize;
            SetTextSize(ComplexUnitType.Px, size);
            int room = Width - PaddingLeft - PaddingRight;
            while (room > 0 && size > MinTextSize && Paint.MeasureText(Text) > room)
            {
                size--;
                SetTextSize(ComplexUnitType.Px, size);
            }
        }
    }
}
