// Stands in for the Java view hvn.com.swipelistview.SwipeListView and its C# peer: the Java library is not
// available, so this ListView is the view itself. It keeps each row's open state and calls its listener
// (the binding's implementor) as the Java view does when a row is swiped or its front view is clicked.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace DalvaNix.SwipeListView
{
    [Register("hvn/com/swipelistview/SwipeListView", DoNotGenerateAcw = true)]
    public class SwipeListView : ListView
    {
        ISwipeListViewListener listener;
        ISwipeListViewListenerImplementor implementor;
        // Open rows by position, with the side each was opened to (true = right).
        readonly Dictionary<int, bool> opened = new Dictionary<int, bool>();

        EventHandler<SwipeListViewOpenedEventArgs> itemOpened;
        EventHandler<SwipeListViewClickedEventArgs> frontViewClicked;
        EventHandler<SwipeListViewCloseStartedEventArgs> itemCloseStarted;
        EventHandler<SwipeListViewOpenStartedEventArgs> itemOpenStarted;
        EventHandler<SwipeListViewMovedEventArgs> moved;

        public SwipeListView(Context context) : base(context) { }

        public SwipeListView(Context context, IAttributeSet attrs) : base(context, attrs) { }

        protected SwipeListView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        // Swipe actions: 0 reveal, 1 dismiss, 2 choice, 3 none; passed to the listener's OnStartOpen.
        public int SwipeActionLeft { get; set; }
        public int SwipeActionRight { get; set; }

        public override IListAdapter Adapter
        {
            get => base.Adapter;
            set
            {
                opened.Clear();
                base.Adapter = value;
            }
        }

        public void SetSwipeListViewListener(ISwipeListViewListener l) => listener = l;

        // Animations are not played: rows open and close at once.
        public void SetAnimationTime(long time) { }

        ISwipeListViewListenerImplementor Implementor
        {
            get
            {
                if (implementor == null)
                {
                    implementor = new ISwipeListViewListenerImplementor(this);
                    SetSwipeListViewListener(implementor);
                }
                return implementor;
            }
        }

        // The implementor's short event args keep their values in private fields; they are read here.
        static T Arg<T>(EventArgs e, string field) => (T)e.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(e);

        public event EventHandler<SwipeListViewOpenedEventArgs> ItemOpened
        {
            add
            {
                Implementor.OnOpenedHandler = (s, e) => itemOpened?.Invoke(s, new SwipeListViewOpenedEventArgs { Position = Arg<int>(e, "position"), ToRight = Arg<bool>(e, "toRight") });
                itemOpened += value;
            }
            remove { itemOpened -= value; }
        }

        public event EventHandler<SwipeListViewClickedEventArgs> FrontViewClicked
        {
            add
            {
                Implementor.OnClickFrontViewHandler = (s, e) => frontViewClicked?.Invoke(s, new SwipeListViewClickedEventArgs { Position = Arg<int>(e, "position") });
                frontViewClicked += value;
            }
            remove { frontViewClicked -= value; }
        }

        public event EventHandler<SwipeListViewCloseStartedEventArgs> ItemCloseStarted
        {
            add
            {
                Implementor.OnStartCloseHandler = (s, e) => itemCloseStarted?.Invoke(s, new SwipeListViewCloseStartedEventArgs { Position = Arg<int>(e, "position"), Right = Arg<bool>(e, "right") });
                itemCloseStarted += value;
            }
            remove { itemCloseStarted -= value; }
        }

        public event EventHandler<SwipeListViewOpenStartedEventArgs> ItemOpenStarted
        {
            add
            {
                Implementor.OnStartOpenHandler = (s, e) => itemOpenStarted?.Invoke(s, new SwipeListViewOpenStartedEventArgs { Position = Arg<int>(e, "position"), Right = Arg<bool>(e, "right") });
                itemOpenStarted += value;
            }
            remove { itemOpenStarted -= value; }
        }

        public event EventHandler<SwipeListViewMovedEventArgs> Moved
        {
            add
            {
                Implementor.OnMoveHandler = (s, e) => moved?.Invoke(s, new SwipeListViewMovedEventArgs { Position = Arg<int>(e, "position"), X = Arg<float>(e, "x") });
                moved += value;
            }
            remove { moved -= value; }
        }

        // A finger swiping row `position` across (Phone): a closed row starts to open, moves by the
        // list's width to that side and opens; an open row is dragged back and closes.
        public void SwipeRow(int position, bool toRight)
        {
            if (position < 0 || position >= Count)
            {
                return;
            }
            if (opened.ContainsKey(position))
            {
                CloseRow(position, toRight);
                return;
            }
            listener?.OnStartOpen(position, toRight ? SwipeActionRight : SwipeActionLeft, toRight);
            listener?.OnMove(position, toRight ? Math.Max(Width, 1) : -Math.Max(Width, 1));
            opened[position] = toRight;
            listener?.OnOpened(position, toRight);
        }

        // A finger dragging open row `position` back: start-close, the move, then the row closes.
        public void CloseRow(int position) => CloseRow(position, !(opened.TryGetValue(position, out bool right) && right));

        void CloseRow(int position, bool toRight)
        {
            if (!opened.TryGetValue(position, out bool right))
            {
                return;
            }
            listener?.OnStartClose(position, right);
            listener?.OnMove(position, toRight ? Math.Max(Width, 1) : -Math.Max(Width, 1));
            CloseAnimate(position);
        }

        public void CloseAnimate(int position)
        {
            if (opened.Remove(position, out bool right))
            {
                listener?.OnClosed(position, right);
            }
        }

        public void CloseOpenedItems()
        {
            foreach (int position in opened.Keys.ToList())
            {
                CloseAnimate(position);
            }
        }

        // A tap on a row lands on its front view, which the Java view reports instead of an item click.
        public override bool PerformItemClick(View view, int position, long id)
        {
            listener?.OnClickFrontView(position);
            return listener != null;
        }
    }
}
