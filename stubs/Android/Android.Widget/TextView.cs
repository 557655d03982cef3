// Stands in for Android.Widget.TextView: its text, hint, colour, size and gravity, raising the text-change events.
using System;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Text;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
    /// <summary>
    /// Keeps text and style in fields and draws nothing.
    /// </summary>
    public class TextView : View
    {
        public class EditorActionEventArgs : EventArgs
        {
            public EditorActionEventArgs(bool handled, Android.Views.InputMethods.ImeAction actionId, KeyEvent e)
            {
                Handled = handled;
                ActionId = actionId;
                Event = e;
            }

            public bool Handled { get; set; }
            public Android.Views.InputMethods.ImeAction ActionId { get; }
            public KeyEvent Event { get; }
        }

        string text = "";
        readonly System.Collections.Generic.List<ITextWatcher> watchers = new System.Collections.Generic.List<ITextWatcher>();

        public TextView(Context context) : base(context) { }

        public TextView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            text = AttributeSet.ResolveString(context, attrs.GetAttributeValue(AttributeSet.AndroidNs, "text")) ?? "";
            Hint = AttributeSet.ResolveString(context, attrs.GetAttributeValue(AttributeSet.AndroidNs, "hint"));
            int? color = AttributeSet.ResolveColor(context, attrs.GetAttributeValue(AttributeSet.AndroidNs, "textColor"));
            if (color != null)
            {
                CurrentTextColor = color.Value;
            }
            TextSize = AttributeSet.ResolveDimension(context, attrs.GetAttributeValue(AttributeSet.AndroidNs, "textSize"), TextSize);
        }

        public TextView(Context context, IAttributeSet attrs, int defStyle) : this(context, attrs) { }

        protected TextView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public event EventHandler<TextChangedEventArgs> BeforeTextChanged;
        public event EventHandler<TextChangedEventArgs> TextChanged;
        public event EventHandler<AfterTextChangedEventArgs> AfterTextChanged;
        public event EventHandler<EditorActionEventArgs> EditorAction;

        public string Hint { get; set; }
        public int CurrentTextColor { get; private set; } = unchecked((int)0xff000000);
        public float TextSize { get; private set; } = 28f;
        public GravityFlags Gravity { get; set; }
        public Typeface Typeface { get; set; }
        public TypefaceStyle TypefaceStyle { get; private set; }
        public Android.Views.InputMethods.ImeAction ImeOptions { get; set; }

        public virtual string Text
        {
            get => text;
            set
            {
                string old = text;
                value ??= "";
                var before = new TextChangedEventArgs(old, 0, old.Length, value.Length);
                BeforeTextChanged?.Invoke(this, before);
                foreach (var w in watchers.ToArray())
                {
                    w.BeforeTextChanged(new SpannedString(old), 0, old.Length, value.Length);
                }
                text = value;
                TextChanged?.Invoke(this, new TextChangedEventArgs(value, 0, old.Length, value.Length));
                foreach (var w in watchers.ToArray())
                {
                    w.OnTextChanged(new SpannedString(value), 0, old.Length, value.Length);
                }
                var editable = new Editable(value);
                AfterTextChanged?.Invoke(this, new AfterTextChangedEventArgs(editable));
                foreach (var w in watchers.ToArray())
                {
                    w.AfterTextChanged(editable);
                }
                RequestLayout();
            }
        }

        public Java.Lang.ICharSequence TextFormatted
        {
            get => new SpannedString(text);
            set => Text = value?.ToString();
        }

        public void SetText(string value) => Text = value;

        public void SetText(int resId) => Text = Context.GetString(resId);

        public void SetText(Java.Lang.ICharSequence value) => Text = value?.ToString();

        public void SetHint(int resId) => Hint = Context.GetString(resId);

        /// <summary>
        /// Replaces the text through Text, so watchers see a change from 0; Android appends,
        /// reporting one at the old length.
        /// </summary>
        public void Append(string value) => Text = text + value;

        public void AddTextChangedListener(ITextWatcher watcher) => watchers.Add(watcher);

        public void RemoveTextChangedListener(ITextWatcher watcher) => watchers.Remove(watcher);

        public void SetTextColor(Color color)
        {
            CurrentTextColor = color.ToArgb();
            Invalidate();
        }

        public void SetTextSize(float size) => SetTextSize(ComplexUnitType.Sp, size);

        public void SetTextSize(ComplexUnitType unit, float size)
        {
            // Every unit but Px scales as sp here; Android scales dp by density and pt, in and mm
            // by dpi.
            TextSize = unit == ComplexUnitType.Px ? size : size * Resources.DisplayMetrics.ScaledDensity;
            RequestLayout();
        }

        public void SetTypeface(Typeface tf, TypefaceStyle style)
        {
            Typeface = tf;
            TypefaceStyle = style;
            Invalidate();
        }

        /// <summary>
        /// Android's setWidth fixes the minimum and maximum width and leaves the layout params
        /// alone; this stub writes the layout params' Width.
        /// </summary>
        public void SetWidth(int pixels)
        {
            (LayoutParameters ??= new ViewGroup.LayoutParams(pixels, ViewGroup.LayoutParams.WrapContent)).Width = pixels;
            RequestLayout();
        }

        // The soft keyboard's action key (Phone: the user pressing Done/Enter in the field).
        public void OnEditorAction(Android.Views.InputMethods.ImeAction actionCode)
        {
            // Only raises the event; Android also runs the default action, such as moving focus
            // for Next, when no listener handles it.
            EditorAction?.Invoke(this, new EditorActionEventArgs(false, actionCode, null));
        }
    }
}
