/*
 * Event data for a choice change: a position and a selection flag, both settable only from inside
 * the assembly.
 */
using System;

namespace DalvaNix.SwipeListView
{
    public class SwipeListViewChoiceChangedEventArgs : EventArgs
    {
        private int _position;
        internal int Position
        {
            set { _position = value; }
        }

        private bool _selected;
        internal bool Selected
        {
            set { _selected = value; }
        }
    }
}
