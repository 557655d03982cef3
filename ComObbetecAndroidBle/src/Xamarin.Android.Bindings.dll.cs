/*
 * Lets .NET code call Java objects that implement four callback interfaces, and lets Java calls
 * reach .NET implementations of those interfaces. Each invoker class checks the Java object's type
 * while it is built, keeps a global reference to that object's runtime class, and looks up each
 * Java method ID on first use, caching it per instance. Calls made from .NET turn their arguments
 * into JValue blocks and invoke the Java method; arrays are copied back afterwards so the caller
 * sees the callee's changes. Calls coming from Java enter through the static n_ methods, which
 * find the managed object behind the Java "this" and forward to it, again copying arrays back.
 * Dispose frees the class reference before the base class releases the object.
 */
using System;
using Android.Runtime;

namespace Com.Obbetec.Android.Ble {

	/// <summary>
	/// Proxies an existing Java object behind the managed IPivotalTrackerEpochDataCallback
	/// interface; DoNotGenerateAcw means no Java-side wrapper class is produced for this type,
	/// because it only wraps objects that already exist in Java.
	/// </summary>
	[global::Android.Runtime.RegisterAttribute ("com/obbetec/android/ble/IPivotalTrackerEpochDataCallback", DoNotGenerateAcw=true)]
	internal class IPivotalTrackerEpochDataCallbackInvoker : global::Java.Lang.Object, global::Com.Obbetec.Android.Ble.IPivotalTrackerEpochDataCallback {
		/// <summary>
		/// Global reference to the wrapped object's runtime class, created in the constructor and
		/// released in Dispose; every method ID lookup in this class goes through it, so it must
		/// stay valid until disposal.
		/// </summary>
		IntPtr class_ref;

		/// <summary>
		/// Returns the managed peer for handle through the runtime's object lookup; transfer states
		/// whether this call takes over the caller's JNI reference. The new modifier hides the
		/// inherited GetObject.
		/// </summary>
		public static new IPivotalTrackerEpochDataCallback GetObject (IntPtr handle, global::Android.Runtime.JniHandleOwnership transfer)
		{
			return global::Java.Lang.Object.GetObject<global::Com.Obbetec.Android.Ble.IPivotalTrackerEpochDataCallback> (handle, transfer);
		}

		/// <summary>
		/// Runs as the base constructor argument, so a Java object that does not implement the
		/// interface is rejected with InvalidCastException before any wrapper state exists; the
		/// message names the object's real Java class and the expected interface.
		/// </summary>
		static IntPtr Validate (IntPtr handle)
		{
			if (!JNIEnv.IsInstanceOf (handle, java_class_ref))
				throw new InvalidCastException (string.Format ("Unable to convert instance of type '{0}' to type '{1}'.",
						JNIEnv.GetClassNameFromInstance (handle), "com.obbetec.android.ble.IPivotalTrackerEpochDataCallback"));
			return handle;
		}

		/// <summary>
		/// Deletes the class reference and zeroes the field, so a second Dispose skips the delete;
		/// the base call then releases the object handle itself.
		/// </summary>
		protected override void Dispose (bool disposing)
		{
			if (this.class_ref != IntPtr.Zero)
				JNIEnv.DeleteGlobalRef (this.class_ref);
			this.class_ref = IntPtr.Zero;
			base.Dispose (disposing);
		}

		public IPivotalTrackerEpochDataCallbackInvoker (IntPtr handle, global::Android.Runtime.JniHandleOwnership transfer) : base (Validate (handle), transfer)
		{
			// GetObjectClass yields a local reference, valid only within the current native frame,
			// so it is promoted to a global reference that can live in a field and the local one
			// is freed at once. Handle is already set here because the base constructor has run.
			IntPtr local_ref = JNIEnv.GetObjectClass (Handle);
			this.class_ref = JNIEnv.NewGlobalRef (local_ref);
			JNIEnv.DeleteLocalRef (local_ref);
		}

		/// <summary>
		/// The base class reads these two members to learn which Java class and which managed type
		/// this wrapper stands for.
		/// </summary>
		protected override IntPtr ThresholdClass {
			get { return class_ref; }
		}

		protected override global::System.Type ThresholdType {
			get { return typeof (IPivotalTrackerEpochDataCallbackInvoker); }
		}

