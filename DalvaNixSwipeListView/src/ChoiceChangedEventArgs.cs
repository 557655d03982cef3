/*
 * Carries a list position and its selection flag, both stored by the constructor in private
 * fields.
 */
using System;

namespace DalvaNix.SwipeListView
{
    public class ChoiceChangedEventArgs : EventArgs
    {
        private int position;
        private bool selected;

        public ChoiceChangedEventArgs(int position, bool selected)
        {
            this.position = position;
            this.selected = selected;
        }
    }
}
