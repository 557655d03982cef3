/*
 * Forwards tracker callback notifications to the activity that created the callback object. Each
 * constructor stores one activity, so exactly one reference is set, and every notification is
 * passed to the matching method on it: a found identifier with its byte id turned into a string,
 * write completion, write failure and scan timeout. TrackerSettingsCallbackTime does the same for
 * settings writes, but keeps the activity as a plain Activity plus a flag and forwards completion
 * and failure only when that flag is unset.
 */
using System;

using Android.App;
using Android.Bluetooth;
using Com.Obbetec.Android.Ble;
using Android.Gms.Analytics;
using Xamarin;
using Android.Util;
using GalriVel;
using System.Timers;
using AndroidHUD;
using Java.Util;
using Android.Content;
using Xamarin.Android.Net;
using Android.Support.V4.Content;
using Android.Net;
using DalveTia.Activities;

namespace DalveTia.Bluetooth
{
	// -----------------------------------pivotalcallback---------------------------------
	public class PivotalTrackerIdentifierWriteCallback : Java.Lang.Object, Com.Obbetec.Android.Ble.IPivotalTrackerIdentifierWriteCallback
	{
		/// <summary>
		/// Only one of these three is set, by whichever constructor ran; the if/else chains below
		/// test them in this order and stop at the first non-null one, so a callback with none set
		/// does nothing.
		/// </summary>
		SettingsActivity replaceBandSetting;
		PeripheralsActivity peripheralsActivity;
		CreateAccountActivity createAccountActivity;

		public PivotalTrackerIdentifierWriteCallback (SettingsActivity context)
		{
			replaceBandSetting = context;
		}

		public PivotalTrackerIdentifierWriteCallback (PeripheralsActivity context)
		{
			peripheralsActivity = context;
		}

		public PivotalTrackerIdentifierWriteCallback (CreateAccountActivity context)
		{
			createAccountActivity = context;
		}

		/// <summary>
		/// Explicit interface member, reachable only through the interface; the byte array p1 is
		/// turned into a string by the helper before being passed on with p0.
		/// </summary>
		void IPivotalTrackerIdentifierWriteCallback.NotifyIdentifierFound (string p0, byte[] p1)
		{
			if (replaceBandSetting != null) {
				replaceBandSetting.FoundDevice (p0, HelperMethods.ByteArrayToString (p1));
			} else if (peripheralsActivity != null) {
				peripheralsActivity.FoundDevice (p0, HelperMethods.ByteArrayToString (p1));
			} else if (createAccountActivity != null) {
				createAccountActivity.FoundBandDevice(p0, HelperMethods.ByteArrayToString (p1));				
			}
		}

		public void NotifySettingsCompleted ()
		{
			if (replaceBandSetting != null) {
				replaceBandSetting.WriteDoneAction();
			} else if (peripheralsActivity != null) {
				peripheralsActivity.WriteDoneAction ();
			} else if (createAccountActivity != null) {
				createAccountActivity.WriteBandDoneAction();
			}

		}

		public void NotifySettingsFailed ()
		{
			if (replaceBandSetting != null) {
				replaceBandSetting.WriteFailed ();
			} else if (peripheralsActivity != null) {
				peripheralsActivity.WriteFailed ();
			} else if (createAccountActivity != null) {
				createAccountActivity.WriteBandFailed ();
			}
		}

		public void ScanTimedOut ()
		{
			if (replaceBandSetting != null) {
				replaceBandSetting.ScanBandTimedOut();
			} else if (peripheralsActivity != null) {
				peripheralsActivity.ScanBandTimedOut ();
			} else if (createAccountActivity != null) {
				createAccountActivity.ScanBandTimedOut ();
			}
		}
	}

	class TrackerSettingsCallbackTime : Java.Lang.Object, IPivotalTrackerSettingsCallback
	{
		Activity parent;
		/// <summary>
		/// Set only by the MainScreenActivity constructor; when true, completion and failure
		/// notifications do nothing.
		/// </summary>
		bool isMainScreenActivity;

		public TrackerSettingsCallbackTime (SettingsActivity context)
		{
			parent = context;
		}

		public TrackerSettingsCallbackTime (MainScreenActivity context)
		{
			isMainScreenActivity = true;
			parent = context;
		}

		public void NotifySettingsCompleted ()
		{
			if (isMainScreenActivity) {
			} else {
				((SettingsActivity)parent).WriteDoneAction ();
			}
		}

		public void NotifySettingsFailed ()
		{
			if (isMainScreenActivity) {
			} else {
				((SettingsActivity)parent).WriteFailed ();
			}
		}

		public void ScanTimedOut ()
		{
			((SettingsActivity)parent).ScanBandTimedOut ();
		}
	}
}