		/// <summary>
		/// Delegate for calls arriving from Java, built on first request and then reused for every
		/// later request.
		/// </summary>
		static Delegate cb_NotifyReadingEpochDataCompleted_arrayarrayB;
#pragma warning disable 0169
		static Delegate GetNotifyReadingEpochDataCompleted_arrayarrayBHandler ()
		{
			if (cb_NotifyReadingEpochDataCompleted_arrayarrayB == null)
				cb_NotifyReadingEpochDataCompleted_arrayarrayB = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr>) n_NotifyReadingEpochDataCompleted_arrayarrayB);
			return cb_NotifyReadingEpochDataCompleted_arrayarrayB;
		}

		/// <summary>
		/// JNI native-method shape: jnienv, the Java object the call was made on, then the
		/// argument. The managed implementation is found with DoNotTransfer because references
		/// handed to a native method stay owned by JNI.
		/// </summary>
		static void n_NotifyReadingEpochDataCompleted_arrayarrayB (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
		{
			global::Com.Obbetec.Android.Ble.IPivotalTrackerEpochDataCallback __this = global::Java.Lang.Object.GetObject<global::Com.Obbetec.Android.Ble.IPivotalTrackerEpochDataCallback> (jnienv, native__this, global::Android.Runtime.JniHandleOwnership.DoNotTransfer);
			// The Java byte[][] (signature [[B) is copied into a new managed jagged array whose
			// elements are byte[]. After the call, any edits made by the managed implementation
			// are copied back into the Java array; when the Java side passed null, nothing is
			// copied.
			byte[][] p0 = (byte[][]) JNIEnv.GetArray (native_p0, global::Android.Runtime.JniHandleOwnership.DoNotTransfer, typeof (byte[]));
			__this.NotifyReadingEpochDataCompleted (p0);
			if (p0 != null)
				JNIEnv.CopyArray (p0, native_p0);
		}
#pragma warning restore 0169

		/// <summary>
		/// Cached per instance; IntPtr.Zero means the ID has not been looked up yet against this
		/// object's class.
		/// </summary>
		IntPtr id_NotifyReadingEpochDataCompleted_arrayarrayB;
		/// <summary>
		/// Invokes the Java method with descriptor ([[B)V: one byte[][] argument, no return value.
		/// Example: passing new byte[][] { new byte[] { 1, 2 } } builds a Java array holding one
		/// two-byte array, calls Java, then copies the contents back so changes made on the Java
		/// side appear in p0.
		/// </summary>
		public unsafe void NotifyReadingEpochDataCompleted (byte[][] p0)
		{
			if (id_NotifyReadingEpochDataCompleted_arrayarrayB == IntPtr.Zero)
				id_NotifyReadingEpochDataCompleted_arrayarrayB = JNIEnv.GetMethodID (class_ref, "NotifyReadingEpochDataCompleted", "([[B)V");
			// NewArray returns a local reference; it is freed only in the non-null branch below,
			// after the copy-back has read from it.
			IntPtr native_p0 = JNIEnv.NewArray (p0);
			// The argument block lives on the stack only for this call, which is why the method is
			// unsafe; one slot matches the single parameter in the descriptor.
			JValue* __args = stackalloc JValue [1];
			__args [0] = new JValue (native_p0);
			JNIEnv.CallVoidMethod  (Handle, id_NotifyReadingEpochDataCompleted_arrayarrayB, __args);
			if (p0 != null) {
				JNIEnv.CopyArray (native_p0, p0);
				JNIEnv.DeleteLocalRef (native_p0);
			}
		}

		/// <summary>
		/// Delegate cache for the failure callback, filled the same lazy way as the one above.
		/// </summary>
		static Delegate cb_NotifyReadingEpochDataFail_I;
#pragma warning disable 0169
		static Delegate GetNotifyReadingEpochDataFail_IHandler ()
		{
			if (cb_NotifyReadingEpochDataFail_I == null)
				cb_NotifyReadingEpochDataFail_I = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, int>) n_NotifyReadingEpochDataFail_I);
			return cb_NotifyReadingEpochDataFail_I;
		}

		/// <summary>
		/// The int arrives as a plain JNI int, so there is nothing to convert, copy back or free.
		/// </summary>
		static void n_NotifyReadingEpochDataFail_I (IntPtr jnienv, IntPtr native__this, int p0)
		{
			global::Com.Obbetec.Android.Ble.IPivotalTrackerEpochDataCallback __this = global::Java.Lang.Object.GetObject<global::Com.Obbetec.Android.Ble.IPivotalTrackerEpochDataCallback> (jnienv, native__this, global::Android.Runtime.JniHandleOwnership.DoNotTransfer);
			__this.NotifyReadingEpochDataFail (p0);
		}
