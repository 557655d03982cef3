// Stands in for Android.Widget.ProgressBar and SeekBar: progress within a maximum, SeekBar raising ProgressChanged.
using System;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
    /// <summary>
    /// Progress is only kept in fields and nothing is drawn; unlike Android, which ignores progress
    /// changes while Indeterminate is set, SetProgress here stores and reports them regardless.
    /// </summary>
    public class ProgressBar : View
    {
        int progress, max = 100;

        public ProgressBar(Context context) : base(context) { }

        public ProgressBar(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            max = attrs.GetAttributeIntValue(AttributeSet.AndroidNs, "max", 100);
            progress = attrs.GetAttributeIntValue(AttributeSet.AndroidNs, "progress", 0);
            Indeterminate = attrs.GetAttributeBooleanValue(AttributeSet.AndroidNs, "indeterminate", false);
        }

        public ProgressBar(Context context, IAttributeSet attrs, int defStyle) : this(context, attrs) { }

        protected ProgressBar(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public bool Indeterminate { get; set; }

        public virtual int Max
        {
            get => max;
            set
            {
                max = Math.Max(0, value);
                if (progress > max)
                {
                    Progress = max;
                }
            }
        }

        public virtual int Progress
        {
            get => progress;
            set => SetProgress(value, false);
        }

        internal void SetProgress(int value, bool fromUser)
        {
            value = Math.Clamp(value, 0, max);
            if (value == progress)
            {
                return;
            }
            progress = value;
            Invalidate();
            OnProgressRefresh(fromUser);
        }

        internal virtual void OnProgressRefresh(bool fromUser) { }
    }

    public class SeekBar : ProgressBar
    {
        public class ProgressChangedEventArgs : EventArgs
        {
            public ProgressChangedEventArgs(SeekBar seekBar, int progress, bool fromUser)
            {
                SeekBar = seekBar;
                Progress = progress;
                FromUser = fromUser;
            }

            public SeekBar SeekBar { get; }
            public int Progress { get; }
            public bool FromUser { get; }
        }

        public class StartTrackingTouchEventArgs : EventArgs
        {
            public StartTrackingTouchEventArgs(SeekBar seekBar)
            {
                SeekBar = seekBar;
            }

            public SeekBar SeekBar { get; }
        }

        public class StopTrackingTouchEventArgs : EventArgs
        {
            public StopTrackingTouchEventArgs(SeekBar seekBar)
            {
                SeekBar = seekBar;
            }

            public SeekBar SeekBar { get; }
        }

        public SeekBar(Context context) : base(context) { }

        public SeekBar(Context context, IAttributeSet attrs) : base(context, attrs) { }

        protected SeekBar(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public event EventHandler<ProgressChangedEventArgs> ProgressChanged;
        public event EventHandler<StartTrackingTouchEventArgs> StartTrackingTouch;
        public event EventHandler<StopTrackingTouchEventArgs> StopTrackingTouch;

        /// <summary>
        /// Stays 1 unless set; Android's SeekBar resets it to about a twentieth of Max when Max is
        /// set, 5 for the default 100.
        /// </summary>
        public int KeyProgressIncrement { get; set; } = 1;

        internal override void OnProgressRefresh(bool fromUser)
        {
            ProgressChanged?.Invoke(this, new ProgressChangedEventArgs(this, Progress, fromUser));
        }

        // The user dragging the thumb to a value: start tracking, progress (from the user), stop tracking.
        public void DragTo(int progress)
        {
            StartTrackingTouch?.Invoke(this, new StartTrackingTouchEventArgs(this));
            SetProgress(progress, true);
            StopTrackingTouch?.Invoke(this, new StopTrackingTouchEventArgs(this));
        }
    }
}
