// Stands in for Android.Widget.EditText and Button: a TextView the user types into or taps.
using System;
using Android.Content;
using Android.Runtime;
using Android.Text.Method;
using Android.Util;

namespace Android.Widget
{
    public class EditText : TextView
    {
        public EditText(Context context) : base(context)
        {
            KeyListener = TextKeyListener.Instance;
        }

        public EditText(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            KeyListener = TextKeyListener.Instance;
        }

        public EditText(Context context, IAttributeSet attrs, int defStyle) : this(context, attrs) { }

        protected EditText(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        // The Phone types only into a field that has a key listener.
        public IKeyListener KeyListener { get; set; }
        public int SelectionStart { get; private set; }
        public int SelectionEnd { get; private set; }

        public void SetSelection(int index) => SetSelection(index, index);

        public void SetSelection(int start, int stop)
        {
            // A start past the end or a negative end is not rejected here. This stub throws .NET's
            // IndexOutOfRangeException, where Android throws IndexOutOfBoundsException.
            if (start < 0 || stop > Text.Length)
            {
                throw new IndexOutOfRangeException("setSelection " + start + " out of bounds");
            }
            SelectionStart = start;
            SelectionEnd = stop;
        }

        public void SelectAll() => SetSelection(0, Text.Length);
    }

    public class Button : TextView
    {
        public Button(Context context) : base(context) { }

        public Button(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public Button(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs) { }

        protected Button(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
    }
}