#pragma warning restore 0169

		IntPtr id_NotifyReadingEpochDataFail_I;
		/// <summary>
		/// Descriptor (I)V: the int goes by value in one JValue and no JNI references are created,
		/// so no cleanup follows the call.
		/// </summary>
		public unsafe void NotifyReadingEpochDataFail (int p0)
		{
			if (id_NotifyReadingEpochDataFail_I == IntPtr.Zero)
				id_NotifyReadingEpochDataFail_I = JNIEnv.GetMethodID (class_ref, "NotifyReadingEpochDataFail", "(I)V");
			JValue* __args = stackalloc JValue [1];
			__args [0] = new JValue (p0);
			JNIEnv.CallVoidMethod  (Handle, id_NotifyReadingEpochDataFail_I, __args);
		}

		/// <summary>
		/// Delegate cache for the argument-free ScanTimedOut callback.
		/// </summary>
		static Delegate cb_ScanTimedOut;
#pragma warning disable 0169
		static Delegate GetScanTimedOutHandler ()
		{
			if (cb_ScanTimedOut == null)
				cb_ScanTimedOut = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr>) n_ScanTimedOut);
			return cb_ScanTimedOut;
		}

		/// <summary>
		/// Only the target object needs resolving, since the Java method takes no arguments.
		/// </summary>
		static void n_ScanTimedOut (IntPtr jnienv, IntPtr native__this)
		{
			global::Com.Obbetec.Android.Ble.IPivotalTrackerEpochDataCallback __this = global::Java.Lang.Object.GetObject<global::Com.Obbetec.Android.Ble.IPivotalTrackerEpochDataCallback> (jnienv, native__this, global::Android.Runtime.JniHandleOwnership.DoNotTransfer);
			__this.ScanTimedOut ();
		}
#pragma warning restore 0169

		IntPtr id_ScanTimedOut;
		/// <summary>
		/// With no arguments, the CallVoidMethod overload without a JValue block is used.
		/// </summary>
		public void ScanTimedOut ()
		{
			if (id_ScanTimedOut == IntPtr.Zero)
				id_ScanTimedOut = JNIEnv.GetMethodID (class_ref, "ScanTimedOut", "()V");
			JNIEnv.CallVoidMethod  (Handle, id_ScanTimedOut);
		}

		/// <summary>
		/// Delegate cache for SwitchLoaders, which follows the same no-argument pattern as
		/// ScanTimedOut.
		/// </summary>
		static Delegate cb_SwitchLoaders;
#pragma warning disable 0169
		static Delegate GetSwitchLoadersHandler ()
		{
			if (cb_SwitchLoaders == null)
				cb_SwitchLoaders = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr>) n_SwitchLoaders);
			return cb_SwitchLoaders;
		}

		static void n_SwitchLoaders (IntPtr jnienv, IntPtr native__this)
		{
			global::Com.Obbetec.Android.Ble.IPivotalTrackerEpochDataCallback __this = global::Java.Lang.Object.GetObject<global::Com.Obbetec.Android.Ble.IPivotalTrackerEpochDataCallback> (jnienv, native__this, global::Android.Runtime.JniHandleOwnership.DoNotTransfer);
			__this.SwitchLoaders ();
		}
