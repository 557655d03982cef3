/*
 * Carries a moving row's position and its float x value to handlers.
 */
using System;

namespace DalvaNix.SwipeListView
{
	public class MoveEventArgs : EventArgs
	{
		int position;
		float x;

		public MoveEventArgs(int position, float x)
		{
			this.position = position;
			this.x = x;
		}
	}
}
