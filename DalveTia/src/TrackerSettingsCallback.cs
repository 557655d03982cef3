/*
 * Relays the result of writing settings to the tracker, and a scan timeout, to the matching
 * methods on PeripheralsActivity.
 */
using System;
using Com.Obbetec.Android.Ble;
using DalveTia;
using Android.App;

namespace DalveTia
{
	public class TrackerSettingsCallback : Java.Lang.Object, IPivotalTrackerSettingsCallback
	{
		PeripheralsActivity parent;

		public TrackerSettingsCallback(PeripheralsActivity parentActivity)
		{
			parent = parentActivity;
		}
		#region IPivotalTrackerSettingsCallback implementation

		/// <summary>
		/// Each callback calls straight into the stored activity, which must not be null.
		/// </summary>
		public void NotifySettingsCompleted ()
		{
			parent.WriteDoneAction ();
		}

		public void NotifySettingsFailed ()
		{
			parent.WriteFailed ();
		}

		public void ScanTimedOut ()
		{
			parent.ScanBandTimedOut ();
		}

		#endregion
	}
}