#pragma warning restore 0169

		IntPtr id_SwitchLoaders;
		/// <summary>
		/// Descriptor ()V; the ID is cached in id_SwitchLoaders on first call.
		/// </summary>
		public void SwitchLoaders ()
		{
			if (id_SwitchLoaders == IntPtr.Zero)
				id_SwitchLoaders = JNIEnv.GetMethodID (class_ref, "SwitchLoaders", "()V");
			JNIEnv.CallVoidMethod  (Handle, id_SwitchLoaders);
		}

		/// <summary>
		/// The Java interface that Validate checks handles against. Static initializers run before
		/// the first instance is built, so Validate can use it even though it is declared last.
		/// </summary>
		static IntPtr java_class_ref = JNIEnv.FindClass ("com/obbetec/android/ble/IPivotalTrackerEpochDataCallback");
	}

	/// <summary>
	/// Same wrapper structure for the identifier callback interface, which has a single method
	/// taking a string and a byte array.
	/// </summary>
	[global::Android.Runtime.RegisterAttribute ("com/obbetec/android/ble/IPivotalTrackerIdentifierCallback", DoNotGenerateAcw=true)]
	internal class IPivotalTrackerIdentifierCallbackInvoker : global::Java.Lang.Object, global::Com.Obbetec.Android.Ble.IPivotalTrackerIdentifierCallback {
		/// <summary>
		/// Class reference with the same lifetime rules as in the epoch-data invoker: set in the
		/// constructor, released once in Dispose.
		/// </summary>
		IntPtr class_ref;

		public static new IPivotalTrackerIdentifierCallback GetObject (IntPtr handle, global::Android.Runtime.JniHandleOwnership transfer)
		{
			return global::Java.Lang.Object.GetObject<global::Com.Obbetec.Android.Ble.IPivotalTrackerIdentifierCallback> (handle, transfer);
		}

		/// <summary>
		/// Rejects handles whose Java object does not implement the identifier callback interface.
		/// </summary>
		static IntPtr Validate (IntPtr handle)
		{
			if (!JNIEnv.IsInstanceOf (handle, java_class_ref))
				throw new InvalidCastException (string.Format ("Unable to convert instance of type '{0}' to type '{1}'.",
						JNIEnv.GetClassNameFromInstance (handle), "com.obbetec.android.ble.IPivotalTrackerIdentifierCallback"));
			return handle;
		}

		protected override void Dispose (bool disposing)
		{
			if (this.class_ref != IntPtr.Zero)
				JNIEnv.DeleteGlobalRef (this.class_ref);
			this.class_ref = IntPtr.Zero;
			base.Dispose (disposing);
		}

		/// <summary>
		/// Validates before the base stores the handle, then keeps a global reference to the
		/// object's class.
		/// </summary>
		public IPivotalTrackerIdentifierCallbackInvoker (IntPtr handle, global::Android.Runtime.JniHandleOwnership transfer) : base (Validate (handle), transfer)
		{
			IntPtr local_ref = JNIEnv.GetObjectClass (Handle);
			this.class_ref = JNIEnv.NewGlobalRef (local_ref);
			JNIEnv.DeleteLocalRef (local_ref);
		}

		protected override IntPtr ThresholdClass {
			get { return class_ref; }
		}

		protected override global::System.Type ThresholdType {
			get { return typeof (IPivotalTrackerIdentifierCallbackInvoker); }
		}

		/// <summary>
		/// Each invoker class has its own static delegate cache, even where method names match
		/// those in another class.
		/// </summary>
		static Delegate cb_NotifyIdentifierFound_Ljava_lang_String_arrayB;
#pragma warning disable 0169
		static Delegate GetNotifyIdentifierFound_Ljava_lang_String_arrayBHandler ()
		{
			if (cb_NotifyIdentifierFound_Ljava_lang_String_arrayB == null)
				cb_NotifyIdentifierFound_Ljava_lang_String_arrayB = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr, IntPtr>) n_NotifyIdentifierFound_Ljava_lang_String_arrayB);
			return cb_NotifyIdentifierFound_Ljava_lang_String_arrayB;
		}

		/// <summary>
		/// The Java string is copied into a managed string and the byte[] into a managed array.
		/// Only the array is copied back after the call, since a Java string cannot be changed.
		/// </summary>
		static void n_NotifyIdentifierFound_Ljava_lang_String_arrayB (IntPtr jnienv, IntPtr native__this, IntPtr native_p0, IntPtr native_p1)
		{
			global::Com.Obbetec.Android.Ble.IPivotalTrackerIdentifierCallback __this = global::Java.Lang.Object.GetObject<global::Com.Obbetec.Android.Ble.IPivotalTrackerIdentifierCallback> (jnienv, native__this, global::Android.Runtime.JniHandleOwnership.DoNotTransfer);
			string p0 = JNIEnv.GetString (native_p0, global::Android.Runtime.JniHandleOwnership.DoNotTransfer);
			byte[] p1 = (byte[]) JNIEnv.GetArray (native_p1, global::Android.Runtime.JniHandleOwnership.DoNotTransfer, typeof (byte));
			__this.NotifyIdentifierFound (p0, p1);
			if (p1 != null)
				JNIEnv.CopyArray (p1, native_p1);
		}
