/*
 * Carries a row's position, its int action value and a right flag when opening starts.
 */
using System;

namespace DalvaNix.SwipeListView
{
	public class StartOpenEventArgs : EventArgs
	{
		int position;
		int action;
		bool right;

		public StartOpenEventArgs(int position, int action, bool right)
		{
			this.position = position;
			this.action = action;
			this.right = right;
		}
	}
}
