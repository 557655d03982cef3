/*
 * Event data for a click: the clicked position, publicly readable and set within the assembly.
 */
using System;

namespace DalvaNix.SwipeListView
{
    public class SwipeListViewClickedEventArgs : EventArgs
    {
        public int Position { get; internal set; }
    }
}
