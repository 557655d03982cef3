/*
 * Event data when opening starts: position and side, both publicly readable.
 */
using System;

namespace DalvaNix.SwipeListView
{
    public class SwipeListViewOpenStartedEventArgs : EventArgs
    {
        public int Position { get; internal set; }
        public bool Right { get; internal set; }
    }
}
