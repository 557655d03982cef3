/*
 * Carries the list position of a tapped back view to event handlers.
 */
using System;

namespace DalvaNix.SwipeListView
{
	public class ClickBackViewEventArgs : EventArgs
	{
		int position;

		public ClickBackViewEventArgs(int position)
		{
			this.position = position;
		}
	}
}
