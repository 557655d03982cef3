// Stands in for Android.Widget.AdapterView, AbsListView, ListView and Spinner: rows asked from the adapter, item clicks and selection.
using System;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
    public abstract class AdapterView : ViewGroup
    {
        public class ItemClickEventArgs : EventArgs
        {
            public ItemClickEventArgs(AdapterView parent, View view, int position, long id)
            {
                Parent = parent;
                View = view;
                Position = position;
                Id = id;
            }

            public AdapterView Parent { get; }
            public View View { get; }
            public int Position { get; }
            public long Id { get; }
        }

        public class ItemLongClickEventArgs : ItemClickEventArgs
        {
            public ItemLongClickEventArgs(bool handled, AdapterView parent, View view, int position, long id) : base(parent, view, position, id)
            {
                Handled = handled;
            }

            public bool Handled { get; set; }
        }

        public class ItemSelectedEventArgs : ItemClickEventArgs
        {
            public ItemSelectedEventArgs(AdapterView parent, View view, int position, long id) : base(parent, view, position, id) { }
        }

        protected AdapterView(Context context) : base(context) { }

        protected AdapterView(Context context, IAttributeSet attrs) : base(context, attrs) { }

        protected AdapterView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public event EventHandler<ItemClickEventArgs> ItemClick;
        public event EventHandler<ItemLongClickEventArgs> ItemLongClick;
        public event EventHandler<ItemSelectedEventArgs> ItemSelected;

        public int Count => RawAdapter?.Count ?? 0;
        /// <summary>
        /// This is always 0 here, since nothing scrolls; Android reports the first row on screen,
        /// which moves as the list scrolls.
        /// </summary>
        public int FirstVisiblePosition => 0;
        public int LastVisiblePosition => ChildCount - 1;
        public int SelectedItemPosition { get; private set; } = -1;
        public Java.Lang.Object SelectedItem => SelectedItemPosition >= 0 && SelectedItemPosition < Count ? RawAdapter.GetItem(SelectedItemPosition) : null;

        internal abstract IAdapter RawAdapter { get; }

        public Java.Lang.Object GetItemAtPosition(int position) => RawAdapter?.GetItem(position);

        public long GetItemIdAtPosition(int position) => RawAdapter?.GetItemId(position) ?? -1;

        public virtual bool PerformItemClick(View view, int position, long id)
        {
            if (ItemClick == null)
            {
                return false;
            }
            ItemClick(this, new ItemClickEventArgs(this, view, position, id));
            return true;
        }

        // A long press on row N (Phone): raises ItemLongClick.
        public bool PerformItemLongClick(int position)
        {
            var e = new ItemLongClickEventArgs(true, this, GetChildAt(position), position, GetItemIdAtPosition(position));
            ItemLongClick?.Invoke(this, e);
            return ItemLongClick != null && e.Handled;
        }

        public virtual void SetSelection(int position) => Select(position);

        internal void Select(int position)
        {
            if (position < 0 || position >= Count || position == SelectedItemPosition)
            {
                return;
            }
            SelectedItemPosition = position;
            if (selectionPosted)
            {
                return;
            }
            selectionPosted = true;
            Post(() =>
            {
                selectionPosted = false;
                int p = SelectedItemPosition;
                if (p != reportedPosition && p >= 0)
                {
                    reportedPosition = p;
                    ItemSelected?.Invoke(this, new ItemSelectedEventArgs(this, GetChildAt(0), p, GetItemIdAtPosition(p)));
                }
            });
        }

        // ItemSelected is raised once after a selection change, on the UI thread, as after a layout on a device.
        bool selectionPosted;
        int reportedPosition = -1;

        // Rows are rebuilt when the adapter is set or its data change; the row at the same
        // position is handed back to the adapter as convertView. A change raised while the rows are built (from the
        // adapter's own GetView) only asks for the layout already running, as on a device.
        bool rebuilding;

        internal void Rebuild()
        {
            if (rebuilding)
            {
                return;
            }
            rebuilding = true;
            try
            {
                RebuildRows();
            }
            finally
            {
                rebuilding = false;
            }
        }

        void RebuildRows()
        {
            var old = Children.ToArray();
            RemoveAllViews();
            int n = RawAdapter?.Count ?? 0;
            if (SelectedItemPosition >= n)
            {
                SelectedItemPosition = n - 1;
            }
            // Every adapter row gets a child view here. Android's ListView builds only the rows
            // that fit on screen and recycles them as it scrolls.
            for (int i = 0; i < RowCount(n); i++)
            {
                AddView(RowView(i, i < old.Length ? old[i] : null));
            }
        }

        internal virtual int RowCount(int count) => count;

        internal virtual View RowView(int i, View convertView) => RawAdapter.GetView(i, convertView, this);

        internal void Attach(BaseAdapter oldAdapter, IAdapter adapter)
        {
            if (oldAdapter != null)
            {
                oldAdapter.DataSetChanged -= Rebuild;
            }
            if (adapter is BaseAdapter b)
            {
                b.DataSetChanged += Rebuild;
            }
            Rebuild();
        }
    }

    public class AbsListView : AdapterView
    {
        public AbsListView(Context context) : base(context) { }

        public AbsListView(Context context, IAttributeSet attrs) : base(context, attrs) { }

        protected AbsListView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        IListAdapter adapter;

        public virtual IListAdapter Adapter
        {
            get => adapter;
            set
            {
                var old = adapter as BaseAdapter;
                adapter = value;
                Attach(old, value);
            }
        }

        internal override IAdapter RawAdapter => adapter;

        public ChoiceMode ChoiceMode { get; set; }

        /// <summary>
        /// The position is ignored and only the list's own Selected flag is set. Android records
        /// the checked state for that position, following ChoiceMode.
        /// </summary>
        public void SetItemChecked(int position, bool value) => Selected = value;

        /// <summary>
        /// The body is empty, so nothing scrolls; Android scrolls the list until that row is
        /// visible.
        /// </summary>
        public void SmoothScrollToPosition(int position) { }
    }

    public enum ChoiceMode
    {
        None = 0,
        Single = 1,
        Multiple = 2
    }

    public class ListView : AbsListView
    {
        public ListView(Context context) : base(context) { }

        public ListView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            DividerHeight = (int)AttributeSet.ResolveDimension(context, attrs.GetAttributeValue(AttributeSet.AndroidNs, "dividerHeight"), 1);
        }

        public ListView(Context context, IAttributeSet attrs, int defStyle) : this(context, attrs) { }

        protected ListView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public int DividerHeight { get; set; }
        public Android.Graphics.Drawables.Drawable Divider { get; set; }

        // Setting the selection scrolls the row into view; it does not raise ItemSelected.
        public override void SetSelection(int position) { }

        protected override void ContentSize(out int width, out int height)
        {
            width = height = 0;
            foreach (var c in Children)
            {
                width = Math.Max(width, c.MeasuredWidth);
                height += c.MeasuredHeight;
            }
        }

        protected override void OnLayout(bool changed, int l, int t, int r, int b)
        {
            // Rows start at the top left corner, whatever the padding, while Android's ListView
            // places them inside its padding.
            int y = 0;
            foreach (var c in Children)
            {
                c.Layout(0, y, c.MeasuredWidth, y + c.MeasuredHeight);
                y = c.Bottom + DividerHeight;
            }
        }

        protected override int ChildSpec(int parentSpec, int padding, int childDimension, bool horizontal)
        {
            return !horizontal && childDimension < 0 ? MeasureSpec.MakeMeasureSpec(0, MeasureSpecMode.Unspecified) : base.ChildSpec(parentSpec, padding, childDimension, horizontal);
        }
    }

    // The spinner shows the selected row; setting the adapter selects the first item.
    public class Spinner : AbsSpinner
    {
        public Spinner(Context context) : base(context) { }

        public Spinner(Context context, IAttributeSet attrs) : base(context, attrs) { }

        protected Spinner(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
    }

    public class AbsSpinner : AdapterView
    {
        ISpinnerAdapter adapter;

        public AbsSpinner(Context context) : base(context) { }

        public AbsSpinner(Context context, IAttributeSet attrs) : base(context, attrs) { }

        protected AbsSpinner(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public ISpinnerAdapter Adapter
        {
            get => adapter;
            set
            {
                var old = adapter as BaseAdapter;
                adapter = value;
                Attach(old, value);
                Select(0);
            }
        }

        internal override IAdapter RawAdapter => adapter;

        internal override int RowCount(int count) => Math.Min(count, 1);

        internal override View RowView(int i, View convertView) => adapter.GetView(Math.Max(0, SelectedItemPosition), convertView, this);

        public void SetSelection(int position, bool animate) => SetSelection(position);

        public override void SetSelection(int position)
        {
            Select(position);
            Rebuild();
        }
    }
}
