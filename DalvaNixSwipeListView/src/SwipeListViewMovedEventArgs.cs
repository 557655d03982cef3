/*
 * Event data for movement: a public horizontal offset X and an internally written position.
 */
using System;

namespace DalvaNix.SwipeListView
{
    public class SwipeListViewMovedEventArgs : EventArgs
    {
        public float X { get; internal set; }

        private int _position;
        internal int Position
        {
            set { _position = value; }
        }
    }
}
