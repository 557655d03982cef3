/*
 * Event data for an opened row: a public position and an internally written to-right flag.
 */
using System;

namespace DalvaNix.SwipeListView
{
    public class SwipeListViewOpenedEventArgs : EventArgs
    {
        public int Position { get; internal set; }

        private bool _toRight;
        internal bool ToRight
        {
            set { _toRight = value; }
        }
    }
}
