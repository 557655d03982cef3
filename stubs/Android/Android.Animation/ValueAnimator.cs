// Stands in for Android.Animation.ValueAnimator: steps an int from its first to its last value over the duration,
// one frame every 16 ms on the UI thread, raising Update at each frame.
using System;
using Android.App;

namespace Android.Animation
{
    public class ValueAnimator : Java.Lang.Object
    {
        const int FrameMs = 16;

        readonly int[] values;
        long duration = 300;
        long startedAt;

        ValueAnimator(int[] values)
        {
            this.values = values;
        }

        public class AnimatorUpdateEventArgs : EventArgs
        {
            public AnimatorUpdateEventArgs(ValueAnimator animation)
            {
                Animation = animation;
            }

            public ValueAnimator Animation { get; }
        }

        public event EventHandler<AnimatorUpdateEventArgs> Update;

        public Java.Lang.Object AnimatedValue { get; private set; }

        public static ValueAnimator OfInt(params int[] values) => new ValueAnimator(values);

        public ValueAnimator SetDuration(long ms)
        {
            duration = ms;
            return this;
        }

        public void Start()
        {
            AndroidHost.Post(() =>
            {
                startedAt = AndroidHost.UptimeMillis;
                Frame();
            });
        }

        void Frame()
        {
            // This stub moves linearly from value to value, while Android's ValueAnimator eases
            // through an accelerate-decelerate interpolator by default, so the in-between frames
            // differ.
            float fraction = duration <= 0 ? 1 : Math.Min(1f, (AndroidHost.UptimeMillis - startedAt) / (float)duration);
            float position = fraction * (values.Length - 1);
            int i = Math.Min((int)position, values.Length - 2);
            AnimatedValue = values.Length == 1 ? values[0] : (int)Math.Round(values[i] + (values[i + 1] - values[i]) * (position - i));
            Update?.Invoke(this, new AnimatorUpdateEventArgs(this));
            if (fraction < 1)
                AndroidHost.PostDelayed(Frame, FrameMs);
        }
    }
}
