// Stands in for Android.Widget.NumberPicker and TimePicker: the picked value, raising ValueChanged when the user picks.
using System;
using Android.Content;
using Android.Runtime;
using Android.Util;

namespace Android.Widget
{
    /// <summary>
    /// Pickers that hold their values in fields and draw nothing; SetValueInternal is public here
    /// so a user's pick can be played, where Android keeps it private.
    /// </summary>
    public class NumberPicker : LinearLayout
    {
        public class ValueChangeEventArgs : EventArgs
        {
            public ValueChangeEventArgs(NumberPicker picker, int oldVal, int newVal)
            {
                Picker = picker;
                OldVal = oldVal;
                NewVal = newVal;
            }

            public NumberPicker Picker { get; }
            public int OldVal { get; }
            public int NewVal { get; }
        }

        int min, max, value;
        string[] displayed;

        public NumberPicker(Context context) : base(context) { }

        public NumberPicker(Context context, IAttributeSet attrs) : base(context, attrs) { }

        protected NumberPicker(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public event EventHandler<ValueChangeEventArgs> ValueChanged;

        public bool WrapSelectorWheel { get; set; } = true;

        public int MinValue
        {
            get => min;
            set
            {
                // Any value is taken, negatives too; Android's NumberPicker throws
                // IllegalArgumentException for a negative minimum, and its MaxValue setter does
                // the same for a negative maximum.
                min = value;
                max = Math.Max(max, min);
                this.value = Math.Max(this.value, min);
            }
        }

        public int MaxValue
        {
            get => max;
            set
            {
                max = value;
                min = Math.Min(min, max);
                this.value = Math.Min(this.value, max);
            }
        }

        // Set by code: no event, as on a device.
        public int Value
        {
            get => value;
            set => SetValueInternal(value, false);
        }

        public string[] GetDisplayedValues() => displayed;

        public void SetDisplayedValues(string[] values)
        {
            displayed = values;
            Invalidate();
        }

        // The user scrolling the wheel to a value (Phone "pick"): raises ValueChanged.
        public void SetValueInternal(int current, bool notifyChange)
        {
            current = WrapSelectorWheel && max > min ? (current < min ? max : current > max ? min : current) : Math.Clamp(current, min, max);
            int old = value;
            if (old == current)
            {
                return;
            }
            value = current;
            Invalidate();
            if (notifyChange)
            {
                ValueChanged?.Invoke(this, new ValueChangeEventArgs(this, old, current));
            }
        }
    }

    public class TimePicker : FrameLayout
    {
        public class TimeChangedEventArgs : EventArgs
        {
            public TimeChangedEventArgs(int hourOfDay, int minute)
            {
                HourOfDay = hourOfDay;
                Minute = minute;
            }

            public int HourOfDay { get; }
            public int Minute { get; }
        }

        Java.Lang.Integer hour, minute;

        public TimePicker(Context context) : this(context, null) { }

        public TimePicker(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            var now = DateTime.Now;
            hour = new Java.Lang.Integer(now.Hour);
            minute = new Java.Lang.Integer(now.Minute);
        }

        protected TimePicker(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public event EventHandler<TimeChangedEventArgs> TimeChanged;

        public Java.Lang.Integer CurrentHour
        {
            get => hour;
            set
            {
                hour = value;
                Changed();
            }
        }

        public Java.Lang.Integer CurrentMinute
        {
            get => minute;
            set
            {
                minute = value;
                Changed();
            }
        }

        void Changed()
        {
            Invalidate();
            TimeChanged?.Invoke(this, new TimeChangedEventArgs(hour.IntValue(), minute.IntValue()));
        }
    }
}
