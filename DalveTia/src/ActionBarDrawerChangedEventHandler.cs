/*
 * Declares the delegate signature for action bar drawer change events.
 */
namespace DalveTia
{
	public delegate void ActionBarDrawerChangedEventHandler(object s, ActionBarDrawerEventArgs e);
}
