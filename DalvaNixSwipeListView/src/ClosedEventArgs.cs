/*
 * Carries a closed row's position and its selected flag to event handlers.
 */
using System;

namespace DalvaNix.SwipeListView
{
	public class ClosedEventArgs : EventArgs
	{
		int position;
		bool selected;

		public ClosedEventArgs(int position, bool selected)
		{
			this.position = position;
			this.selected = selected;
		}
	}
}
