/*
 * Receives epoch data notifications from the BLE tracker library for MainScreenActivity. All four
 * callbacks have empty bodies, so read results, failure codes, scan timeouts and loader switches
 * cause no action here.
 */
using System;
using Com.Obbetec.Android.Ble;
using DalveTia;

namespace DalveTia
{
	public class TrackerEpochDataCallback : Java.Lang.Object, IPivotalTrackerEpochDataCallback
	{
		MainScreenActivity parent;

		public TrackerEpochDataCallback(MainScreenActivity context)
		{
			parent = context;
		}

		#region IPivotalTrackerEpochDataCallback implementation

		void IPivotalTrackerEpochDataCallback.NotifyReadingEpochDataCompleted (byte[][] p0)
		{
		}

		void IPivotalTrackerEpochDataCallback.NotifyReadingEpochDataFail (int status)
		{
		}

		void IPivotalTrackerEpochDataCallback.ScanTimedOut ()
		{
		}

		void IPivotalTrackerEpochDataCallback.SwitchLoaders ()
		{
		}

		#endregion
	}
}
