/*
 * Carries the position and right flag of a row that is starting to close.
 */
using System;

namespace DalvaNix.SwipeListView
{
	public class StartCloseEventArgs : EventArgs
	{
		int position;
		bool right;

		public StartCloseEventArgs(int position, bool right)
		{
			this.position = position;
			this.right = right;
		}
	}
}