#pragma warning restore 0169

		IntPtr id_NotifyIdentifierFound_Ljava_lang_String_arrayB;
		/// <summary>
		/// Descriptor (Ljava/lang/String;[B)V. Example: NotifyIdentifierFound("a", new byte[] { 5
		/// }) creates a Java string and a one-byte Java array, calls Java, frees the string
		/// reference, then copies the byte back into p1 and frees the array reference.
		/// </summary>
		public unsafe void NotifyIdentifierFound (string p0, byte[] p1)
		{
			if (id_NotifyIdentifierFound_Ljava_lang_String_arrayB == IntPtr.Zero)
				id_NotifyIdentifierFound_Ljava_lang_String_arrayB = JNIEnv.GetMethodID (class_ref, "NotifyIdentifierFound", "(Ljava/lang/String;[B)V");
			IntPtr native_p0 = JNIEnv.NewString (p0);
			IntPtr native_p1 = JNIEnv.NewArray (p1);
			JValue* __args = stackalloc JValue [2];
			__args [0] = new JValue (native_p0);
			__args [1] = new JValue (native_p1);
			JNIEnv.CallVoidMethod  (Handle, id_NotifyIdentifierFound_Ljava_lang_String_arrayB, __args);
			// The string reference is freed whether or not p1 is null, because the string needs no
			// copy-back.
			JNIEnv.DeleteLocalRef (native_p0);
			if (p1 != null) {
				JNIEnv.CopyArray (native_p1, p1);
				JNIEnv.DeleteLocalRef (native_p1);
			}
		}

		/// <summary>
		/// Resolved once per class, before any instance is validated.
		/// </summary>
		static IntPtr java_class_ref = JNIEnv.FindClass ("com/obbetec/android/ble/IPivotalTrackerIdentifierCallback");
	}

	/// <summary>
	/// Wraps a Java write-callback object, which combines the identifier notification, settings
	/// success and failure, and scan timeout in one interface.
	/// </summary>
	[global::Android.Runtime.RegisterAttribute ("com/obbetec/android/ble/IPivotalTrackerIdentifierWriteCallback", DoNotGenerateAcw=true)]
	internal class IPivotalTrackerIdentifierWriteCallbackInvoker : global::Java.Lang.Object, global::Com.Obbetec.Android.Ble.IPivotalTrackerIdentifierWriteCallback {
		IntPtr class_ref;

		public static new IPivotalTrackerIdentifierWriteCallback GetObject (IntPtr handle, global::Android.Runtime.JniHandleOwnership transfer)
		{
			return global::Java.Lang.Object.GetObject<global::Com.Obbetec.Android.Ble.IPivotalTrackerIdentifierWriteCallback> (handle, transfer);
		}

		/// <summary>
		/// Same check as the other invokers, against the write-callback interface.
		/// </summary>
		static IntPtr Validate (IntPtr handle)
		{
			if (!JNIEnv.IsInstanceOf (handle, java_class_ref))
				throw new InvalidCastException (string.Format ("Unable to convert instance of type '{0}' to type '{1}'.",
						JNIEnv.GetClassNameFromInstance (handle), "com.obbetec.android.ble.IPivotalTrackerIdentifierWriteCallback"));
			return handle;
		}

		protected override void Dispose (bool disposing)
		{
			if (this.class_ref != IntPtr.Zero)
				JNIEnv.DeleteGlobalRef (this.class_ref);
			this.class_ref = IntPtr.Zero;
			base.Dispose (disposing);
		}

		/// <summary>
		/// The class reference is taken from the actual object, so method IDs below resolve against
		/// its real class.
		/// </summary>
		public IPivotalTrackerIdentifierWriteCallbackInvoker (IntPtr handle, global::Android.Runtime.JniHandleOwnership transfer) : base (Validate (handle), transfer)
		{
			IntPtr local_ref = JNIEnv.GetObjectClass (Handle);
			this.class_ref = JNIEnv.NewGlobalRef (local_ref);
			JNIEnv.DeleteLocalRef (local_ref);
		}

		protected override IntPtr ThresholdClass {
			get { return class_ref; }
		}

		protected override global::System.Type ThresholdType {
			get { return typeof (IPivotalTrackerIdentifierWriteCallbackInvoker); }
		}

		/// <summary>
		/// Delegate cache separate from the one with the same name in the identifier invoker, since
		/// statics belong to each class.
		/// </summary>
		static Delegate cb_NotifyIdentifierFound_Ljava_lang_String_arrayB;
#pragma warning disable 0169
		static Delegate GetNotifyIdentifierFound_Ljava_lang_String_arrayBHandler ()
		{
			if (cb_NotifyIdentifierFound_Ljava_lang_String_arrayB == null)
				cb_NotifyIdentifierFound_Ljava_lang_String_arrayB = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr, IntPtr>) n_NotifyIdentifierFound_Ljava_lang_String_arrayB);
			return cb_NotifyIdentifierFound_Ljava_lang_String_arrayB;
		}

		/// <summary>
		/// Same marshaling as the identifier invoker: string copied in, byte array copied in and
		/// back out when not null.
		/// </summary>
		static void n_NotifyIdentifierFound_Ljava_lang_String_arrayB (IntPtr jnienv, IntPtr native__this, IntPtr native_p0, IntPtr native_p1)
		{
			global::Com.Obbetec.Android.Ble.IPivotalTrackerIdentifierWriteCallback __this = global::Java.Lang.Object.GetObject<global::Com.Obbetec.Android.Ble.IPivotalTrackerIdentifierWriteCallback> (jnienv, native__this, global::Android.Runtime.JniHandleOwnership.DoNotTransfer);
			string p0 = JNIEnv.GetString (native_p0, global::Android.Runtime.JniHandleOwnership.DoNotTransfer);
			byte[] p1 = (byte[]) JNIEnv.GetArray (native_p1, global::Android.Runtime.JniHandleOwnership.DoNotTransfer, typeof (byte));
			__this.NotifyIdentifierFound (p0, p1);
			if (p1 != null)
				JNIEnv.CopyArray (p1, native_p1);
		}
