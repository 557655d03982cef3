// Stands in for Android.Support.V4.View.ViewPager: keeps the current page and those within the offscreen
// limit instantiated from its adapter, and raises the page-change callbacks.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;

namespace Android.Support.V4.View
{
    public class ViewPager : ViewGroup
    {
        public interface IOnPageChangeListener
        {
            void OnPageScrolled(int position, float positionOffset, int positionOffsetPixels);
            void OnPageSelected(int position);
            void OnPageScrollStateChanged(int state);
        }

        public class PageSelectedEventArgs : EventArgs
        {
            public PageSelectedEventArgs(int position)
            {
                Position = position;
            }

            public int Position { get; }
        }

        public const int ScrollStateIdle = 0;
        public const int ScrollStateSettling = 2;

        readonly Dictionary<int, Java.Lang.Object> items = new Dictionary<int, Java.Lang.Object>();
        readonly List<IOnPageChangeListener> listeners = new List<IOnPageChangeListener>();
        IOnPageChangeListener listener;
        PagerAdapter adapter;
        int offscreenPageLimit = 1;
        bool populatePosted, firstLayout = true;

        public ViewPager(Context context) : base(context) { }

        public ViewPager(Context context, IAttributeSet attrs) : base(context, attrs) { }

        protected ViewPager(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public event EventHandler<PageSelectedEventArgs> PageSelected;

        public int CurrentItem { get; private set; }

        public int OffscreenPageLimit
        {
            get => offscreenPageLimit;
            set
            {
                offscreenPageLimit = Math.Max(1, value);
                SchedulePopulate();
            }
        }

        public PagerAdapter Adapter
        {
            get => adapter;
            set
            {
                if (adapter != null)
                {
                    adapter.DataSetChanged -= DataSetChanged;
                    adapter.StartUpdate(this);
                    foreach (var kv in items)
                    {
                        adapter.DestroyItem(this, kv.Key, kv.Value);
                    }
                    adapter.FinishUpdate(this);
                    items.Clear();
                }
                adapter = value;
                CurrentItem = 0;
                if (adapter != null)
                {
                    adapter.DataSetChanged += DataSetChanged;
                    SchedulePopulate();
                }
            }
        }

        public void SetOnPageChangeListener(IOnPageChangeListener l) => listener = l;

        public void AddOnPageChangeListener(IOnPageChangeListener l) => listeners.Add(l);

        public void RemoveOnPageChangeListener(IOnPageChangeListener l) => listeners.Remove(l);

        public void SetCurrentItem(int item) => SetCurrentItem(item, true);

        // Selecting another page (also the Phone's swipe) raises OnPageSelected; the pages are
        // instantiated on the UI thread right after, as on a device after layout.
        public void SetCurrentItem(int item, bool smoothScroll)
        {
            if (adapter == null || adapter.Count <= 0)
            {
                return;
            }
            item = Math.Clamp(item, 0, adapter.Count - 1);
            if (item == CurrentItem && items.Count > 0)
            {
                return;
            }
            bool changed = item != CurrentItem;
            CurrentItem = item;
            if (changed)
            {
                var all = listeners.ToList();
                if (listener != null)
                {
                    all.Insert(0, listener);
                }
                foreach (var l in all)
                {
                    l.OnPageSelected(item);
                }
                PageSelected?.Invoke(this, new PageSelectedEventArgs(item));
                foreach (var l in all)
                {
                    l.OnPageScrolled(item, 0, 0);
                    l.OnPageScrollStateChanged(ScrollStateIdle);
                }
            }
            SchedulePopulate();
        }

        void SchedulePopulate()
        {
            if (populatePosted)
            {
                return;
            }
            populatePosted = true;
            Post(() =>
            {
                populatePosted = false;
                Populate();
            });
        }

        void DataSetChanged()
        {
            if (adapter == null)
            {
                return;
            }
            adapter.StartUpdate(this);
            foreach (var kv in items.ToList())
            {
                // Only PositionNone and keys at or past Count drop a page here. A page whose
                // GetItemPosition gives a new index keeps its old key, unlike Android's pager,
                // which moves the page to that index.
                if (adapter.GetItemPosition(kv.Value) == PagerAdapter.PositionNone || kv.Key >= adapter.Count)
                {
                    items.Remove(kv.Key);
                    adapter.DestroyItem(this, kv.Key, kv.Value);
                }
            }
            adapter.FinishUpdate(this);
            CurrentItem = Math.Clamp(CurrentItem, 0, Math.Max(0, adapter.Count - 1));
            // Before its first layout the pager makes no pages: the host may still set the current item.
            if (firstLayout)
            {
                SchedulePopulate();
                return;
            }
            Populate();
        }

        // The first populate stands for the pager's first layout. The current page is made first, then
        // its neighbours within the offscreen limit (left, then right), as Android's pager makes them.
        void Populate()
        {
            if (adapter == null)
            {
                return;
            }
            firstLayout = false;
            int count = adapter.Count;
            int first = Math.Max(0, CurrentItem - offscreenPageLimit), last = Math.Min(count - 1, CurrentItem + offscreenPageLimit);
            adapter.StartUpdate(this);
            foreach (var kv in items.Where(kv => kv.Key < first || kv.Key > last).ToList())
            {
                items.Remove(kv.Key);
                adapter.DestroyItem(this, kv.Key, kv.Value);
            }
            foreach (int i in Enumerable.Range(first, Math.Max(0, last - first + 1)).OrderBy(i => i > CurrentItem).ThenBy(i => Math.Abs(i - CurrentItem)))
            {
                if (!items.ContainsKey(i))
                {
                    items[i] = adapter.InstantiateItem(this, i);
                }
            }
            if (items.TryGetValue(CurrentItem, out var current))
            {
                adapter.SetPrimaryItem(this, CurrentItem, current);
            }
            adapter.FinishUpdate(this);
            RequestLayout();
        }

        // The page at position p is placed (p - CurrentItem) widths to the right: only the current one is on screen.
        protected override void OnLayout(bool changed, int l, int t, int r, int b)
        {
            foreach (var c in Children)
            {
                var kv = items.FirstOrDefault(i => adapter.IsViewFromObject(c, i.Value));
                int x = kv.Value == null ? 0 : (kv.Key - CurrentItem) * (r - l);
                c.Layout(x, 0, x + c.MeasuredWidth, c.MeasuredHeight);
            }
        }
    }
}
