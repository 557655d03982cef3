// Stands in for Android.Widget.LinearLayout, RelativeLayout and FrameLayout with their layout params.
using System;
using System.Linq;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
    /// <summary>
    /// Imitates the framework layouts, of which LinearLayout alone overrides measuring and placing,
    /// stacking its children along its orientation; unlike Android, neither LinearLayout nor
    /// FrameLayout params read layout_gravity from XML, and the constructors taking defStyle drop
    /// that argument.
    /// </summary>
    public enum Orientation
    {
        Horizontal = 0,
        Vertical = 1
    }

    public class LinearLayout : ViewGroup
    {
        public new class LayoutParams : MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height) { }

            public LayoutParams(int width, int height, float weight) : base(width, height)
            {
                Weight = weight;
            }

            public LayoutParams(Context c, IAttributeSet attrs) : base(c, attrs)
            {
                Weight = attrs.GetAttributeFloatValue(AttributeSet.AndroidNs, "layout_weight", 0);
            }

            public float Weight { get; set; }
            public GravityFlags Gravity { get; set; }
        }

        public LinearLayout(Context context) : base(context) { }

        public LinearLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Orientation = attrs.GetAttributeValue(AttributeSet.AndroidNs, "orientation") == "vertical" ? Orientation.Vertical : Orientation.Horizontal;
        }

        public LinearLayout(Context context, IAttributeSet attrs, int defStyle) : this(context, attrs) { }

        protected LinearLayout(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public Orientation Orientation { get; set; }

        public override ViewGroup.LayoutParams GenerateLayoutParams(IAttributeSet attrs) => new LayoutParams(Context, attrs);

        /// <summary>
        /// Always wrap_content both ways; Android's LinearLayout gives a default child match_parent
        /// width when vertical.
        /// </summary>
        protected override ViewGroup.LayoutParams GenerateDefaultLayoutParams() => new LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);

        protected override void ContentSize(out int width, out int height)
        {
            width = height = 0;
            foreach (var c in Children)
            {
                if (c.Visibility == ViewStates.Gone)
                {
                    continue;
                }
                var m = c.LayoutParameters as MarginLayoutParams;
                int w = c.MeasuredWidth + (m == null ? 0 : m.LeftMargin + m.RightMargin);
                int h = c.MeasuredHeight + (m == null ? 0 : m.TopMargin + m.BottomMargin);
                width = Orientation == Orientation.Horizontal ? width + w : Math.Max(width, w);
                height = Orientation == Orientation.Vertical ? height + h : Math.Max(height, h);
            }
        }

        // After the children are measured, the room left along the orientation is shared among
        // the children with a layout_weight (counted from 0, as with the usual 0dp size).
        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            base.OnMeasure(widthMeasureSpec, heightMeasureSpec);
            bool horizontal = Orientation == Orientation.Horizontal;
            int spec = horizontal ? widthMeasureSpec : heightMeasureSpec;
            var weighted = Children.Where(c => c.Visibility != ViewStates.Gone && (c.LayoutParameters as LayoutParams)?.Weight > 0).ToList();
            if (weighted.Count == 0 || MeasureSpec.GetMode(spec) == MeasureSpecMode.Unspecified)
            {
                return;
            }
            ContentSize(out int w, out int h);
            int free = MeasureSpec.GetSize(spec) - (horizontal ? w + PaddingLeft + PaddingRight : h + PaddingTop + PaddingBottom)
                + weighted.Sum(c => horizontal ? c.MeasuredWidth : c.MeasuredHeight);
            // Android takes android:weightSum as this total when it is set; here the total is
            // always the sum of the weights.
            float total = weighted.Sum(c => ((LayoutParams)c.LayoutParameters).Weight);
            foreach (var c in weighted)
            {
                var lp = (LayoutParams)c.LayoutParameters;
                int share = MeasureSpec.MakeMeasureSpec(Math.Max(0, (int)(free * lp.Weight / total)), MeasureSpecMode.Exactly);
                int mh = lp.LeftMargin + lp.RightMargin, mv = lp.TopMargin + lp.BottomMargin;
                c.Measure(horizontal ? share : ChildSpec(widthMeasureSpec, PaddingLeft + PaddingRight + mh, lp.Width, true),
                    horizontal ? ChildSpec(heightMeasureSpec, PaddingTop + PaddingBottom + mv, lp.Height, false) : share);
            }
            ContentSize(out w, out h);
            SetMeasuredDimension(Resolve(w + PaddingLeft + PaddingRight, widthMeasureSpec), Resolve(h + PaddingTop + PaddingBottom, heightMeasureSpec));
        }

        // Children are stacked one after the other along the orientation.
        protected override void OnLayout(bool changed, int l, int t, int r, int b)
        {
            // No gravity or baseline alignment moves a child off its start edge, unlike Android's
            // LinearLayout.
            int x = PaddingLeft, y = PaddingTop;
            foreach (var c in Children)
            {
                if (c.Visibility == ViewStates.Gone)
                {
                    continue;
                }
                var m = c.LayoutParameters as MarginLayoutParams;
                int cl = x + (m?.LeftMargin ?? 0), ct = y + (m?.TopMargin ?? 0);
                c.Layout(cl, ct, cl + c.MeasuredWidth, ct + c.MeasuredHeight);
                if (Orientation == Orientation.Horizontal)
                {
                    x = c.Right + (m?.RightMargin ?? 0);
                }
                else
                {
                    y = c.Bottom + (m?.BottomMargin ?? 0);
                }
            }
        }
    }

    public enum LayoutRules
    {
        LeftOf = 0,
        RightOf = 1,
        Above = 2,
        Below = 3,
        AlignParentLeft = 9,
        AlignParentTop = 10,
        AlignParentRight = 11,
        AlignParentBottom = 12,
        CenterInParent = 13,
        CenterHorizontal = 14,
        CenterVertical = 15
    }

    public class RelativeLayout : ViewGroup
    {
        public new class LayoutParams : MarginLayoutParams
        {
            readonly int[] rules = new int[22];

            public LayoutParams(int width, int height) : base(width, height) { }

            /// <summary>
            /// Android reads rules such as layout_below from XML here; this stub leaves every rule
            /// at zero, so only AddRule fills the array.
            /// </summary>
            public LayoutParams(Context c, IAttributeSet attrs) : base(c, attrs) { }

            public void AddRule(LayoutRules verb) => rules[(int)verb] = -1;

            public void AddRule(LayoutRules verb, int anchor) => rules[(int)verb] = anchor;

            public int[] GetRules() => rules;
        }

        public RelativeLayout(Context context) : base(context) { }

        public RelativeLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public RelativeLayout(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs) { }

        protected RelativeLayout(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public override ViewGroup.LayoutParams GenerateLayoutParams(IAttributeSet attrs) => new LayoutParams(Context, attrs);

        protected override ViewGroup.LayoutParams GenerateDefaultLayoutParams() => new LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
    }

    public class FrameLayout : ViewGroup
    {
        public new class LayoutParams : MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height) { }

            public LayoutParams(Context c, IAttributeSet attrs) : base(c, attrs) { }

            public GravityFlags Gravity { get; set; }
        }

        public FrameLayout(Context context) : base(context) { }

        public FrameLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public FrameLayout(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs) { }

        protected FrameLayout(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public override ViewGroup.LayoutParams GenerateLayoutParams(IAttributeSet attrs) => new LayoutParams(Context, attrs);

        protected override ViewGroup.LayoutParams GenerateDefaultLayoutParams() => new LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
    }
}
