// Stands in for Android.Views.View: state, events, a simple measure/layout pass and OnDraw on a stand-in Canvas.
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Util;
using Android.OS;

namespace Android.Views
{
    using Animation = Android.Views.Animations.Animation;

    public enum ViewStates
    {
        Visible = 0,
        Invisible = 4,
        Gone = 8
    }

    public enum LayerType
    {
        None = 0,
        Software = 1,
        Hardware = 2
    }

    public enum FocusSearchDirection
    {
        Backward = 1,
        Forward = 2,
        Left = 17,
        Up = 33,
        Right = 66,
        Down = 130
    }

    public enum MeasureSpecMode
    {
        Unspecified = 0,
        Exactly = 1 << 30,
        AtMost = unchecked((int)0x80000000)
    }

    public interface IViewParent
    {
        IViewParent Parent { get; }
        void RequestLayout();
    }

    public class View : Java.Lang.Object
    {
        public interface IOnClickListener
        {
            void OnClick(View v);
        }

        public interface IOnTouchListener
        {
            bool OnTouch(View v, MotionEvent e);
        }

        public interface IOnKeyListener
        {
            bool OnKey(View v, Keycode keyCode, KeyEvent e);
        }

        public class TouchEventArgs : EventArgs
        {
            public TouchEventArgs(bool handled, MotionEvent e)
            {
                Handled = handled;
                Event = e;
            }

            public bool Handled { get; set; }
            public MotionEvent Event { get; }
        }

        public class KeyEventArgs : EventArgs
        {
            public KeyEventArgs(bool handled, Keycode keyCode, KeyEvent e)
            {
                Handled = handled;
                KeyCode = keyCode;
                Event = e;
            }

            public bool Handled { get; set; }
            public Keycode KeyCode { get; }
            public KeyEvent Event { get; }
        }

        public class LongClickEventArgs : EventArgs
        {
            public bool Handled { get; set; } = true;
        }

        public static class MeasureSpec
        {
            public static int MakeMeasureSpec(int size, MeasureSpecMode mode) => (size & 0x3fffffff) | (int)mode;

            public static int GetSize(int spec) => spec & 0x3fffffff;

            public static MeasureSpecMode GetMode(int spec) => (MeasureSpecMode)(spec & unchecked((int)0xc0000000));
        }

        static readonly HashSet<View> pendingDraws = new HashSet<View>();
        ViewStates visibility;
        bool enabled = true;
        bool layoutRequested = true;
        int left, top, right, bottom;
        IOnClickListener clickListener;
        IOnTouchListener touchListener;
        IOnKeyListener keyListener;
        Dictionary<int, Java.Lang.Object> keyedTags;

        public View(Context context)
        {
            Context = context;
            Invalidate();
        }

        /// <summary>
        /// Reads only visibility, enabled, clickable, tag and background; padding, focusable and
        /// the other attributes Android applies keep their defaults.
        /// </summary>
        public View(Context context, IAttributeSet attrs) : this(context)
        {
            if (attrs == null)
            {
                return;
            }
            string v = attrs.GetAttributeValue(AttributeSet.AndroidNs, "visibility");
            if (v != null)
            {
                visibility = v == "gone" ? ViewStates.Gone : v == "invisible" ? ViewStates.Invisible : ViewStates.Visible;
            }
            enabled = attrs.GetAttributeBooleanValue(AttributeSet.AndroidNs, "enabled", true);
            Clickable = attrs.GetAttributeBooleanValue(AttributeSet.AndroidNs, "clickable", false);
            string tag = attrs.GetAttributeValue(AttributeSet.AndroidNs, "tag");
            if (tag != null)
            {
                Tag = new Java.Lang.String(AttributeSet.ResolveString(context, tag));
            }
            // Only @drawable/ references are read; a color background that Android would apply is
            // ignored here.
            string bg = attrs.GetAttributeValue(AttributeSet.AndroidNs, "background");
            if (bg != null && bg.StartsWith("@drawable/"))
            {
                BackgroundResource = AndroidHost.ResourceId("drawable", bg.Substring(10));
            }
        }

