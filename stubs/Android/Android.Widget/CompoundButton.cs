// Stands in for Android.Widget.CompoundButton, CheckBox, Switch, RadioButton and RadioGroup: checked state raising CheckedChange.
using System;
using System.Linq;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
    public class CompoundButton : Button
    {
        public class CheckedChangeEventArgs : EventArgs
        {
            public CheckedChangeEventArgs(bool isChecked)
            {
                IsChecked = isChecked;
            }

            public bool IsChecked { get; }
        }

        bool isChecked;

        public CompoundButton(Context context) : base(context) { }

        public CompoundButton(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            isChecked = attrs.GetAttributeBooleanValue(AttributeSet.AndroidNs, "checked", false);
        }

        public CompoundButton(Context context, IAttributeSet attrs, int defStyle) : this(context, attrs) { }

        protected CompoundButton(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public event EventHandler<CheckedChangeEventArgs> CheckedChange;

        public virtual bool Checked
        {
            get => isChecked;
            set
            {
                if (isChecked == value)
                {
                    return;
                }
                isChecked = value;
                Invalidate();
                CheckedChange?.Invoke(this, new CheckedChangeEventArgs(value));
                (Parent as RadioGroup)?.ChildChecked(this);
            }
        }

        public virtual void Toggle() => Checked = !Checked;

        // A tap toggles the button, then raises Click.
        public override bool PerformClick()
        {
            Toggle();
            base.PerformClick();
            // This always returns true. Android returns whether a click listener handled the
            // click.
            return true;
        }
    }

    public class CheckBox : CompoundButton
    {
        public CheckBox(Context context) : base(context) { }

        public CheckBox(Context context, IAttributeSet attrs) : base(context, attrs) { }

        protected CheckBox(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
    }

    public class Switch : CompoundButton
    {
        public Switch(Context context) : base(context) { }

        public Switch(Context context, IAttributeSet attrs) : base(context, attrs) { }

        protected Switch(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
    }

    public class RadioButton : CompoundButton
    {
        public RadioButton(Context context) : base(context) { }

        public RadioButton(Context context, IAttributeSet attrs) : base(context, attrs) { }

        protected RadioButton(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        // A checked radio button stays checked when tapped again.
        public override void Toggle()
        {
            if (!Checked)
            {
                Checked = true;
            }
        }
    }

    public class RadioGroup : LinearLayout
    {
        public class CheckedChangeEventArgs : EventArgs
        {
            public CheckedChangeEventArgs(int checkedId)
            {
                CheckedId = checkedId;
            }

            public int CheckedId { get; }
        }

        public RadioGroup(Context context) : base(context) { }

        public RadioGroup(Context context, IAttributeSet attrs) : base(context, attrs) { }

        protected RadioGroup(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public event EventHandler<CheckedChangeEventArgs> CheckedChange;

        public int CheckedRadioButtonId { get; private set; } = -1;

        public void Check(int id)
        {
            if (FindViewById(id) is RadioButton b)
            {
                b.Checked = true;
            }
        }

        public void ClearCheck()
        {
            foreach (var b in Children.OfType<RadioButton>())
            {
                b.Checked = false;
            }
            // No CheckedChange is raised here; Android's ClearCheck raises it with -1.
            CheckedRadioButtonId = -1;
        }

        public override void AddView(View child, int index, ViewGroup.LayoutParams p)
        {
            base.AddView(child, index, p);
            if (child is RadioButton b && b.Checked)
            {
                ChildChecked(b);
            }
        }

        /// <summary>
        /// A CheckBox or Switch child also reaches this method from its Checked setter. Android's
        /// RadioGroup tracks only RadioButton children.
        /// </summary>
        internal void ChildChecked(CompoundButton button)
        {
            if (!button.Checked)
            {
                return;
            }
            foreach (var b in Children.OfType<RadioButton>().Where(b => b != button))
            {
                b.Checked = false;
            }
            CheckedRadioButtonId = button.Id;
            CheckedChange?.Invoke(this, new CheckedChangeEventArgs(button.Id));
        }
    }
}
