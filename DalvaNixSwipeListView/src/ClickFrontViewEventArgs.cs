/*
 * Carries the list position of a tapped front view to event handlers.
 */
using System;

namespace DalvaNix.SwipeListView
{
	public class ClickFrontViewEventArgs : EventArgs
	{
		int position;

		public ClickFrontViewEventArgs(int position)
		{
			this.position = position;
		}
	}
}
