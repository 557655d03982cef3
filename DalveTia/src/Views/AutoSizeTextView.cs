using Android.Content;
using Android.Graphics;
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
        /// Takes the largest size at which the text fits the room inside the padding, stepping
        /// down one pixel at a time. Before layout the width is 0 and the largest size is kept.
        /// </summary>
        void FitText()
        {
            float size = maxTextSize;
            int room = Width - PaddingLeft - PaddingRight;
            var paint = new Paint { TextSize = size };
            while (room > 0 && size > MinTextSize && paint.MeasureText(Text) > room)
            {
                size--;
                paint.TextSize = size;
            }
            SetTextSize(ComplexUnitType.Px, size);
        }
    }
}