        public View(Context context, IAttributeSet attrs, int defStyle) : this(context, attrs) { }

        public View(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : this(context, attrs) { }

        protected View(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public event EventHandler Click;
        public event EventHandler<LongClickEventArgs> LongClick;
        public event EventHandler<TouchEventArgs> Touch;
        public event EventHandler<KeyEventArgs> KeyPress;

        public Context Context { get; }
        public Resources Resources => Context.Resources;
        public virtual int Id { get; set; } = -1;
        public virtual Java.Lang.Object Tag { get; set; }
        public IViewParent Parent { get; internal set; }
        public ViewGroup.LayoutParams LayoutParameters { get; set; }
        public virtual bool Clickable { get; set; }
        public virtual bool LongClickable { get; set; }
        public virtual bool Focusable { get; set; }
        public virtual bool Selected { get; set; }
        public virtual float Alpha { get; set; } = 1f;
        public virtual float Rotation { get; set; }
        public virtual float TranslationX { get; set; }
        public virtual float TranslationY { get; set; }
        public virtual Drawable Background { get; set; }
        public int BackgroundResource { get; private set; }
        public Color? BackgroundColor { get; private set; }
        Animation animation;

        // Setting an animation binds it to this view; Animation.Start then runs it here.
        public Animation Animation
        {
            get => animation;
            set
            {
                animation?.Cancel();
                animation = value;
                if (value != null)
                {
                    value.Target = this;
                }
            }
        }
        /// <summary>
        /// Always null here, while Android gives the window's token once the view is attached.
        /// </summary>
        public IBinder WindowToken => null;
        public int Width => right - left;
        public int Height => bottom - top;
        public int Left => left;
        public int Top => top;
        public int Right => right;
        public int Bottom => bottom;
        public int MeasuredWidth { get; private set; }
        public int MeasuredHeight { get; private set; }
        public int ScrollX { get; private set; }
        public int ScrollY { get; private set; }
        public int PaddingLeft { get; private set; }
        public int PaddingTop { get; private set; }
        public int PaddingRight { get; private set; }
        public int PaddingBottom { get; private set; }

        public View RootView
        {
            get
            {
                View v = this;
                while (v.Parent is View p)
                {
                    v = p;
                }
                return v;
            }
        }

        public virtual ViewStates Visibility
        {
            get => visibility;
            set
            {
                if (visibility != value)
                {
                    visibility = value;
                    RequestLayout();
                }
            }
        }

        public virtual bool Enabled
        {
            get => enabled;
            set => enabled = value;
        }

        /// <summary>
        /// A visible chain with no window above it counts as shown here; Android returns false for
        /// a view not attached to a window.
        /// </summary>
        public bool IsShown
        {
            get
            {
                for (View v = this; v != null; v = v.Parent as View)
                {
                    if (v.visibility != ViewStates.Visible)
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        public Java.Lang.Object GetTag(int key) => keyedTags != null && keyedTags.TryGetValue(key, out var o) ? o : null;

        public void SetTag(int key, Java.Lang.Object tag)
        {
            (keyedTags ??= new Dictionary<int, Java.Lang.Object>())[key] = tag;
        }

        public void SetOnClickListener(IOnClickListener l)
        {
            clickListener = l;
            Clickable = true;
        }

        public void SetOnTouchListener(IOnTouchListener l) => touchListener = l;

        public void SetOnKeyListener(IOnKeyListener l) => keyListener = l;

        public virtual bool PerformClick()
        {
            if (Click == null && clickListener == null)
            {
                return false;
            }
            Click?.Invoke(this, EventArgs.Empty);
            clickListener?.OnClick(this);
            return true;
        }

        public virtual bool PerformLongClick()
        {
            var e = new LongClickEventArgs();
            LongClick?.Invoke(this, e);
            return LongClick != null && e.Handled;
        }

        public virtual bool DispatchTouchEvent(MotionEvent e)
        {
            // Returns false at once; in Android only the touch listener is skipped, and a
            // clickable disabled view still consumes the event without clicking.
            if (!enabled)
            {
                return false;
            }
            if (touchListener != null && touchListener.OnTouch(this, e))
            {
                return true;
            }
            if (Touch != null)
            {
                var args = new TouchEventArgs(true, e);
                Touch(this, args);
                if (args.Handled)
                {
                    return true;
                }
            }
            return OnTouchEvent(e);
        }

        public virtual bool OnTouchEvent(MotionEvent e)
        {
            // Clicks on any Up, with no check that a Down came first or that the finger stayed
            // inside, as Android requires; long presses are never detected.
            if (e.Action == MotionEventActions.Up && (Clickable || Click != null || clickListener != null))
            {
                PerformClick();
                return true;
            }
            return Clickable;
        }

        public virtual bool DispatchKeyEvent(KeyEvent e)
        {
            if (keyListener != null && keyListener.OnKey(this, e.KeyCode, e))
            {
                return true;
            }
            if (KeyPress != null)
            {
                var args = new KeyEventArgs(true, e.KeyCode, e);
                KeyPress(this, args);
                if (args.Handled)
                {
                    return true;
                }
            }
            // Called for every key action, up included; Android sends key-up events to OnKeyUp
            // instead.
            return OnKeyDown(e);
        }

        protected virtual bool OnKeyDown(KeyEvent e) => false;

        public View FindViewById(int id) => FindViewTraversal(id);

        public T FindViewById<T>(int id) where T : View => (T)FindViewTraversal(id);

        internal virtual View FindViewTraversal(int id) => id == Id ? this : null;

        public void SetBackgroundColor(Color color)
        {
            BackgroundColor = color;
            Invalidate();
        }

        public virtual void SetBackgroundResource(int resid)
        {
            BackgroundResource = resid;
            Invalidate();
        }

        public void SetBackgroundDrawable(Drawable d) => Background = d;

        public void SetPadding(int l, int t, int r, int b)
        {
            PaddingLeft = l;
            PaddingTop = t;
            PaddingRight = r;
            PaddingBottom = b;
            RequestLayout();
        }

        /// <summary>
        /// Ignores both arguments, while Android switches the view's backing layer.
        /// </summary>
        public void SetLayerType(LayerType type, Paint paint) { }

        public void BringToFront()
        {
            if (Parent is ViewGroup g)
            {
                g.MoveToFront(this);
            }
        }

        /// <summary>
        /// Ignores TranslationX and TranslationY and the window's own position, which Android adds.
        /// </summary>
        public void GetLocationOnScreen(int[] location)
        {
            int x = 0, y = 0;
            for (View v = this; v != null; v = v.Parent as View)
            {
                x += v.left - (v == this ? 0 : v.ScrollX);
                y += v.top - (v == this ? 0 : v.ScrollY);
            }
            location[0] = x;
            location[1] = y;
        }

        /// <summary>
        /// Always reports success and moves no focus; Android returns false when the view cannot
        /// take focus.
        /// </summary>
        public virtual bool RequestFocus() => true;

        public virtual void ClearFocus() { }

        public ViewPropertyAnimator Animate() => new ViewPropertyAnimator(this);

        // Animations: start at 0, jump to the end after the duration (no intermediate frames);
        // an animation repeating forever stays running until ClearAnimation.
        public void StartAnimation(Animation animation)
        {
            Animation = animation;
            animation.Start();
        }

        public void ClearAnimation() => Animation = null;

        public bool Post(Action action)
        {
            AndroidHost.Post(action);
            return true;
        }

        public bool Post(Java.Lang.IRunnable action) => Post(action.Run);

        public bool PostDelayed(Action action, long delayMillis)
        {
            AndroidHost.PostDelayed(action, delayMillis);
            return true;
        }

        public bool PostDelayed(Java.Lang.IRunnable action, long delayMillis) => PostDelayed(action.Run, delayMillis);

        public virtual void ScrollTo(int x, int y)
        {
            if (x == ScrollX && y == ScrollY)
            {
                return;
            }
            int oldX = ScrollX, oldY = ScrollY;
            ScrollX = x;
            ScrollY = y;
            OnScrollChanged(x, y, oldX, oldY);
            Invalidate();
        }

        public void ScrollBy(int x, int y) => ScrollTo(ScrollX + x, ScrollY + y);

        protected virtual void OnScrollChanged(int l, int t, int oldl, int oldt) { }

        // Drawing: Invalidate schedules one draw of this view on the UI thread; before drawing, the
        // root of its tree is measured and laid out against the screen if a layout was requested.
        public void Invalidate()
        {
            lock (pendingDraws)
            {
                if (!pendingDraws.Add(this))
                {
                    return;
                }
            }
            AndroidHost.Post(() =>
            {
                lock (pendingDraws)
                {
                    pendingDraws.Remove(this);
                }
                View root = RootView;
                if (root.layoutRequested)
                {
                    var dm = Context.Resources.DisplayMetrics;
                    root.Measure(MeasureSpec.MakeMeasureSpec(dm.WidthPixels, MeasureSpecMode.Exactly),
                        MeasureSpec.MakeMeasureSpec(dm.HeightPixels, MeasureSpecMode.Exactly));
                    root.Layout(0, 0, root.MeasuredWidth, root.MeasuredHeight);
                }
                if (IsShown && Width > 0 && Height > 0)
                {
                    // Draws onto a new offscreen bitmap capped at 4096 pixels a side, so nothing
                    // reaches a screen.
                    Draw(new Canvas(Bitmap.CreateBitmap(Math.Min(Width, 4096), Math.Min(Height, 4096), Bitmap.Config.Argb8888)));
                }
            });
        }

        public void PostInvalidate() => Invalidate();

        /// <summary>
        /// Only calls OnDraw; Android's Draw also paints the background and draws the children.
        /// </summary>
        public virtual void Draw(Canvas canvas)
        {
            OnDraw(canvas);
        }

        protected virtual void OnDraw(Canvas canvas) { }

        public virtual void RequestLayout()
        {
            for (View v = this; v != null; v = v.Parent as View)
            {
                v.layoutRequested = true;
            }
            Invalidate();
        }

        /// <summary>
        /// Runs OnMeasure on every call with no cache, and does not check that SetMeasuredDimension
        /// was called, which Android enforces with an exception.
        /// </summary>
        public void Measure(int widthMeasureSpec, int heightMeasureSpec)
        {
            OnMeasure(widthMeasureSpec, heightMeasureSpec);
        }

        protected virtual void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            // wrap_content fills what the parent offers; with no limit (inside a scroll view) it is 0.
            SetMeasuredDimension(MeasureSpec.GetSize(widthMeasureSpec), MeasureSpec.GetSize(heightMeasureSpec));
        }

        protected void SetMeasuredDimension(int measuredWidth, int measuredHeight)
        {
            MeasuredWidth = measuredWidth;
            MeasuredHeight = measuredHeight;
        }

        public void Layout(int l, int t, int r, int b)
        {
            int oldW = Width, oldH = Height;
            bool changed = l != left || t != top || r != right || b != bottom;
            left = l;
            top = t;
            right = r;
            bottom = b;
            layoutRequested = false;
            if (Width != oldW || Height != oldH)
            {
                OnSizeChanged(Width, Height, oldW, oldH);
                Invalidate();
            }
            OnLayout(changed, l, t, r, b);
        }

        protected virtual void OnLayout(bool changed, int left, int top, int right, int bottom) { }

        protected virtual void OnSizeChanged(int w, int h, int oldw, int oldh) { }
    }

    /// <summary>
    /// Has none of Android's animation methods, such as Alpha, TranslationX or SetDuration.
    /// </summary>
    public class ViewPropertyAnimator : Java.Lang.Object
    {
        internal ViewPropertyAnimator(View view)
        {
            View = view;
        }

        internal View View { get; }
    }
}
