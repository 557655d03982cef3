/*
 * Forwards a tracker identifier found during a BLE scan to PeripheralsActivity.
 */
using System;
using Com.Obbetec.Android.Ble;
using Android.Bluetooth;
using Android.App;
using Android.Widget;

namespace DalveTia
{
	public class TrackerIdentifierCallback : Java.Lang.Object, IPivotalTrackerIdentifierCallback
	{
		PeripheralsActivity parent;

		public TrackerIdentifierCallback (PeripheralsActivity parentActivity)
		{
			parent = parentActivity;
		}
		#region IPivotalTrackerIdentifierCallback implementation

		public void NotifyIdentifierFound (string deviceId, byte[] systemId)
		{
			// The system ID bytes are turned into a string first, and it is passed before the
			// device id, the reverse of the callback's order.
			parent.SystemIdFoundEvent (PeripheralsActivity.ByteArrayToString (systemId), deviceId);
		}

		#endregion
	}
}
