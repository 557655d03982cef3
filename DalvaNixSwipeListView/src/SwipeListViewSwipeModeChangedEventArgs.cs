/*
 * Event data for a swipe-mode change: a freely settable mode and an internally written position.
 */
using System;

namespace DalvaNix.SwipeListView
{
	public class SwipeListViewSwipeModeChangedEventArgs : EventArgs
    {
        public int SwipeMode { get; set; }

        private int _position;
        internal int Position
        {
            set { _position = value; }
        }
	}
}