#pragma warning restore 0169

		IntPtr id_NotifyIdentifierFound_Ljava_lang_String_arrayB;
		/// <summary>
		/// Same argument handling and reference cleanup as the identifier invoker's
		/// NotifyIdentifierFound.
		/// </summary>
		public unsafe void NotifyIdentifierFound (string p0, byte[] p1)
		{
			if (id_NotifyIdentifierFound_Ljava_lang_String_arrayB == IntPtr.Zero)
				id_NotifyIdentifierFound_Ljava_lang_String_arrayB = JNIEnv.GetMethodID (class_ref, "NotifyIdentifierFound", "(Ljava/lang/String;[B)V");
			IntPtr native_p0 = JNIEnv.NewString (p0);
			IntPtr native_p1 = JNIEnv.NewArray (p1);
			JValue* __args = stackalloc JValue [2];
			__args [0] = new JValue (native_p0);
			__args [1] = new JValue (native_p1);
			JNIEnv.CallVoidMethod  (Handle, id_NotifyIdentifierFound_Ljava_lang_String_arrayB, __args);
			JNIEnv.DeleteLocalRef (native_p0);
			if (p1 != null) {
				JNIEnv.CopyArray (native_p1, p1);
				JNIEnv.DeleteLocalRef (native_p1);
			}
		}

		/// <summary>
		/// Delegate cache for the argument-free settings-success callback.
		/// </summary>
		static Delegate cb_NotifySettingsCompleted;
#pragma warning disable 0169
		static Delegate GetNotifySettingsCompletedHandler ()
		{
			if (cb_NotifySettingsCompleted == null)
				cb_NotifySettingsCompleted = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr>) n_NotifySettingsCompleted);
			return cb_NotifySettingsCompleted;
		}

		/// <summary>
		/// Forwards a Java call to the managed implementation; no arguments to convert.
		/// </summary>
		static void n_NotifySettingsCompleted (IntPtr jnienv, IntPtr native__this)
		{
			global::Com.Obbetec.Android.Ble.IPivotalTrackerIdentifierWriteCallback __this = global::Java.Lang.Object.GetObject<global::Com.Obbetec.Android.Ble.IPivotalTrackerIdentifierWriteCallback> (jnienv, native__this, global::Android.Runtime.JniHandleOwnership.DoNotTransfer);
			__this.NotifySettingsCompleted ();
		}
#pragma warning restore 0169

		IntPtr id_NotifySettingsCompleted;
		/// <summary>
		/// Descriptor ()V; the ID is looked up once per instance.
		/// </summary>
		public void NotifySettingsCompleted ()
		{
			if (id_NotifySettingsCompleted == IntPtr.Zero)
				id_NotifySettingsCompleted = JNIEnv.GetMethodID (class_ref, "NotifySettingsCompleted", "()V");
			JNIEnv.CallVoidMethod  (Handle, id_NotifySettingsCompleted);
		}

		/// <summary>
		/// Delegate cache for the argument-free settings-failure callback.
		/// </summary>
		static Delegate cb_NotifySettingsFailed;
#pragma warning disable 0169
		static Delegate GetNotifySettingsFailedHandler ()
		{
			if (cb_NotifySettingsFailed == null)
				cb_NotifySettingsFailed = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr>) n_NotifySettingsFailed);
			return cb_NotifySettingsFailed;
		}

		static void n_NotifySettingsFailed (IntPtr jnienv, IntPtr native__this)
		{
			global::Com.Obbetec.Android.Ble.IPivotalTrackerIdentifierWriteCallback __this = global::Java.Lang.Object.GetObject<global::Com.Obbetec.Android.Ble.IPivotalTrackerIdentifierWriteCallback> (jnienv, native__this, global::Android.Runtime.JniHandleOwnership.DoNotTransfer);
			__this.NotifySettingsFailed ();
		}
