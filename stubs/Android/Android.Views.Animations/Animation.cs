// Stands in for Android.Views.Animations.Animation and Transformation: runs on a view from start to end over its duration.
using System;
using Android.App;
using Android.Views;

namespace Android.Views.Animations
{
    public class Transformation : Java.Lang.Object
    {
        public float Alpha { get; set; } = 1f;

        public void Clear() => Alpha = 1f;
    }

    public class Animation : Java.Lang.Object
    {
        public const int Infinite = -1;

        public class AnimationStartEventArgs : EventArgs
        {
            public AnimationStartEventArgs(Animation animation)
            {
                Animation = animation;
            }

            public Animation Animation { get; }
        }

        public class AnimationEndEventArgs : EventArgs
        {
            public AnimationEndEventArgs(Animation animation)
            {
                Animation = animation;
            }

            public Animation Animation { get; }
        }

        int run;

        public Animation() { }

        public event EventHandler<AnimationStartEventArgs> AnimationStart;
        public event EventHandler<AnimationEndEventArgs> AnimationEnd;

        public long Duration { get; set; }
        public long StartOffset { get; set; }
        public int RepeatCount { get; set; }
        public bool FillAfter { get; set; }
        public bool HasStarted { get; private set; }
        public bool HasEnded { get; private set; }

        public virtual bool WillChangeBounds() => true;

        protected virtual void ApplyTransformation(float interpolatedTime, Transformation t) { }

        /// <summary>
        /// This stub raises no AnimationEnd, unlike Android, where cancelling a started, unfinished
        /// animation notifies its listeners of the end.
        /// </summary>
        public void Cancel()
        {
            run++;
            HasEnded = true;
        }

        // Applies the start, then the end after the duration (repeats included) and raises AnimationEnd;
        // one repeating forever stays at its start until cancelled.
        internal View Target { get; set; }

        public void Start()
        {
            var view = Target;
            if (view == null)
            {
                return;
            }
            int myRun = ++run;
            HasStarted = true;
            HasEnded = false;
            AndroidHost.PostDelayed(() =>
            {
                if (myRun != run)
                {
                    return;
                }
                AnimationStart?.Invoke(this, new AnimationStartEventArgs(this));
                ApplyTransformation(0f, new Transformation());
                if (RepeatCount < 0)
                {
                    return;
                }
                AndroidHost.PostDelayed(() =>
                {
                    if (myRun != run)
                    {
                        return;
                    }
                    ApplyTransformation(1f, new Transformation());
                    HasEnded = true;
                    view.Invalidate();
                    AnimationEnd?.Invoke(this, new AnimationEndEventArgs(this));
                }, Duration * (RepeatCount + 1));
            }, StartOffset);
        }
    }
}
