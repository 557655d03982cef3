/*
 * Event data when closing starts: a public position plus a side flag written only internally.
 */
using System;

namespace DalvaNix.SwipeListView
{
    public class SwipeListViewCloseStartedEventArgs : EventArgs
    {
        public int Position { get; internal set; }

        private bool _right;
        internal bool Right
        {
            set { _right = value; }
        }
    }
}