#pragma warning restore 0169

		IntPtr id_NotifySettingsFailed;
		/// <summary>
		/// Carries no error detail, unlike NotifyReadingEpochDataFail, which passes an int.
		/// </summary>
		public void NotifySettingsFailed ()
		{
			if (id_NotifySettingsFailed == IntPtr.Zero)
				id_NotifySettingsFailed = JNIEnv.GetMethodID (class_ref, "NotifySettingsFailed", "()V");
			JNIEnv.CallVoidMethod  (Handle, id_NotifySettingsFailed);
		}

		/// <summary>
		/// Delegate cache for ScanTimedOut in this class.
		/// </summary>
		static Delegate cb_ScanTimedOut;
#pragma warning disable 0169
		static Delegate GetScanTimedOutHandler ()
		{
			if (cb_ScanTimedOut == null)
				cb_ScanTimedOut = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr>) n_ScanTimedOut);
			return cb_ScanTimedOut;
		}

		static void n_ScanTimedOut (IntPtr jnienv, IntPtr native__this)
		{
			global::Com.Obbetec.Android.Ble.IPivotalTrackerIdentifierWriteCallback __this = global::Java.Lang.Object.GetObject<global::Com.Obbetec.Android.Ble.IPivotalTrackerIdentifierWriteCallback> (jnienv, native__this, global::Android.Runtime.JniHandleOwnership.DoNotTransfer);
			__this.ScanTimedOut ();
		}
#pragma warning restore 0169

		IntPtr id_ScanTimedOut;
		/// <summary>
		/// Argument-free call; the ID is cached in id_ScanTimedOut.
		/// </summary>
		public void ScanTimedOut ()
		{
			if (id_ScanTimedOut == IntPtr.Zero)
				id_ScanTimedOut = JNIEnv.GetMethodID (class_ref, "ScanTimedOut", "()V");
			JNIEnv.CallVoidMethod  (Handle, id_ScanTimedOut);
		}

		/// <summary>
		/// Java interface used by Validate for this invoker.
		/// </summary>
		static IntPtr java_class_ref = JNIEnv.FindClass ("com/obbetec/android/ble/IPivotalTrackerIdentifierWriteCallback");
	}

	/// <summary>
	/// Wraps a Java settings-callback object, whose three methods are all argument-free
	/// notifications.
	/// </summary>
	[global::Android.Runtime.RegisterAttribute ("com/obbetec/android/ble/IPivotalTrackerSettingsCallback", DoNotGenerateAcw=true)]
	internal class IPivotalTrackerSettingsCallbackInvoker : global::Java.Lang.Object, global::Com.Obbetec.Android.Ble.IPivotalTrackerSettingsCallback {
		IntPtr class_ref;

		public static new IPivotalTrackerSettingsCallback GetObject (IntPtr handle, global::Android.Runtime.JniHandleOwnership transfer)
		{
			return global::Java.Lang.Object.GetObject<global::Com.Obbetec.Android.Ble.IPivotalTrackerSettingsCallback> (handle, transfer);
		}

		/// <summary>
		/// Rejects handles whose Java object does not implement the settings callback interface.
		/// </summary>
		static IntPtr Validate (IntPtr handle)
		{
			if (!JNIEnv.IsInstanceOf (handle, java_class_ref))
				throw new InvalidCastException (string.Format ("Unable to convert instance of type '{0}' to type '{1}'.",
						JNIEnv.GetClassNameFromInstance (handle), "com.obbetec.android.ble.IPivotalTrackerSettingsCallback"));
			return handle;
		}

		/// <summary>
		/// Frees the class reference once, then lets the base release the object handle.
		/// </summary>
		protected override void Dispose (bool disposing)
		{
			if (this.class_ref != IntPtr.Zero)
				JNIEnv.DeleteGlobalRef (this.class_ref);
			this.class_ref = IntPtr.Zero;
			base.Dispose (disposing);
		}

		/// <summary>
		/// Validation runs first; the constructor body then keeps a global class reference and
		/// frees the local one.
		/// </summary>
		public IPivotalTrackerSettingsCallbackInvoker (IntPtr handle, global::Android.Runtime.JniHandleOwnership transfer) : base (Validate (handle), transfer)
		{
			IntPtr local_ref = JNIEnv.GetObjectClass (Handle);
			this.class_ref = JNIEnv.NewGlobalRef (local_ref);
			JNIEnv.DeleteLocalRef (local_ref);
		}

		protected override IntPtr ThresholdClass {
			get { return class_ref; }
		}

		protected override global::System.Type ThresholdType {
			get { return typeof (IPivotalTrackerSettingsCallbackInvoker); }
		}

		/// <summary>
		/// Delegate cache for calls arriving from Java; filled on first request.
		/// </summary>
		static Delegate cb_NotifySettingsCompleted;
#pragma warning disable 0169
		static Delegate GetNotifySettingsCompletedHandler ()
		{
			if (cb_NotifySettingsCompleted == null)
				cb_NotifySettingsCompleted = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr>) n_NotifySettingsCompleted);
			return cb_NotifySettingsCompleted;
		}

		/// <summary>
		/// Resolves the managed implementation without taking ownership of the JNI reference, then
		/// forwards.
		/// </summary>
		static void n_NotifySettingsCompleted (IntPtr jnienv, IntPtr native__this)
		{
			global::Com.Obbetec.Android.Ble.IPivotalTrackerSettingsCallback __this = global::Java.Lang.Object.GetObject<global::Com.Obbetec.Android.Ble.IPivotalTrackerSettingsCallback> (jnienv, native__this, global::Android.Runtime.JniHandleOwnership.DoNotTransfer);
			__this.NotifySettingsCompleted ();
		}
