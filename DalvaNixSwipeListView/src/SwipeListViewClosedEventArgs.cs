/*
 * Event data for a closed row: a position and a from-right flag, both written only within the
 * assembly.
 */
using System;

namespace DalvaNix.SwipeListView
{
    public class SwipeListViewClosedEventArgs : EventArgs
    {
        private int _position;
        internal int Position
        {
            set { _position = value; }
        }

        private bool _fromRight;
        internal bool FromRight
        {
            set { _fromRight = value; }
        }
    }
}
