// Stands in for Android.Views.ViewGroup: the children, their layout params, measure and layout of the tree.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Runtime;
using Android.Util;

namespace Android.Views
{
    public class ViewGroup : View, IViewParent
    {
        public class LayoutParams : Java.Lang.Object
        {
            public const int FillParent = -1;
            public const int MatchParent = -1;
            public const int WrapContent = -2;

            public LayoutParams(int width, int height)
            {
                Width = width;
                Height = height;
            }

            public LayoutParams(Context c, IAttributeSet attrs)
            {
                Width = AttributeSet.ResolveLayoutSize(c, attrs.GetAttributeValue(AttributeSet.AndroidNs, "layout_width"));
                Height = AttributeSet.ResolveLayoutSize(c, attrs.GetAttributeValue(AttributeSet.AndroidNs, "layout_height"));
            }

            public LayoutParams(LayoutParams source) : this(source.Width, source.Height) { }

            public int Width { get; set; }
            public int Height { get; set; }
        }

        public class MarginLayoutParams : LayoutParams
        {
            public MarginLayoutParams(int width, int height) : base(width, height) { }

            public MarginLayoutParams(LayoutParams source) : base(source) { }

            public MarginLayoutParams(Context c, IAttributeSet attrs) : base(c, attrs)
            {
                int all = AttributeSet.ResolveLayoutSize(c, attrs.GetAttributeValue(AttributeSet.AndroidNs, "layout_margin"));
                all = all < 0 ? 0 : all;
                LeftMargin = Margin(c, attrs, "layout_marginLeft", all);
                TopMargin = Margin(c, attrs, "layout_marginTop", all);
                RightMargin = Margin(c, attrs, "layout_marginRight", all);
                BottomMargin = Margin(c, attrs, "layout_marginBottom", all);
            }

            static int Margin(Context c, IAttributeSet attrs, string name, int all)
            {
                string v = attrs.GetAttributeValue(AttributeSet.AndroidNs, name);
                return v == null ? all : AttributeSet.ResolveLayoutSize(c, v);
            }

            public int LeftMargin { get; set; }
            public int TopMargin { get; set; }
            public int RightMargin { get; set; }
            public int BottomMargin { get; set; }

            public void SetMargins(int left, int top, int right, int bottom)
            {
                LeftMargin = left;
                TopMargin = top;
                RightMargin = right;
                BottomMargin = bottom;
            }
        }

        readonly List<View> children = new List<View>();

        public ViewGroup(Context context) : base(context) { }

        public ViewGroup(Context context, IAttributeSet attrs) : base(context, attrs) { }

        /// <summary>
        /// The defStyle argument is dropped here; Android applies it as the view's default style.
        /// </summary>
        public ViewGroup(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs) { }