#pragma warning restore 0169

		IntPtr id_NotifySettingsCompleted;
		/// <summary>
		/// Each instance looks up its own ID against its own class reference.
		/// </summary>
		public void NotifySettingsCompleted ()
		{
			if (id_NotifySettingsCompleted == IntPtr.Zero)
				id_NotifySettingsCompleted = JNIEnv.GetMethodID (class_ref, "NotifySettingsCompleted", "()V");
			JNIEnv.CallVoidMethod  (Handle, id_NotifySettingsCompleted);
		}

		/// <summary>
		/// Delegate cache for the failure notification.
		/// </summary>
		static Delegate cb_NotifySettingsFailed;
#pragma warning disable 0169
		static Delegate GetNotifySettingsFailedHandler ()
		{
			if (cb_NotifySettingsFailed == null)
				cb_NotifySettingsFailed = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr>) n_NotifySettingsFailed);
			return cb_NotifySettingsFailed;
		}

		static void n_NotifySettingsFailed (IntPtr jnienv, IntPtr native__this)
		{
			global::Com.Obbetec.Android.Ble.IPivotalTrackerSettingsCallback __this = global::Java.Lang.Object.GetObject<global::Com.Obbetec.Android.Ble.IPivotalTrackerSettingsCallback> (jnienv, native__this, global::Android.Runtime.JniHandleOwnership.DoNotTransfer);
			__this.NotifySettingsFailed ();
		}
#pragma warning restore 0169

		IntPtr id_NotifySettingsFailed;
		/// <summary>
		/// Descriptor ()V; no arguments, so no JValue block and no references to free.
		/// </summary>
		public void NotifySettingsFailed ()
		{
			if (id_NotifySettingsFailed == IntPtr.Zero)
				id_NotifySettingsFailed = JNIEnv.GetMethodID (class_ref, "NotifySettingsFailed", "()V");
			JNIEnv.CallVoidMethod  (Handle, id_NotifySettingsFailed);
		}

		/// <summary>
		/// Delegate cache for ScanTimedOut, filled on first request and reused after.
		/// </summary>
		static Delegate cb_ScanTimedOut;
#pragma warning disable 0169
		static Delegate GetScanTimedOutHandler ()
		{
			if (cb_ScanTimedOut == null)
				cb_ScanTimedOut = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr>) n_ScanTimedOut);
			return cb_ScanTimedOut;
		}

		static void n_ScanTimedOut (IntPtr jnienv, IntPtr native__this)
		{
			global::Com.Obbetec.Android.Ble.IPivotalTrackerSettingsCallback __this = global::Java.Lang.Object.GetObject<global::Com.Obbetec.Android.Ble.IPivotalTrackerSettingsCallback> (jnienv, native__this, global::Android.Runtime.JniHandleOwnership.DoNotTransfer);
			__this.ScanTimedOut ();
		}
#pragma warning restore 0169

		IntPtr id_ScanTimedOut;
		/// <summary>
		/// Same argument-free call pattern as the other ScanTimedOut methods.
		/// </summary>
		public void ScanTimedOut ()
		{
			if (id_ScanTimedOut == IntPtr.Zero)
				id_ScanTimedOut = JNIEnv.GetMethodID (class_ref, "ScanTimedOut", "()V");
			JNIEnv.CallVoidMethod  (Handle, id_ScanTimedOut);
		}

		/// <summary>
		/// Resolved when the class is first used; Validate relies on it being set.
		/// </summary>
		static IntPtr java_class_ref = JNIEnv.FindClass ("com/obbetec/android/ble/IPivotalTrackerSettingsCallback");
	}
}
