/*
 * Carries the array of dismissed row positions to handlers, keeping the array reference as given
 * rather than a copy.
 */
using System;

namespace DalvaNix.SwipeListView
{
	public class DismissEventArgs : EventArgs
	{
		int[] reverseSortedPositions;

		public DismissEventArgs(int[] reverseSortedPositions)
		{
			this.reverseSortedPositions = reverseSortedPositions;
		}
	}
}
