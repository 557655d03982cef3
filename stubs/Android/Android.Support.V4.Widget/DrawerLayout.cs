// Stands in for Android.Support.V4.Widget.DrawerLayout: content plus drawers (children with a
// layout_gravity) that open and close; a closed drawer is INVISIBLE, as on a device.
using System;
using System.Linq;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;

namespace Android.Support.V4.Widget
{
    using View = Android.Views.View;

    public class DrawerLayout : ViewGroup
    {
        public const int LockModeUnlocked = 0;
        public const int LockModeLockedClosed = 1;
        public const int LockModeLockedOpen = 2;

        public new class LayoutParams : MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height) { }

            public LayoutParams(Context c, IAttributeSet attrs) : base(c, attrs)
            {
                string g = attrs.GetAttributeValue(AttributeSet.AndroidNs, "layout_gravity") ?? "";
                Gravity = g.Contains("start") || g.Contains("left") ? (int)GravityFlags.Start : g.Contains("end") || g.Contains("right") ? (int)GravityFlags.End : 0;
            }

            public int Gravity { get; set; }
        }

        public class DrawerOpenedEventArgs : EventArgs
        {
            public DrawerOpenedEventArgs(View drawerView)
            {
                DrawerView = drawerView;
            }

            public View DrawerView { get; }
        }

        public class DrawerClosedEventArgs : EventArgs
        {
            public DrawerClosedEventArgs(View drawerView)
            {
                DrawerView = drawerView;
            }

            public View DrawerView { get; }
        }

        public DrawerLayout(Context context) : base(context) { }

        public DrawerLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public DrawerLayout(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs) { }

        protected DrawerLayout(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public event EventHandler<DrawerOpenedEventArgs> DrawerOpened;
        public event EventHandler<DrawerClosedEventArgs> DrawerClosed;

        public int LockMode { get; private set; }

        public override ViewGroup.LayoutParams GenerateLayoutParams(IAttributeSet attrs) => new LayoutParams(Context, attrs);

        public override void AddView(View child, int index, ViewGroup.LayoutParams p)
        {
            base.AddView(child, index, p);
            if (IsDrawerView(child))
            {
                child.Visibility = ViewStates.Invisible;
            }
        }

        static bool IsDrawerView(View child) => child.LayoutParameters is LayoutParams lp && lp.Gravity != 0;

        /// <summary>
        /// This stub only stores the mode, unlike the support library, which also opens the drawers
        /// for LockModeLockedOpen and closes them for LockModeLockedClosed.
        /// </summary>
        public void SetDrawerLockMode(int lockMode) => LockMode = lockMode;

        public bool IsDrawerOpen(View drawer) => drawer.Visibility == ViewStates.Visible;

        public bool IsDrawerOpen(int gravity) => Drawer(gravity) is View d && IsDrawerOpen(d);

        /// <summary>
        /// This stub opens at once, raises DrawerOpened right away and accepts any view. The
        /// support library animates before raising the event, and throws IllegalArgumentException
        /// for a view that is not a drawer.
        /// </summary>
        public void OpenDrawer(View drawer)
        {
            if (drawer.Visibility != ViewStates.Visible)
            {
                drawer.Visibility = ViewStates.Visible;
                DrawerOpened?.Invoke(this, new DrawerOpenedEventArgs(drawer));
            }
        }

        /// <summary>
        /// With no drawer at that gravity this stub fails with NullReferenceException, where the
        /// support library throws IllegalArgumentException.
        /// </summary>
        public void OpenDrawer(int gravity) => OpenDrawer(Drawer(gravity));

        public void CloseDrawer(View drawer)
        {
            if (drawer.Visibility == ViewStates.Visible)
            {
                drawer.Visibility = ViewStates.Invisible;
                DrawerClosed?.Invoke(this, new DrawerClosedEventArgs(drawer));
            }
        }

        public void CloseDrawer(int gravity) => CloseDrawer(Drawer(gravity));

        public void CloseDrawers()
        {
            foreach (var d in Children.Where(IsDrawerView).ToList())
            {
                CloseDrawer(d);
            }
        }

        View Drawer(int gravity) => Children.FirstOrDefault(c => IsDrawerView(c) && (((LayoutParams)c.LayoutParameters).Gravity & gravity & 7) != 0);
    }
}
