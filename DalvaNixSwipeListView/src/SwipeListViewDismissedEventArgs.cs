/*
 * Event data for a dismissal: an array of positions, assignable only inside the assembly.
 */
using System;

namespace DalvaNix.SwipeListView
{
    public class SwipeListViewDismissedEventArgs : EventArgs
    {
        private int[] _reverseSortedPositions;
        internal int[] ReverseSortedPositions
        {
            set { _reverseSortedPositions = value; }
        }
    }
}
