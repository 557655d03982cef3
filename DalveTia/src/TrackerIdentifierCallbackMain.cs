/*
 * Routes a tracker identifier found by the BLE library to whichever screen created this callback.
 * Each constructor stores its argument in one field and leaves the others null, so at most one
 * branch of NotifyIdentifierFound runs. That branch converts the system ID bytes to a string and
 * passes it with the device id to the screen's FoundDevice, or to SyncBandHelper for a generic
 * activity. Which constructor is chosen depends on the compile-time type of the argument.
 */
using System;
using Com.Obbetec.Android.Ble;
using Android.Bluetooth;
using Android.App;
using Android.Content;
using Android.Widget;
using DalveTia;

namespace DalveTia
{
	public class TrackerIdentifierCallbackMain : Java.Lang.Object, IPivotalTrackerIdentifierCallback
	{
		MainScreenActivity parent;
		SupportRequestActivity parentSupport;
		ReplaceBandActivity replaceBand;
		SettingsActivity replaceBandSetting;
		PeripheralsActivity peripheralsActivity;
		LifeTrackerActivity lifeTrackerActivity;
		Activity mActivity;

		public bool isSearchForOtherBands = false;

		public TrackerIdentifierCallbackMain(MainScreenActivity context)
		{
			parent = context;
		}

		public TrackerIdentifierCallbackMain(SupportRequestActivity context)
		{
			parentSupport = context;
		}		

		public TrackerIdentifierCallbackMain(ReplaceBandActivity context, bool isReplaceBand)
		{
			replaceBand = context;
		}

		public TrackerIdentifierCallbackMain(SettingsActivity context)
		{
			replaceBandSetting = context;
		}	

		public TrackerIdentifierCallbackMain(LifeTrackerActivity context)
		{
			lifeTrackerActivity = context;
		}
		public TrackerIdentifierCallbackMain(PeripheralsActivity context)
		{
			peripheralsActivity = context;
		}

		/// <summary>
		/// C# picks the most specific overload from the argument's static type. This one is used
		/// only when the argument is typed as Activity or is an activity with no overload of its
		/// own.
		/// </summary>
		public TrackerIdentifierCallbackMain(Activity context)
		{
			mActivity = context;
		}

		#region IPivotalTrackerIdentifierCallback implementation

		void IPivotalTrackerIdentifierCallback.NotifyIdentifierFound (string deviceId, byte[] systemId)
		{
			// For MainScreenActivity the branch is empty, so a found identifier causes no action.
			if (parent != null)
			{
			}
			else if (parentSupport != null)
			{
				parentSupport.FoundDevice(deviceId, PeripheralsActivity.ByteArrayToString(systemId));
			}
			else if (replaceBand != null)
			{
				replaceBand.FoundDevice (deviceId, PeripheralsActivity.ByteArrayToString (systemId));
			}
			else if (replaceBandSetting != null)
			{
				replaceBandSetting.FoundDevice (deviceId, PeripheralsActivity.ByteArrayToString (systemId));
			}
			else if (mActivity != null)
			{
				// A generic activity is not called back itself; the static SyncBandHelper receives
				// the device instead.
				SyncBandHelper.FoundDevice(deviceId, PeripheralsActivity.ByteArrayToString(systemId));
			}
			else if (peripheralsActivity != null)
			{
				peripheralsActivity.FoundDevice(deviceId, PeripheralsActivity.ByteArrayToString(systemId));
			}
		}

		#endregion
	}
}
