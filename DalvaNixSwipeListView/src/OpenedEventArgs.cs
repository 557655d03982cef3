/*
 * Carries an opened row's position and its toRight flag to handlers.
 */
using System;

namespace DalvaNix.SwipeListView
{
	public class OpenedEventArgs : EventArgs
	{
		int position;
		bool toRight;

		public OpenedEventArgs(int position, bool toRight)
		{
			this.position = position;
			this.toRight = toRight;
		}
	}
}