        protected ViewGroup(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public int ChildCount => children.Count;

        public View GetChildAt(int index) => index >= 0 && index < children.Count ? children[index] : null;

        public int IndexOfChild(View child) => children.IndexOf(child);

        /// <summary>
        /// Android's ViewGroup gives a plain LayoutParams read from the attributes; this stub
        /// always gives MarginLayoutParams, so margins count for every child.
        /// </summary>
        public virtual LayoutParams GenerateLayoutParams(IAttributeSet attrs) => new MarginLayoutParams(Context, attrs);

        /// <summary>
        /// Android's ViewGroup defaults to wrap content for both width and height; this stub uses
        /// match parent for width.
        /// </summary>
        protected virtual LayoutParams GenerateDefaultLayoutParams() => new MarginLayoutParams(LayoutParams.MatchParent, LayoutParams.WrapContent);

        public void AddView(View child) => AddView(child, -1, child.LayoutParameters ?? GenerateDefaultLayoutParams());

        public void AddView(View child, int index) => AddView(child, index, child.LayoutParameters ?? GenerateDefaultLayoutParams());

        public void AddView(View child, int width, int height) => AddView(child, -1, new MarginLayoutParams(width, height));

        public void AddView(View child, LayoutParams p) => AddView(child, -1, p);

        public virtual void AddView(View child, int index, LayoutParams p)
        {
            if (child.Parent != null)
            {
                throw new InvalidOperationException("The specified child already has a parent. You must call RemoveView() on the child's parent first.");
            }
            child.LayoutParameters = p;
            child.Parent = this;
            // An index past the end appends the child here, while Android throws
            // IndexOutOfBoundsException.
            children.Insert(index < 0 || index > children.Count ? children.Count : index, child);
            RequestLayout();
        }

        public virtual void RemoveView(View child)
        {
            if (children.Remove(child))
            {
                child.Parent = null;
                RequestLayout();
            }
        }

        public void RemoveViewAt(int index) => RemoveView(children[index]);

        public virtual void RemoveAllViews()
        {
            foreach (var c in children)
            {
                c.Parent = null;
            }
            children.Clear();
            RequestLayout();
        }

        /// <summary>
        /// Only the order of children changes here; Android's BringChildToFront also requests a
        /// layout and invalidates the group.
        /// </summary>
        internal void MoveToFront(View child)
        {
            children.Remove(child);
            children.Add(child);
        }

        internal override View FindViewTraversal(int id)
        {
            if (id == Id)
            {
                return this;
            }
            foreach (var c in children)
            {
                var v = c.FindViewTraversal(id);
                if (v != null)
                {
                    return v;
                }
            }
            return null;
        }

        protected virtual int ChildSpec(int parentSpec, int padding, int childDimension, bool horizontal)
        {
            int size = Math.Max(0, MeasureSpec.GetSize(parentSpec) - padding);
            if (childDimension >= 0)
            {
                return MeasureSpec.MakeMeasureSpec(childDimension, MeasureSpecMode.Exactly);
            }
            var mode = MeasureSpec.GetMode(parentSpec);
            if (mode == MeasureSpecMode.Unspecified)
            {
                return MeasureSpec.MakeMeasureSpec(0, MeasureSpecMode.Unspecified);
            }
            return MeasureSpec.MakeMeasureSpec(size, childDimension == LayoutParams.MatchParent && mode == MeasureSpecMode.Exactly ? MeasureSpecMode.Exactly : MeasureSpecMode.AtMost);
        }

        // The size of the children together (LinearLayout sums them along its orientation).
        protected virtual void ContentSize(out int width, out int height)
        {
            width = height = 0;
            foreach (var c in children)
            {
                if (c.Visibility != ViewStates.Gone)
                {
                    var m = c.LayoutParameters as MarginLayoutParams;
                    width = Math.Max(width, c.MeasuredWidth + (m == null ? 0 : m.LeftMargin + m.RightMargin));
                    height = Math.Max(height, c.MeasuredHeight + (m == null ? 0 : m.TopMargin + m.BottomMargin));
                }
            }
        }

        /// <summary>
        /// Android's ViewGroup keeps View's default OnMeasure, which measures no children and sizes
        /// from the suggested minimum. This stub measures each visible child and wraps the group
        /// around them.
        /// </summary>
        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            foreach (var c in children)
            {
                if (c.Visibility == ViewStates.Gone)
                {
                    continue;
                }
                var lp = c.LayoutParameters ?? GenerateDefaultLayoutParams();
                var m = lp as MarginLayoutParams;
                int mh = m == null ? 0 : m.LeftMargin + m.RightMargin;
                int mv = m == null ? 0 : m.TopMargin + m.BottomMargin;
                c.Measure(ChildSpec(widthMeasureSpec, PaddingLeft + PaddingRight + mh, lp.Width, true),
                    ChildSpec(heightMeasureSpec, PaddingTop + PaddingBottom + mv, lp.Height, false));
            }
            ContentSize(out int w, out int h);
            SetMeasuredDimension(Resolve(w + PaddingLeft + PaddingRight, widthMeasureSpec), Resolve(h + PaddingTop + PaddingBottom, heightMeasureSpec));
        }

        internal static int Resolve(int size, int spec)
        {
            var mode = MeasureSpec.GetMode(spec);
            return mode == MeasureSpecMode.Exactly ? MeasureSpec.GetSize(spec) : mode == MeasureSpecMode.AtMost ? Math.Min(size, MeasureSpec.GetSize(spec)) : size;
        }

        // Children are placed at the top left (LinearLayout stacks them instead).
        protected override void OnLayout(bool changed, int l, int t, int r, int b)
        {
            foreach (var c in children)
            {
                if (c.Visibility != ViewStates.Gone)
                {
                    var m = c.LayoutParameters as MarginLayoutParams;
                    int x = PaddingLeft + (m?.LeftMargin ?? 0), y = PaddingTop + (m?.TopMargin ?? 0);
                    c.Layout(x, y, x + c.MeasuredWidth, y + c.MeasuredHeight);
                }
            }
        }

        internal List<View> Children => children;
    }
}
