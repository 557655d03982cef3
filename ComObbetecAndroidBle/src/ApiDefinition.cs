/*
 * Declares .NET views of four Java callback interfaces from the com.obbetec.android.ble package,
 * so that managed classes can implement them and receive calls from Java code. Each interface
 * extends IJavaObject. Each method's Register attribute pairs the Java method name and its JNI
 * signature with a connector string. That string names a handler getter on the interface's Invoker
 * type in the PivotalAndroidJavaBindings assembly. Name, signature and connector must stay in step
 * with the Java interface, because the runtime matches calls by them.
 */
using Android.Runtime;
using Java.Lang;
using System;

namespace Com.Obbetec.Android.Ble
{
	// Metadata.xml XPath interface reference: path="/api/package[@name='com.obbetec.android.ble']/interface[@name='IPivotalTrackerEpochDataCallback']"
	[global::Android.Runtime.Register("com/obbetec/android/ble/IPivotalTrackerEpochDataCallback", "", "Com.Obbetec.Android.Ble.IPivotalTrackerEpochDataCallbackInvoker")]
	public interface IPivotalTrackerEpochDataCallback : IJavaObject
	{

		/// <summary>
		/// The signature "([[B)V" means one Java two-dimensional byte array and a void return, so
		/// all the data arrives at once as a jagged byte[][].
		/// </summary>
		[Register ("NotifyReadingEpochDataCompleted", "([[B)V", "GetNotifyReadingEpochDataCompleted_arrayarrayBHandler:Com.Obbetec.Android.Ble.IPivotalTrackerEpochDataCallbackInvoker, PivotalAndroidJavaBindings")]
		void NotifyReadingEpochDataCompleted (byte[][] p0);

		/// <summary>
		/// The signature "(I)V" passes a single Java int as p0 and returns nothing.
		/// </summary>
		[Register ("NotifyReadingEpochDataFail", "(I)V", "GetNotifyReadingEpochDataFail_IHandler:Com.Obbetec.Android.Ble.IPivotalTrackerEpochDataCallbackInvoker, PivotalAndroidJavaBindings")]
		void NotifyReadingEpochDataFail (int p0);

		/// <summary>
		/// The same "()V" ScanTimedOut appears in two other interfaces; each copy's connector names
		/// its own interface's Invoker.
		/// </summary>
		[Register ("ScanTimedOut", "()V", "GetScanTimedOutHandler:Com.Obbetec.Android.Ble.IPivotalTrackerEpochDataCallbackInvoker, PivotalAndroidJavaBindings")]
		void ScanTimedOut ();

		[Register ("SwitchLoaders", "()V", "GetSwitchLoadersHandler:Com.Obbetec.Android.Ble.IPivotalTrackerEpochDataCallbackInvoker, PivotalAndroidJavaBindings")]
		void SwitchLoaders ();

	}

	// Metadata.xml XPath interface reference: path="/api/package[@name='com.obbetec.android.ble']/interface[@name='IPivotalTrackerIdentifierCallback']"
	[global::Android.Runtime.Register("com/obbetec/android/ble/IPivotalTrackerIdentifierCallback", "", "Com.Obbetec.Android.Ble.IPivotalTrackerIdentifierCallbackInvoker")]
	public interface IPivotalTrackerIdentifierCallback : IJavaObject
	{

		/// <summary>
		/// The signature "(Ljava/lang/String;[B)V" fixes the argument order: the Java String maps
		/// to p0 and the byte array maps to p1.
		/// </summary>
		[Register ("NotifyIdentifierFound", "(Ljava/lang/String;[B)V", "GetNotifyIdentifierFound_Ljava_lang_String_arrayBHandler:Com.Obbetec.Android.Ble.IPivotalTrackerIdentifierCallbackInvoker, PivotalAndroidJavaBindings")]
		void NotifyIdentifierFound (string p0, byte[] p1);

	}

	// Metadata.xml XPath interface reference: path="/api/package[@name='com.obbetec.android.ble']/interface[@name='IPivotalTrackerIdentifierWriteCallback']"
	[global::Android.Runtime.Register("com/obbetec/android/ble/IPivotalTrackerIdentifierWriteCallback", "", "Com.Obbetec.Android.Ble.IPivotalTrackerIdentifierWriteCallbackInvoker")]
	public interface IPivotalTrackerIdentifierWriteCallback : IJavaObject
	{

		/// <summary>
		/// Same Java name and signature as in IPivotalTrackerIdentifierCallback, but the connector
		/// points at this interface's own Invoker, so the two stay separate.
		/// </summary>
		[Register ("NotifyIdentifierFound", "(Ljava/lang/String;[B)V", "GetNotifyIdentifierFound_Ljava_lang_String_arrayBHandler:Com.Obbetec.Android.Ble.IPivotalTrackerIdentifierWriteCallbackInvoker, PivotalAndroidJavaBindings")]
		void NotifyIdentifierFound (string p0, byte[] p1);

		/// <summary>
		/// The success and failure callbacks carry no data, so the outcome is known only from which
		/// of the two methods is called.
		/// </summary>
		[Register ("NotifySettingsCompleted", "()V", "GetNotifySettingsCompletedHandler:Com.Obbetec.Android.Ble.IPivotalTrackerIdentifierWriteCallbackInvoker, PivotalAndroidJavaBindings")]
		void NotifySettingsCompleted ();

		[Register ("NotifySettingsFailed", "()V", "GetNotifySettingsFailedHandler:Com.Obbetec.Android.Ble.IPivotalTrackerIdentifierWriteCallbackInvoker, PivotalAndroidJavaBindings")]
		void NotifySettingsFailed ();

		[Register ("ScanTimedOut", "()V", "GetScanTimedOutHandler:Com.Obbetec.Android.Ble.IPivotalTrackerIdentifierWriteCallbackInvoker, PivotalAndroidJavaBindings")]
		void ScanTimedOut ();

	}

	// Metadata.xml XPath interface reference: path="/api/package[@name='com.obbetec.android.ble']/interface[@name='IPivotalTrackerSettingsCallback']"
	[global::Android.Runtime.Register("com/obbetec/android/ble/IPivotalTrackerSettingsCallback", "", "Com.Obbetec.Android.Ble.IPivotalTrackerSettingsCallbackInvoker")]
	public interface IPivotalTrackerSettingsCallback : IJavaObject
	{

		/// <summary>
		/// Matches the two settings callbacks of IPivotalTrackerIdentifierWriteCallback, but is
		/// routed through a separate Invoker.
		/// </summary>
		[Register ("NotifySettingsCompleted", "()V", "GetNotifySettingsCompletedHandler:Com.Obbetec.Android.Ble.IPivotalTrackerSettingsCallbackInvoker, PivotalAndroidJavaBindings")]
		void NotifySettingsCompleted ();

		[Register ("NotifySettingsFailed", "()V", "GetNotifySettingsFailedHandler:Com.Obbetec.Android.Ble.IPivotalTrackerSettingsCallbackInvoker, PivotalAndroidJavaBindings")]
		void NotifySettingsFailed ();

		[Register ("ScanTimedOut", "()V", "GetScanTimedOutHandler:Com.Obbetec.Android.Ble.IPivotalTrackerSettingsCallbackInvoker, PivotalAndroidJavaBindings")]
		void ScanTimedOut ();

	}
}
