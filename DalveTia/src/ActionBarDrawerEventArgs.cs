/*
 * Carries event data for a drawer callback: the drawer View, a float slide offset and an int
 * state. Each is held in a private field behind a plain get/set property with no validation, so
 * any value, including a null view, is stored exactly as given.
 */
using System;
using Android.Views;

namespace DalveTia
{
    public class ActionBarDrawerEventArgs : EventArgs{
        private View drawerView;

        public View DrawerView
        {
            get
            {
                return this.drawerView;
            }
            set
            {
                drawerView = value;
            }
        }

        private float slideOffset;

        public float SlideOffset
        {
            get
            {
                return this.slideOffset;
            }
            set
            {
                slideOffset = value;
            }
        }

        private int newState;

        public int NewState
        {
            get
            {
                return this.newState;
            }
            set
            {
                newState = value;
            }
        }
    }
}
